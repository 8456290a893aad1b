/*
 * Maps the JSON result of the UpvoteForumPost operation, whose "upvoteForumPost" object, when
 * present, becomes a nested ForumPost record.
 */
namespace Weldefen.Core.Api;

using System.Text.Json.Serialization;

public sealed record UpvoteForumPostData : IOperationData
{
    public static string OperationName => "UpvoteForumPost";

    [JsonPropertyName("upvoteForumPost")]
    public UpvoteForumPostData.ForumPost? UpvoteForumPost { get; init; }

    public record ForumPost
    {
        [JsonPropertyName("id")]
        public string? Id { get; init; }

        /// <summary>
        /// Not nullable, so a missing count reads as 0, while a missing hasUpvoted below stays
        /// null.
        /// </summary>
        [JsonPropertyName("upvoteCount")]
        public int UpvoteCount { get; init; }

        [JsonPropertyName("hasUpvoted")]
        public bool? HasUpvoted { get; init; }
    }
}

/*
 * Maps the JSON result of the UpvoteForumThread operation, whose "upvoteForumThread" object, when
 * present, becomes a nested ForumThread record with its id, count and flag.
 */
namespace Weldefen.Core.Api;

using System.Text.Json.Serialization;

public sealed record UpvoteForumThreadData : IOperationData
{
    public static string OperationName => "UpvoteForumThread";

    [JsonPropertyName("upvoteForumThread")]
    public UpvoteForumThreadData.ForumThread? UpvoteForumThread { get; init; }

    public record ForumThread
    {
        [JsonPropertyName("id")]
        public string? Id { get; init; }

        /// <summary>
        /// Not nullable, so a missing count reads as 0, unlike hasUpvoted, which stays null when
        /// absent.
        /// </summary>
        [JsonPropertyName("upvoteCount")]
        public int UpvoteCount { get; init; }

        [JsonPropertyName("hasUpvoted")]
        public bool? HasUpvoted { get; init; }
    }
}

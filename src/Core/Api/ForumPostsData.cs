/*
 * Describes the ForumPosts operation's payload as three nested records: the outer wrapper, one
 * page of posts with an optional continuation cursor, and the fields of each post. Each property
 * maps to a camel-case JSON name through JsonPropertyName. When System.Text.Json deserializes
 * this, members marked required must appear in the JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record ForumPostsData : IOperationData
{
    [JsonPropertyName("forumPosts")]
    public required ForumPostsResponse ForumPosts { get; init; }

    public static string OperationName => "ForumPosts";

    public record ForumPostsResponse
    {
        [JsonPropertyName("items")]
        public required List<ForumPost> Items { get; init; }

        /// <summary>
        /// Not required, unlike Items, so a payload may leave it out or send null without
        /// deserialization failing.
        /// </summary>
        [JsonPropertyName("nextCursor")]
        public string? NextCursor { get; init; }

        public record ForumPost
        {
            [JsonPropertyName("id")]
            public required string Id { get; init; }

            [JsonPropertyName("threadId")]
            public required string ThreadId { get; init; }

            [JsonPropertyName("companyId")]
            public required string CompanyId { get; init; }

            [JsonPropertyName("authorUserId")]
            public required string AuthorUserId { get; init; }

            [JsonPropertyName("authorDisplayName")]
            public required string AuthorDisplayName { get; init; }

            [JsonPropertyName("body")]
            public required string Body { get; init; }

            [JsonPropertyName("isVerifiedAuthor")]
            public required bool IsVerifiedAuthor { get; init; }

            [JsonPropertyName("isIssuerReply")]
            public required bool IsIssuerReply { get; init; }

            [JsonPropertyName("pinned")]
            public required bool Pinned { get; init; }

            [JsonPropertyName("upvoteCount")]
            public required int UpvoteCount { get; init; }

            /// <summary>
            /// Nullable and not required, so it has three states: true, false, or null when the
            /// payload omits the field.
            /// </summary>
            [JsonPropertyName("hasUpvoted")]
            public bool? HasUpvoted { get; init; }

            [JsonPropertyName("sources")]
            public required List<ForumPostSource> Sources { get; init; }

            /// <summary>
            /// Both timestamps stay as the raw JSON strings; nothing here parses them into date
            /// values.
            /// </summary>
            [JsonPropertyName("createdAt")]
            public required string CreatedAt { get; init; }

            [JsonPropertyName("updatedAt")]
            public required string UpdatedAt { get; init; }
        }
    }
}

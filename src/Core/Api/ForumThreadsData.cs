/*
 * Response payload for the ForumThreads operation: a page of threads plus an optional cursor
 * string, the same paged shape used for forum posts.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record ForumThreadsData : IOperationData
{
    [JsonPropertyName("forumThreads")]
    public required ForumThreadsResponse ForumThreads { get; init; }

    public static string OperationName => "ForumThreads";

    public record ForumThreadsResponse
    {
        [JsonPropertyName("items")]
        public required List<ForumThread> Items { get; init; }

        [JsonPropertyName("nextCursor")]
        public string? NextCursor { get; init; }
    }
}

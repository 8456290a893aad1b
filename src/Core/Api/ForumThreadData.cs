/*
 * Response payload for the ForumThread operation, wrapping a single required thread object.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record ForumThreadData : IOperationData
{
    [JsonPropertyName("forumThread")]
    public required ForumThread ForumThread { get; init; }

    public static string OperationName => "ForumThread";
}

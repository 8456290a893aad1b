using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// A forum thread as lists and the thread view read it: the thread CreateForumThread returns,
/// plus who started it and its votes.
/// </summary>
public record ForumThread : CreateForumThreadData.ForumThread
{
    [JsonPropertyName("isIssuerAuthor")]
    public bool? IsIssuerAuthor { get; init; }

    [JsonPropertyName("upvoteCount")]
    public int UpvoteCount { get; init; }
}

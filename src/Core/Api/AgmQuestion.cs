using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// A shareholder's question to an AGM. A null count sorts as zero where questions are ranked.
/// </summary>
public record AgmQuestion
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("body")]
    public string? Body { get; init; }

    [JsonPropertyName("authorUserId")]
    public string? AuthorUserId { get; init; }

    [JsonPropertyName("authorDisplayName")]
    public string? AuthorDisplayName { get; init; }

    [JsonPropertyName("upvoteCount")]
    public int? UpvoteCount { get; init; }

    [JsonPropertyName("answered")]
    public bool? Answered { get; init; }
}

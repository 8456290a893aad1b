/*
 * Links a filing id with a label and URL; all three JSON keys must be present when deserialized.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public record ForumPostSource
{
    [JsonPropertyName("filingId")]
    public required string FilingId { get; init; }

    [JsonPropertyName("label")]
    public required string Label { get; init; }

    [JsonPropertyName("url")]
    public required string Url { get; init; }
}

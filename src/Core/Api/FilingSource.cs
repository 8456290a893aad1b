/*
 * Describes one item of a filing's sources array; System.Text.Json requires all three keys.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public record FilingSource
{
    [JsonPropertyName("label")]
    public required string Label { get; init; }

    [JsonPropertyName("pageRef")]
    public required string PageRef { get; init; }

    [JsonPropertyName("url")]
    public required string Url { get; init; }
}

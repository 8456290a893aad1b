/*
 * Holds one filing as read from or written to JSON, mapping each camelCase JSON key to a property
 * through JsonPropertyName. When System.Text.Json deserializes it, a missing required member makes
 * it throw, while a nullable member whose key is absent is left null.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public record Filing
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("title")]
    public required string Title { get; init; }

    [JsonPropertyName("type")]
    public required string Type { get; init; }

    [JsonPropertyName("category")]
    public required string Category { get; init; }

    [JsonPropertyName("categoryLabel")]
    public required string CategoryLabel { get; init; }

    [JsonPropertyName("isReport")]
    public required bool IsReport { get; init; }

    /// <summary>
    /// Dates and the file size stay as strings exactly as received; nothing here parses or checks
    /// their format.
    /// </summary>
    [JsonPropertyName("tradingDay")]
    public required string TradingDay { get; init; }

    [JsonPropertyName("isPriceSensitive")]
    public required bool IsPriceSensitive { get; init; }

    [JsonPropertyName("url")]
    public required string Url { get; init; }

    [JsonPropertyName("publishedAt")]
    public required string PublishedAt { get; init; }

    [JsonPropertyName("fileSize")]
    public required string FileSize { get; init; }

    [JsonPropertyName("aiSummary")]
    public List<string>? AiSummary { get; init; }

    [JsonPropertyName("issuerReviewed")]
    public bool? IssuerReviewed { get; init; }

    [JsonPropertyName("reviewedAt")]
    public string? ReviewedAt { get; init; }

    [JsonPropertyName("provenance")]
    public string? Provenance { get; init; }

    /// <summary>
    /// Each entry uses the FilingSource shape.
    /// </summary>
    [JsonPropertyName("sources")]
    public List<FilingSource>? Sources { get; init; }
}

/*
 * Binds one JSON movers-table row to a record, reusing FlowCompanyRow for the company and plain
 * doubles for the figures.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Market-wide movers table: one row per company.
/// </summary>
public record MarketMoverRow
{
    /// <summary>
    /// Null when the row arrives without a company object.
    /// </summary>
    [JsonPropertyName("company")] public FlowCompanyRow? Company { get; init; }
    [JsonPropertyName("last")] public double Last { get; init; }
    [JsonPropertyName("change")] public double Change { get; init; }
    [JsonPropertyName("changePercent")] public double ChangePercent { get; init; }
    [JsonPropertyName("volume")] public double Volume { get; init; }
}

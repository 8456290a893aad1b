using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Per-user portfolio alert monitor configuration.
/// </summary>
public record PortfolioAlertConfig
{
    /// <summary>Daily price-move threshold in percent.</summary>
    [JsonPropertyName("dailyMovePct")]
    public double? DailyMovePct { get; init; }

    /// <summary>Whether the 52-week high/low extremes monitor is enabled.</summary>
    [JsonPropertyName("fiftyTwoWeekExtremes")]
    public bool FiftyTwoWeekExtremes { get; init; }
}

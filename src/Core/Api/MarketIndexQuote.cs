using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// A market index or sector: its level and today's move in percent.
/// </summary>
public record MarketIndexQuote
{
    [JsonPropertyName("symbol")]
    public string Symbol { get; init; } = default!;

    [JsonPropertyName("name")]
    public string Name { get; init; } = default!;

    [JsonPropertyName("level")]
    public double Level { get; init; }

    [JsonPropertyName("changePercent")]
    public double ChangePercent { get; init; }
}

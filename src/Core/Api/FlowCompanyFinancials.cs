/*
 * Maps a company's financial JSON onto immutable records through System.Text.Json property names.
 * It holds an id plus optional stats and price blocks, and each block stays null when the payload
 * leaves it out.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>Financial data for a company: market statistics and latest price.</summary>
public record FlowCompanyFinancials
{
    [JsonPropertyName("id")] public string Id { get; init; }
    /// <summary>
    /// This is null when the JSON has no "stats" object, so callers must check it before reading
    /// the nested values.
    /// </summary>
    [JsonPropertyName("stats")] public CompanyStats? Stats { get; init; }
    [JsonPropertyName("price")] public CompanyPrice? Price { get; init; }

    public record CompanyStats
    {
        /// <summary>
        /// Market cap and the 52-week range are kept as text, unlike the numeric high and low, so
        /// they hold whatever formatting the payload sends.
        /// </summary>
        [JsonPropertyName("marketCap")] public string? MarketCap { get; init; }
        [JsonPropertyName("priceRange52w")] public string? PriceRange52w { get; init; }
        [JsonPropertyName("high52w")] public double? High52w { get; init; }
        [JsonPropertyName("low52w")] public double? Low52w { get; init; }
        [JsonPropertyName("volume")] public double? Volume { get; init; }
        [JsonPropertyName("sharesOutstanding")] public double? SharesOutstanding { get; init; }
        [JsonPropertyName("dividendYield")] public string? DividendYield { get; init; }
        [JsonPropertyName("dividendYieldPeriod")] public string? DividendYieldPeriod { get; init; }
        [JsonPropertyName("peRatio")] public string? PeRatio { get; init; }
    }

    public record CompanyPrice
    {
        /// <summary>
        /// Value carries the price as text, while Last holds it as a number.
        /// </summary>
        [JsonPropertyName("value")] public string? Value { get; init; }
        [JsonPropertyName("last")] public double? Last { get; init; }
        [JsonPropertyName("deltaLabel")] public string? DeltaLabel { get; init; }
        /// <summary>
        /// These are non-nullable, so a missing "deltaPercent" or "isUp" reads as 0 and false
        /// rather than null.
        /// </summary>
        [JsonPropertyName("deltaPercent")] public double DeltaPercent { get; init; }
        [JsonPropertyName("isUp")] public bool IsUp { get; init; }
        [JsonPropertyName("delaySeconds")] public int? DelaySeconds { get; init; }
        [JsonPropertyName("asOf")] public string? AsOf { get; init; }
    }
}

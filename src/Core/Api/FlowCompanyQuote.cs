/*
 * Binds a JSON quote, by the attribute names, to an immutable record whose price sits in an
 * optional nested record.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>Share quote of one company, with its price change.</summary>
public record FlowCompanyQuote
{
    [JsonPropertyName("id")] public string Id { get; init; }
    /// <summary>
    /// Null when the JSON carries no price object, so check it before reading the change fields.
    /// </summary>
    [JsonPropertyName("price")] public CompanyPrice? Price { get; init; }

    public record CompanyPrice
    {
        [JsonPropertyName("value")] public string Value { get; init; }
        [JsonPropertyName("deltaLabel")] public string DeltaLabel { get; init; }
        [JsonPropertyName("deltaPercent")] public double DeltaPercent { get; init; }
        [JsonPropertyName("isUp")] public bool IsUp { get; init; }
    }
}

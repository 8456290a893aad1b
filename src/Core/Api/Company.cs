/*
 * Holds a company's identifying and display fields, each bound to a camelCase JSON key and
 * nullable so an omitted key leaves it null; the record also serves as an ICompanyIdentity.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public record Company : ICompanyIdentity
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("name")]
    public string? Name { get; init; }

    [JsonPropertyName("logoUri")]
    public string? LogoUri { get; init; }

    [JsonPropertyName("tickerCode")]
    public string? TickerCode { get; init; }

    [JsonPropertyName("exchangeCode")]
    public string? ExchangeCode { get; init; }

    [JsonPropertyName("industry")]
    public string? Industry { get; init; }
}

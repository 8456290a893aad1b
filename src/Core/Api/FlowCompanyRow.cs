/*
 * Binds the compact company object that feed rows nest under "company" to an immutable record that
 * also serves as an ICompanyIdentity.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// The short company-preview shape embedded in flow rows.
/// </summary>
public record FlowCompanyRow : ICompanyIdentity
{
    /// <summary>
    /// Id and Name are declared non-nullable, yet deserialization leaves them null when the JSON
    /// omits them.
    /// </summary>
    [JsonPropertyName("id")] public string Id { get; init; }
    [JsonPropertyName("name")] public string Name { get; init; }
    [JsonPropertyName("logoUri")] public string? LogoUri { get; init; }
    [JsonPropertyName("tickerCode")] public string? TickerCode { get; init; }
    [JsonPropertyName("exchangeCode")] public string? ExchangeCode { get; init; }
    [JsonPropertyName("industry")] public string? Industry { get; init; }
    [JsonPropertyName("askAiProvenance")] public string? AskAiProvenance { get; init; }
    /// <summary>
    /// A missing isFavourited reads as false.
    /// </summary>
    [JsonPropertyName("isFavourited")] public bool IsFavourited { get; init; }
}

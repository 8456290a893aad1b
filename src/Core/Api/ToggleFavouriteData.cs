/*
 * Carries the reply of the ToggleFavourite operation: the company it acted on, with its identity
 * fields and isFavourited flag. Operations.Name reads the literal OperationName to find
 * ToggleFavourite.graphql.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Weldefen.Core.Api
{
public sealed record ToggleFavouriteData : IOperationData
{
    public static string OperationName => "ToggleFavourite";
    [JsonPropertyName("toggleFavourite")]
    public Company? ToggleFavourite { get; init; }
    /// <summary>
    /// Every member except IsFavourited is nullable, so any of them may be missing from the reply.
    /// </summary>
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
        [JsonPropertyName("askAiProvenance")]
        public string? AskAiProvenance { get; init; }
        /// <summary>
        /// A reply without isFavourited reads as false, the bool default.
        /// </summary>
        [JsonPropertyName("isFavourited")]
        public bool IsFavourited { get; init; }
    }
}
}

/*
 * Maps the MarketIndices response's marketIndices array to a list of MarketIndexQuote entries,
 * left null when the field is absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarketIndicesData : IOperationData
    {
        public static string OperationName => "MarketIndices";

        [JsonPropertyName("marketIndices")]
        public List<MarketIndexQuote>? MarketIndices { get; init; }
    }
}

/*
 * Maps the MarketPulse JSON response to an optional object holding counts of advancers, decliners
 * and unchanged items, a total and an asOf text.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarketPulseData : IOperationData
    {
        /// <summary>
        /// Null when the response omits the object or sends null.
        /// </summary>
        [JsonPropertyName("marketPulse")]
        public MarketPulseItem? MarketPulse { get; init; }

        public static string OperationName => "MarketPulse";
        public record MarketPulseItem
        {
            [JsonPropertyName("advancers")]
            public int Advancers { get; init; }

            [JsonPropertyName("decliners")]
            public int Decliners { get; init; }

            [JsonPropertyName("unchanged")]
            public int Unchanged { get; init; }

            /// <summary>
            /// Read as sent, not computed from the three counts above.
            /// </summary>
            [JsonPropertyName("total")]
            public int Total { get; init; }

            /// <summary>
            /// Kept as raw text, with no date parsing here.
            /// </summary>
            [JsonPropertyName("asOf")]
            public string? AsOf { get; init; }
        }
    }
}

/*
 * Maps the MarketMovers response to one MarketMoversItem, which holds three lists of
 * MarketMoverRow entries (gainers, losers, most active) plus the asOf text and a delay in seconds.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarketMoversData : IOperationData
    {
        public static string OperationName => "MarketMovers";

        [JsonPropertyName("marketMovers")]
        public MarketMoversItem? MarketMovers { get; init; }

        public record MarketMoversItem
        {
            [JsonPropertyName("asOf")]
            public string? AsOf { get; init; }

            /// <summary>
            /// An int, so an absent delaySeconds reads as 0 rather than null.
            /// </summary>
            [JsonPropertyName("delaySeconds")]
            public int DelaySeconds { get; init; }

            /// <summary>
            /// Each list stays null when its field is missing, which differs from an empty JSON
            /// array.
            /// </summary>
            [JsonPropertyName("gainers")]
            public List<MarketMoverRow>? Gainers { get; init; }

            [JsonPropertyName("losers")]
            public List<MarketMoverRow>? Losers { get; init; }

            [JsonPropertyName("mostActive")]
            public List<MarketMoverRow>? MostActive { get; init; }
        }
    }
}

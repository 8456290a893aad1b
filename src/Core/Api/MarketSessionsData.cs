/*
 * Maps the MarketSessions JSON response to a list of exchanges, each with a code, a name, a
 * coveredUntil text and its own list of opening and closing times.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarketSessionsData : IOperationData
    {
        /// <summary>
        /// The list and each entry may be null, so callers must check both levels, and the nested
        /// Sessions list too.
        /// </summary>
        [JsonPropertyName("marketSessions")]
        public List<ExchangeSessions?>? MarketSessions { get; init; }

        public static string OperationName => "MarketSessions";
        public record ExchangeSessions
        {
            [JsonPropertyName("code")]
            public string? Code { get; init; }

            [JsonPropertyName("name")]
            public string? Name { get; init; }

            [JsonPropertyName("coveredUntil")]
            public string? CoveredUntil { get; init; }

            [JsonPropertyName("sessions")]
            public List<TradingSession?>? Sessions { get; init; }

            public record TradingSession
            {
                /// <summary>
                /// Times stay as strings, with no parsing or ordering done.
                /// </summary>
                [JsonPropertyName("opensAt")]
                public string? OpensAt { get; init; }

                [JsonPropertyName("closesAt")]
                public string? ClosesAt { get; init; }
            }
        }
    }
}

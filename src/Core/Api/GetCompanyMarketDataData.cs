/*
 * Describes the JSON shape of a company market-data response so System.Text.Json can bind it into
 * immutable records: a company with identity fields, a stats block and a price block. Each
 * JsonPropertyName fixes the exact key a property binds to, so renaming a C# property leaves the
 * wire format unchanged.
 */
namespace Weldefen.Core.Api;

using System.Net.Http.Json;
using System.Text.Json.Serialization;

public sealed record GetCompanyMarketDataData : IOperationData
{
    [JsonPropertyName("company")]
    public CompanyData Company { get; init; }

    /// <summary>
    /// Being static, this is ignored by the serializer and ties the result type to its operation
    /// name without an instance.
    /// </summary>
    public static string OperationName => "GetCompanyMarketData";

    public record CompanyData
    {
        [JsonPropertyName("id")]
        public string Id { get; init; }

        [JsonPropertyName("name")]
        public string Name { get; init; }

        [JsonPropertyName("tickerCode")]
        public string TickerCode { get; init; }

        [JsonPropertyName("exchangeCode")]
        public string ExchangeCode { get; init; }

        [JsonPropertyName("stats")]
        public CompanyStats Stats { get; init; }

        [JsonPropertyName("price")]
        public CompanyPrice Price { get; init; }

        public record CompanyStats
        {
            [JsonPropertyName("marketCap")]
            public string MarketCap { get; init; }

            [JsonPropertyName("priceRange52w")]
            public string PriceRange52w { get; init; }

            /// <summary>
            /// Numeric fields are nullable, so a JSON null or an absent key yields null rather than
            /// failing, while text fields such as MarketCap keep the value exactly as received.
            /// </summary>
            [JsonPropertyName("high52w")]
            public double? High52w { get; init; }

            [JsonPropertyName("low52w")]
            public double? Low52w { get; init; }

            [JsonPropertyName("volume")]
            public double? Volume { get; init; }

            [JsonPropertyName("sharesOutstanding")]
            public double? SharesOutstanding { get; init; }

            [JsonPropertyName("dividendYield")]
            public string DividendYield { get; init; }

            [JsonPropertyName("dividendYieldPeriod")]
            public string DividendYieldPeriod { get; init; }

            [JsonPropertyName("peRatio")]
            public string PeRatio { get; init; }

            [JsonPropertyName("eps")]
            public double? Eps { get; init; }
        }

        public record CompanyPrice
        {
            [JsonPropertyName("value")]
            public string Value { get; init; }

            [JsonPropertyName("last")]
            public double? Last { get; init; }

            [JsonPropertyName("deltaLabel")]
            public string DeltaLabel { get; init; }

            /// <summary>
            /// Non-nullable, so a missing key leaves false, whereas an explicit JSON null makes
            /// deserialization throw.
            /// </summary>
            [JsonPropertyName("isUp")]
            public bool IsUp { get; init; }

            /// <summary>
            /// Must arrive as a whole number, because a value such as 1.5 cannot bind to int and
            /// fails deserialization.
            /// </summary>
            [JsonPropertyName("delaySeconds")]
            public int? DelaySeconds { get; init; }
        }
    }
}

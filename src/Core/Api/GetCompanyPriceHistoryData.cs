/*
 * Describes a JSON payload that gives a company's id and its list of dated prices. The nested
 * records follow the JSON nesting, and OperationName holds this shape's fixed name.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetCompanyPriceHistoryData : IOperationData
{
    public static string OperationName { get; } = "GetCompanyPriceHistory";

    [JsonPropertyName("company")]
    public required CompanyData Company { get; init; }

    public record CompanyData
    {
        [JsonPropertyName("id")]
        public required string Id { get; init; }

        [JsonPropertyName("priceHistory")]
        public required List<PricePoint> PriceHistory { get; init; }

        public record PricePoint
        {
            /// <summary>
            /// Kept as the raw JSON string. Nothing here parses the date or checks its format.
            /// </summary>
            [JsonPropertyName("date")]
            public required string Date { get; init; }

            [JsonPropertyName("price")]
            public required double Price { get; init; }
        }
    }
}

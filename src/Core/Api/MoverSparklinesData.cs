/*
 * Maps a JSON payload of companyQuotes, each an id with a priceHistory of prices, into immutable
 * init-only records.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MoverSparklinesData : IOperationData
    {
        /// <summary>
        /// Static, so the operation name is read from the type without an instance.
        /// </summary>
        public static string OperationName { get; } = "MoverSparklines";

        [JsonPropertyName("companyQuotes")]
        public List<Company> CompanyQuotes { get; init; }
        public record Company
        {
            [JsonPropertyName("id")]
            public string Id { get; init; }

            [JsonPropertyName("priceHistory")]
            public List<PricePoint> PriceHistory { get; init; }
            /// <summary>
            /// A point holds only a price, so the list order is the only sequence it keeps.
            /// </summary>
            public record PricePoint
            {
                [JsonPropertyName("price")]
                public double Price { get; init; }
            }
        }
    }
}

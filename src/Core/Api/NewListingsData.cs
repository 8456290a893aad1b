/*
 * Reply of NewListings: recently listed companies. Each carries its id, name, ticker, sector,
 * listing date and logo address, all as strings.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record NewListingsData : IOperationData
    {
        public static string OperationName { get; } = "NewListings";

        [JsonPropertyName("newListings")]
        public List<RecentListing> NewListings { get; init; }
        public record RecentListing
        {
            [JsonPropertyName("companyId")]
            public string CompanyId { get; init; }

            [JsonPropertyName("name")]
            public string Name { get; init; }

            [JsonPropertyName("ticker")]
            public string Ticker { get; init; }

            [JsonPropertyName("sector")]
            public string Sector { get; init; }

            /// <summary>
            /// A string rather than a date type, so the value passes through in whatever format the
            /// server sends.
            /// </summary>
            [JsonPropertyName("dateListed")]
            public string DateListed { get; init; }

            [JsonPropertyName("logoUri")]
            public string LogoUri { get; init; }
        }
    }
}

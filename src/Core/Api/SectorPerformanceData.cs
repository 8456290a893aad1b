/*
 * Holds the SectorPerformance result as a nullable list of MarketIndexQuote items, read from the
 * sectorPerformance JSON key.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldefen.Core;

namespace Weldefen.Core.Api
{
    public sealed record SectorPerformanceData : IOperationData
    {
        public static string OperationName
        {
            get => "SectorPerformance";
        }
        [JsonPropertyName("sectorPerformance")]
        public List<MarketIndexQuote>? SectorPerformance { get; init; } = null;
    }
}

using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Reply shape for the CompanySectors operation, one summary per sector.
/// </summary>
public sealed record CompanySectorsData : IOperationData
{
    public static string OperationName => "CompanySectors";

    [JsonPropertyName("companySectors")]
    public required List<SectorSummary> CompanySectors { get; init; }

    public record SectorSummary
    {
        [JsonPropertyName("name")]
        public string Name { get; init; } = default!;

        [JsonPropertyName("companyCount")]
        public int CompanyCount { get; init; }
    }
}

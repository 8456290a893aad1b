using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// The share registry that keeps a company's register, for questions its IR team can't answer.
/// Null when the registry isn't known.
/// </summary>
public sealed record CompanyShareRegistryData : IOperationData
{
    public static string OperationName => "CompanyShareRegistry";

    [JsonPropertyName("companyShareRegistry")]
    public ShareRegistry? CompanyShareRegistry { get; init; }

    public record ShareRegistry
    {
        [JsonPropertyName("name")]
        public string Name { get; init; } = default!;

        [JsonPropertyName("investorCentre")]
        public Link InvestorCentre { get; init; } = default!;

        /// <summary>The filing the registry was named in, so the reader can check it.</summary>
        [JsonPropertyName("source")]
        public Document Source { get; init; } = default!;
    }

    public record Link
    {
        [JsonPropertyName("url")]
        public string Url { get; init; } = default!;

        [JsonPropertyName("label")]
        public string Label { get; init; } = default!;
    }

    public record Document
    {
        [JsonPropertyName("lodgedAt")]
        public string? LodgedAt { get; init; }

        [JsonPropertyName("title")]
        public string? Title { get; init; }
    }
}

/*
 * Extends the company row record with optional narrative fields read from JSON: a summary, a list
 * of thesis strings, and an about block that pairs text with its source.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>Company row extended with summary, thesis points and about text.</summary>
public record FlowCompanyHero : FlowCompanyRow
{
    [JsonPropertyName("summary")] public string? Summary { get; init; }
    [JsonPropertyName("thesis")] public List<string>? Thesis { get; init; }
    [JsonPropertyName("about")] public CompanyAbout? About { get; init; }

    public record CompanyAbout
    {
        [JsonPropertyName("text")] public string? Text { get; init; }
        [JsonPropertyName("source")] public string? Source { get; init; }
    }
}

/*
 * Carries an education article's id, title, category and short definition, each bound to its JSON
 * key and left null when absent.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public record EducationArticleSummary
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("category")]
    public string? Category { get; init; }

    [JsonPropertyName("shortDefinition")]
    public string? ShortDefinition { get; init; }
}

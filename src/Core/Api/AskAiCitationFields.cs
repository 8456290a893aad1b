using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Citation fields of an Ask AI chat answer.
/// </summary>
public record AskAiCitationFields
{
    /// <summary>
    /// All three may be null; a citation may carry a link, an internal id, both or neither.
    /// </summary>
    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("sourceUrl")]
    public string? SourceUrl { get; init; }

    [JsonPropertyName("internalDocId")]
    public string? InternalDocId { get; init; }
}

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Provenance for a question card: its kind and text, the document it
/// surfaced from, the page of the cited excerpt, when the question was
/// lodged and when an answer landed. All optional.
/// </summary>
public record QuestionAnswerFields
{
    [JsonPropertyName("kind")]
    public string? Kind { get; init; }

    [JsonPropertyName("text")]
    public string? Text { get; init; }

    [JsonPropertyName("documentId")]
    public string? DocumentId { get; init; }

    [JsonPropertyName("documentTitle")]
    public string? DocumentTitle { get; init; }

    [JsonPropertyName("page")]
    public int? Page { get; init; }

    [JsonPropertyName("lodgedAt")]
    public string? LodgedAt { get; init; }

    [JsonPropertyName("answeredAt")]
    public string? AnsweredAt { get; init; }
}

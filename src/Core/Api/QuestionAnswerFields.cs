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

public sealed record AddToCalendarData : IOperationData
{
    /// <summary>
    /// OperationName is static so callers can pick the operation from the type alone, without an
    /// instance.
    /// </summary>
    public static string OperationName { get; } = "AddToCalendar";

    /// <summary>
    /// The wrapper property's JSON name must match the reply's top-level field; a mismatch leaves
    /// AddToCalendar null rather than failing.
    /// </summary>
    [JsonPropertyName("addToCalendar")]
    public AddToCalendarData.CalendarExport AddToCalendar { get; init; }

    public record CalendarExport
    {
        /// <summary>events in the iCalendar payload.</summary>
        [JsonPropertyName("eventCount")]
        public int EventCount { get; init; }

        /// <summary>the iCalendar payload itself</summary>
        [JsonPropertyName("ics")]
        public string Ics { get; init; }
    }
}

public sealed record AgmQuestionsData : IOperationData
{
    public static string OperationName { get; } = "AgmQuestions";

    /// <summary>
    /// AgmQuestions is null, not empty, when the reply lacks the field.
    /// </summary>
    [JsonPropertyName("agmQuestions")]
    public List<AgmQuestion> AgmQuestions { get; init; }
}

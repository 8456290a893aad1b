using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// A company's annual general meeting as the AGM tab shows it. Every field may be missing, and
/// the links are checked for http/https where they are shown.
/// </summary>
public record AgmEvent
{
    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("dueDate")]
    public string? DueDate { get; init; }

    [JsonPropertyName("agmDetails")]
    public Details? AgmDetails { get; init; }

    public record Details
    {
        [JsonPropertyName("inPersonAddress")]
        public string? InPersonAddress { get; init; }

        [JsonPropertyName("noticeOfMeetingUrl")]
        public string? NoticeOfMeetingUrl { get; init; }

        [JsonPropertyName("joiningLink")]
        public string? JoiningLink { get; init; }

        [JsonPropertyName("recordingUrl")]
        public string? RecordingUrl { get; init; }

        [JsonPropertyName("supportingLinks")]
        public List<SupportingLink?>? SupportingLinks { get; init; }
    }

    public record SupportingLink
    {
        [JsonPropertyName("url")]
        public string? Url { get; init; }

        [JsonPropertyName("label")]
        public string? Label { get; init; }
    }
}

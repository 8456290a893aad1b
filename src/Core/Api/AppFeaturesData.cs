/*
 * Describes the JSON payload of the AppFeatures operation: one appFeatures object whose boolean
 * flags are read into the nested AppFeaturesItem record.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record AppFeaturesData : IOperationData
{
    public static string OperationName => "AppFeatures";

    [JsonPropertyName("appFeatures")]
    public required AppFeaturesData.AppFeaturesItem AppFeatures { get; init; }

    /// <summary>
    /// Each of the eleven flags is a required bool, so every key must be present; a missing key
    /// fails deserialization rather than defaulting to false.
    /// </summary>
    public record AppFeaturesItem
    {
        [JsonPropertyName("agm")]
        public required bool Agm { get; init; }

        [JsonPropertyName("forum")]
        public required bool Forum { get; init; }

        [JsonPropertyName("verifyHolding")]
        public required bool VerifyHolding { get; init; }

        [JsonPropertyName("holdings")]
        public required bool Holdings { get; init; }   

        [JsonPropertyName("realtime")]
        public required bool Realtime { get; init; }

        [JsonPropertyName("questionCounts")]
        public required bool QuestionCounts { get; init; }

        [JsonPropertyName("noteMatches")]
        public required bool NoteMatches { get; init; }

        [JsonPropertyName("companyAnswers")]
        public required bool CompanyAnswers { get; init; }

        [JsonPropertyName("appAnalytics")]
        public required bool AppAnalytics { get; init; }

        [JsonPropertyName("recordAnswers")]
        public required bool RecordAnswers { get; init; }

        [JsonPropertyName("messageTopics")]
        public required bool MessageTopics { get; init; }
    }
}

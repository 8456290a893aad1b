/*
 * Carries the boolean JSON result of MarkQuestionSeen; an absent key leaves the value false.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarkQuestionSeenData : IOperationData
    {
        [JsonPropertyName("markQuestionSeen")]
        public bool MarkQuestionSeen { get; init; }

        public static string OperationName => "MarkQuestionSeen";
    }
}

/*
 * Maps the ReportAiAnswer operation's JSON data, keyed reportAiAnswer, to one required boolean
 * field.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record ReportAiAnswerData : IOperationData {
    public static string OperationName => "ReportAiAnswer";

    [JsonPropertyName("reportAiAnswer")]
    public required bool ReportAiAnswer { get; init; }
}

/*
 * Maps the ReportForumContent operation's JSON data, keyed reportForumContent, to a single
 * required boolean field.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record ReportForumContentData : IOperationData {
    public static string OperationName => "ReportForumContent";

    [JsonPropertyName("reportForumContent")]
    public required bool ReportForumContent { get; init; }
}

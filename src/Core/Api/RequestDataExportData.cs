/*
 * Maps RequestDataExport's JSON data to a nested result with an optional download URL and a
 * required emailed flag.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record RequestDataExportData : IOperationData {
    public static string OperationName => "RequestDataExport";

    [JsonPropertyName("requestDataExport")]
    public required DataExportResult RequestDataExport { get; init; }

    public record DataExportResult {
        [JsonPropertyName("downloadUrl")]
        public string? DownloadUrl { get; init; }

        [JsonPropertyName("emailed")]
        public required bool Emailed { get; init; }
    }
}

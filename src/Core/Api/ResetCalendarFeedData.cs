using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record ResetCalendarFeedData : IOperationData {
    public static string OperationName => "ResetCalendarFeed";

    /// <summary>
    /// Required string, so a missing field fails deserialization rather than yielding null.
    /// </summary>
    [JsonPropertyName("resetCalendarFeed")]
    public required string ResetCalendarFeed { get; init; }
}

/*
 * Payload of the CalendarFeedPath operation: one required string read from the calendarFeedPath
 * key.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record CalendarFeedPathData : IOperationData
{
    public static string OperationName => "CalendarFeedPath";

    [JsonPropertyName("calendarFeedPath")]
    public required string CalendarFeedPath { get; init; }
}

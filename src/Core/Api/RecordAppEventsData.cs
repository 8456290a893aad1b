/*
 * Maps the RecordAppEvents operation's JSON data to one required integer field.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record RecordAppEventsData : IOperationData {
    public static string OperationName => "RecordAppEvents";

    [JsonPropertyName("recordAppEvents")]
    public required int RecordAppEvents { get; init; }
}

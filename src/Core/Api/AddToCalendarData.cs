/*
 * Reply of the AddToCalendar operation: an iCalendar export together with the number of events it
 * contains.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record AddToCalendarData : IOperationData
{
    public static string OperationName { get; } = "AddToCalendar";

    /// <summary>
    /// Bound to the addToCalendar field of the response; the nested record carries the export
    /// itself.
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

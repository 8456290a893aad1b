/*
 * Holds the deserialized result of the SearchEvents operation: a nullable list of rows, each with
 * a company id, name, event type, date and deep link, bound to camelCase JSON keys through
 * System.Text.Json attributes.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldefen.Core;

namespace Weldefen.Core.Api
{
    public sealed record SearchEventsData : IOperationData
    {
        public static string OperationName
        {
            get => "SearchEvents";
        }
        /// <summary>
        /// Stays null when the response has no searchEvents key, so callers must tell null apart
        /// from an empty list.
        /// </summary>
        [JsonPropertyName("searchEvents")]
        public List<SearchEventsData.ReportingCalendarRow>? SearchEvents { get; init; } = null;
        public record ReportingCalendarRow
        {
            [JsonPropertyName("companyId")]
            public string? CompanyId { get; init; } = null;
            [JsonPropertyName("name")]
            public string? Name { get; init; } = null;
            [JsonPropertyName("eventType")]
            public string? EventType { get; init; } = null;
            /// <summary>
            /// Date is kept as the raw JSON string, and nothing here parses it.
            /// </summary>
            [JsonPropertyName("date")]
            public string? Date { get; init; } = null;
            [JsonPropertyName("deepLink")]
            public string? DeepLink { get; init; } = null;
        }
    }
}

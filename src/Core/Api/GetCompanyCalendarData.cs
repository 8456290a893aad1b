/*
 * Describes the JSON shape of the GetCompanyCalendar result: a company with its id, a list of
 * corporate-action calendar entries and optional capital-structure figures. Each property is bound
 * to its camelCase JSON key through JsonPropertyName, and the nested records are reached only
 * through the outer Company property.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

#nullable enable

public sealed record GetCompanyCalendarData : IOperationData
{
    /// <summary>
    /// Static, so the operation name can be read from the type itself without building a result
    /// instance.
    /// </summary>
    public static string OperationName => "GetCompanyCalendar";

    [JsonPropertyName("company")]
    public required CompanyData Company { get; init; }

    public record CompanyData
    {
        [JsonPropertyName("id")]
        public required string Id { get; init; }

        [JsonPropertyName("calendarEvents")]
        public required List<CorporateAction> CalendarEvents { get; init; }

        /// <summary>
        /// Optional, unlike CalendarEvents, so code reading it must handle a company returned with
        /// no capital structure.
        /// </summary>
        [JsonPropertyName("capitalStructure")]
        public CapitalStructureData? CapitalStructure { get; init; }

        /// <summary>
        /// Only Label and Type are required; which of the date, link and filing fields are filled
        /// is left to the response.
        /// </summary>
        public record CorporateAction
        {
            [JsonPropertyName("label")]
            public required string Label { get; init; }

            [JsonPropertyName("type")]
            public required string Type { get; init; }

            /// <summary>
            /// All date fields stay as raw JSON strings; nothing here parses or checks their
            /// format.
            /// </summary>
            [JsonPropertyName("exDate")]
            public string? ExDate { get; init; }

            [JsonPropertyName("payDate")]
            public string? PayDate { get; init; }

            [JsonPropertyName("recordDate")]
            public string? RecordDate { get; init; }

            [JsonPropertyName("agmDate")]
            public string? AgmDate { get; init; }

            [JsonPropertyName("date")]
            public string? Date { get; init; }

            [JsonPropertyName("joinUrl")]
            public string? JoinUrl { get; init; }

            [JsonPropertyName("filingId")]
            public string? FilingId { get; init; }
        }

        /// <summary>
        /// Nullable doubles, so a missing or null key stays null instead of reading as zero.
        /// </summary>
        public record CapitalStructureData
        {
            [JsonPropertyName("sharesOutstanding")]
            public double? SharesOutstanding { get; init; }

            [JsonPropertyName("marketCap")]
            public double? MarketCap { get; init; }
        }
    }
}

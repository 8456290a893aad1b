/*
 * Models the FollowedCompaniesReporting response as a list of reporting-calendar rows, one per
 * company event, each carrying display fields, a completion flag and a nested source filing.
 * System.Text.Json fills these records by matching each JsonPropertyName key; a key absent from
 * the payload leaves its property at the initializer's default, which for the string and object
 * properties is null despite their non-nullable types.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;


namespace Weldefen.Core.Api;

#nullable enable

public sealed record FollowedCompaniesReportingData : IOperationData
{
    public record ReportingCalendarRow
{
    [global::System.Text.Json.Serialization.JsonPropertyName("companyId")]
    public string CompanyId { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("logoUri")]
    public string LogoUri { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("eventType")]
    public string EventType { get; init; } = default!;

    /// <summary>
    /// Dates here and in PublishedAt stay raw strings; nothing in this record parses or checks
    /// their format, so callers convert them themselves.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("date")]
    public string Date { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("deepLink")]
    public string DeepLink { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("itemKey")]
    public string ItemKey { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("milestone")]
    public string Milestone { get; init; } = default!;

    /// <summary>
    /// A missing done key leaves this false, the same as an event not yet done.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("done")]
    public bool Done { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("source")]
    public ReportingCalendarRow.Filing Source { get; init; } = default!;

    public record Filing
    {
        [global::System.Text.Json.Serialization.JsonPropertyName("id")]
        public string Id { get; init; } = default!;

        [global::System.Text.Json.Serialization.JsonPropertyName("title")]
        public string Title { get; init; } = default!;

        [global::System.Text.Json.Serialization.JsonPropertyName("url")]
        public string Url { get; init; } = default!;

        [global::System.Text.Json.Serialization.JsonPropertyName("publishedAt")]
        public string PublishedAt { get; init; } = default!;
    }
}

    public static string OperationName => "FollowedCompaniesReporting";

    [global::System.Text.Json.Serialization.JsonPropertyName("followedCompaniesReporting")]
    public List<ReportingCalendarRow> FollowedCompaniesReporting { get; init; } = default!;
}

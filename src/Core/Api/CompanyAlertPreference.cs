/*
 * Holds one member's alert settings for a single company, keyed by CompanyId. Every optional
 * switch, threshold and note stays null when the JSON omits it, except AppEnabled, which reads as
 * false.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Init-only properties mean a changed setting is produced as a with-copy, and two instances
/// holding equal values compare equal.
/// </summary>
public record CompanyAlertPreference
{
    [JsonPropertyName("companyId")]
    public string? CompanyId { get; init; }

    [JsonPropertyName("announcements")]
    public string? Announcements { get; init; }

    [JsonPropertyName("calendarReminders")]
    public bool? CalendarReminders { get; init; }

    [JsonPropertyName("agmReminder")]
    public bool? AgmReminder { get; init; }

    [JsonPropertyName("capitalRaise")]
    public bool? CapitalRaise { get; init; }

    [JsonPropertyName("weeklyDigest")]
    public bool? WeeklyDigest { get; init; }

    /// <summary>Whether this company's alerts reach the member in the app.</summary>
    [JsonPropertyName("appEnabled")]
    public bool AppEnabled { get; init; }

    [JsonPropertyName("channel")]
    public string? Channel { get; init; }

    [JsonPropertyName("leadTime")]
    public int? LeadTime { get; init; }

    [JsonPropertyName("smartBundling")]
    public bool? SmartBundling { get; init; }

    /// <summary>
    /// PriceAbove and PriceBelow are independent optional thresholds, so either, both or neither
    /// may be set.
    /// </summary>
    [JsonPropertyName("priceAbove")]
    public double? PriceAbove { get; init; }

    [JsonPropertyName("priceBelow")]
    public double? PriceBelow { get; init; }

    [JsonPropertyName("watchNote")]
    public string? WatchNote { get; init; }
}

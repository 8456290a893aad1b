/*
 * Carries the current user's notification preferences as immutable records that System.Text.Json
 * maps to and from camelCase JSON by their JsonPropertyName attributes. NotificationSettings holds
 * the push-side flags and nests the email, filing-announcement and quiet-hours groups. Nothing
 * here checks or links the values, so any rule between them lies with the code that reads them.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Notification preferences of the current user.
/// </summary>
public record NotificationSettings
{
    /// <summary>
    /// Each bool reads as false when its key is missing from the JSON, so an absent key and an
    /// explicit off look the same.
    /// </summary>
    [JsonPropertyName("pushEnabled")]
    public bool PushEnabled { get; init; }

    [JsonPropertyName("companyReplies")]
    public bool CompanyReplies { get; init; }

    [JsonPropertyName("newAnnouncements")]
    public bool NewAnnouncements { get; init; }

    [JsonPropertyName("capitalRaise")]
    public bool CapitalRaise { get; init; }

    [JsonPropertyName("agmReminders")]
    public bool AgmReminders { get; init; }

    [JsonPropertyName("forumReplies")]
    public bool ForumReplies { get; init; }

    [JsonPropertyName("weeklyDigest")]
    public bool WeeklyDigest { get; init; }

    [JsonPropertyName("dailySummary")]
    public bool DailySummary { get; init; }

    [JsonPropertyName("calendarReminders")]
    public bool CalendarReminders { get; init; }

    /// <summary>
    /// The nested groups stay null when their key is missing, so readers must check for null before
    /// using them.
    /// </summary>
    [JsonPropertyName("email")]
    public NotificationEmailSettings? Email { get; init; }

    [JsonPropertyName("filingAnnouncements")]
    public FilingAnnouncementsSettings? FilingAnnouncements { get; init; }

    [JsonPropertyName("quietHours")]
    public QuietHours? QuietHours { get; init; }
}

/// <summary>
/// Which notifications also go out by email; the push side of each sits on NotificationSettings.
/// </summary>
public record NotificationEmailSettings
{
    /// <summary>
    /// Only six topics have an email switch here; weekly digest and daily summary exist on
    /// NotificationSettings alone.
    /// </summary>
    [JsonPropertyName("newAnnouncements")]
    public bool NewAnnouncements { get; init; }

    [JsonPropertyName("companyReplies")]
    public bool CompanyReplies { get; init; }

    [JsonPropertyName("capitalRaise")]
    public bool CapitalRaise { get; init; }

    [JsonPropertyName("agmReminders")]
    public bool AgmReminders { get; init; }

    [JsonPropertyName("calendarReminders")]
    public bool CalendarReminders { get; init; }

    [JsonPropertyName("forumReplies")]
    public bool ForumReplies { get; init; }
}

/// <summary>
/// Quiet hours configuration.
/// </summary>
public record QuietHours
{
    /// <summary>Whether quiet hours are active.</summary>
    [JsonPropertyName("enabled")]
    public bool Enabled { get; init; }

    /// <summary>Start time, e.g. "22:00".</summary>
    [JsonPropertyName("start")]
    public string? Start { get; init; }

    /// <summary>End time, e.g. "07:00".</summary>
    [JsonPropertyName("end")]
    public string? End { get; init; }

    /// <summary>Timezone name.</summary>
    [JsonPropertyName("timezone")]
    public string? Timezone { get; init; }

    /// <summary>
    /// Like the other flags this defaults to false when omitted, and the Start and End strings are
    /// kept as given, not parsed or validated here.
    /// </summary>
    [JsonPropertyName("overridePriceSensitive")]
    public bool OverridePriceSensitive { get; init; }
}

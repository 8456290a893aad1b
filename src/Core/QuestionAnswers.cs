using System.Globalization;

namespace Weldefen.Core;

/// <summary>
/// How an answer to a question is described: its status, its heading, its source and when it
/// was given.
/// </summary>
public static class QuestionAnswers
{
    private static readonly string[] Months =
        { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

    /// <c>null</c> when the server's own text won't parse, which every place below takes as
    /// "date unknown" rather than as an error.
    public static DateTime? Parse(string? raw)
    {
        // A date without an offset is taken as UTC before being shown in local time.
        return DateTimeOffset.TryParse(raw, CultureInfo.InvariantCulture,
                                       DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed.ToLocalTime().DateTime
            : null;
    }

    /// <summary>"today", "3 Jun", or "3 Jun 2024" when the year differs.</summary>
    public static string ShortDate(DateTime date, DateTime now)
    {
        // Compared by calendar day in whatever time the two dates carry, so both should be local.
        if (date.Date == now.Date)
        {
            return "today";
        }

        string month = Months[date.Month - 1];
        return date.Year == now.Year ? $"{date.Day} {month}" : $"{date.Day} {month} {date.Year}";
    }

    /// <summary>The time of day for today, otherwise the short date.</summary>
    public static string RowTime(DateTime date, DateTime now)
    {
        if (date.Date != now.Date)
        {
            return ShortDate(date, now);
        }

        // Midnight and noon show as 12: 0:05 gives "12:05am", 12:30 gives "12:30pm".
        int hour = date.Hour % 12 == 0 ? 12 : date.Hour % 12;
        return $"{hour}:{date.Minute:00}{(date.Hour < 12 ? "am" : "pm")}";
    }

    public static string Status(string? kind, DateTime? answeredAt, DateTime now)
    {
        // Without both a kind and an answer time the status stays "Waiting", even if one of them
        // is set.
        if (kind is null || answeredAt is not { } at)
        {
            return "Waiting";
        }

        string when = ShortDate(at, now);

        // Any kind other than "RECORD", null aside, reads as the company answering.
        return kind == "RECORD"
            ? when == "today" ? "Answered today" : "On the record · " + when
            : when == "today" ? "Company answered today" : "Company answered · " + when;
    }

    public static string Source(string documentTitle, int? page, DateTime? lodgedAt, DateTime now)
    {
        string where = page is { } p ? $" · p.{p}" : "";
        string lodged = lodgedAt is { } d ? " · lodged " + ShortDate(d, now) : "";
        return documentTitle + where + lodged;
    }

    public static string Heading(string? kind, string companyName) =>
        kind == "RECORD"
            ? "Answered in " + companyName + "'s own words"
            : companyName + " answered";

    /// <summary>"N investors follow this", with "you since 3 Jun" when the person follows it too.</summary>
    public static string FollowersLine(int followers, DateTime? followedAt, DateTime now)
    {
        string who = $"{followers} {(followers == 1 ? "investor" : "investors")}";
        // Without a follow date the line counts askers, not followers.
        return followedAt is { } d
            ? $"{who} {(followers == 1 ? "follows" : "follow")} this · you since " + ShortDate(d, now)
            : who + " asked this";
    }

    /// <param name="label">The filter's "A · B" caption, used only when the question wasn't
    /// typed out in someone's own words.</param>
    public static string Title(string? question, string label)
    {
        string? typed = question?.Trim();
        // The label's " · " separators become commas: "Dividends · Dates" gives "Topic: Dividends,
        // Dates".
        return !string.IsNullOrWhiteSpace(typed) ? typed : "Topic: " + string.Join(", ", label.Split(" · "));
    }
}

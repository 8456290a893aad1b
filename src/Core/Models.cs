using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldefen.Core.Api;

namespace Weldefen.Core;

/// <summary>
/// The dated things the app notices ahead of time - company events, and the
/// asset's own distribution milestones: <c>query FollowedCompaniesReporting</c>
/// (ADR-0052).
/// </summary>
public static class DatedItems
{
    /// <summary>The wider window the list pages work over.</summary>
    public const int WindowDays = 90;

    /// <summary>How far ahead the upcoming list reaches.</summary>
    public const int ComingUpDays = 14;

    /// <summary>How many upcoming items are shown before "all".</summary>
    public const int ComingUpShown = 3;

    /// <summary>
    /// What one calendar line says - one place so an item reads the same
    /// everywhere. An offer's phases carry a name (persisted values
    /// unchanged - ADR-0057); company events fall back to their kind label.
    /// </summary>
    public static string Label(string eventType, string milestone) => milestone switch
    {
        "ex-date" => "Ex-dividend",
        "record-date" => "Dividend record date",
        "payment-date" => "Dividend paid",
        "meeting" => (eventType ?? "").Trim().Equals("egm", StringComparison.OrdinalIgnoreCase)
            ? "General meeting" : "Annual general meeting",
        "proxy-deadline" => "Lodge proxy votes by",
        "offer-record" => $"{OfferName(eventType)} record date",
        "offer-open" => $"{OfferName(eventType)} opens",
        "offer-close" => $"{OfferName(eventType)} closes",
        "earnings" => "Earnings",
        _ => EventLabel(eventType),
    };

    /// <summary>Which offer a milestone belongs to.</summary>
    private static string OfferName(string eventType) =>
        (eventType ?? "").StartsWith("share-purchase-plan", StringComparison.Ordinal)
            ? "Share purchase plan" : "Entitlement offer";

    /// <summary>
    /// "agm" → "AGM", "half-year" → "Half-year results": kind chips read as English,
    /// not as the persisted kebab-case (ADR-0051).
    /// </summary>
    public static string EventLabel(string kind) =>
        (kind ?? "").Trim().ToLowerInvariant() switch
        {
            "agm" => "AGM",
            "results" => "Results",
            "earnings" => "Earnings",
            "dividend" => "Dividend",
            "ex-dividend" => "Ex-dividend",
            "interim" => "Interim results",
            "half-year" => "Half-year results",
            "full-year" => "Full-year results",
            "quarterly-update" => "Quarterly update",
            "meeting" => "Meeting",
            "" => "Event",
            var other => string.Join(' ', other.Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => char.ToUpperInvariant(w[0]) + w[1..])),
        };

    /// <summary>
    /// Dated items still ahead, soonest first, capped - what the card shows.
    /// </summary>
    public static List<DatedItem> ComingUp(IEnumerable<DatedItem> items, DateTimeOffset now) =>
        items.Select(i => (i, when: Formatters.Date(i.Date)))
            .Where(x => !x.i.Done && x.i.SourceId is not null &&
                        x.when is { } d && d >= now.AddDays(-1) &&
                        d <= now.AddDays(ComingUpDays))
            .OrderBy(x => x.when).Take(ComingUpShown)
            .Select(x => x.i).ToList();

    /// <summary>The dated things (<c>FollowedCompaniesReporting</c>).</summary>
    public static async System.Threading.Tasks.Task<List<DatedItem>> Load(
        GraphQLClient graphQL, System.Threading.CancellationToken ct)
    {
        // The query covers WindowDays (90) days. ComingUp then narrows this to its 14-day reach.
        var calendar = await graphQL.Query<FollowedCompaniesReportingData>(
            new { days = WindowDays }, ct);
        // A null response or a null list becomes an empty list, so callers never receive null.
        return (calendar?.FollowedCompaniesReporting ?? [])
            .Select(DatedItem.From).ToList();
    }

    /// <summary>Record a dated item's "Added" state (<c>setCalendarItemState</c>).</summary>
    public static System.Threading.Tasks.Task SetDone(
        GraphQLClient graphQL, string itemKey, bool done) =>
        graphQL.Mutate<SetCalendarItemStateData>(
            new { input = new { itemKey, done } });
}

/// <summary>
/// What a filing IS - the client's widget taxonomy. <c>filings.category</c>
/// is ASX's five-digit number (ADR-0021) - the API no longer names it
/// (ADR-0036), so the label is derived here.
/// </summary>
public static class FilingCategory
{
    /// <summary>Codes are five ASCII digits; ASX separates several with commas (ADR-0020).</summary>
    static IEnumerable<string> Codes(string raw) => (raw ?? "").Split(',')
        .Select(t => t.Trim()).Where(t => t.Length == 5 && t.All(char.IsDigit));

    /// <summary>
    /// The ASX document category name, from the shared core library.
    /// </summary>
    public static string Label(string raw)
    {
        // The label rule is owned by the shared core library. The raw category string is passed
        // through untouched, including comma-separated lists.
        return uniffi.investor_core.InvestorCoreMethods.CategoryLabel(raw);
    }

    /// <summary>
    /// Report vs notice, decided by the shared core library from the
    /// filing's title, type and category.
    /// </summary>
    public static bool IsReport(string title, string type, string category)
    {
        return uniffi.investor_core.InvestorCoreMethods.IsReportFiling(title, type, category);
    }

    /// <summary>
    /// A standing notice filer. Codes ground it: 02 (substantial holder - directors
    /// and change of director's interest live here), 06 (rights & options), 08
    /// (trading halt/suspension), 15 (employee option schemes); the title catches
    /// the descriptive ones filed under other codes.
    /// </summary>
    public static bool IsNotice(string title, string category)
    {
        // Only the first two digits of each five-digit code are compared. So "02001,03002" counts
        // as a notice through its first code.
        if (Codes(category).Any(c => c[..2] is "02" or "06" or "08" or "15")) return true;
        // Phrases are matched case-insensitively against a lowercased title, and as substrings, so
        // "Appendix 3B" matches "appendix 3".
        var t = title.ToLowerInvariant();
        return new[] { "notice", "appendix 3", "appendix 2a", "cleansing", "change of director" }
            .Any(t.Contains);
    }

    /// <summary>
    /// The category label the filing already carries.
    /// </summary>
    public static string LabelFor(Filing filing) => filing.CategoryLabel;
}

/// <summary>
/// The first close on or after a trading day, with its move against the
/// previous close in percent (null for the first bar).
/// </summary>
public sealed record CloseAfter(DateTimeOffset Date, double Close, double? Change)
{
    /// <summary>Looks up one trading day ("yyyy-MM-dd") among unsorted bars.</summary>
    public static CloseAfter Find(string tradingDay, IEnumerable<(DateTimeOffset Date, double Close)> bars) =>
        Sorted(bars).Find(tradingDay);

    /// <summary>The bars sorted once by time, for repeated lookups.</summary>
    public static Series Sorted(IEnumerable<(DateTimeOffset Date, double Close)> bars) =>
        new(bars.OrderBy(b => b.Date).ToList());

    /// <summary>Time-sorted bars with their UTC calendar days, searched by day.</summary>
    public sealed class Series
    {
        private (DateTimeOffset Date, double Close)[] points;
        private string[] days;

        /// <summary>
        /// points and days must be the same length, index-aligned, and sorted ascending by time.
        /// Find's binary search depends on that order and does not check it.
        /// </summary>
        public Series((DateTimeOffset Date, double Close)[] points, string[] days)
        {
            this.points = points;
            this.days = days;
        }

        /// <summary>
        /// The caller must pass points already sorted by time, as Sorted does. Each day label is
        /// derived here from the point at the same index.
        /// </summary>
        public Series(List<(DateTimeOffset Date, double Close)> points)
            : this(points.ToArray(), points.Select(p => Day(p.Date)).ToArray())
        {
        }

        /// <summary>
        /// Days come from the UTC calendar, so a bar's day does not change with the machine's time
        /// zone. The invariant culture keeps the digits ASCII for ordinal comparison.
        /// </summary>
        private static string Day(DateTimeOffset d) =>
            d.UtcDateTime.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The first bar on or after the day; null for a blank day, a day before
        /// the first bar or after the last one.
        /// </summary>
        public CloseAfter Find(string tradingDay)
        {
            if (string.IsNullOrEmpty(tradingDay)) return null;
            // A day earlier than the first bar has no previous close to place it against, so it
            // returns null rather than snapping forward to the first bar. The length check also
            // keeps days[0] from being read on an empty series.
            if (points.Length == 0 || string.CompareOrdinal(tradingDay, days[0]) < 0) return null;
            int lo = 0, hi = days.Length;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                // Lower-bound binary search. lo ends on the first day not before tradingDay, and
                // the days compare correctly as ordinal strings because they are zero-padded
                // yyyy-MM-dd. For days ["2024-05-01","2024-05-03"] and tradingDay "2024-05-02", lo
                // ends at 1, the 3 May bar.
                if (string.CompareOrdinal(days[mid], tradingDay) < 0) lo = mid + 1;
                else hi = mid;
            }
            // lo equal to the length means every bar falls before tradingDay, so nothing is on or
            // after it.
            if (lo == days.Length) return null;
            var close = points[lo].Close;
            // The move is measured against the bar just before the match, not against tradingDay.
            // Closes of 2.00 then 2.10 give (2.10 - 2.00) / 2.00 * 100 = 5. The first bar has no
            // predecessor and gets null.
            double? change = lo > 0
                ? (close - points[lo - 1].Close) / points[lo - 1].Close * 100
                : null;
            return new CloseAfter(points[lo].Date, close, change);
        }
    }
}

/// <summary>
/// The sharing surface (ADR-0037): every link the app hands out lives HERE
/// with an origin so nothing else invents a URL shape. Every id is
/// EscapeDataString'd.
/// </summary>
public static class ShareLinks
{
    /// <summary>The deep-link origin.</summary>
    const string Host = "https://links.example";

    /// <summary>A company's page on the web.</summary>
    public static Uri Company(string id) =>
        new($"{Host}/company/{Uri.EscapeDataString(id)}");

    /// <summary>
    /// An announcement's link: the shortened link when the library can make
    /// one (ADR-0062), else the announcement's own page by id and company id.
    /// </summary>
    public static Uri Announcement(string id, string companyId, string exchange,
                                   string ticker, string documentUrl) =>
        AnnouncementShortLink(exchange, ticker, documentUrl) ??
        new($"{Host}/announcement/{Uri.EscapeDataString(id)}?companyId={Uri.EscapeDataString(companyId)}");

    /// <summary>
    /// The shortened announcement link (ADR-0062) - the library owns the URL
    /// rule. Null when the library makes no link.
    /// </summary>
    public static Uri AnnouncementShortLink(string exchange, string ticker, string documentUrl)
    {
        var raw = uniffi.investor_core.InvestorCoreMethods.AnnouncementShortLink(exchange, ticker, documentUrl);
        // A null from the library means no short link. Announcement relies on that null to fall
        // back to the id-based page.
        return raw is null ? null : new Uri(raw);
    }
}

/// <summary>
/// Display formatting for Australian-market data. Pure functions - unit tested.
/// Numbers always use the en-AU culture regardless of the machine region, so
/// prices read as they do on the exchange; dates follow the machine region
/// instead (CA-06) - a dd/MM or MM/dd reading is the reader's own.
/// </summary>
public static class Formatters
{
    static readonly System.Globalization.CultureInfo Au =
        System.Globalization.CultureInfo.GetCultureInfo("en-AU");

    /// <summary>
    /// Parses an API timestamp: ISO date-time, a bare yyyy-MM-dd date, or
    /// epoch milliseconds; null for a blank or unparseable value.
    /// </summary>
    public static DateTimeOffset? Date(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return null;
        // A full ISO timestamp is tried first. Values without an offset are taken as UTC, so the
        // result never depends on the machine's zone.
        if (DateTimeOffset.TryParse(raw, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal |
            System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed))
            return parsed;
        // A bare date is UTC midnight, never the machine's local one - the same
        // rule IsDateOnly and Shown already assume.
        if (raw.Length >= 10 && DateTime.TryParseExact(raw[..10], "yyyy-MM-dd",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal |
            System.Globalization.DateTimeStyles.AssumeUniversal, out var day))
            return new DateTimeOffset(day, TimeSpan.Zero);
        // The epoch-millisecond form.
        if (long.TryParse(raw, out var millis))
            return DateTimeOffset.FromUnixTimeMilliseconds(millis);
        return null;
    }

    /// <summary>
    /// True when a timestamp is just a calendar date - no time of day. The API's
    /// date-only dialect parses to UTC midnight, which is exact whatever zone
    /// the machine is in, so this comparison holds anywhere.
    /// </summary>
    public static bool IsDateOnly(DateTimeOffset date)
    {
        // UTC midnight to the millisecond is how a date-only value is recognised. A real timestamp
        // that lands exactly on UTC midnight is treated as date-only too.
        var u = date.UtcDateTime;
        return u.Hour == 0 && u.Minute == 0 && u.Second == 0 && u.Millisecond == 0;
    }

    /// <summary>
    /// A date-only value is not a moment in time: UTC midnight, shifted into a
    /// western zone, is the previous calendar day. So dated values are read as
    /// their calendar day, and never through the machine's clock.
    /// </summary>
    static DateTime Shown(DateTimeOffset date) =>
        IsDateOnly(date) ? date.UtcDateTime : date.ToLocalTime().DateTime;

    // The date layouts follow the machine region (CA-06: dd/MM vs MM/dd is a
    // per-user choice both layouts must offer), not a hardcoded dd MMM yyyy.
    static readonly System.Globalization.CultureInfo Reader = ReaderCulture();
    /// <summary>
    /// The region's month-day pattern decides the layout. "MMMM d" starts with M and gives the
    /// month-first layouts; "d MMMM" gives day-first.
    /// </summary>
    static readonly bool MonthFirst = Reader.DateTimeFormat.MonthDayPattern.TrimStart().StartsWith('M');
    static readonly string DayMonth = MonthFirst ? "MMM d" : "d MMM";
    static readonly string DayMonthYear = MonthFirst ? "MMM d, yyyy" : "d MMM yyyy";

    /// <summary>
    /// The machine region's culture for date text, with English language: dates
    /// follow the reader's region, not the UI's translations (CA-06/CA-13).
    /// A culture name without a two-letter region, or a region without an
    /// English culture, falls back to en-AU.
    /// </summary>
    static System.Globalization.CultureInfo ReaderCulture()
    {
        var seg = System.Globalization.CultureInfo.CurrentCulture.Name.Split('-');
        // Only a final two-letter segment is read as a region. "en" alone, or a script or
        // three-letter tail, falls back to en-AU.
        if (seg.Length < 2 || seg[^1].Length != 2) return Au;
        try { return System.Globalization.CultureInfo.GetCultureInfo("en-" + seg[^1]); }
        catch (System.Globalization.CultureNotFoundException) { return Au; }
    }

    /// <summary>A bare date in the reader's layout, for the issue stamp.</summary>
    public static string ShortDate(DateTimeOffset date, DateTimeOffset? now = default) =>
        Shown(date).ToString(
            Shown(date).Year != (now ?? DateTimeOffset.Now).Year ? DayMonthYear : DayMonth, Reader);

    /// <summary>
    /// Date plus time for the analysis page's Lodged fact (§02.1): the full
    /// date followed by the clock ("20 May 2026 · 09:34"). A date-only
    /// timestamp shows the date alone - no fake midnight.
    /// </summary>
    public static string Lodged(DateTimeOffset date) =>
        IsDateOnly(date) ? FullDate(date) : $"{FullDate(date)} · {Clock(date)}";

    /// <summary>A full date in the reader's layout. A bare date is shown as-is.</summary>
    public static string FullDate(DateTimeOffset date) =>
        Shown(date).ToString(DayMonthYear, Reader);

    /// <summary>Stock master-detail row subtitle: "Jun 2026" - the month and
    /// year only, per §02.3 (the day goes in an explicit Date line).</summary>
    public static string MonthYear(DateTimeOffset date) =>
        Shown(date).ToString("MMM yyyy", Reader);

    /// <summary>§07 home daily-token heading: "Sunday 17 May" in the reader's
    /// layout, for today unless a moment is given.</summary>
    public static string TodayHeading(DateTimeOffset? now = default)
    {
        // The heading is formatted in the moment's own offset, not converted to local time.
        var d = now ?? DateTimeOffset.Now;
        return d.ToString(MonthFirst ? "dddd, MMMM d" : "dddd d MMMM", Reader);
    }

    /// <summary>The heading of a day's group in a feed or thread: "Today", "Yesterday", else the
    /// date; a null day, whose timestamp couldn't be read, falls under "Earlier".</summary>
    public static string DayHeading(DateTime? day, DateTime today) => day switch
    {
        null => "Earlier",
        { } d when d == today => "Today",
        { } d when d == today.AddDays(-1) => "Yesterday",
        { } d => d.ToString("dddd d MMMM", Au),
    };

    /// <summary>Local clock for a timestamp's wall-clock time: "9:34am" where the
    /// reader's region uses a 12-hour clock, else "09:34".</summary>
    public static string Clock(DateTimeOffset date)
    {
        // 12h when the reader's region uses it, lowercased ("9:40am").
        var local = date.ToLocalTime();
        // A 't' in the region's short time pattern means it uses AM/PM. The result is lowercased,
        // so "9:34 AM"-style text becomes "9:34am".
        return local.ToString(Reader.DateTimeFormat.ShortTimePattern.Contains('t') ? "h:mmtt" : "HH:mm", Reader)
            .ToLowerInvariant();
    }

    /// <summary>Short recency for feed rows: "Just now" / "12m ago" / "2h ago", then
    /// "Yesterday", then a weekday within the week, then the ShortDate stamp. A
    /// calendar date is never minutes old, so a date-only value skips straight to
    /// the stamp rather than reporting a midnight it did not ask for.</summary>
    public static string Recency(DateTimeOffset date, DateTimeOffset? now = default)
    {
        var reference = now ?? DateTimeOffset.Now;
        // A date-only value goes straight to the stamp. This skips the hour arithmetic, which
        // would otherwise count from UTC midnight.
        if (IsDateOnly(date)) return ShortDate(date, reference);
        var s = (reference - date).TotalSeconds;
        if (s < 60) return "Just now";
        if (s < 3600) return $"{(int)(s / 60)}m ago";
        // The hour count is used only while the local calendar day is still today. Two hours ago
        // across local midnight reads "Yesterday" instead.
        var day = date.ToLocalTime().Date;
        if (day == reference.ToLocalTime().Date) return $"{(int)(s / 3600)}h ago";
        // Compares local calendar days, so 23:50 last night read at 00:10 today is "Yesterday",
        // not an hour count.
        if (day == reference.ToLocalTime().Date.AddDays(-1)) return "Yesterday";
        // The weekday name is used only under six days. At seven days a weekday would name a day
        // that could equally be today's.
        if (s < 6 * 86400) return date.ToLocalTime().ToString("ddd", Reader);
        return ShortDate(date, reference);
    }

    /// <summary>A dollar price: 3 dp under a dollar, else 2 dp.</summary>
    public static string Price(double? value, string currency = "A$")
    {
        if (value is not double v) return "-";
        // Under one dollar gets three decimals. 0.045 shows as "A$0.045" and 12.5 as "A$12.50".
        // Negative values also take the three-decimal branch.
        return currency + v.ToString(v < 1 ? "N3" : "N2", Au);
    }

    /// <summary>
    /// Same rule as Price without the currency mark: 0.045 gives "0.045", 1234.5 gives "1,234.50".
    /// </summary>
    public static string PlainPrice(double? value)
    {
        if (value is not double v) return "-";
        return v.ToString(v < 1 ? "N3" : "N2", Au);
    }

    /// <summary>
    /// The sign mark: '+' for gains, '−' (U+2212) for losses, nothing for
    /// zero - negative zero included, so a flat value never reads "−0".
    /// </summary>
    static string Sign(double v) => v > 0 ? "+" : v < 0 ? "−" : "";

    /// <summary>+1.23% with a crisp sign (before the unit).</summary>
    public static string Percent(double value, int digits = 2) =>
        Sign(Math.Round(value, digits, MidpointRounding.AwayFromZero)) + Math.Abs(value).ToString($"N{digits}", Au) + "%";

    /// <summary>+0.18 / −1,743.00 - a signed CHANGE (never negative zero).</summary>
    public static string Signed(double value, int digits = 2) =>
        Sign(Math.Round(value, digits, MidpointRounding.AwayFromZero)) + Math.Abs(value).ToString($"N{digits}", Au);

    /// <summary>An index level to one decimal place.</summary>
    public static string Level(double value) => value.ToString("N1", Au);

    /// <summary>A large number shortened: 1.2T, 3.4B, 5.67M, 8.9K, else whole.</summary>
    public static string Compact(double? value)
    {
        if (value is not double v) return "-";
        var a = Math.Abs(v);
        // Thresholds run largest first, so each value takes one suffix. 1.5e9 gives "1.5B",
        // 2345678 gives "2.35M", 999 gives "999".
        if (a >= 1e12) return (v / 1e12).ToString("N1", Au) + "T";
        if (a >= 1e9) return (v / 1e9).ToString("N1", Au) + "B";
        if (a >= 1e6) return (v / 1e6).ToString("N2", Au) + "M";
        // The sign is kept from v while magnitude picks the unit: -8900 gives "-8.9K".
        if (a >= 1000) return (v / 1000).ToString("N1", Au) + "K";
        return v.ToString("N0", Au);
    }

    /// <summary>
    /// SR-reading string for a price/percent move in the design language ("up 1.24
    /// percent" / "down 0.86 percent") - states the meaning, never relies on the
    /// color, and states "unchanged" for a zero move.
    /// </summary>
    public static string SpokenChange(double percent) =>
        percent == 0
            ? "unchanged"
            : (percent > 0 ? "up " : "down ") +
              Math.Abs(percent).ToString("N2", Au) + " percent";

    /// <summary>"15 min delayed" from the delay the feed reports, else "Close DATE"
    /// (a missing delay means the day's close).</summary>
    public static string DelayLabel(int? seconds, string asOf = null)
    {
        // Integer division floors the delay: 900 seconds gives "15 min delayed" and 90 gives "1
        // min delayed". Zero, a negative value or null falls through to the close date.
        if (seconds is > 0)
            return $"{seconds / 60} min delayed";
        // An as-of value that is missing or unparseable gives just "Delayed".
        return Date(asOf) is { } d ? "Close " + ShortDate(d) : "Delayed";
    }

    /// <summary>"NASDAQ: AMD" when the exchange is known, else the ticker alone.</summary>
    public static string Listing(string exchange, string ticker) =>
        exchange is null ? ticker : exchange + ": " + ticker;

    /// <summary>A company logo URL, only when it is https on the trusted logo store.</summary>
    public static Uri TrustedLogo(string raw) =>
        Uri.TryCreate(raw, UriKind.Absolute, out var uri) && uri.Scheme == "https" &&
        uri.Host.Equals("logos.example", StringComparison.OrdinalIgnoreCase)
            ? uri : null;

    /// <summary>The initials a company without a logo shows: the first letters of
    /// its first two words, one letter for a one-word name, "?" for none.</summary>
    public static string Monogram(string name)
    {
        // Only words starting with a letter or digit count. Leading symbols such as "&" are
        // skipped, and the first letter of each of the first two remaining words is used: "bhp
        // group" gives "BG".
        var parts = (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(w => char.IsLetterOrDigit(w[0])).ToList();
        return parts.Count switch
        {
            0 => "?",
            1 => parts[0][..1].ToUpperInvariant(),
            _ => (parts[0][..1] + parts[1][..1]).ToUpperInvariant(),
        };
    }
}

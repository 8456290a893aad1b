/*
 * Checks the display formatters with fixed inputs, passing in a reference time where one matters,
 * so each expected string is a worked example.
 */
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

/// <summary>Models.cs: how market figures, dates, filings and links read.</summary>
public class FormattersTests
{
    [Theory]
    [InlineData("2025-06-10T09:30:00+10:00", "2025-06-09T23:30:00Z")]
    [InlineData("2025-06-10", "2025-06-10T00:00:00Z")]
    [InlineData("1749513600000", "2025-06-10T00:00:00Z")]
    public void Api_timestamps_read_in_all_three_forms(string raw, string utc) =>
        Assert.Equal(DateTimeOffset.Parse(utc), Formatters.Date(raw));

    [Fact]
    public void Figures_read_as_on_the_exchange()
    {
        // Prices under one keep three decimals, larger ones group thousands with two decimals, and
        // null is a dash. Falls use the Unicode minus, and negative zero prints with no sign.
        Assert.Equal(("A$0.045", "A$1,234.50", "-"), (Formatters.Price(0.045), Formatters.Price(1234.5), Formatters.Price(null)));
        Assert.Equal(("+1.24%", "−0.86%", "0.00%"), (Formatters.Percent(1.237), Formatters.Percent(-0.86), Formatters.Percent(-0.0)));
        // Compact uses capital K, M and B with at most two decimals and an ASCII hyphen for
        // negatives, unlike the lowercase k of Mentions.Reach.
        Assert.Equal(("1.5B", "2.35M", "-8.9K", "999"), (Formatters.Compact(1.5e9), Formatters.Compact(2_345_678), Formatters.Compact(-8900), Formatters.Compact(999)));
        Assert.Equal(("unchanged", "down 0.86 percent"), (Formatters.SpokenChange(0), Formatters.SpokenChange(-0.86)));
        // The delay is given in seconds, so 900 gives 15 minutes, and zero falls back to a bare
        // label.
        Assert.Equal(("15 min delayed", "Delayed"), (Formatters.DelayLabel(900), Formatters.DelayLabel(0)));
        // Monogram skips a word that starts without a letter and takes up to two initials in upper
        // case, and a blank name gives a question mark. A plain http logo URL is rejected.
        Assert.Equal(("BG", "A", "?"), (Formatters.Monogram("& bhp group"), Formatters.Monogram("acme"), Formatters.Monogram(" ")));
        Assert.Null(Formatters.TrustedLogo("http://logos.example/a.png"));
        var at = DateTimeOffset.UtcNow.AddHours(-1);
        // 59 seconds still reads Just now, and 12.5 minutes shows as 12m.
        Assert.Equal(("Just now", "12m ago"), (Formatters.Recency(at, at.AddSeconds(59)), Formatters.Recency(at, at.AddMinutes(12.5))));
    }

    [Fact]
    public void Days_are_named_near_today_and_dated_further_back()
    {
        var today = new DateTime(2026, 3, 4);
        // Two days back gives the weekday, day and full month, and a null day reads Earlier.
        Assert.Equal(("Today", "Yesterday"), (Formatters.DayHeading(today, today), Formatters.DayHeading(today.AddDays(-1), today)));
        Assert.Equal(("Monday 2 March", "Earlier"), (Formatters.DayHeading(today.AddDays(-2), today), Formatters.DayHeading(null, today)));
    }

    [Fact]
    public void The_close_on_or_after_a_day_carries_its_move_from_the_close_before()
    {
        // The bars are listed newest first, and the day asked for falls between them. So the later
        // close, 2.10, is picked, and its change from 2.00 is (2.10 − 2.00) / 2.00 × 100 = 5,
        // rounded to six places to drop floating-point noise.
        var bars = new[] { (DateTimeOffset.Parse("2024-05-03T06:00Z"), 2.10), (DateTimeOffset.Parse("2024-05-01T06:00Z"), 2.00) };
        var close = CloseAfter.Find("2024-05-02", bars);
        Assert.Equal((2.10, 5.0), (close.Close, Math.Round(close.Change!.Value, 6)));
        // The earliest bar has no close before it, so its change is null. Days before the earliest
        // bar or after the latest give no close at all.
        Assert.Null(CloseAfter.Find("2024-05-01", bars).Change);
        Assert.Null(CloseAfter.Find("2024-04-30", bars));
        Assert.Null(CloseAfter.Find("2024-05-04", bars));
    }

    [Theory]
    [InlineData("Quarterly activities report", "03001,02002", true)]
    [InlineData("Application for quotation - Appendix 2A", "03001", true)]
    [InlineData("Half-year report", "03001, 2002", false)]
    public void A_notice_is_known_by_its_code_group_or_its_title(string title, string category, bool notice) =>
        Assert.Equal(notice, FilingCategory.IsNotice(title, category));

    [Fact]
    public void Shared_links_escape_ids_and_fall_back_to_the_announcement_page()
    {
        // Ids are percent-escaped. With no ticker, the announcement link falls back to the id with
        // the company as a query. With exchange and ticker it uses both in lower case, plus the
        // PDF's file name without its extension.
        Assert.Equal("https://links.example/company/a%2Fb", ShareLinks.Company("a/b").AbsoluteUri);
        Assert.Equal("https://links.example/announcement/f%201?companyId=c1", ShareLinks.Announcement("f 1", "c1", "ASX", "", "https://x/a.pdf").AbsoluteUri);
        Assert.Equal("https://links.example/asx/bhp/064dlc6bfm", ShareLinks.Announcement("f1", "c1", "ASX", "BHP", "https://x/pdf/064dlc6bfm.pdf").AbsoluteUri);
    }
}

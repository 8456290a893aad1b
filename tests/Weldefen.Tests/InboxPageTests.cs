/*
 * Checks two InboxPage helpers: how a message list groups into bubble runs, and how a reply time
 * in minutes becomes a phrase.
 */
using Weldefen.Controls;
using Weldefen.Pages;
using Xunit;

namespace Weldefen.Tests;

public class InboxPageTests
{
    [Fact]
    public void A_run_is_one_side_on_one_day()
    {
        var monday = new DateTime(2026, 3, 2);
        // Own messages are true and the other side's are false. The two next-day messages are on
        // the same side as the one before them, yet they start a new run, so the day also splits
        // runs.
        var runs = InboxPage.Runs([
            (true, monday), (true, monday), (true, monday),
            (false, monday),
            (false, monday.AddDays(1)), (false, monday.AddDays(1)),
        ]);
        Assert.Equal([BubbleRun.First, BubbleRun.Middle, BubbleRun.Last, BubbleRun.Only, BubbleRun.First, BubbleRun.Last], runs);
    }

    /// <summary>
    /// Minutes round up to the next unit: 150 becomes 3 hours, 1440 stays 24 hours, 1441 becomes 2
    /// days, and no time gives no phrase.
    /// </summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData(45, "Usually replies within an hour")]
    [InlineData(150, "Usually replies within 3 hours")]
    [InlineData(1440, "Usually replies within 24 hours")]
    [InlineData(1441, "Usually replies within 2 days")]
    public void Reply_time_rounds_up(int? minutes, string? expected) =>
        Assert.Equal(expected, InboxPage.ReplyTime(minutes));
}

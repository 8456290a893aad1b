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
        var runs = InboxPage.Runs([
            (true, monday), (true, monday), (true, monday),
            (false, monday),
            (false, monday.AddDays(1)), (false, monday.AddDays(1)),
        ]);
        Assert.Equal([BubbleRun.First, BubbleRun.Middle, BubbleRun.Last, BubbleRun.Only, BubbleRun.First, BubbleRun.Last], runs);
    }

    [Fact]
    public void Days_are_named_near_today_and_dated_further_back()
    {
        var today = new DateTime(2026, 3, 4);
        Assert.Equal("Today", InboxPage.DayLabel(today, today));
        Assert.Equal("Yesterday", InboxPage.DayLabel(today.AddDays(-1), today));
        Assert.Equal("Monday 2 March", InboxPage.DayLabel(today.AddDays(-2), today));
        Assert.Equal("Earlier", InboxPage.DayLabel(null, today));
    }

    [Theory]
    [InlineData(null, null)]
    [InlineData(45, "Usually replies within an hour")]
    [InlineData(150, "Usually replies within 3 hours")]
    [InlineData(1440, "Usually replies within 24 hours")]
    [InlineData(1441, "Usually replies within 2 days")]
    public void Reply_time_rounds_up(int? minutes, string? expected) =>
        Assert.Equal(expected, InboxPage.ReplyTime(minutes));
}

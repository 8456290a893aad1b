/*
 * Checks the analytics queue end to end through a fake sender that records every batch. Nothing
 * leaves before consent, batches are capped and triggered by queue size, and a refused send turns
 * analytics off. Launch timing and session starts are derived from the injected clock and
 * last-active time.
 */
using Weldefen.Core;
using Xunit;
using static Weldefen.Core.AppAnalytics;

namespace Weldefen.Tests;

public class AppAnalyticsTests
{
    static readonly DateTimeOffset T0 = new(2025, 6, 10, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Each send calls answer afresh, so a test whose lambda reads a local variable can change the
    /// result between sends. The clock is frozen two seconds after launchTime.
    /// </summary>
    static (AppAnalytics Analytics, List<IReadOnlyList<Event>> Sent) Make(Func<SendResult> answer, DateTimeOffset? lastActive = null)
    {
        var sent = new List<IReadOnlyList<Event>>();
        var analytics = new AppAnalytics(Store.InMemory("install", lastActive), launchTime: T0, now: () => T0.AddSeconds(2),
            send: batch => { sent.Add(batch); return Task.FromResult(answer()); });
        return (analytics, sent);
    }

    [Fact]
    public void Events_wait_for_consent_then_go_in_batches_of_fifty_and_at_twenty_queued()
    {
        var (analytics, sent) = Make(() => SendResult.Sent);
        for (int i = 0; i < 60; i++) analytics.Screen("s" + i);
        Assert.Empty(sent);

        // Enabling drains the 60 queued events. One batch of 50 goes at once, and the remaining 10
        // wait because 10 is under the twenty-event trigger.
        analytics.SetEnabled(true);
        Assert.Equal(50, sent.Single().Count);
        Assert.Equal(10, analytics.Queue.Count);

        // Ten more bring the queue to 20, which sends all 20 in one batch and empties it.
        for (int i = 0; i < 10; i++) analytics.Screen("t" + i);
        Assert.Equal(20, sent[1].Count);
        Assert.Empty(analytics.Queue);
    }

    [Fact]
    public async Task A_refusal_switches_analytics_off_for_the_process_and_a_failure_keeps_the_batch()
    {
        var answer = SendResult.Failed;
        var (analytics, sent) = Make(() => answer);
        analytics.Screen("discover");
        // This first send fails, so the event stays queued and sent holds one attempt.
        analytics.SetEnabled(true);
        Assert.Equal("discover", analytics.Queue.Single().Screen);

        answer = SendResult.Refused;
        await analytics.Flush();
        Assert.True(analytics.IsOff);
        analytics.Screen("following");
        // After a refusal, re-enabling does not bring analytics back: the new screen is not queued
        // and no third send happens.
        analytics.SetEnabled(true);
        Assert.Empty(analytics.Queue);
        Assert.Equal(2, sent.Count);
    }

    [Fact]
    public void Launch_is_timed_from_process_start_to_the_first_screens_content_and_sessions_start_after_the_gap()
    {
        // Last activity 31 minutes before launch starts a session on Touch, while the final
        // assertion shows that a gap of exactly 30 minutes does not.
        var (analytics, _) = Make(() => SendResult.Sent, lastActive: T0.AddMinutes(-31));
        analytics.Touch();
        analytics.Screen("discover");
        // A second ContentShown for the same screen adds no second APP_LAUNCH. Consent is never
        // given here, so all three events stay in Queue where they can be inspected.
        analytics.ContentShown("discover");
        analytics.ContentShown("discover");
        Assert.Equal(["SESSION_START", "SCREEN_VIEW", "APP_LAUNCH"], analytics.Queue.Select(e => e.Name));
        // DurationMs is 2000 because the frozen clock reads launchTime plus two seconds.
        Assert.Equal(2000, analytics.Queue[2].DurationMs);
        Assert.False(StartsSession(T0.AddMinutes(-30), T0));
    }
}

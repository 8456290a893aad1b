/*
 * Builds the company's AGM tab. It returns a scrolling host that shows a skeleton at once. It then
 * fills the host asynchronously from two GraphQL queries keyed by the company id: one for the
 * meeting session, and one for the next and last meeting details. The session card comes first,
 * then the meeting cards built by AgmCard, or an empty-state message when there is nothing to
 * show. A load failure becomes an error banner with a retry.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages.Company;

/// <summary>The AGM tab: widget data plus, for members, the live meeting entry point.</summary>
public static class AgmTab
{
    public static UIElement Build(CompanyTabContext c)
    {
        var host = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, Content = Ui.Skeleton() };
        // Started without awaiting so Build returns immediately; Load writes into host when the
        // queries finish.
        _ = Load();
        return TabKit.Scroll(host);

        async Task Load()
        {
            try
            {
                // Started before the session query so both requests are in flight together; the
                // widget result is awaited only after the session attempt.
                var widgetTask = c.Services.GraphQL.Query<CompanyAgmData>(new { id = c.Model.Id }, c.Life);
                AgmSessionData.AgmSessionItem? session = null;
                // Any failure of the session query, including cancellation, leaves session null
                // while the widget data still loads.
                try
                {
                    session = (await c.Services.GraphQL.Query<AgmSessionData>(new { id = c.Model.Id }, c.Life))?.AgmSession;
                }
                catch (Exception) { /* session lookup is best-effort alongside the widget */ }

                var data = (await widgetTask)?.CompanyAgm;
                var rows = new StackPanel { Spacing = 18 };

                if (session != null)
                {
                    // Only a status of exactly "live" shows the pill. "ended" labels the button
                    // Open meeting, and any other status reads Join AGM; all of them open the same
                    // meeting window.
                    var live = session.Status == "live"
                        ? Ui.Pill("LIVE", Ui.Down, new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White))
                        : null;
                    var joinLabel = session.Status == "ended" ? "Open meeting" : "Join AGM";
                    var open = Ui.Button(joinLabel, () => SecondaryWindows.AgmWindow.Open(c.Model.Id), accent: true);
                    rows.Children.Add(Ui.Card(Ui.Row("*,Auto", 14,
                        Ui.V(4, Ui.H(6, live, Ui.SerifTitle(session.Title, 18)),
                            Ui.Body(SecondaryWindows.AgmWindow.StatusLine(session.Status, session.StartsAt), Ui.TextSecondary)),
                        open), 16));
                }

                if (data?.Upcoming is { } up) rows.Children.Add(AgmCard("Next meeting", up));
                if (data?.MostRecentPast is { } past) rows.Children.Add(AgmCard("Last meeting", past));

                // Empty when there was no session and neither event, including when the widget
                // query returned null.
                if (rows.Children.Count == 0)
                    rows.Children.Add(Ui.Empty("\uE716", "No AGM scheduled",
                        $"When {c.Model.Name} lodges its notice of meeting, the date and documents appear here."));

                host.Content = rows;
            }
            catch (Exception ex) when (!c.Life.IsCancellationRequested)
            {
                // The filter skips this handler once Life is cancelled, so a page that is gone
                // gets no banner. Retry reruns both queries and replaces the banner when they
                // succeed.
                host.Content = Ui.Banner("Couldn't load the AGM.", ErrorText.UserMessage(ex),
                    InfoBarSeverity.Error, () => _ = Load());
            }
        }
    }

    /// <summary>
    /// e and its details may be null, leaving only the heading and title. Each optional line or
    /// link is added only when present, and every link must pass WebUrl.
    /// </summary>
    internal static UIElement AgmCard(string heading, AgmEvent e)
    {
        var d = e?.AgmDetails;
        var stack = Ui.V(8, Ui.SerifTitle(e?.Title, 17));
        if (Formatters.Date(e?.DueDate) is { } when)
            stack.Children.Add(Ui.Figure(Formatters.Lodged(when), 12, Ui.TextSecondary));
        if (!string.IsNullOrEmpty(d?.InPersonAddress))
            stack.Children.Add(Ui.H(6, Ui.Icon("\uE707", 14), Ui.Body(d!.InPersonAddress!)));

        var links = Ui.H(14);
        if (TabKit.WebUrl(d?.NoticeOfMeetingUrl) is { } noticeUrl) links.Children.Add(TabKit.External("Notice of meeting", noticeUrl));
        if (TabKit.WebUrl(d?.JoiningLink) is { } joiningUrl) links.Children.Add(TabKit.External("Joining link", joiningUrl));
        if (TabKit.WebUrl(d?.RecordingUrl) is { } recordingUrl) links.Children.Add(TabKit.External("Recording", recordingUrl));
        if (links.Children.Count > 0) stack.Children.Add(links);

        foreach (var extra in d?.SupportingLinks ?? [])
            if (TabKit.WebUrl(extra?.Url) is { } extraUrl) stack.Children.Add(TabKit.External(extra?.Label ?? extraUrl.Host, extraUrl));

        return Ui.V(8, Ui.SectionHeader(heading), Ui.Card(stack, 16));
    }
}

using System;
using System.Linq;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Ui = Weldefen.Controls.Ui;

namespace Weldefen.Pages.Company;

/// <summary>
/// The company's front door: answers first (if there are any), then the price + lodgement
/// chart, the watch note for followers, and the 5 newest announcements.
/// </summary>
public static class OverviewTab
{
    public static UIElement Build(CompanyTabContext c)
    {
        var m = c.Model;
        var col = new StackPanel { Spacing = 20 };

        // The "So what?" card - only renders when the company has current answers.
        col.Children.Add(CompanyAnswersCard.Build(c.Services, m.Id, m.Name));

        col.Children.Add(ChartBox(c));

        // Only a signed-in member who follows this company gets the watch note; guests and
        // non-followers never see it.
        if (c.Services.Session.IsMember && c.Services.Session.IsFollowing(m.Id))
            col.Children.Add(WatchNoteCard.Build(c.Services, m.Id, m.Name));

        // Shown only to guests with no account, not while a session is in any other phase, so the
        // prompt doesn't flash for a member.
        if (!c.Services.Session.IsMember && c.Services.Session.Phase == SessionPhase.Guest)
            col.Children.Add(new InfoBar
            {
                Severity = InfoBarSeverity.Informational,
                IsOpen = true,
                IsClosable = false,
                Message = "Following, price alerts and messaging the IR team need an account. Browsing filings and prices doesn't.",
                ActionButton = Ui.Button("Sign in", () => c.Member(() => { })),
            });

        // The five newest announcements; the full list is one tab over.
        var recent = Ui.V(6, Ui.SectionHeader("Recent announcements"));
        // A load error wins over the list even if older filings are cached, so stale rows never
        // pass for fresh.
        if (m.FilingsError is { } err) recent.Children.Add(Ui.Banner("Couldn't load new announcements.", err,
            InfoBarSeverity.Error, () => c.Nav.Refresh()));
        else if (m.Filings.Count == 0) recent.Children.Add(Ui.Body("No announcements lodged yet.", Ui.TextSecondary));
        else recent.Children.Add(TabKit.List(m.Filings.Take(5).Select(f => TabKit.FilingRow(f, c.OpenFiling))));
        col.Children.Add(recent);

        // A null hero and an empty summary both leave the About section out.
        var summary = m.Hero?.Summary;
        if (!string.IsNullOrEmpty(summary))
            col.Children.Add(Ui.V(6, Ui.SectionHeader("About"), Ui.Body(summary)));

        return TabKit.Scroll(col);
    }

    /// <summary>
    /// The price chart with its range switch and lodgement legend. The range switch sits beside
    /// the title rather than under the chart: the chart and the legend are one composite (the
    /// legend is the chart's grammar), and a control under a figure reads as being of the figure.
    /// Range switching dims the chart while the history loads, then swaps the content under a
    /// content transition - per-tab state.
    /// </summary>
    private static UIElement ChartBox(CompanyTabContext c)
    {
        var m = c.Model;
        // The fixed 260 matches the skeleton, chart and error box heights, so swapping between
        // them never shifts the layout.
        var host = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, Height = 260 };
        // Zero offsets make each swap a fade in place rather than a slide.
        host.ContentTransitions = new TransitionCollection { new ContentThemeTransition { HorizontalOffset = 0, VerticalOffset = 0 } };

        var ranges = new SelectorBar();
        for (var i = 0; i < CompanyModel.Ranges.Length; i++)
        {
            var item = Ui.Selector(CompanyModel.Ranges[i].Label, i);
            AutomationProperties.SetName(item, CompanyModel.Ranges[i].Word);
            ranges.Items.Add(item);
            // Preselects the model's stored range so the bar matches the chart the page was opened
            // with.
            if (i == m.Range) ranges.SelectedItem = item;
        }

        void Render()
        {
            if (!m.HistoryLoaded) { host.Content = Ui.Skeleton(height: 260); return; }
            if (m.HistoryError is { } err)
            {
                var message = Ui.Body(err, Ui.TextSecondary);
                message.HorizontalAlignment = HorizontalAlignment.Center;
                message.VerticalAlignment = VerticalAlignment.Center;
                host.Content = new Border
                {
                    Background = Ui.Brush("SkeletonBrush"),
                    CornerRadius = new CornerRadius(8),
                    Child = message,
                };
                return;
            }
            var inRange = m.FilingsInRange;
            var chart = new LodgementChart(m.History, inRange,
                f => c.OpenFiling(f.Id), f => c.AskAboutFiling(f.Id), height: 260);
            // The empty-range note only shows once filings have loaded; before that, zero filings
            // in range means "not known yet", not "none".
            host.Content = m.FilingsLoaded && inRange.Count == 0
                ? new Grid
                {
                    Children =
                    {
                        chart,
                        new TextBlock { Text = "No announcements in this range", FontSize = 12, Foreground = Ui.TextSecondary, Margin = new Thickness(6) },
                    },
                }
                : chart;
        }

        ranges.SelectionChanged += async (_, _) =>
        {
            // Ignores a deselect (no Tag) and a re-pick of the current range, which would refetch
            // for nothing.
            if (ranges.SelectedItem?.Tag is not int r || r == m.Range) return;
            m.Range = r;
            // Keeps the old chart visible but dimmed while loading, instead of flashing the
            // skeleton.
            host.Opacity = 0.55;
            await m.LoadHistory();
            // A later pick may have changed the range mid-load, or the tab may have closed; only
            // the latest request may render. Opacity is left at 0.55 here because the newer
            // request restores it.
            if (c.Life.IsCancellationRequested || m.Range != r) return;
            host.Opacity = 1;
            Render();
        };

        Render();

        // Legend: the substance of the dots, and how a click behaves.
        var legend = Ui.H(16,
            Ui.H(6, new Ellipse { Width = 8, Height = 8, Fill = Ui.Brush("PriceSensitiveBrush") }, Ui.Caption("Price sensitive")),
            Ui.H(6, new Ellipse { Width = 8, Height = 8, Stroke = Ui.TextSecondary, StrokeThickness = 1.25 }, Ui.Caption("Other announcement")),
            Ui.Caption("Hover a dot to preview the announcement; click to open it."));
        // Lines up the dot-and-label pairs with the plain hint caption beside them.
        foreach (var s in legend.Children.OfType<StackPanel>()) s.VerticalAlignment = VerticalAlignment.Center;

        return Ui.V(10,
            Ui.Row("Auto,*", 12, Ui.SectionHeader("Price and announcements"), ranges),
            host,
            legend);
    }
}

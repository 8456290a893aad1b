/*
 * Builds a company's market data tab, whose tiles and history slots start as skeletons until a
 * load that begins when the tab is built fills them. Non-members see a locked notice in both slots
 * instead. The load fetches the tiles, then a year of prices kept in a shared list. The Daily,
 * Weekly and Monthly selector redraws the history table from that list without querying again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Controls;
using Weldefen.Dialogs;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.Text;

namespace Weldefen.Pages.Company;

public static class MarketDataTab
{
    public static UIElement Build(CompanyTabContext c)
    {
        // RenderHistory reads the selected item's Tag as the mode and falls back to Daily, and the
        // first item is selected so Daily shows by default.
        var stack = new StackPanel { Spacing = 20 }; var tiles = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, Content = Ui.Skeleton(double.NaN, 140) }; var range = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch }; var history = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, Content = Ui.Skeleton(double.NaN, 200) }; var step = new SelectorBar(); foreach (var s in new[] { "Daily","Weekly","Monthly" }) step.Items.Add(Ui.Selector(s, s)); step.SelectedItem = step.Items[0]; 
        // Load and RenderHistory share this list of closes, oldest first, and it stays empty until
        // the history query succeeds.
        List<(DateTimeOffset Date, double Price)> year = [];
        async Task Load()
        {
            if (!c.Services.Session.IsMember) { foreach (var slot in new[] { tiles, history }) slot.Content = Ui.Locked("Market data is for members. Sign in to see it."); return; }
            try
            {
                var md = await c.GraphQL.Query<GetCompanyMarketDataData>(new { c.ExchangeCode, c.TickerCode }, CancellationToken.None);
                // ASX listings get the ASX tile layout, and any other exchange gets the reported
                // layout.
                tiles.Content = c.ExchangeCode == "ASX" ? Ui.AsxMarketTiles(md.Company) : Ui.ReportedMarketTiles(md.Company);
                // Points whose date Formatters.Date can't read are dropped, and the rest are
                // sorted so that change and grouping see them in time order.
                year = (await c.GraphQL.Query<GetCompanyPriceHistoryData>(new { id = c.Model.Id, priceRange = "YEAR" }, CancellationToken.None)).Company.PriceHistory.Select(p => (Date: Formatters.Date(p.Date), p.Price)).Where(p => p.Date.HasValue).Select(p => (Date: p.Date!.Value, p.Price)).OrderBy(p => p.Date).ToList();
                // RenderHistory draws nothing for an empty year, so the slot is cleared first and
                // keeps neither the skeleton nor an earlier error.
                history.Content = null;
                RenderHistory();
            }
            catch (Exception ex) when (TabKit.Current(c))
            {
                // Either query failing leaves no skeleton loading: the tiles' goes when they never
                // came, and the history slot shows the error with a retry of both queries.
                if (tiles.Content is Microsoft.UI.Xaml.Shapes.Rectangle) tiles.Content = null;
                history.Content = Ui.Banner("Couldn't load market data.", ErrorText.UserMessage(ex), InfoBarSeverity.Error, () => _ = Load());
            }
        }
        void RenderHistory()
        {
            // Weekly keeps the last point of each ISO week, keyed as year*100+week, and Monthly
            // keeps the last point of each UTC month. Change is the percent move from the previous
            // kept point, so 50 then 55 gives 10, and it is null for the first point. Rows are
            // then reversed to newest first and capped at 260.
            if (year.Count == 0) return; var mode = step.SelectedItem is FrameworkElement f ? f.Tag as string ?? "Daily" : "Daily"; List<(DateTimeOffset Date, double Price)> points = mode switch { "Weekly" => year.GroupBy(p => ISOWeek.GetYear(p.Date.UtcDateTime) * 100 + ISOWeek.GetWeekOfYear(p.Date.UtcDateTime)).Select(g => g.Last()).ToList(), "Monthly" => year.GroupBy(p => p.Date.UtcDateTime.Year * 100 + p.Date.UtcDateTime.Month).Select(g => g.Last()).ToList(), _ => year }; var rows = points.Select((p,i) => (p.Date,p.Price,Change:i>0?(p.Price-points[i-1].Price)/points[i-1].Price*100:(double?)null)).Reverse().Take(260).ToList();
            // The header and every row use the same column spec, so Date, Close and Change line
            // up.
            var list = new StackPanel(); var header = Ui.Row("*,100,90",12,Ui.Caption("Date"),Ui.Caption("Close"),Ui.Caption("Change")); header.Padding = new Thickness(12,8,12,8); list.Children.Add(header); list.Children.Add(Ui.Hairline()); foreach (var r in rows) { var row = Ui.Row("*,100,90",12,Ui.Figure(Formatters.FullDate(r.Date),12),Ui.Figure(Formatters.PlainPrice(r.Price),12),Ui.Change(r.Change,12,2)); row.Padding = new Thickness(12,5,12,5); list.Children.Add(row); }
            history.Content = new Border { Background = Ui.CardFill, BorderBrush = Ui.CardStroke, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Child = new ScrollViewer { Content = list, MaxHeight = 360 } };
        }
        // A step change only regroups the stored year, and before data arrives it does nothing.
        step.SelectionChanged += (_, _) => RenderHistory();
        // This is fire-and-forget, so Load shows its own failure.
        _ = Load();
        stack.Children.Add(tiles); stack.Children.Add(range); stack.Children.Add(Ui.V(8, Ui.Row("*,Auto", 12, Ui.SectionHeader("Price history"), step), history)); stack.Children.Add(Ui.Caption("ASX prices are delayed 20 minutes. Prices without a delay are the last close."));
        return TabKit.Scroll(stack);
    }
}

/*
 * Builds the announcements tab as a kind selector, a search box, a list host and a count caption,
 * all redrawn by one local Render function. Render runs once at build time and again on every
 * selection or text change. Each run reads the model's filings, applies the kind filter and then a
 * case-insensitive text match on the title or category label. It then replaces the list with an
 * error state, an empty state or a bordered table of row buttons that open each filing. The count
 * caption always describes every filing, not only the filtered ones.
 */
using System;
using System.Linq;
using Weldefen.Core;
using Weldefen.Core.Api;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Ui = Weldefen.Controls.Ui;

namespace Weldefen.Pages.Company;

/// <summary>
/// Every announcement the company has lodged, newest first, with a kind filter and a text
/// search over titles and categories.
/// </summary>
public static class AnnouncementsTab
{
    public static UIElement Build(CompanyTabContext c)
    {
        var m = c.Model;
        var filter = new SelectorBar();
        foreach (var label in new[] { "All", "Price sensitive", "Reports", "Notices" })
            filter.Items.Add(Ui.Selector(label, label));
        // Selecting the first item up front makes the first Render show "All". The Tag fallback in
        // Render also yields "All" if nothing is selected.
        filter.SelectedItem = filter.Items[0];
        var search = new AutoSuggestBox { PlaceholderText = "Search announcements", QueryIcon = new SymbolIcon(Symbol.Find), Width = 260 };
        var list = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch };
        var count = Ui.Caption("");

        void Render()
        {
            // The error view replaces the list only when no filings are loaded at all. Once some
            // filings exist, they still render and the error text is not shown.
            if (m.FilingsError is { } err && m.Filings.Count == 0)
            {
                list.Content = Ui.Empty("\uE8A5", "Couldn't load announcements", err, "Try again", () => c.Nav.Refresh());
                return;
            }
            // Each selector item carries its label as its Tag, so the tag string drives the switch
            // below. An unrecognised tag falls to the default arm, which keeps every filing.
            var kind = (filter.SelectedItem as FrameworkElement)?.Tag as string ?? "All";
            var text = search.Text.Trim();
            var rows = m.Filings
                .Where(f => kind switch
                {
                    "Price sensitive" => f is { IsPriceSensitive: true },
                    "Reports" => f is { IsReport: true },
                    "Notices" => FilingCategory.IsNotice(f?.Title ?? "", f?.Category),
                    _ => true,
                })
                .Where(f => text.Length == 0
                    || (f?.Title ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)
                    || (FilingCategory.LabelFor(f) ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // The two empty messages separate a company with no filings from filters that exclude
            // every filing.
            if (rows.Count == 0)
                list.Content = Ui.Empty("\uE721", "No announcements",
                    m.Filings.Count == 0 ? "This company hasn't lodged anything Weldefen has indexed yet." : "Nothing matches this filter.");
            else
            {
                var panel = new StackPanel();
                // The header and each row use the same "120,*,140,80" column spec so the columns
                // line up. Changing one means changing the other.
                var header = Ui.Row("120,*,140,80", 12,
                    Ui.Caption("Lodged"), Ui.Caption("Title"), Ui.Caption("Market sensitivity"), Ui.Caption("Size"));
                header.Padding = new Thickness(12, 8, 12, 8);
                panel.Children.Add(header);
                panel.Children.Add(Ui.Hairline());
                foreach (var f in rows)
                {
                    var d = Formatters.Date(f?.PublishedAt);
                    var title = Ui.SerifTitle(f?.Title, 15);
                    title.MaxLines = 2;
                    // A null third cell leaves the sensitivity column blank for filings that are
                    // not price sensitive.
                    var bar = Ui.Row("120,*,140,80", 12,
                        Ui.Figure(d is { } v ? Formatters.FullDate(v) : "-"),
                        title,
                        f?.IsPriceSensitive == true ? Ui.PriceSensitive() : null,
                        Ui.Figure(f?.FileSize ?? "", brush: Ui.TextSecondary));
                    // The row opens the filing - and is a button, not a <see cref="Border"/>
                    // with a tap handler, so screen readers can name and activate it.
                    var button = Ui.RowButton(bar, () => c.OpenFiling(f.Id),
                        $"{(f?.IsPriceSensitive == true ? "Price sensitive, " : "")}{f?.Title}, lodged {(d is { } dt ? Formatters.Lodged(dt) : "date unknown")}");
                    button.Padding = new Thickness(12, 6, 12, 6);
                    panel.Children.Add(button);
                }
                list.Content = new Border
                {
                    Background = Ui.CardFill,
                    BorderBrush = Ui.CardStroke,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    Child = panel,
                };
            }
            // Undated filings are dropped before Min, so if no filing has a date the month text is
            // empty. For example, 12 filings give "12 since " followed by the earliest dated
            // month.
            var since = m.Filings.Select(f => Formatters.Date(f?.PublishedAt)).Where(d => d.HasValue).Min();
            count.Text = m.Filings.Count == 0 ? "" : $"{m.Filings.Count} since {(since is { } s ? Formatters.MonthYear(s) : "")} · indexed for Ask Weldefen";
        }

        // Every change rebuilds the whole panel, so each keystroke in the search box recreates all
        // rows.
        filter.SelectionChanged += (_, _) => Render();
        search.TextChanged += (_, _) => Render();
        Render();

        search.HorizontalAlignment = HorizontalAlignment.Left;
        return TabKit.Scroll(Ui.V(12,
            Ui.Row("Auto,*,Auto", 12, filter, null, count),
            search,
            list));
    }
}

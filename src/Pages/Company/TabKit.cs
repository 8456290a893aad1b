/*
 * Shared builders for the company tabs: scroll wrapper, stat tiles, filing rows, card lists and
 * external links, with WebUrl limiting links to absolute http or https addresses.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages.Company;

/// <summary>Small presenters shared across the company tabs.</summary>
internal static class TabKit
{
    /// <summary>Whether the page the tab belongs to is still showing, so late results may be written.</summary>
    public static bool Current(CompanyTabContext c) => !c.Life.IsCancellationRequested;

    /// <summary>
    /// Scrolls vertically only, so content is held to the tab width; the padding leaves 16 above
    /// and 32 below.
    /// </summary>
    public static ScrollViewer Scroll(UIElement content) => new()
    {
        Content = new Border { Padding = new Thickness(0, 16, 0, 32), Child = content },
        HorizontalScrollMode = ScrollMode.Disabled,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
    };

    /// <summary>A labelled figure inside a card.</summary>
    public static Border StatTile(string title, string value) => Ui.Card(Ui.V(3,
        Ui.Caption(title, bold: true),
        Ui.Figure(string.IsNullOrEmpty(value) ? "-" : value, 16, weight: FontWeights.SemiBold)), 12);

    /// <summary>
    /// One equal star column per tile, so three tiles give "*,*,*" with 10 spacing.
    /// </summary>
    public static Grid Tiles(params (string Title, string Value)[] tiles) =>
        Ui.Row(string.Join(",", tiles.Select(_ => "*")), 10, tiles.Select(t => StatTile(t.Title, t.Value)).ToArray());

    /// <summary>One filing line: title, date and size. The whole row opens the filing.</summary>
    public static Button FilingRow(Weldefen.Core.Api.Filing f, Action<string> open)
    {
        var when = Formatters.Date(f?.PublishedAt);
        // The date sits in an 80-wide column and shows "-" when Formatters.Date gives no date. The
        // caption joins the category label and file size with a dot, dropping whichever is empty.
        var row = Ui.Row("80,*", 12,
            Ui.Figure(when is { } w ? Formatters.ShortDate(w) : "-", 12, Ui.TextSecondary),
            Ui.V(2,
                Ui.Row("*,Auto", 8, Ui.SerifTitle(f?.Title, 15), f?.IsPriceSensitive == true ? Ui.PriceSensitive() : null),
                Ui.Caption(string.Join(" · ", new[] { FilingCategory.LabelFor(f), f?.FileSize }.Where(s => !string.IsNullOrEmpty(s))))));
        // Builds the row's descriptive text, such as "Price sensitive, <title>, lodged <date>",
        // with "date unknown" when there is no date.
        var prefix = f?.IsPriceSensitive == true ? "Price sensitive, " : "";
        return Ui.RowButton(row, () => open(f!.Id), prefix + f?.Title + ", lodged " + (when is { } d ? Formatters.Lodged(d) : "date unknown"));
    }

    /// <summary>Rows in a card, divider-less.</summary>
    public static Border List(IEnumerable<UIElement> rows)
    {
        var panel = new StackPanel { Padding = new Thickness(4) };
        foreach (var r in rows) panel.Children.Add(r);
        return Ui.Card(panel, 0);
    }

    public static Uri? WebUrl(string? raw)
    {
        // Null, relative or non-web addresses such as ftp or mailto all return null.
        return Uri.TryCreate(raw, UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttps || u.Scheme == Uri.UriSchemeHttp) ? u : null;
    }

    public static HyperlinkButton External(string label, Uri url) => new() { Content = label, NavigateUri = url, Padding = new Thickness(0) };
}

using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// Movers — today's biggest gainers, biggest losers and most traded companies, laid out like the
/// market group pages: the three lists in the master column, the chosen one's companies beside it.
/// Discover's movers "See all" leads here, so each company carries the announcement that explains
/// its move when there is one, as the Discover cards do.
/// </summary>
public sealed class MoversPage : WeldefenPage, IRefreshablePage
{
    private Grid? _header;
    private readonly ListView _list = new() { SelectionMode = ListViewSelectionMode.Single };
    private readonly ContentControl _detail = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    private readonly ContentControl _listHost = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    private MarketMoversData.MarketMoversItem? _movers;
    private Dictionary<string, MoverExplanationsData.MoverExplanation> _why = [];
    private string _selected = "gainers";

    public PageRefresher Refresher { get; }

    public MoversPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window)
    {
        // The same steps as the first load, minus the skeletons: the chosen list stays chosen and
        // redraws with the new figures, and a list that failed to load comes back.
        Refresher = new PageRefresher(Fetch);
    }

    public override async Task Load()
    {
        _list.SelectionChanged += (_, _) =>
        {
            if (_list.SelectedItem is ListViewItem { Tag: string key })
            {
                _selected = key;
                ShowDetail();
            }
        };
        var master = new Grid { Width = 260 };
        master.Children.Add(_listHost);
        var body = new Grid { ColumnSpacing = 24, Padding = new Thickness(32, 0, 32, 24) };
        body.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        body.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
        body.Children.Add(master);
        Grid.SetColumn(_detail, 1);
        body.Children.Add(_detail);
        var root = new Grid();
        root.RowDefinitions.Add(new() { Height = GridLength.Auto });
        root.RowDefinitions.Add(new() { Height = new(1, GridUnitType.Star) });
        _header = new();
        UpdateHeader();
        root.Children.Add(_header);
        Grid.SetRow(body, 1);
        root.Children.Add(body);
        Content = root;

        await Reload();
    }

    private async Task Reload()
    {
        _listHost.Content = Ui.V(8, [.. Enumerable.Range(0, 3).Select(_ => Ui.Skeleton(double.NaN, 36))]);
        _detail.Content = Ui.V(6, [.. Enumerable.Range(0, 6).Select(_ => Ui.Skeleton(double.NaN, 30))]);
        await Guard(Fetch, error =>
        {
            // The retry runs the whole Reload again, skeletons included.
            _listHost.Content = Ui.Empty("\uE783", "Couldn't load movers", ErrorText.UserMessage(error),
                "Try again", () => _ = Reload());
            _detail.Content = null;
        });
    }

    private async Task Fetch()
    {
        // Explanations are optional: started alongside the movers and awaited in a try, so a
        // failure only drops the headlines.
        var why = GraphQL.Query<MoverExplanationsData>(null, Life);
        _movers = (await GraphQL.Query<MarketMoversData>(null, Life)).MarketMovers;
        try
        {
            // The first explanation per company is kept, as on Discover, since a company can have
            // several.
            _why = ((await why).MoverExplanations ?? []).OfType<MoverExplanationsData.MoverExplanation>()
                .Where(e => e.CompanyId is not null)
                .GroupBy(e => e.CompanyId!).ToDictionary(g => g.Key, g => g.First());
        }
        catch (Exception) { _why = []; }
        Refresher.MarkLoaded();
        UpdateHeader();
        _listHost.Content = _list;
        Render();
    }

    /// <summary>The three lists, up, down and busiest, each under its key, title and rows.</summary>
    private List<(string Key, string Title, List<MarketMoverRow> Rows)> Lists() =>
    [
        ("gainers", "Gainers", _movers?.Gainers ?? []),
        ("losers", "Losers", _movers?.Losers ?? []),
        ("active", "Most active", _movers?.MostActive ?? []),
    ];

    private void Render()
    {
        _list.Items.Clear();
        foreach (var (key, title, rows) in Lists())
        {
            // Gainers and losers show their lead's move beside the title, as sectors show theirs;
            // the busiest list is ranked by volume, so a move there would say nothing of the list.
            var lead = key == "active" ? null : rows.FirstOrDefault();
            var row = Ui.Row("*,Auto", 8,
                Ui.V(2, Ui.Strong(title, 14, false), Ui.Caption(Count(rows.Count), null, false)),
                lead is null ? null : Ui.Change(lead.ChangePercent, 12, 2));
            var li = new ListViewItem { Content = row, Tag = key, Padding = new(12, 6, 12, 6) };
            AutomationProperties.SetName(li, title);
            _list.Items.Add(li);
        }
        // Reselecting after every rebuild redraws the detail through SelectionChanged, so a
        // refresh shows the new figures in the list that was open.
        _list.SelectedItem = _list.Items.OfType<ListViewItem>().First(i => (string)i.Tag == _selected);
    }

    private void UpdateHeader()
    {
        // Before Load has built the header there is nothing to update.
        if (_header is null) return;
        // The refresher element is reused across rebuilds, so it leaves the old header first.
        Detach(Refresher.Element);
        var meta = string.Join(" · ", new[]
        {
            _movers is null ? null : Formatters.DelayLabel(_movers.DelaySeconds, _movers.AsOf),
            Refresher.UpdatedText,
        }.Where(s => !string.IsNullOrEmpty(s)));
        var header = Header("Movers", meta, Refresher.Element);
        header.Margin = new(32, 20, 32, 16);
        _header.Children.Clear();
        _header.Children.Add(header);
    }

    private void ShowDetail()
    {
        var (_, title, rows) = Lists().First(l => l.Key == _selected);
        UIElement table = rows.Count == 0
            ? Ui.Message("No moves yet. Prices appear here once the market opens.")
            : Table(rows);
        _detail.Content = new ScrollViewer
        {
            Content = Ui.V(12, Ui.V(2, Ui.SerifTitle(title, 22), Ui.Caption(Count(rows.Count), null, true)), table),
            HorizontalScrollMode = ScrollMode.Disabled,
        };
    }

    private static string Count(int n) => $"{n} {(n == 1 ? "company" : "companies")}";

    /// <summary>The companies as full-bleed rows inside one card, like Discover's company cards.</summary>
    private FrameworkElement Table(List<MarketMoverRow> rows)
    {
        var column = new StackPanel();
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var company = row.Company;
            var name = company?.Name ?? "";
            var why = company?.Id is { } id ? _why.GetValueOrDefault(id) : null;

            var text = Ui.V(1, Ui.Strong(name, 13), Ui.Caption(Formatters.Listing(company?.ExchangeCode, company?.TickerCode)));
            if (why is not null)
            {
                // Two lines of the headline, as on the Discover cards, then where and when it was
                // said.
                var headline = Ui.Body(why.Headline, null, true);
                headline.MaxLines = 2;
                headline.TextTrimming = TextTrimming.CharacterEllipsis;
                text.Children.Add(headline);
                text.Children.Add(Ui.Caption(string.Join(" · ", new[]
                {
                    why.Source,
                    Formatters.Date(why.PublishedAt) is { } at ? Formatters.ShortDate(at) : null,
                }.Where(s => !string.IsNullOrEmpty(s)))));
            }

            var move = Ui.V(1,
                Ui.Figure(Formatters.Price(row.Last), 13),
                Ui.Change(row.ChangePercent, 12, 2),
                Ui.Caption("Vol " + Formatters.Compact(row.Volume), null, false));
            foreach (var figure in move.Children.OfType<FrameworkElement>()) figure.HorizontalAlignment = HorizontalAlignment.Right;
            move.VerticalAlignment = VerticalAlignment.Top;
            text.VerticalAlignment = VerticalAlignment.Top;

            var cell = Ui.RowButton(Ui.Row("Auto,*,Auto", 10, Ui.Logo(company?.LogoUri, name, 32), text, move),
                () => { if (company?.Id is { } open) Nav.OpenCompany(open); },
                string.Join(", ", new[] { name, Formatters.Price(row.Last), Formatters.SpokenChange(row.ChangePercent), why?.Headline }
                    .Where(s => !string.IsNullOrEmpty(s))));
            cell.CornerRadius = new CornerRadius(0);
            column.Children.Add(new Border { BorderBrush = Ui.Divider, BorderThickness = new Thickness(0, i > 0 ? 1 : 0, 0, 0), Child = cell });
        }
        return Ui.Card(column, 0);
    }
}

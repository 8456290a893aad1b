/*
 * Shows a master list of company groupings beside a detail table of the selected grouping's
 * companies, with subclasses supplying the data through LoadItems and LoadCompanies. Load builds
 * the layout once and calls Reload, which fills _items, renders the filtered list and selects a
 * starting grouping. Selecting one starts ShowDetail: it shows unpriced rows first, then swaps in
 * priced rows from Quotes.Rows. The refresher reloads the groupings and refreshes the selected
 * detail in place, keeping the selection by Id. _total is shared state: Companies sets it during
 * LoadCompanies, and ShowDetail reads it to say when the table is only a slice.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// Markets →[ Sectors | Exchanges | Indices ] — one master list of a company grouping, one detail list of
/// its companies. The three kinds share this page.
///
/// A grouping having no companies is correct state rather than an absent one, and `EmptyMessage` says why per kind.
/// </summary>
public abstract class MarketGroupPage : WeldefenPage, IRefreshablePage
{
    /// <summary>
    /// Stays null until Load builds the layout, so UpdateHeader does nothing if it is called
    /// earlier.
    /// </summary>
    private Grid? _header;
    private readonly string _title, _subtitle, _plural, _noun, _glyph, _initial;

    private readonly ListView _list = new() { SelectionMode = ListViewSelectionMode.Single };
    private readonly TextBox _filter = new();
    private readonly ContentControl _detail = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    private readonly ContentControl _listHost = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    private List<Item> _items = [];
    /// <summary>
    /// Token of the latest detail load; each ShowDetail cancels the previous one so a slow older
    /// response cannot overwrite a newer selection.
    /// </summary>
    private CancellationTokenSource? _detailLoad;
    /// <summary>
    /// Reset to null at the start of each ShowDetail; it only gets a value when LoadCompanies goes
    /// through Companies, and null means the count line just states how many rows came back.
    /// </summary>
    private int? _total;

    /// <summary>Loads the groupings.</summary>
    protected abstract Task<List<Item>> LoadItems();
    /// <summary>
    /// Implementations can call Companies, which also records the endpoint's total for the count
    /// line.
    /// </summary>
    protected abstract Task<List<FlowCompanyRow>> LoadCompanies(Item item);

    public PageRefresher Refresher { get; }

    protected MarketGroupPage(AppServices services, NavigationModel nav, MainWindow window,
        string title, string subtitle, string plural, string noun, string glyph, string initial)
        : base(services, nav, window)
    {
        (_title, _subtitle, _plural, _noun, _glyph, _initial) = (title, subtitle, plural, noun, glyph, initial);
        _filter.PlaceholderText = $"Filter {plural}";
        // Reloads the groupings, marks the refresh time, rebuilds the header so its updated text
        // changes, re-renders with the selection kept by Id, then refreshes the detail in place
        // without skeletons.
        Refresher = new PageRefresher(async () =>
        {
            _items = await LoadItems();
            Refresher.MarkLoaded();
            UpdateHeader();
            Render();
            if (_list.SelectedItem is ListViewItem { Tag: Item reselect })
                await ShowDetail(reselect, inPlace: true);
        });
    }

    /// <summary>The ordering note appended to the detail line.</summary>
    protected virtual string OrderNote => " · sorted by market cap";
    protected virtual bool SortsByChange => false;                        // sort by today's move, descending
    protected virtual string EmptyMessage(Item item) => $"No companies Weldefen covers are in {item.Title}.";

    public override async Task Load()
    {
        _filter.TextChanged += (_, _) => Render();
        _list.SelectionChanged += (_, _) =>
        {
            // Only rows tagged with an Item open a detail, so the disabled "no match" row and a
            // cleared selection are ignored.
            if (_list.SelectedItem is ListViewItem { Tag: Item item })
                _ = ShowDetail(item);
        };
        var master = new Grid { Width = 260 };
        master.Children.Add(_listHost);
        _filter.Width = 240;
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

        _detail.Content = Ui.Empty(_glyph, $"Select {_noun}",
            $"Its companies, prices and moves appear here.");

        await Reload();
    }

    private async Task Reload()
    {
        // Eight skeleton rows hold the list's place; _list is only installed once LoadItems
        // succeeds.
        _listHost.Content = Ui.V(8, [.. Enumerable.Range(0, 8).Select(_ => Ui.Skeleton(double.NaN, 36))]);
        await Guard(async () =>
        {
            _items = await LoadItems();
            Refresher.MarkLoaded();
            UpdateHeader();
            _listHost.Content = _list;
            Render();
            // Arrives selected on the named subpage ("Technology" from the sidebar) …
            var start = _items.FirstOrDefault(i => i.Id.Equals(_initial, StringComparison.OrdinalIgnoreCase)
                                                   || i.Title.Equals(_initial, StringComparison.OrdinalIgnoreCase))
                        ?? _items.FirstOrDefault();
            // The starting grouping matches _initial against Id or Title, ignoring case, and
            // otherwise falls back to the first one. Assigning SelectedItem starts ShowDetail
            // through SelectionChanged. With no groupings, nothing is selected and the "Select"
            // placeholder stays.
            if (start is not null)
                _list.SelectedItem = _list.Items.OfType<ListViewItem>().FirstOrDefault(v => ReferenceEquals(v.Tag, start));
        }, error =>
        {
            // The retry button runs the whole Reload again, skeletons included.
            _listHost.Content = Ui.Empty("\uE783", $"Couldn't load {_plural}", ErrorText.UserMessage(error),
                "Try again", () => _ = Reload());
        });
    }

    private void Render()
    {
        // Selection is carried over by Id, so it survives both a filter change and a reload that
        // builds new Item instances, which the refresh needs to update that grouping in place.
        var previous = ((_list.SelectedItem as ListViewItem)?.Tag as Item)?.Id;
        _list.Items.Clear();
        // An empty or all-space query shows every grouping; otherwise it keeps titles containing
        // the text, ignoring case.
        var q = _filter.Text.Trim();
        foreach (var item in _items.Where(i => q.Length == 0 || i.Title.Contains(q, StringComparison.OrdinalIgnoreCase)))
        {
            var row = Ui.Row("*,Auto", 8,
                Ui.V(2, Ui.Strong(item.Title, 14, false), Ui.Caption(item.Subtitle, null, false)),
                item.Change is { } ch ? Ui.Change(ch, 12, 2) : null);
            var li = new ListViewItem { Content = row, Tag = item, Padding = new(12, 6, 12, 6) };
            AutomationProperties.SetName(li, item.Title);
            _list.Items.Add(li);
            // Assigning SelectedItem can raise SelectionChanged and start ShowDetail; during a
            // refresh, the later in-place ShowDetail cancels that load through _detailLoad.
            if (item.Id == previous) _list.SelectedItem = li;
        }
        // The "no match" row appears only when the filter hides every grouping, not when there are
        // none.
        if (_list.Items.Count == 0 && _items.Count > 0)
            _list.Items.Add(new ListViewItem { Content = Ui.Caption($"No {_plural} match “{q}”.", null, true), IsEnabled = false });
    }

    private void UpdateHeader()
    {
        if (_header is null) return;
        // The filter box and refresher element are reused across rebuilds, so they come off the
        // old header first, because a XAML element can have only one parent.
        Detach(_filter, Refresher.Element);
        // Empty parts are skipped, so with no update text the meta line is just the subtitle, with
        // no dangling separator.
        var meta = string.Join(" · ", new[] { _subtitle, Refresher.UpdatedText }.Where(s => !string.IsNullOrEmpty(s)));
        var header = Header(_title, meta, _filter, Refresher.Element);
        header.Margin = new(32, 20, 32, 16);
        _header.Children.Clear();
        _header.Children.Add(header);
    }

    private async Task ShowDetail(Item item, bool inPlace = false)
    {
        _detailLoad?.Cancel();
        // Kept in a local so the later checks test this call's token, not a newer one.
        var cts = _detailLoad = new CancellationTokenSource();
        var detailLine = item.Subtitle;
        // An in-place refresh keeps the current table on screen instead of flashing skeletons.
        if (!inPlace)
            _detail.Content = Ui.V(12, ShowDetailHead(),
                Ui.V(6, [.. Enumerable.Range(0, 6).Select(_ => Ui.Skeleton(double.NaN, 30))]));
        try
        {
            _total = null;
            var companies = await LoadCompanies(item);
            // Stops if a newer selection replaced this load or the page's lifetime has ended.
            if (cts.IsCancellationRequested || Life.IsCancellationRequested) return;

            // What the endpoint says is there, against what it returned: when the two differ, you are
            // looking at a slice, so say how large a slice rather than presenting it as the market.
            var count = _total is { } t && t > companies.Count
                ? $"Largest {companies.Count} of {t} companies"
                : $"{companies.Count} {(companies.Count == 1 ? "company" : "companies")}";
            // For example, a total of 250 with 100 rows returned gives "Largest 100 of 250
            // companies"; one row with no total gives "1 company". The ordering note follows.
            detailLine = $"{count}{(item.Change is { } move ? $" · {Formatters.Percent(move, 1)} today" : "")}"
                         + (SortsByChange ? " · sorted by today's change" : OrderNote);
            // Names appear before prices arrive; this step is skipped in place so a refresh does
            // not blank the prices already shown.
            if (!inPlace)
                ShowDetailRows(companies.Select<FlowCompanyRow, CompanyQuoteRow>(c => new(c, null)).ToList());

            var rows = await Quotes.Rows(GraphQL, companies);
            if (cts.IsCancellationRequested || Life.IsCancellationRequested) return;
            // Rows without a day move sort as negative infinity, so they end up at the bottom.
            if (SortsByChange) rows = rows.OrderByDescending(r => r.DeltaPercent ?? double.NegativeInfinity).ToList();
            ShowDetailRows(rows, priced: true);
        }
        catch (Exception ex) when (!cts.IsCancellationRequested)
        {
            _detail.Content = Ui.V(12, ShowDetailHead(), Ui.Banner("Couldn't load companies.", ErrorText.UserMessage(ex),
                InfoBarSeverity.Error, () => _ = ShowDetail(item)));
        }

        // Reads detailLine when called, so heads built before the count is known show the
        // grouping's subtitle.
        StackPanel ShowDetailHead() => Ui.V(2,
            Ui.SerifTitle(item.Title, 22),
            Ui.Caption(detailLine, null, true));

        void ShowDetailRows(List<CompanyQuoteRow> rows, bool priced = false)
        {
            // A grouping with no companies shows the kind's EmptyMessage instead of an empty
            // table.
            UIElement table = rows.Count == 0
                ? Ui.Body(EmptyMessage(item), Ui.TextSecondary, true)
                : CompanyTable.Build(rows, id => Nav.OpenCompany(id, CompanyTab.Overview), "", FollowButton);
            _detail.Content = new ScrollViewer
            {
                Content = Ui.V(12, ShowDetailHead(), table),
                HorizontalScrollMode = ScrollMode.Disabled,
            };
        }
    }

    /// <summary>The follow toggle at the end of a company row.</summary>
    private UIElement FollowButton(CompanyQuoteRow row)
    {
        var name = row.Company.Name;
        // The content and the accessible name are both read from the session's follow state and
        // are recomputed after each toggle.
        var button = new Button { Content = Ui.FollowContent(Session.IsFollowing(row.Id)), HorizontalAlignment = HorizontalAlignment.Right };
        void label() => AutomationProperties.SetName(button, $"{(Session.IsFollowing(row.Id) ? "Following" : "Follow")} {name}");
        label();
        button.Click += (_, _) => Member(async () =>
        {
            // Disabled while the request runs, so repeated clicks do not send overlapping toggles.
            button.IsEnabled = false;
            var result = await Services.ToggleFollow(row.Id, name);
            button.IsEnabled = true;
            button.Content = Ui.FollowContent(Session.IsFollowing(row.Id));
            label();
            // A confirmation appears only when ToggleFollow returns a message.
            if (result is not null) Window.ShowConfirmation(result, null, null);
        });
        return button;
    }

    protected async Task<List<FlowCompanyRow>> Companies(GraphQLClient graphQL, string? industry = null, string? exchange = null)
    {
        // At most 100 companies come back, while Total counts them all, which is how a larger
        // grouping becomes "Largest 100 of N".
        var r = await graphQL.Query<GetCompaniesData>(new { industry, exchange, limit = 100 }, default);
        _total = r.Companies.Total;
        return r.Companies.Companies;
    }

    /// <summary>
    /// Rebuilds the master list from `LoadItems` and refreshes the selected grouping's companies in place.
    /// </summary>
    private async Task RefreshItems()
    {
        _items = await LoadItems();
        Refresher.MarkLoaded();
        UpdateHeader();
        Render();
        if (_list.SelectedItem is ListViewItem { Tag: Item item })
            await ShowDetail(item, inPlace: true);
    }

    /// <summary>
    /// Id drives selection carry-over and the initial match; Change is the optional day move shown
    /// as a badge and in the detail line.
    /// </summary>
    protected sealed record Item(string Id, string Title, string Subtitle, double? Change, Route Route);
}

/*
 * Shows the companies a member follows as a searchable, sortable list beside a preview pane, with
 * a card of upcoming dated items above the list. LoadMember fetches the followed companies, the
 * following feed and the dated items, then caches them in fields. RenderComingUp and RenderList
 * rebuild their controls from those cached fields without going back to the server. The same
 * control instances are reused on every load. _selected carries the previewed company across list
 * rebuilds so its row can be reselected. A refresh goes through Refresher, which reloads without
 * showing the loading skeleton.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Dialogs;
using Weldefen.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// Companies followed: each with its price and latest announcement, plus what's
/// coming up across them.
/// </summary>
public sealed class FollowingPage : MemberPage, IRefreshablePage
{
    bool _inPlace;   // set only while live refreshing, so the page stays put

    /// <summary>
    /// Guards the one-time hookup of event handlers; without it each refresh would add another
    /// handler, so one change would render the list several times.
    /// </summary>
    bool _wired;
    /// <summary>
    /// Each item is the row grid itself, and its Tag holds the company id that selection and
    /// SelectCompany look up.
    /// </summary>
    readonly ListView _list = new() { SelectionMode = ListViewSelectionMode.Single };
    readonly ContentControl _preview = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
    };
    /// <summary>
    /// RenderList switches on the selected item's Tag string, so the tags must equal "A–Z" (with an
    /// en dash) and "Movers" exactly; anything else sorts by latest.
    /// </summary>
    readonly SelectorBar _order = new();
    /// <summary>
    /// RenderList treats index 1 as the price-sensitive-only filter.
    /// </summary>
    readonly ComboBox _filter = new()
    {
        Items = { "All announcements", "Price sensitive" },
        SelectedIndex = 0,
        MinWidth = 160,
    };
    readonly AutoSuggestBox _search = new()
    {
        PlaceholderText = "Filter followed companies",
        Width = 220,
        QueryIcon = new SymbolIcon(Symbol.Find),
    };
    /// <summary>
    /// Kept locally so a successful unfollow can drop a row without refetching.
    /// </summary>
    List<CompanyQuoteRow> _companies = [];
    List<GetFollowingFeedData.FollowingFeedItem> _items = [];
    /// <summary>
    /// Company id in the preview pane; it survives list rebuilds so RenderList can reselect that
    /// row.
    /// </summary>
    string? _selected;

    // What's coming up across followed companies.
    List<DatedItem> _dated = [];
    /// <summary>
    /// Upcoming item keys in the order DatedItems.ComingUp returned them; RenderComingUp maps them
    /// back to entries in _dated.
    /// </summary>
    List<string> _comingUpKeys = [];
    readonly ContentControl _comingUp = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch };

    public FollowingPage(AppServices services, NavigationModel nav, MainWindow window)
        : base(services, nav, window)
    {
        // The finally clears _inPlace even when the load throws, so a later normal load shows the
        // skeleton again.
        Refresher = new(async () =>
        {
            _inPlace = true;
            try { await LoadMember(); }
            finally { _inPlace = false; }
        });
    }
    public PageRefresher Refresher { get; }

    protected override string Title => "Following";
    protected override string Glyph => "\uE734";
    protected override string GuestMessage =>
        "Follow the companies you invest in and their announcements, price moves and IR replies gather here.";

    protected override async Task LoadMember()
    {
        if (!_wired)
        {
            _wired = true;
            foreach (string s in new[] { "Latest", "A–Z", "Movers" })
                _order.Items.Add(Ui.Selector(s, s));
            _order.SelectedItem = _order.Items[0];
            _order.SelectionChanged += (_, _) => RenderList();

            _search.TextChanged += (_, _) => RenderList();
            _filter.SelectionChanged += (_, _) => RenderList();
            AutomationProperties.SetName(_filter, "Which announcements to show");
            AutomationProperties.SetName(_search, "Filter followed companies");

            _list.SelectionChanged += (_, _) =>
            {
                // The id check keeps a rebuild that reselects the same row from reloading its
                // preview.
                if (_list.SelectedItem is FrameworkElement { Tag: string id } && id != _selected)
                    _ = ShowPreview(id);
            };
        }

        // Only on first load: a refresh keeps the page put and slots new rows in.
        if (!_inPlace)
            Content = Scroll(Ui.Skeleton(double.NaN, 300));

        await Guard(async () =>
        {
            // All three queries start before any await, so they run concurrently; only a companies
            // failure reaches Guard's error handler, while feed and dated failures are caught
            // below.
            var companiesTask = GraphQL.QueryResult<GetFavouritedCompaniesData>(null, Life);
            var feed = GraphQL.QueryResult<GetFollowingFeedData>(new { limit = 100 }, Life);
            var dated = DatedItems.Load(GraphQL, Life);

            var companies = (await companiesTask).Data?.FavouritedCompanies;
            // Events are kept in the feed, but the latest announcement filter skips kind "event".
            // A feed that comes back without its list counts as empty, as a failed one does.
            try { _items = (await feed).Data?.FollowingFeed ?? []; }
            catch (Exception) { _items = []; }   // the main list should survive a feed failure
            try { _dated = await dated; } catch (Exception) { _dated = []; }
            // Worked out once per load against the current time, so the card only changes on
            // reload.
            _comingUpKeys = DatedItems.ComingUp(_dated, DateTimeOffset.Now)
                .Select(i => i.ItemKey).ToList();

            if (companies.Count == 0)
            {
                Content = Scroll(Ui.V(0,
                    Header("Following"),
                    Ui.Empty("\uE734",
                        "Follow the companies you invest in",
                        "Their announcements, price moves and replies from their IR teams will gather here. Follow from any company page.",
                        "Choose companies…",
                        () => OnboardingDialog.Present(Window))), 1200);
                Services.Analytics.ContentShown("following");
                return;
            }

            _companies = await Quotes.Rows(GraphQL, companies);
            // A XAML element can have only one parent, and these controls are reused, so they
            // leave the previous layout before going into the new one.
            Detach(_order, _filter, _comingUp, _list, _preview, _search, Refresher.Element);
            Refresher.MarkLoaded();
            // For example, 1 gives "1 company" and 3 gives "3 companies".
            string countText = $"{_companies.Count} {(_companies.Count == 1 ? "company" : "companies")}";

            // Row 0 holds the order and filter controls, row 1 the coming-up card, and row 2 the
            // list, which takes the remaining height.
            var column = new Grid { RowSpacing = 8, Padding = new Thickness(16, 0, 8, 16) };
            column.RowDefinitions.Add(new() { Height = GridLength.Auto });
            column.RowDefinitions.Add(new() { Height = GridLength.Auto });
            column.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
            column.Children.Add(Ui.Row("*,Auto", 8, _order, _filter));
            Grid.SetRow(_comingUp, 1);
            column.Children.Add(_comingUp);
            Grid.SetRow(_list, 2);
            column.Children.Add(_list);

            RenderComingUp();

            Content = HeaderAndBody(
                Header("Following", countText, _search, Refresher.Element),
                Split(column, _preview, 380));
            // Runs after Content is set, once the list is in the new layout, and selects a row,
            // which in turn loads a preview.
            RenderList();
            Services.Analytics.ContentShown("following");
        }, error =>
        {
            Content = Scroll(Ui.Empty("\uE783", "Couldn't load the companies you follow",
                ErrorText.UserMessage(error), "Try again", Nav.Refresh));
        });
    }

    /// <summary>The newest matching announcement or event for a company, if it's in the feed.</summary>
    GetFollowingFeedData.FollowingFeedItem? Latest(string companyId, bool sensitiveOnly) =>
        _items.Where(i => i?.CompanyId == companyId && i?.Kind != "event"
                       && (!sensitiveOnly || (i?.IsPriceSensitive ?? false)))
              .OrderByDescending(i => i?.PublishedAt ?? "").FirstOrDefault();

    void RenderList()
    {
        // An empty trimmed search shows every company; otherwise a case-insensitive substring of
        // the name or ticker matches, so "ab" matches a ticker "ABC".
        string text = _search.Text.Trim();
        bool sensitiveOnly = _filter.SelectedIndex == 1;
        var shown = _companies.Where(r => text.Length == 0
            || ((r.Company?.Name ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)
                || (r.Company?.TickerCode ?? "").Contains(text, StringComparison.OrdinalIgnoreCase)));

        // The default order uses the newest non-event item with the filter ignored; PublishedAt
        // compares as a string, and companies with none get "" and sort last. Movers ranks by size
        // of change, so -5% comes before +3%.
        shown = ((_order.SelectedItem as FrameworkElement)?.Tag as string) switch
        {
            "A–Z" => shown.OrderBy(r => r.Company?.Name, StringComparer.CurrentCultureIgnoreCase),
            "Movers" => shown.OrderByDescending(r => Math.Abs(r.DeltaPercent ?? 0)),
            _ => shown.OrderByDescending(r => Latest(r.Id, false)?.PublishedAt ?? ""),
        };

        // The whole list is rebuilt on every search, filter or order change.
        _list.Items.Clear();
        foreach (var r in shown)
        {
            var c = r.Company;
            // Respects the price-sensitive filter, so the headline shown can differ from the item
            // the default order sorted by, or be absent.
            var latest = Latest(r.Id, sensitiveOnly);
            var when = Formatters.Date(latest?.PublishedAt ?? latest?.EventDate);

            var meta = latest is null ? null
                : Ui.H(6,
                    latest.IsPriceSensitive == true ? Ui.PriceSensitive() : null,
                    Ui.Caption(when is { } w ? Formatters.Recency(w) : ""));
            // Falls back to the event type when there is no title.
            var headline = latest is null ? null : Ui.Body(latest.Title ?? latest.EventType);

            var facts = Ui.Row("Auto,*", 10,
                Ui.Logo(c?.LogoUri, c?.Name, 32),
                Ui.V(2,
                    Ui.Row("*,Auto", 8,
                        Ui.Strong(c?.Name, 14),
                        Ui.Figure(r.Quote?.Value ?? "-", 12)),
                    Ui.H(8,
                        CompanyTable.ListingCode(c?.TickerCode, c?.ExchangeCode),
                        Ui.Change(r.DeltaPercent, 12, 2)),
                    headline,
                    meta));

            foreach (var e in facts.Children.OfType<FrameworkElement>())
                e.VerticalAlignment = VerticalAlignment.Top;
            // The id here is what the SelectionChanged handler and SelectCompany read back.
            facts.Tag = r.Id;
            facts.Padding = new Thickness(0, 8, 0, 8);

            // A row has to be reachable from the keyboard and a screen reader, not only a pointer.
            var unfollow = new MenuFlyoutItem { Text = "Unfollow " + c?.Name };
            // On failure the row stays and the message is shown; on success the row is removed
            // locally and the list re-rendered.
            unfollow.Click += async (_, _) =>
            {
                string? error = await Services.ToggleFollow(r.Id, c?.Name ?? "");
                if (error is not null) { Window.ShowConfirmation(error); return; }
                _companies.RemoveAll(x => x.Id == r.Id);
                RenderList();
                // Undo toggles the follow back and then refreshes the whole page on the UI thread,
                // since the removed row is no longer held locally; a failed re-follow is told.
                Window.ShowConfirmation($"Unfollowed {c?.Name}.", "Undo", () =>
                    Services.ToggleFollow(r.Id, c?.Name ?? "")
                        .ContinueWith(t => Services.UI.TryEnqueue(() =>
                        {
                            // Nav.Refresh runs whether or not the re-follow reported an error.
                            if (t.Result is { } undoError) Window.ShowConfirmation(undoError);
                            Nav.Refresh();
                        })));
            };
            facts.ContextFlyout = new MenuFlyout { Items = { unfollow } };

            // Gives screen readers one summary, such as "Name, 12.34, latest: Title".
            AutomationProperties.SetName(facts,
                $"{c?.Name}, {r.Quote?.Value ?? "no price"}"
                + (latest is null ? "" : $", latest: {latest.Title ?? latest.EventType}"));

            _list.Items.Add(facts);

            // Restores the previous selection after the rebuild.
            if (r.Id == _selected)
                _list.SelectedItem = facts;
        }

        // If the previous company was filtered out, the first row is selected, which fires
        // SelectionChanged and previews it.
        if (_list.SelectedItem is null && _list.Items.Count > 0) _list.SelectedIndex = 0;

        if (_list.Items.Count == 0)
        {
            // Clearing it lets the id check in SelectionChanged pass when that company's row
            // returns, so its preview loads again.
            _selected = null;
            _preview.Content = Ui.Empty("\uE721",
                "Find companies to follow", "Search every company Weldefen covers by name or code.",
                "Find companies…", () => OpenCompanyDialog.Present(Window));
        }
    }

    /// <summary>
    /// What's coming up across the companies being followed, merged into one date
    /// order. Hidden when there's nothing dated, rather than saying there's nothing.
    /// </summary>
    void RenderComingUp()
    {
        // Keys with no matching entry give null and are dropped by OfType, while the ComingUp
        // order is kept.
        var items = _comingUpKeys
            .Select(k => _dated.FirstOrDefault(d => d.ItemKey == k))
            .OfType<DatedItem>().ToList();

        if (items.Count == 0)
        {
            _comingUp.Content = null;
            _comingUp.Visibility = Visibility.Collapsed;
            return;
        }

        var panel = new StackPanel { Spacing = 2, Padding = new Thickness(8, 6, 8, 6) };
        panel.Children.Add(Ui.Row("*,Auto", 8,
            Ui.SectionHeader("Coming up"),
            Ui.Link("All dates", () => Nav.Select(Surface.Calendar))));

        foreach (var item in items)
        {
            var name = DatedItemControls.Name(item);
            string? date = Formatters.Date(item.Date) is { } d ? Formatters.ShortDate(d) : null;
            // Joins only the non-empty parts, so a label and date give "label · date" and a
            // missing date leaves just the label.
            string detail = string.Join(" · ", new[] { item.Label, date }.Where(s => !string.IsNullOrEmpty(s)));

            // The whole row opens that company's page, which is where the detail lives.
            var body = Ui.RowButton(Ui.V(1, name, Ui.Caption(detail)),
                () => SelectCompany(item.CompanyId),
                item.Name + ", " + detail);
            body.Padding = new Thickness(6, 4, 6, 4);

            var logo = Ui.Logo(item.LogoUri, item.Name, 24);
            logo.VerticalAlignment = VerticalAlignment.Center;

            // Columns are tick, logo, the stretching body and the source.
            panel.Children.Add(Ui.Row("Auto,Auto,*,Auto", 6,
                DatedItemControls.Tick(item, GraphQL, Window, name),
                logo, body,
                DatedItemControls.Source(item)));
        }

        _comingUp.Content = Ui.Card(panel);
        _comingUp.Visibility = Visibility.Visible;
    }

    /// <summary>Select an item in the list if it's there, otherwise preview it directly.</summary>
    void SelectCompany(string id)
    {
        var row = _list.Items.OfType<FrameworkElement>().FirstOrDefault(e => e.Tag as string == id);
        // Selecting the row fires SelectionChanged, which previews it; a company not in the list,
        // such as one hidden by the search, is previewed directly.
        if (row is not null) _list.SelectedItem = row;
        else _ = ShowPreview(id);
    }

    Task ShowPreview(string id)
    {
        // Set before the preview starts so the SelectionChanged id check sees it during a
        // concurrent rebuild.
        _selected = id;
        return ShowCompanyPreview(_preview, id);
    }
}

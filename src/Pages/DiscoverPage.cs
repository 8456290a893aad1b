/*
 * Builds the Discover market home page and keeps it current. Load wires the search box and a size
 * handler on the layout host. Refresh then starts eleven GraphQL queries at once; visitors get an
 * empty result in place of the favourites query. Each query is wrapped so that a failure comes
 * back as a value, and the results are stored in fields. Every section is a ContentControl slot
 * whose Content is swapped, and Arrange moves these same slots between a single stack and a grid
 * with a fixed-width rail when the width crosses a threshold. Resizes rebuild only the
 * width-dependent cards from the stored fields, and only once a full Refresh has set _loaded.
 * Sparklines arrive last, from a separate query, and redraw the movers grid.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.SecondaryWindows;
using Weldefen.Shell;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System.Text.Json;
using Windows.Foundation;
using Windows.UI.ViewManagement;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace Weldefen.Pages;

/// <summary>Discover — the market home: header, sign-in card, market pulse, ask, movers, new listings,
/// sectors, trending, editor's picks, mentions, browse and learn, in two columns on a wide window.
/// Empty sections collapse, they never show an error.</summary>
public sealed class DiscoverPage : WeldefenPage, IRefreshablePage
{
    /// <summary>
    /// Compared with the measured width of the layout host, not of the window; at or above it the
    /// page splits into a main column and a rail.
    /// </summary>
    private const double TwoColumnMinWidth = 900;
    /// <summary>
    /// RailWidth and ColumnGap size the rail. MoveCardMinWidth and MoveCardGap set how many mover
    /// cards fit in a row; for example, a 560-wide main column fits (560+14)/(256+14) = 2 cards.
    /// </summary>
    private const double RailWidth = 340, ColumnGap = 28, MoveCardMinWidth = 256, MoveCardGap = 14;

    /// <summary>
    /// Fixed colours for the dark pulse card. PulseCard swaps them for theme brushes when high
    /// contrast is on, while TalkTile uses PulseGround either way.
    /// </summary>
    private static readonly Windows.UI.Color PulseGround = Windows.UI.Color.FromArgb(255, 10, 23, 51),
        PulseInk = Windows.UI.Color.FromArgb(255, 232, 238, 248),
        PulseMuted = Windows.UI.Color.FromArgb(255, 154, 168, 196),
        PulseHairline = Windows.UI.Color.FromArgb(255, 26, 40, 69),
        PulseUp = Windows.UI.Color.FromArgb(255, 95, 211, 160),
        PulseDown = Windows.UI.Color.FromArgb(255, 255, 140, 128);
    /// <summary>
    /// Short labels for long sector names in the sectors card, looked up ignoring case. A name that
    /// is not listed shows as given, and the accessible label and route keep the full name.
    /// </summary>
    private static readonly Dictionary<string, string> ShortSectorNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["consumer staples"] = "Staples", ["consumer discretionary"] = "Discretionary",
        ["communication services"] = "Communication", ["information technology"] = "Info tech",
    };
    /// <summary>
    /// Shown as the example in the Ask card and passed as the question when the card is clicked, so
    /// what is shown and what is asked match.
    /// </summary>
    private const string AskExample = "ASX banks paying a rising dividend";
    /// <summary>
    /// Caps how many followed companies go into the quotes batch and into the Your companies card.
    /// </summary>
    private const int YourCompaniesShown = 8;

    /// <summary>
    /// The latest width of the layout host, taken from SizeChanged. It stays zero until the first
    /// layout pass, and Arrange treats zero as not yet measured.
    /// </summary>
    private double _width;
    /// <summary>
    /// Holds the column mode Arrange last built. Because it starts as null, the first real width
    /// differs from it and always builds a layout.
    /// </summary>
    private bool? _twoColumns;
    /// <summary>
    /// Set only at the end of a completed Refresh. Until then, resizes and Arrange skip rendering
    /// the data-driven cards, so they don't draw from empty fields.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// The fields from here down hold data from the last Refresh, so width-only re-renders rebuild
    /// cards without a network call.
    /// </summary>
    private List<MarketIndexQuote> _indices = [];
    private List<MarketIndexQuote> _sectorQuotes = [];
    private List<CompanyQuoteRow> _movers = [];
    /// <summary>
    /// Keyed by company id; when a company has several explanations, only the first returned is
    /// kept.
    /// </summary>
    private Dictionary<string, MoverExplanationsData.MoverExplanation> _why = [];
    /// <summary>
    /// Price series per mover id, holding only series with at least two finite prices.
    /// </summary>
    private Dictionary<string, List<double>> _sparks = [];
    private List<NewListingsData.RecentListing> _listings = [];
    /// <summary>
    /// The latest quote per company id, covering the mover pool and followed companies. Company
    /// cards read it, and an id missing from it shows "-".
    /// </summary>
    private Dictionary<string, FlowCompanyQuote.CompanyPrice> _quotes = [];

    /// <summary>
    /// Hosts the offline banner. Each Refresh clears and collapses it before deciding again.
    /// </summary>
    private readonly StackPanel _banner = new();
    /// <summary>
    /// Holds whichever layout Arrange built; its SizeChanged drives the column decision.
    /// </summary>
    private readonly ContentControl _layout = Section();
    /// <summary>
    /// Each section is a slot whose Content is replaced. The same instances move between layouts,
    /// and null Content leaves a section empty.
    /// </summary>
    private readonly ContentControl _signIn = Section(), _yours = Section(), _pulse = Section(),
        _ask = Section(), _moves = Section(), _newListings = Section(), _sectors = Section(), _trending = Section(),
        _editors = Section(), _mentions = Section(), _browse = Section(), _learn = Section();
    private readonly AutoSuggestBox _search = new()
    {
        PlaceholderText = "Search companies and filings", Width = 300, QueryIcon = new SymbolIcon(Symbol.Find),
    };

    public DiscoverPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window)
    {
        // The toolbar refresh runs in place, so existing content stays visible instead of dropping
        // back to skeletons.
        Refresher = new(() => Refresh(inPlace: true));
    }

    public PageRefresher Refresher { get; }

    /// <summary>Window-level Ctrl+F — focuses this page's search.</summary>
    public void FocusSearch() => _search.Focus(FocusState.Keyboard);

    /// <summary>
    /// Stretch so each section's content fills the width of its column.
    /// </summary>
    private static ContentControl Section() => new() { HorizontalContentAlignment = HorizontalAlignment.Stretch };

    private bool TwoColumns => _width >= TwoColumnMinWidth;
    /// <summary>
    /// Width of the main column. For example, a width of 1200 gives 1200 - 340 - 28 = 832, and a
    /// width of 800 gives a single column of 800.
    /// </summary>
    private double MainWidth => TwoColumns ? _width - RailWidth - ColumnGap : _width;

    /// <summary>
    /// Wires handlers and builds the page frame, then awaits the first Refresh. The size handler is
    /// attached before Content is set, so the first layout pass reports a width.
    /// </summary>
    public override async Task Load()
    {
        ToolTipService.SetToolTip(_search, "Search (Ctrl+F)");
        AutomationProperties.SetName(_search, "Search companies and filings");
        // Blank or whitespace queries do nothing; other text is trimmed and sent to the search
        // route.
        _search.QuerySubmitted += (_, e) =>
        {
            if (!string.IsNullOrWhiteSpace(e.QueryText)) Nav.Go(new Route.Search(e.QueryText.Trim()));
        };
        _banner.Visibility = Visibility.Collapsed;
        // Members get the Talk tile beside the Ask card. This slot is filled here, not in Refresh.
        _ask.Content = Session.IsMember ? Ui.Row("*,Auto", 10, AskCard(), TalkTile()) : AskCard();
        // A placeholder with no sector count and no exchanges, which shows the generic subtitles
        // until Refresh supplies real ones.
        _browse.Content = BrowseCard(0, []);
        // Records the width, lets Arrange switch layouts if the threshold is crossed, and
        // re-renders the width-sized cards once data exists.
        _layout.SizeChanged += (_, e) =>
        {
            _width = e.NewSize.Width;
            Arrange();
            if (_loaded) RenderWidthSized();
        };
        Content = Scroll(Ui.V(0,
            Header("Discover", Formatters.TodayHeading(), _search, Refresher.Element),
            _banner, _layout), 1200);
        // The first load is not in place, so the large sections show skeletons while the queries
        // run.
        await Refresh(inPlace: false);
    }

    /// <summary>(Re)arrange when the width crosses the two-column threshold: the market sections
    /// on the left, the company lists and browse card in the rail beside them. The sections move
    /// as instances.</summary>
    private void Arrange()
    {
        // Returns when there is no width yet or the column mode has not changed, so resizes within
        // one mode don't rebuild the tree.
        if (_width <= 0 || _twoColumns == TwoColumns) return;
        _twoColumns = TwoColumns;
        // Each section is detached from its old panel first. A XAML element can have only one
        // parent, so adding it to the new panel while still attached would fail.
        foreach (var control in new[] { _signIn, _yours, _pulse, _ask, _moves, _newListings, _sectors, _trending,
                     _editors, _mentions, _browse, _learn })
            (control.Parent as Panel)?.Children.Remove(control);
        // Two-column mode uses a star column for the market sections and a fixed RailWidth column
        // for the company lists, both aligned to the top so their heights don't stretch each
        // other.
        if (TwoColumns)
        {
            var left = Ui.V(ColumnGap, _pulse, _ask, _moves, _newListings, _learn);
            var right = Ui.V(ColumnGap, _signIn, _yours, _sectors, _trending, _editors, _mentions, _browse);
            var grid = new Grid { ColumnSpacing = ColumnGap };
            grid.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new() { Width = new GridLength(RailWidth) });
            Grid.SetColumn(right, 1);
            left.VerticalAlignment = VerticalAlignment.Top;
            right.VerticalAlignment = VerticalAlignment.Top;
            grid.Children.Add(left);
            grid.Children.Add(right);
            _layout.Content = grid;
        }
        else _layout.Content = Ui.V(24, _signIn, _yours, _pulse, _ask, _sectors, _moves, _trending, _editors,
            _mentions, _newListings, _browse, _learn);
        // The sign-in card is laid out for the column mode it was built in, and Refresh builds it
        // before the first width arrives, so a shown card is rebuilt for the new mode.
        if (_signIn.Content != null) _signIn.Content = SignInCard();
        // Re-renders the cards whose layout depends on the column mode, once data exists.
        if (_loaded) RenderWidthSized();
    }

    /// <summary>
    /// Loads every section. All queries run concurrently, and the results are stored and rendered.
    /// A quotes batch for the mover pool and follows comes next, then the sparklines. With inPlace
    /// false, skeletons are shown first.
    /// </summary>
    private async Task Refresh(bool inPlace = false)
    {
        // Only the three largest sections get skeletons; the others keep their old content until
        // replaced.
        if (!inPlace)
        {
            _pulse.Content = Ui.Skeleton(double.NaN, 176);
            _moves.Content = Ui.Skeleton(double.NaN, 300);
            _sectors.Content = Ui.Skeleton(double.NaN, 330);
        }
        _banner.Children.Clear();
        _banner.Visibility = Visibility.Collapsed;
        // Rebuilt on every Refresh, so visitors see the sign-in card and members get null, which
        // empties the slot.
        _signIn.Content = Session.IsMember ? null : SignInCard();
        // Every query is started before any await, so they run concurrently. Try turns a failure
        // into (null, error), which means WhenAll doesn't throw and one failed query doesn't block
        // the others.
        var indices = Try(GraphQL.QueryResult<MarketIndicesData>(cancellationToken: Life));
        var sectors = Try(GraphQL.QueryResult<SectorPerformanceData>(cancellationToken: Life));
        var picks = Try(GraphQL.QueryResult<GetEditorsPicksData>(new { limit = 10 }, Life));
        var trending = Try(GraphQL.QueryResult<GetTrendingData>(new { limit = 20 }, Life));
        var learn = Try(GraphQL.QueryResult<EducationArticlesData>(cancellationToken: Life));
        var why = Try(GraphQL.QueryResult<MoverExplanationsData>(cancellationToken: Life));
        var listings = Try(GraphQL.QueryResult<NewListingsData>(cancellationToken: Life));
        var sectorList = Try(GraphQL.QueryResult<CompanySectorsData>(new { region = (string?)null }, Life));
        var exchanges = Try(GraphQL.QueryResult<CompanyExchangesData>(cancellationToken: Life));
        var mentions = Try(GraphQL.QueryResult<GetTrendingMentionsData>(new { limit = 8 }, Life));
        // Visitors skip the favourites query. A completed (null, null) task keeps WhenAll and the
        // later reads uniform.
        var followed = Session.IsMember
            ? Try(GraphQL.QueryResult<GetFavouritedCompaniesData>(cancellationToken: Life))
            : Task.FromResult<(GraphQLResult<GetFavouritedCompaniesData>? Response, Exception? Error)>((null, null));
        await Task.WhenAll(indices, sectors, picks, trending, learn, why, listings, sectorList, exchanges,
                           followed, mentions);
        // Life is cancelled when the page goes away, so nothing below touches the UI after that.
        if (Life.IsCancellationRequested) return;

        // Only the indices result decides the offline banner. It shows when that result came from
        // the cache, with the save time when one is known.
        var (indexResult, error) = indices.Result;
        _banner.Visibility = indexResult?.FromCache == true ? Visibility.Visible : Visibility.Collapsed;
        if (indexResult?.FromCache == true)
            _banner.Children.Add(Ui.Banner("You're offline.",
                indexResult.CachedAt is { } saved ? "Showing prices from " + Formatters.Clock(saved) + "."
                                                  : "Showing the last prices Weldefen saved.",
                InfoBarSeverity.Warning));
        // With no indices, a failed query shows an error banner whose retry runs a full Refresh
        // with skeletons. A query that succeeded but returned nothing shows a plain caption
        // instead.
        _indices = indexResult?.Data.MarketIndices ?? [];
        if (_indices.Count == 0)
            _pulse.Content = error != null
                ? Ui.Banner("Couldn't load indices.", ErrorText.UserMessage(error), InfoBarSeverity.Error,
                    () => _ = Refresh())
                : Ui.Caption("Index levels aren't available right now.", null, true);
        // With no sector quotes, a failure shows an error banner; a successful empty result sets
        // null, leaving the section empty.
        var (sectorResult, sectorError) = sectors.Result;
        _sectorQuotes = sectorResult?.Data.SectorPerformance ?? [];
        if (_sectorQuotes.Count == 0)
            _sectors.Content = sectorError == null ? null : Ui.Banner("Couldn't load sectors.", ErrorText.UserMessage(sectorError),
                InfoBarSeverity.Error, () => _ = Refresh());
        // GroupBy followed by First keeps one explanation per company, so ToDictionary cannot meet
        // a duplicate key.
        _why = (why.Result.Response?.Data.MoverExplanations ?? [])
            .GroupBy(e => e.CompanyId).ToDictionary(g => g.Key, g => g.First());
        _listings = listings.Result.Response?.Data.NewListings ?? [];
        // Counts sectors other than one named exactly "Other" (the comparison is case-sensitive);
        // the count becomes the browse card's subtitle.
        var sectorCount = (sectorList.Result.Response?.Data.CompanySectors ?? [])
            .Count(s => s.Name != "Other");
        var exchangeCodes = (exchanges.Result.Response?.Data.CompanyExchanges ?? []).Select(e => e.Code).ToList();
        _browse.Content = BrowseCard(sectorCount, exchangeCodes);
        RenderLearn(learn.Result.Response?.Data.EducationArticles ?? []);
        _mentions.Content = MentionsCard(mentions.Result.Response?.Data.TrendingMentions);

        // An empty list stands in for a failed query, so the cards below simply collapse.
        var editors = picks.Result.Response?.Data.EditorsPicks ?? [];
        var trend = trending.Result.Response?.Data.Trending ?? [];
        var seen = new HashSet<string>();
        // The pool is editor's picks followed by trending, kept only for ASX, with duplicate ids
        // dropped. The exchange test runs first, so seen.Add is called only for ASX rows and the
        // first occurrence wins. For example, picks [A] and trending [A, B on another exchange]
        // give [A].
        var pool = editors.Concat(trend).Where(c => c.ExchangeCode == "ASX" && seen.Add(c.Id)).ToList();
        // The error banner appears only when the pool is empty and the picks query failed; a
        // trending failure alone shows nothing. RenderMoves leaves an InfoBar in place when there
        // are no movers.
        if (pool.Count == 0 && picks.Result.Error != null)
            _moves.Content = Ui.Banner("Couldn't load movers.", ErrorText.UserMessage(picks.Result.Error),
                InfoBarSeverity.Error, () => _ = Refresh());
        // Only the first YourCompaniesShown follows are quoted and listed.
        var own = (followed.Result.Response?.Data.FavouritedCompanies ?? []).Take(YourCompaniesShown).ToList();
        var poolIds = pool.Select(c => c.Id).ToHashSet();
        // A single quotes request covers the pool plus any follows not already in it, so no
        // company is requested twice.
        var batch = await Quotes.Rows(GraphQL, pool.Cast<ICompanyIdentity>().Concat(own.Where(c => !poolIds.Contains(c.Id))));
        if (Life.IsCancellationRequested) return;
        // Only rows that came back with a quote are kept; company cards show "-" for the rest.
        _quotes = batch.Where(r => r.Quote != null).ToDictionary(r => r.Id, r => r.Quote!);
        // Movers are pool rows ranked by absolute percent change. A missing change scores Abs(-1)
        // = 1, so it ranks as a 1% move; for example, −3.2, null and +0.5 order as −3.2, null,
        // +0.5. The top six are kept.
        _movers = batch.Where(r => poolIds.Contains(r.Id)).OrderByDescending(r => Math.Abs(r.DeltaPercent ?? -1))
            .Take(6).ToList();
        _yours.Content = Session.IsMember ? YourCompaniesCard(own) : null;
        // Takes the first three entries of the trending list as returned, not the filtered pool.
        _trending.Content = CompanyCard("Trending on the ASX", trend.Take(3).Cast<ICompanyIdentity>().ToList());
        // Every editor's pick returned is listed, up to the query limit of 10.
        _editors.Content = CompanyCard("Editor's picks · this week", editors.Cast<ICompanyIdentity>().ToList());

        // Set only after every field is filled, so the resize path never renders half-loaded data.
        _loaded = true;
        // The refresher is marked only when the indices came live rather than from the cache.
        if (indexResult?.FromCache != true) Refresher.MarkLoaded();
        RenderWidthSized();
        // Analytics records the page as shown only when there were companies to rank.
        if (pool.Count > 0) Services.Analytics.ContentShown("discover");
        // Sparklines load after the page is drawn, so the movers grid appears first and is redrawn
        // when the prices arrive.
        await LoadSparks(_movers.Select(m => m.Id).ToList());
    }

    /// <summary>
    /// Awaits the query and returns its result with a null error, or null with the caught
    /// exception, including cancellation.
    /// </summary>
    private static async Task<(GraphQLResult<T>? Response, Exception? Error)> Try<T>(Task<GraphQLResult<T>> task)
    {
        try { return (await task, null); }
        catch (Exception error) { return (null, error); }
    }

    /// <summary>
    /// Fetches price histories for the current movers and redraws their cards. An empty id list
    /// skips the request, and any failure is caught, leaving the cards without lines.
    /// </summary>
    private async Task LoadSparks(List<string> ids)
    {
        if (ids.Count == 0) return;
        try
        {
            var data = await GraphQL.Query<MoverSparklinesData>(new { companyIds = ids }, Life);
            // Keeps only finite prices and drops series with fewer than two points, because
            // Sparkline divides by Count - 1.
            _sparks = data.CompanyQuotes
                .Select(c => (c.Id, Prices: (c.PriceHistory ?? []).Select(p => p.Price).Where(double.IsFinite).ToList()))
                .Where(c => c.Prices.Count >= 2).ToDictionary(c => c.Id, c => c.Prices);
            if (!Life.IsCancellationRequested) RenderMoves();
        }
        catch (Exception) { }
    }

    /// <summary>Width-dependent sections only, so a resize never re-hits the API.</summary>
    private void RenderWidthSized()
    {
        // The pulse is rebuilt only when indices exist; otherwise the banner or caption Refresh
        // placed there stays. Sectors follow the same rule.
        if (_indices.Count > 0) _pulse.Content = PulseCard();
        RenderMoves();
        // ListingsSection returns null when there are no listings, which empties the slot.
        _newListings.Content = ListingsSection();
        if (_sectorQuotes.Count > 0) _sectors.Content = SectorsCard();
    }

    /// <summary>The market pulse: the lead index large, the other indices in a grid beneath it, on a dark
    /// ground (the theme's own card in high contrast). The grid takes four columns when the width allows.</summary>
    private FrameworkElement PulseCard()
    {
        // High contrast is read each time the card is built, so a change shows on the next render.
        bool highContrast = new AccessibilitySettings().HighContrast;
        // Formats a change with an arrow only when arrows are enabled and the value is nonzero. It
        // is green for up, red for down and muted for flat, or primary text in high contrast, and
        // the spoken form is set as its accessible name.
        TextBlock Change(double p, double size)
        {
            var text = Ui.Figure((!Ui.ShowArrows || p == 0 ? "" : p > 0 ? "▲ " : "▼ ") + Formatters.Percent(p, 2),
                size, highContrast ? Ui.TextPrimary : new SolidColorBrush(p > 0 ? PulseUp : p < 0 ? PulseDown : PulseMuted));
            AutomationProperties.SetName(text, Formatters.SpokenChange(p));
            return text;
        }
        Brush ink = highContrast ? Ui.TextPrimary : new SolidColorBrush(PulseInk);
        Brush muted = highContrast ? Ui.TextSecondary : new SolidColorBrush(PulseMuted);
        Brush hairline = highContrast ? Ui.Divider : new SolidColorBrush(PulseHairline);

        // The first index leads. RenderWidthSized calls PulseCard only when _indices is not empty,
        // so this index exists.
        var lead = _indices[0];
        var badge = new Border
        {
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(20, 255, 255, 255)),
            CornerRadius = new CornerRadius(12), Padding = new Thickness(10, 4, 10, 4),
            Child = Ui.H(6, [new Ellipse { Width = 7, Height = 7, Fill = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 62, 207, 142)) },
                             Ui.Text("ASX · 20 MIN DELAY", 11, FontWeights.SemiBold, ink)])
        };
        // Centres the dot and the label inside the badge.
        foreach (var element in ((StackPanel)badge.Child).Children.OfType<FrameworkElement>())
            element.VerticalAlignment = VerticalAlignment.Center;
        // The update time is read when the card is built, so it changes only on the next render.
        var timestamp = Ui.Text(Refresher.UpdatedText, 11, brush: muted);
        timestamp.VerticalAlignment = VerticalAlignment.Center;
        var header = Ui.Row("Auto,*", 8, badge, timestamp);
        var level = Ui.Figure(Formatters.Level(lead.Level), 40, ink, FontWeights.Medium);
        var leadRow = Ui.H(18, [
            Ui.V(4, [Ui.Text(lead.Name, 12, brush: muted, wrap: true), level]),
            Change(lead.ChangePercent, 14)
        ]);
        ((FrameworkElement)leadRow.Children[1]).VerticalAlignment = VerticalAlignment.Bottom;
        ((FrameworkElement)leadRow.Children[1]).Margin = new Thickness(0, 0, 0, 6);
        // Screen readers hear the lead row as one phrase: name, level and spoken change.
        AutomationProperties.SetName(leadRow, $"{lead.Name}, {Formatters.Level(lead.Level)}, {Formatters.SpokenChange(lead.ChangePercent)}");

        // Up to eight further indices go into the grid below the lead.
        var rest = _indices.Skip(1).Take(8).ToList();
        // Four columns when the main column is wider than 520, otherwise two; eight indices in
        // four columns make two rows.
        int columns = MainWidth > 520 ? 4 : 2;
        var grid = new Grid { RowSpacing = 12, Margin = new Thickness(0, 16, 0, 0), Padding = new Thickness(0, 12, 0, 0),
                              BorderBrush = hairline, BorderThickness = new Thickness(0, 1, 0, 0) };
        for (int i = 0; i < columns; i++) grid.ColumnDefinitions.Add(new());
        for (int i = 0; i < rest.Count; i++)
        {
            // A row definition is added as each row starts, so the grid has exactly as many rows
            // as it needs.
            if (i % columns == 0) grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
            var index = rest[i];
            // The first tile in each row has no left rule and no left padding, so rows line up
            // with the card edge; later tiles get a hairline divider and padding.
            var tile = new Border
            {
                BorderBrush = hairline, BorderThickness = new Thickness(i % columns == 0 ? 0 : 1, 0, 0, 0),
                Padding = new Thickness(i % columns == 0 ? 0 : 14, 0, 12, 0),
                Child = Ui.V(3, [Ui.Text(index.Name, 11, brush: muted), Ui.Figure(Formatters.Level(index.Level), 15, ink, FontWeights.Medium), Change(index.ChangePercent, 11)])
            };
            AutomationProperties.SetName(tile, $"{index.Name}, {Formatters.Level(index.Level)}, {Formatters.SpokenChange(index.ChangePercent)}");
            Grid.SetRow(tile, i / columns);
            Grid.SetColumn(tile, i % columns);
            grid.Children.Add(tile);
        }
        // The grid is included only when there are indices beyond the lead.
        return new Border
        {
            Background = highContrast ? Ui.CardFill : new SolidColorBrush(PulseGround),
            BorderBrush = highContrast ? Ui.CardStroke : null, BorderThickness = new Thickness(highContrast ? 1 : 0),
            CornerRadius = new CornerRadius(18), Padding = new Thickness(20, 18, 20, 16),
            Child = Ui.V(14, header, leadRow, rest.Count > 0 ? grid : null)
        };
    }

    /// <summary>The Talk tile beside the Ask card: the voice orb on a dark tile, opening the voice window.</summary>
    private Button TalkTile()
    {
        var orb = new VoiceOrb(48) { Margin = new Thickness(-12, -12, -6, -12), VerticalAlignment = VerticalAlignment.Center };
        var caption = Ui.Text("Talk", 14, FontWeights.SemiBold, new SolidColorBrush(Microsoft.UI.Colors.White), true);
        caption.VerticalAlignment = VerticalAlignment.Center;
        var blob = new Border
        {
            CornerRadius = new CornerRadius(8),
            Background = new SolidColorBrush(PulseGround),
            Padding = new Thickness(12, 0, 16, 0),
            Child = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, VerticalAlignment = VerticalAlignment.Center,
                                     Children = { orb, caption } }
        };
        // Opens the voice window. Zero padding and stretch let the dark tile fill the row height
        // beside the Ask card.
        var button = Ui.RowButton(blob, () => VoiceWindow.Open(), "Talk to Weldefen");
        button.Padding = new Thickness(0);
        button.VerticalAlignment = VerticalAlignment.Stretch;
        button.VerticalContentAlignment = VerticalAlignment.Stretch;
        ToolTipService.SetToolTip(button, "Talk to Weldefen");
        return button;
    }

    private Button AskCard()
    {
        // A gradient square holding the Ask surface's glyph, centred by the two lines after it.
        var badge = new Border
        {
            Width = 32, Height = 32, CornerRadius = new CornerRadius(9),
            Background = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0), EndPoint = new Point(1, 1),
                GradientStops =
                {
                    new GradientStop { Color = Windows.UI.Color.FromArgb(255, 47, 99, 214), Offset = 0 },
                    new GradientStop { Color = Windows.UI.Color.FromArgb(255, 20, 42, 120), Offset = 1 },
                }
            },
            Child = Ui.Icon(SurfaceInfo.Glyph(Surface.Ask), 15, new SolidColorBrush(Microsoft.UI.Colors.White))
        };
        ((FrameworkElement)badge.Child).HorizontalAlignment = HorizontalAlignment.Center;
        ((FrameworkElement)badge.Child).VerticalAlignment = VerticalAlignment.Center;
        var column = Ui.V(2, [
            Ui.Text("Ask Weldefen in plain English", 14, FontWeights.SemiBold, Ui.Brush("AccentSoftInkBrush"), true),
            Ui.Caption($"“{AskExample}”")
        ]);
        var blob = new Border
        {
            Background = Ui.Brush("AccentSoftBrush"), BorderBrush = Ui.CardStroke, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8), Padding = new Thickness(16, 12, 16, 12),
            Child = Ui.Row("Auto,*,Auto", 12, badge, column, Ui.Icon("\uE72A", 14, Ui.AccentInk))
        };
        // Opens Ask with the example as the question; the accessible name reads the example aloud.
        var button = Ui.RowButton(blob, () => Nav.Ask(null, AskExample),
            $"Ask Weldefen in plain English, for example {AskExample}");
        button.Padding = new Thickness(0);
        return button;
    }

    /// <summary>Movers as a grid filling the column, as many cards a row as fit.</summary>
    private void RenderMoves()
    {
        // Called from Refresh, resizes and the sparkline load; it does nothing before the first
        // complete Refresh.
        if (!_loaded) return;
        if (_movers.Count == 0)
        {
            // Keep a banner if the failure put one here; otherwise an empty state.
            if (_moves.Content is not InfoBar)
                _moves.Content = Ui.Empty("\uE8CB", "No moves yet",
                    "Prices appear here once the market opens.");
            return;
        }
        double width = MainWidth;
        // Counts the cards whose minimum widths plus the gaps between them fit, with at least one.
        // A main column of 832 gives (832+14)/270 = 3.
        int columns = Math.Max(1, (int)((width + MoveCardGap) / (MoveCardMinWidth + MoveCardGap)));
        // Capped at six, at three rows in two-column mode or two rows in one column, and at the
        // number of movers.
        int shown = Math.Min(Math.Min(6, columns * (TwoColumns ? 3 : 2)), _movers.Count);
        // For example, four columns and six movers show four. With fewer movers than columns, such
        // as two movers in three columns, all of them stay.
        if (shown >= columns) shown -= shown % columns; // no ragged bottom row
        // Shares the width left after the gaps; 832 across three columns gives (832 - 28) / 3 =
        // 268 per card.
        double cardWidth = (width - MoveCardGap * (columns - 1)) / columns;
        var grid = new Grid { ColumnSpacing = MoveCardGap, RowSpacing = MoveCardGap };
        for (int c = 0; c < columns; c++) grid.ColumnDefinitions.Add(new());
        for (int i = 0; i < shown; i++)
        {
            if (i % columns == 0) grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
            var card = MoveCard(_movers[i], cardWidth);
            Grid.SetRow(card, i / columns);
            Grid.SetColumn(card, i % columns);
            grid.Children.Add(card);
        }
        // The heading mentions explanations only when at least one was loaded.
        string title = _why.Count > 0 ? "Today's ASX moves, explained" : "Today's moves on the ASX";
        var all = Ui.Link("See all", () => Nav.Select(Surface.Movers));
        all.HorizontalAlignment = HorizontalAlignment.Right;
        _moves.Content = Ui.V(10, Ui.Row("*,Auto", 8, Ui.SectionHeader(title), all), grid);
    }

    /// <summary>
    /// One mover card: a header with logo, name and price, an optional sparkline, then the headline
    /// or a fallback caption. Clicking it opens the company.
    /// </summary>
    private Button MoveCard(CompanyQuoteRow row, double width)
    {
        var company = row.Company;
        var quote = row.Quote;
        var why = _why.GetValueOrDefault(row.Id);
        // With a quote, the price sits over its change; without one, the card shows "-".
        FrameworkElement move = quote != null
            ? Ui.V(2, Ui.Figure(quote.Value, 13, weight: FontWeights.Medium), Ui.Change(quote.DeltaPercent, 11))
            : Ui.Figure("-", 13, Ui.TextSecondary);
        if (move is StackPanel moveColumn) moveColumn.HorizontalAlignment = HorizontalAlignment.Right;
        // The caption joins exchange and ticker with a colon, skipping whichever is null.
        var header = Ui.Row("Auto,*,Auto", 10, Ui.Logo(company.LogoUri, company.Name, 30),
                            Ui.V(1, Ui.Strong(company.Name, 13), Ui.Caption(string.Join(":", new[] { company.ExchangeCode, company.TickerCode }.Where(s => s != null)))),
                            move);
        var column = Ui.V(10, header);
        // The line spans the card width less its 14 padding on each side, with 40 as the minimum.
        // It is coloured up when the quote is up or there is no quote.
        if (_sparks.GetValueOrDefault(row.Id) is { Count: >= 2 } spark)
            column.Children.Add(Sparkline(spark, Math.Max(40, width - 28), 34, quote?.IsUp ?? true));
        if (why != null)
        {
            var headline = Ui.Body(why.Headline, null, true);
            headline.MaxLines = 2;
            headline.TextTrimming = TextTrimming.CharacterEllipsis;
            column.Children.Add(headline);
        }
        // The headline is cut at two lines with an ellipsis; without an explanation, the card
        // shows the exchange and the delay note.
        if (why == null) // no explanation: the exchange and the price delay instead
            column.Children.Add(Ui.H(5, Ui.Icon("\uE823", 11, Ui.TextSecondary),
                Ui.Caption(string.Join(" · ", new[] { company.ExchangeCode, "20 min delayed" }.Where(s => s != null)))));
        else if (Formatters.Date(why.PublishedAt) is {} at) column.Children.Add(Ui.Caption(Formatters.ShortDate(at)));
        var card = Ui.Card(column, 14);
        card.VerticalAlignment = VerticalAlignment.Stretch;
        // The accessible label joins name, price, spoken change and headline, leaving out
        // whichever is missing.
        var button = Ui.RowButton(card, () => Nav.OpenCompany(row.Id),
            string.Join(", ", new[] { company.Name, quote?.Value, quote == null ? null : Formatters.SpokenChange(quote.DeltaPercent), why?.Headline }.Where(s => s != null)));
        button.Padding = new Thickness(0);
        button.VerticalAlignment = VerticalAlignment.Stretch;
        button.VerticalContentAlignment = VerticalAlignment.Stretch;
        return button;
    }

    /// <summary>A thin trend line across the given width, auto-ranged to the points.</summary>
    private static Polyline Sparkline(List<double> points, double width, double height, bool up)
    {
        // Scales the points from the series minimum to its maximum. A flat series gets a span of 1
        // to avoid dividing by zero, which puts every point on the bottom line.
        double low = points.Min(), span = points.Max() - low;
        if (span == 0) span = 1;
        // Needs at least two points; the points are spread evenly so the first sits at x 0 and the
        // last at the full width.
        double step = width / (points.Count - 1);
        var line = new Polyline
        {
            Stroke = up ? Ui.Up : Ui.Down, StrokeThickness = 1.5, Height = height, Width = width,
            StrokeLineJoin = PenLineJoin.Round
        };
        // The lowest price maps to height - 1 and the highest to 1, inverted because y grows
        // downward; at height 34 those are 33 and 1.
        for (int i = 0; i < points.Count; i++)
            line.Points.Add(new Point(i * step, height - 1 - (points[i] - low) / span * (height - 2)));
        AutomationProperties.SetAccessibilityView(line, AccessibilityView.Raw); // decoration
        return line;
    }

    /// <summary>Newly listed companies, in a two-up grid at wider widths; nothing when there are none.</summary>
    private UIElement? ListingsSection()
    {
        // Returns null when there are no listings, which empties the section.
        if (_listings.Count == 0) return null;
        // Two columns from a main width of 560, otherwise one.
        int columns = MainWidth >= 560 ? 2 : 1;
        var grid = new Grid();
        for (int c = 0; c < columns; c++) grid.ColumnDefinitions.Add(new());
        for (int i = 0; i < _listings.Count; i++)
        {
            if (i % columns == 0) grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
            var listing = _listings[i];
            // A parse failure reads "recently", never today's date.
            var ago = ListedAgo(listing.DateListed);
            var cell = Ui.RowButton(Ui.Row("Auto,*,Auto", 10,
                    Ui.Logo(listing.LogoUri, listing.Name, 28),
                    Ui.V(1, Ui.Strong(listing.Name, 13), Ui.Caption(string.Join(" · ", new[] { listing.Ticker, listing.Sector }.Where(s => s != null)))),
                    Ui.Caption(ago)),
                () => Nav.OpenCompany(listing.CompanyId), listing.Name + ", listed " + ago);
            cell.CornerRadius = new CornerRadius(0);
            var wrapper = new Border
            {
                BorderBrush = Ui.Divider,
                BorderThickness = new Thickness(i % columns == 0 ? 0 : 1, i >= columns ? 1 : 0, 0, 0),
                Child = cell
            };
            Grid.SetRow(wrapper, i / columns);
            Grid.SetColumn(wrapper, i % columns);
            grid.Children.Add(wrapper);
        }
        return Ui.V(10, Ui.SectionHeader("New on the ASX"), Ui.Card(grid, 0));
    }

    /// <summary>
    /// Turns a listing date into a short age. Dates in the future count as today, and whole days
    /// are bucketed by integer division: 20 days gives "2w ago", 56 gives "1mo ago", 100 gives "3mo
    /// ago" and 400 gives "1y ago".
    /// </summary>
    private static string ListedAgo(string raw)
    {
        if (Formatters.Date(raw) is not { } listed) return "recently";
        int days = Math.Max(0, (int)(DateTimeOffset.Now - listed).TotalDays);
        return days switch
        {
            0 => "today",
            < 14 => $"{days}d ago",
            < 56 => $"{days / 7}w ago",
            < 365 => $"{days / 30}mo ago",
            _ => $"{days / 365}y ago",
        };
    }

    /// <summary>
    /// Shows up to three articles in equal star columns; with none, the section is set to null.
    /// </summary>
    private void RenderLearn(List<EducationArticleSummary> articles)
    {
        if (articles.Count == 0) { _learn.Content = null; return; }
        var tiles = articles.Take(3).Select(a => LearnPage.ArticleTile(a, () => Nav.Go(new Route.Article(a.Id)))).ToArray();
        // The column spec repeats "*" once per tile, such as "*,*,*" for three.
        var row = Ui.Row(string.Join(",", tiles.Select(_ => "*")), 10, tiles);
        // Stretching makes the tiles in the row share one height.
        foreach (var tile in row.Children.OfType<FrameworkElement>()) tile.VerticalAlignment = VerticalAlignment.Stretch;
        // The header is one hit target to Learn.
        var title = Ui.RowButton(Ui.SectionHeader("Learn the basics"), () => Nav.Select(Surface.Learn), "Learn the basics, opens Learn");
        title.Padding = new Thickness(0);
        var all = Ui.Link("See all", () => Nav.Select(Surface.Learn));
        all.HorizontalAlignment = HorizontalAlignment.Right;
        _learn.Content = Ui.V(8, Ui.Row("Auto,*", 8, title, all), row);
    }

    /// <summary>Sign-in prompt — only for visitors.</summary>
    private FrameworkElement SignInCard()
    {
        var column = Ui.V(3, Ui.Strong("Browse without an account", 14, true), Ui.Caption("Sign in to follow companies and message their IR teams.", null, true));
        // The sign-in callback runs a full Refresh, so afterwards the card and the follows are
        // redrawn for a member.
        var cta = Ui.Button("Sign in", () => Member(() => _ = Refresh()));
        // In the narrow rail the text and button stack; in one wide column they sit side by side.
        return Ui.Card(TwoColumns ? Ui.V(12, column, cta) : Ui.Row("*,Auto", 16, column, cta), 16);
    }

    private FrameworkElement SectorsCard()
    {
        // Sectors are listed best to worst by percent change.
        var sorted = _sectorQuotes.OrderByDescending(s => s.ChangePercent).ToList();
        // The bar scale is the largest absolute move but at least 1. With a top move of 0.6%, a
        // 0.6% sector fills 60% of the half-bar instead of all of it.
        double scale = Math.Max(1, sorted.Max(s => Math.Abs(s.ChangePercent)));
        // Bars are wider only in the single-column layout at widths of 600 or more.
        var barWidth = !TwoColumns && _width >= 600 ? 120.0 : 88.0;

        FrameworkElement Row(MarketIndexQuote s)
        {
            double p = s.ChangePercent;
            // Moves under 0.05% count as flat: no sign, grey text, an empty bar and "unchanged" as
            // the label. Such a value would show as 0.0 at one decimal place anyway.
            bool flat = Math.Abs(p) < 0.05;
            // Negative values use the Unicode minus sign, and the value is shown to one decimal
            // place.
            var change = Ui.Figure((flat ? "" : p > 0 ? "+" : "−") + Math.Abs(p).ToString("N1") + "%", 12,
                flat ? Ui.TextSecondary : p > 0 ? Ui.Up : Ui.Down, FontWeights.Medium);
            change.HorizontalAlignment = HorizontalAlignment.Right;
            var nameLabel = Ui.Body(ShortSectorNames.GetValueOrDefault(s.Name, s.Name), null, false);
            nameLabel.TextTrimming = TextTrimming.CharacterEllipsis;
            // The row spec fixes the bar and figure columns, such as "*,120,52", leaving the rest
            // to the name.
            var cell = Ui.RowButton(Ui.Row($"*,{barWidth},52", 10, nameLabel,
                ZeroBar(flat ? 0 : Math.Min(1, Math.Abs(p) / scale), p > 0, barWidth), change), () => Nav.Go(new Route.Sector(s.Name)),
                flat ? s.Name + ", unchanged" : s.Name + ", " + Formatters.SpokenChange(p));
            cell.MinHeight = 30;
            cell.Padding = new Thickness(14, 4, 14, 4);
            return cell;
        }
        var all = Ui.Link("See all", () => Nav.Select(Surface.Sectors));
        all.HorizontalAlignment = HorizontalAlignment.Right;
        // The heading says "today" during ASX trading hours and "last session" otherwise.
        var heading = Ui.Row("*,Auto", 8,
            Ui.SectionHeader(MarketOpen() ? "ASX sectors today" : "ASX sectors · last session"),
            all);
        heading.Margin = new Thickness(14, 12, 14, 4);
        // Two columns at desktop width read better than one very long list.
        if (!TwoColumns && _width >= 600)
        {
            // Half rounds up, so eleven sectors split 6 and 5, and the order runs down the left
            // column and then the right.
            int half = (sorted.Count + 1) / 2;
            FrameworkElement Column(IEnumerable<MarketIndexQuote> rows) => Ui.V(0, rows.Select(Row).ToArray());
            var lists = Ui.Row("*,*", 24, Column(sorted.Take(half)), Column(sorted.Skip(half)));
            foreach (var col in lists.Children.OfType<FrameworkElement>()) col.VerticalAlignment = VerticalAlignment.Top;
            return Ui.Card(Ui.V(0, heading, lists, new Border { Height = 6 }), 0);
        }
        return Ui.Card(Ui.V(0, heading, Ui.V(0, sorted.Select(Row).ToArray()), new Border { Height = 6 }), 0);
    }

    /// <summary>A change bar growing from a zero line at the middle: positives right of it, negatives
    /// left, a full half-width at the largest move.</summary>
    private static FrameworkElement ZeroBar(double fraction, bool up, double width)
    {
        // The zero line sits at half the width, and the bar covers fraction of one half. At width
        // 88 and fraction 0.5, an up bar is 22 wide, starting at 44.
        double half = width / 2;
        var bar = new Grid { Width = width, Height = 12 };
        bar.Children.Add(new Border { Height = 6, CornerRadius = new CornerRadius(3), Background = Ui.Brush("SkeletonBrush"), VerticalAlignment = VerticalAlignment.Center });
        // A zero fraction draws only the track and the zero line.
        if (fraction > 0)
            bar.Children.Add(new Border
            {
                Width = half * fraction, Height = 6, CornerRadius = new CornerRadius(3),
                Background = up ? Ui.Up : Ui.Down,
                HorizontalAlignment = up ? HorizontalAlignment.Left : HorizontalAlignment.Right,
                Margin = up ? new Thickness(half, 0, 0, 0) : new Thickness(0, 0, half, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
        bar.Children.Add(new Rectangle { Width = 1, Height = 12, Fill = Ui.TextTertiary, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(half, 0, 0, 0) });
        AutomationProperties.SetAccessibilityView(bar, AccessibilityView.Raw); // decoration
        return bar;
    }

    /// <summary>ASX trading hours: weekdays, 10:00 to 16:00 Sydney time.</summary>
    private static bool MarketOpen()
    {
        // Converts the local time to the Windows zone "AUS Eastern Standard Time", which follows
        // daylight saving.
        var sydney = TimeZoneInfo.ConvertTime(DateTimeOffset.Now,
            TimeZoneInfo.FindSystemTimeZoneById("AUS Eastern Standard Time"));
        // Open from 10:00 up to 15:59, Monday to Friday.
        return sydney.DayOfWeek is >= DayOfWeek.Monday and <= DayOfWeek.Friday
            && sydney.Hour is >= 10 and < 16;
    }

    /// <summary>Signed-in follows; a company without a quote shows "-".</summary>
    private FrameworkElement YourCompaniesCard(List<FlowCompanyRow> companies)
    {
        // Followed companies use the shared company card; with none, it shows a heading and a
        // prompt to follow.
        if (companies.Count > 0) return CompanyCard("Your companies", companies.Cast<ICompanyIdentity>().ToList());
        var heading = Ui.SectionHeader("Your companies");
        heading.Margin = new Thickness(14, 12, 14, 4);
        var description = Ui.Caption("Follow a company to see its announcements here.", null, true);
        description.Margin = new Thickness(14, 0, 14, 12);
        return Ui.Card(Ui.V(0, heading, description), 0);
    }

    /// <summary>Companies as full-bleed rows inside one card, under a header.</summary>
    private FrameworkElement? CompanyCard(string title, List<ICompanyIdentity> companies)
    {
        // Returns null when the list is empty, leaving the slot empty.
        if (companies.Count == 0) return null;
        var rows = Ui.V(0, []);
        for (int i = 0; i < companies.Count; i++)
        {
            var company = companies[i];
            // The quote comes from the last batch; a company missing from it shows "-".
            var quote = _quotes.GetValueOrDefault(company.Id);
            // Only followed companies carry an industry, so only they show one in the caption.
            var sector = (company as FlowCompanyRow)?.Industry;
            FrameworkElement move = quote != null
                ? Ui.V(1, Ui.Figure(quote.Value, 12, weight: FontWeights.Medium), Ui.Change(quote.DeltaPercent, 11))
                : Ui.Figure("-", 12, Ui.TextSecondary);
            if (move is StackPanel moveColumn) moveColumn.HorizontalAlignment = HorizontalAlignment.Right;
            var cell = Ui.RowButton(Ui.Row("Auto,*,Auto", 10, Ui.Logo(company.LogoUri, company.Name, 28),
                Ui.V(1, Ui.Strong(company.Name, 13), Ui.Caption(string.Join(" · ", new[] { company.TickerCode, company.ExchangeCode, sector }.Where(s => s != null)))),
                move), () => Nav.OpenCompany(company.Id),
                string.Join(", ", new[] { company.Name, quote?.Value, quote == null ? null : Formatters.SpokenChange(quote.DeltaPercent), company.TickerCode }.Where(s => s != null)));
            cell.CornerRadius = new CornerRadius(0);
            // A top rule on every row but the first divides the rows without a line under the
            // header.
            rows.Children.Add(new Border { BorderBrush = Ui.Divider, BorderThickness = new Thickness(0, i > 0 ? 1 : 0, 0, 0), Child = cell });
        }
        var header = Ui.SectionHeader(title);
        header.Margin = new Thickness(14, 12, 14, 4);
        return Ui.Card(Ui.V(0, header, rows), 0);
    }

    /// <summary>
    /// Lists trending topics, then influencers under a "VOICES" label, all in one card; returns
    /// null when both are empty or missing.
    /// </summary>
    private FrameworkElement? MentionsCard(GetTrendingMentionsData.TrendingMentionsResult? data)
    {
        var topics = data?.Topics ?? [];
        var influencers = data?.Influencers ?? [];
        if (topics.Count == 0 && influencers.Count == 0) return null;
        var header = Ui.SectionHeader("Trending mentions");
        header.Margin = new Thickness(14, 12, 14, 4);
        var rows = Ui.V(0, header);
        for (int i = 0; i < topics.Count; i++)
        {
            var topic = topics[i];
            // Maps the trend direction to a mark; any other value gets a neutral icon in secondary
            // text.
            FrameworkElement mark = topic.TrendDirection switch
            {
                "up" => Ui.Icon("\uE74A", 13, Ui.Up),
                "down" => Ui.Icon("\uE74B", 13, Ui.Down),
                "new" => NewTopicMark(),
                _ => Ui.Icon("\uE72A", 13, Ui.TextSecondary)
            };
            rows.Children.Add(MentionRow(mark, topic.Topic,
                Mentions.TopicMeta(topic.Ticker, topic.Volume, topic.CompanyName), topic.SampleExcerpt,
                topic.Sentiment, i > 0, $"{topic.Topic}, {Mentions.Count(topic.Volume, "mention")}, {topic.CompanyName}",
                topic.CompanyId));
        }
        if (influencers.Count > 0)
        {
            var voices = Ui.Text("VOICES", 11, FontWeights.SemiBold, Ui.TextSecondary);
            // CharacterSpacing is in thousandths of an em, so 50 adds a small letter spacing to
            // the label.
            voices.CharacterSpacing = 50;
            voices.Margin = new Thickness(14, 12, 14, 2);
            rows.Children.Add(voices);
            for (int i = 0; i < influencers.Count; i++)
            {
                var influencer = influencers[i];
                rows.Children.Add(MentionRow(Ui.Icon("\uE8BD", 13, Ui.AccentInk), influencer.Name,
                    Mentions.VoiceMeta(influencer.Handle, influencer.Ticker, influencer.CompanyName,
                        influencer.Reach, influencer.MentionCount), null, influencer.Sentiment, i > 0,
                    $"{influencer.Name}, {Mentions.Count(influencer.MentionCount, "post")} about {influencer.CompanyName}",
                    influencer.CompanyId));
            }
        }
        // A spacer gives the last row some room above the card edge.
        rows.Children.Add(new Border { Height = 6 });
        return Ui.Card(rows, 0);
    }

    /// <summary>Full-bleed rows inside one card, like feed rows and watchlist rows.</summary>
    private FrameworkElement BrowseCard(int sectorCount, List<string> exchangeCodes)
    {
        // Builds one browse row: an icon tile, title and subtitle, and a chevron. Its accessible
        // name reads the title in lower case.
        Button Line(string glyph, string title, string subtitle, Action open)
        {
            var row = Ui.RowButton(Ui.Row("Auto,*,Auto", 10, Tile(Ui.Icon(glyph, 13, Ui.AccentInk)),
                Ui.V(1, Ui.Strong(title, 13, true), Ui.Caption(subtitle)), Ui.Icon("\uE76C", 11, Ui.TextSecondary)),
                open, $"Browse companies {title.ToLowerInvariant()}, {subtitle}");
            row.CornerRadius = new CornerRadius(0);
            return row;
        }
        var heading = Ui.SectionHeader("Browse the market");
        heading.Margin = new Thickness(14, 12, 14, 4);
        var rows = new[]
        {
            Line(SurfaceInfo.Glyph(Surface.Sectors), "By sector", sectorCount > 0 ? $"{sectorCount} GICS groups" : "Browse by sector", () => Nav.Select(Surface.Sectors)),
            Line(SurfaceInfo.Glyph(Surface.Indices), "By index", "ASX 200, All Ords…", () => Nav.Select(Surface.Indices)),
            Line(SurfaceInfo.Glyph(Surface.Exchanges), "By exchange",
                exchangeCodes.Count == 0 ? "Browse by exchange" : string.Join(", ", exchangeCodes.Take(3)),
                () => Nav.Select(Surface.Exchanges))
        };
        var column = Ui.V(0, []);
        for (int i = 0; i < rows.Length; i++)
            column.Children.Add(new Border { BorderBrush = Ui.Divider, BorderThickness = new Thickness(0, i > 0 ? 1 : 0, 0, 0), Child = rows[i] });
        return Ui.Card(Ui.V(0, heading, column), 0);
    }

    /// <summary>The ✦ mark for a topic that is new in the trending list.</summary>
    private static TextBlock NewTopicMark() => Ui.Text("✦", 13, brush: Ui.AccentInk);

    /// <summary>
    /// Centres an icon in a 30-pixel rounded square on the soft accent fill.
    /// </summary>
    private static Border Tile(FrameworkElement icon)
    {
        icon.HorizontalAlignment = HorizontalAlignment.Center;
        icon.VerticalAlignment = VerticalAlignment.Center;
        return new Border
        {
            Width = 30, Height = 30, CornerRadius = new CornerRadius(7),
            Background = Ui.Brush("AccentSoftBrush"), Child = icon,
        };
    }

    /// <summary>One mention row: the mark in a tile, title, meta and an optional excerpt, and a sentiment
    /// dot; it opens the company.</summary>
    private Border MentionRow(FrameworkElement mark, string title, string meta, string excerpt, string sentiment,
                                    bool divider, string label, string companyId)
    {
        var text = Ui.V(2, Ui.Strong(title, 13), Ui.Caption(meta));
        // The excerpt is added only when present and is cut at two lines.
        if (!string.IsNullOrEmpty(excerpt))
        {
            var line = Ui.Text(excerpt, 12, brush: Ui.TextSecondary, wrap: true);
            line.Margin = new Thickness(0, 2, 0, 0);
            line.MaxLines = 2;
            line.TextTrimming = TextTrimming.CharacterEllipsis;
            text.Children.Add(line);
        }
        // Only the exact values "positive" and "negative" colour the dot; anything else is
        // tertiary grey.
        var dot = new Ellipse
        {
            Width = 8, Height = 8,
            Fill = sentiment == "positive" ? Ui.Up : sentiment == "negative" ? Ui.Down : Ui.TextTertiary
        };
        var cell = Ui.RowButton(Ui.Row("Auto,*,Auto", 10, Tile(mark), text, dot), () => Nav.OpenCompany(companyId), label);
        cell.CornerRadius = new CornerRadius(0);
        return new Border
        {
            BorderBrush = Ui.Divider,
            BorderThickness = new Thickness(0, divider ? 1 : 0, 0, 0),
            Child = cell,
        };
    }
}

/*
 * Builds the company screen, which waits for the model to load, then fills in the header, the tab
 * selector and the body of the selected tab. Load lays out a three-row grid and shows skeleton
 * placeholders while it awaits the model. It then shows either an error state or the hero, the
 * sections and the active tab. The current tab lives in _tab: both the selector's SelectionChanged
 * handler and SelectTab lead to RenderTab, which rebuilds the body from that field. Header buttons
 * and the overflow menu reach the same ICompanyCommands methods, and follow, price alert, message
 * IR and verify holding run through Member. Load subscribes to session changes only after a
 * successful load, and Leave unsubscribes.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Dialogs;
using Weldefen.Pages.Company;
using Weldefen.SecondaryWindows;
using Weldefen.Shell;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using System.ComponentModel;

using Windows.System;
using static Weldefen.Controls.Ui;

namespace Weldefen.Pages;

/// <summary>
/// The full company page: hero, follow, price alert and voice in the head;
/// Overview, Announcements, Market data, People, Forum and AGM tabs below;
/// and a Share flyout at the end.
/// </summary>
public sealed class CompanyPage : WeldefenPage, ICompanyCommands
{
    private readonly CompanyModel _model;
    /// <summary>
    /// The tab to show. RenderSections resets it to Overview when the requested tab is not among
    /// the offered ones.
    /// </summary>
    private CompanyTab _tab;
    /// <summary>
    /// Each item carries its CompanyTab in Tag, which is how the selection handler and SelectTab
    /// find the tab.
    /// </summary>
    private readonly SelectorBar _sections = new();
    private readonly ContentControl _body = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    private readonly ContentControl _hero = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch };
    /// <summary>
    /// Built here so the constructor can wire Click. UpdateFollow fills in its content, state and
    /// labels later.
    /// </summary>
    private readonly Button _follow = new();
    /// <summary>
    /// Assigned in the constructor rather than inline, because a field initializer cannot refer to
    /// the instance method ShowPriceAlert.
    /// </summary>
    private readonly Button _alert;
    private readonly Button _share;

    public CompanyPage(AppServices services, NavigationModel nav, MainWindow window, string id, CompanyTab tab) : base(services, nav, window)
    {
        _model = new CompanyModel(services.GraphQL, id);
        _tab = tab;
        _follow.Click += (_, _) => ToggleFollow();
        _alert = IconButton("\uEA8F", "Set a price alert (Ctrl+Shift+A)", "CompanyPriceAlert", ShowPriceAlert);
        // The click action is empty. The attached Flyout is what opens when the button is clicked.
        _share = IconButton("\uE72D", "Share", "CompanyShare", () => { });
        _share.Flyout = ShareFlyout();
        AutomationProperties.SetAutomationId(_follow, "CompanyFollow");
    }

    public override async Task Load()
    {
        // The tab != _tab check stops a second render when RenderSections or SelectTab selects the
        // item that is already current. Load renders the first tab itself.
        _sections.SelectionChanged += (_, _) =>
        {
            if (_sections.SelectedItem is { Tag: CompanyTab tab } && tab != _tab)
            {
                _tab = tab;
                RenderTab();
            }
        };
        // The hero and the selector rows size to their content, and the body takes the remaining
        // height.
        var grid = new Grid { Padding = new Thickness(32, 20, 32, 0), RowSpacing = 8 };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        grid.Children.Add(_hero);
        Grid.SetRow(_sections, 1);
        grid.Children.Add(_sections);
        Grid.SetRow(_body, 2);
        grid.Children.Add(_body);
        Content = grid;
        // Placeholders fill the hero and the body while the model loads.
        _hero.Content = V(8, Skeleton(320, 28), Skeleton(200, 16));
        _body.Content = Skeleton(double.NaN, 220);
        await _model.Load();
        // If Life was cancelled during the await, nothing else touches the controls.
        if (Life.IsCancellationRequested)
            return;

        // A null Hero means the page can't be shown. The selector is hidden and a retry state goes
        // through Nav.Refresh. The session handler is not attached on this path, so removing it in
        // Leave does nothing.
        if (_model.Hero is null)
        {
            _hero.Content = null;
            _sections.Visibility = Visibility.Collapsed;
            _body.Content = Empty("\uE783", "This company couldn't be opened", _model.HeroError ?? "Try again in a moment.", "Try again", Nav.Refresh);
            return;
        }

        Nav.CurrentCompany = new CompanyContext(_model.Id, _model.Name, _model.Ticker, _model.Exchange);
        // Subscribed only once the model loaded, so follow state follows sign-in changes.
        Session.PropertyChanged += SessionChanged;
        RenderHero();
        RenderSections();
        RenderTab();
    }

    public override void Leave()
    {
        Session.PropertyChanged -= SessionChanged;
        base.Leave();
    }

    private void SessionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the User and Phase properties affect the follow button; other session changes are
        // ignored.
        if (e.PropertyName is "User" or "Phase")
            UpdateFollow();
    }

    /// <summary>
    /// Builds a borderless glyph button. The same label serves as its tooltip and its automation
    /// name.
    /// </summary>
    private static Button IconButton(string glyph, string label, string automationId, Action action)
    {
        var b = new Button { Content = Icon(glyph), Padding = new Thickness(8, 6, 8, 6), Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent), BorderThickness = new Thickness(0) };
        b.Click += (_, _) => action();
        ToolTipService.SetToolTip(b, label);
        AutomationProperties.SetName(b, label);
        AutomationProperties.SetAutomationId(b, automationId);
        return b;
    }

    private void RenderHero()
    {
        UIElement right;
        // Example: a delta of 1.234 reads "+1.23% today" in Up colour, -0.5 reads "−0.50%" in Down
        // colour, and 0 reads "0.00%" with no sign in TextSecondary. The sign is written
        // separately because Math.Abs drops it.
        if (_model.Price is { } p)
        {
            double delta = p.DeltaPercent;
            string delay = Formatters.DelayLabel(p.DelaySeconds, p.AsOf);
            var move = Figure((delta > 0 ? "+" : delta < 0 ? "−" : "") + $"{Math.Abs(delta):0.00}% today · {delay}",
                13, delta > 0 ? Up : delta < 0 ? Down : TextSecondary);
            var stats = _model.Financials?.Stats;
            // Missing stats give null entries, which are filtered out. With neither value, facts
            // is empty and the third line becomes null.
            string facts = string.Join(" · ", new[]
            {
                stats?.MarketCap is { } m ? "Mkt cap " + m : null,
                stats?.Volume is { } v ? "Vol " + Formatters.Compact(v) : null,
            }.Where(s => s is not null));
            right = V(3,
                Right(Figure(p.Value, 36, null, Microsoft.UI.Text.FontWeights.SemiBold)),
                Right(move),
                facts.Length == 0 ? null : Right(Figure(facts, 12, TextSecondary)));
            // Screen readers get one spoken summary of the price block instead of its separate
            // text pieces.
            AutomationProperties.SetName(right, $"Price {p.Value}, {Formatters.SpokenChange(delta)} today, {delay}{(facts.Length == 0 ? "" : ", " + facts)}");
        }
        else right = V(2, Right(Figure("-", 36, TextSecondary)), Right(Caption("Price unavailable", null, true)));

        // Fills the follow button before it is placed in the actions row.
        UpdateFollow();
        var message = new Button { Content = Ui.H(8, Icon("\uE8BD", 14), Ui.Text("Message " + _model.Name)), Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent), BorderThickness = new Thickness(0) };
        message.Click += (_, _) => MessageIR();
        ToolTipService.SetToolTip(message, "Message the IR team (Ctrl+Shift+M)");
        AutomationProperties.SetAutomationId(message, "CompanyAskIR");
        AutomationProperties.SetName(message, "Message " + _model.Name);
        var overflow = IconButton("\uE712", "More company commands", "CompanyMore", () => { });
        overflow.Flyout = Overflow();
        var actions = Ui.H(4, _follow, _alert, message, _share, overflow);
        // Checked once per render. The voice button goes immediately before the share button.
        if (Session.IsMember)
        {
            var voiceButton = IconButton("\uE720", "Ask about " + _model.Name + " by voice", "CompanyVoice", () => VoiceWindow.Open(_model.Id, _model.Name));
            actions.Children.Insert(actions.Children.IndexOf(_share), voiceButton);
        }
        actions.VerticalAlignment = VerticalAlignment.Center;
        // An empty ticker is passed when there is none, and a null result becomes an empty
        // caption; the card's caption drops empty parts so it never starts with a separator.
        string ticker = Formatters.Listing(_model.Exchange, _model.Ticker ?? "") ?? "";
        var titleRow = Row("*,Auto", 16, V(0, Subtitle(_model.Name), Caption(ticker, null, true)), actions);
        // Ticker and industry are joined only when non-empty, so a company with neither gets an
        // empty caption.
        var identity = Row("Auto,*", 14, Logo(_model.Hero?.LogoUri, _model.Name, 48), V(0, SerifTitle(_model.Name, 28), Caption(string.Join(" · ", new[] { ticker, _model.Hero?.Industry }.Where(x => !string.IsNullOrEmpty(x))), null, true)));
        var card = Row("*,Auto", 16, identity, right);
        var header = V(14, titleRow, card);
        // The offline banner is inserted at index 0, above the title row. It names the cache time
        // when CachedAt is known.
        if (_model.FromCache)
            header.Children.Insert(0, Banner("You're offline.", "Showing " + (_model.CachedAt is { } at ? "prices from " + Formatters.Clock(at) + "." : "the last prices Weldefen saved."), InfoBarSeverity.Warning));
        _hero.Content = header;
    }

    /// <summary>
    /// Changes the element in place and returns it, so it can be used inline in the layout calls.
    /// </summary>
    private static FrameworkElement Right(FrameworkElement e)
    {
        e.HorizontalAlignment = HorizontalAlignment.Right;
        return e;
    }

    private void UpdateFollow()
    {
        // Recomputed on each call from Session. The button stays disabled while a follow change
        // for this company is pending.
        bool following = Session.IsFollowing(_model.Id);
        _follow.Content = Ui.H(8, Icon(following ? "\uE735" : "\uE734", 14, following ? AccentInk : null), Ui.Text(following ? "Following" : "Follow"));
        _follow.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        _follow.BorderThickness = new Thickness(0);
        _follow.IsEnabled = !Services.IsFollowPending(_model.Id);
        ToolTipService.SetToolTip(_follow, (following ? "Unfollow" : "Follow") + " " + _model.Name + " (Ctrl+D)");
        AutomationProperties.SetName(_follow, following ? "Following" : "Follow");
    }

    private void RenderSections()
    {
        // Cleared first, so calling it again does not duplicate items.
        _sections.Items.Clear();
        var tabs = new List<(CompanyTab Tab, string Title)>
        {
            (CompanyTab.Overview, "Overview"),
            (CompanyTab.Announcements, "Announcements"),
            (CompanyTab.MarketData, "Market data"),
            (CompanyTab.People, "People"),
        };
        if (Session.Features.Forum)
            tabs.Add((CompanyTab.Forum, "Forum"));
        if (Session.Features.Agm)
            tabs.Add((CompanyTab.Agm, "AGM"));
        // Example: a page opened on Forum while the Forum feature is off falls back to Overview.
        if (tabs.All(t => t.Tab != _tab))
            _tab = CompanyTab.Overview;
        foreach (var (tab, title) in tabs)
        {
            var item = Ui.Selector(title, tab);
            _sections.Items.Add(item);
            // Selecting the item whose tab equals _tab lets the SelectionChanged handler skip the
            // render.
            if (tab == _tab)
                _sections.SelectedItem = item;
        }
    }

    private void RenderTab()
    {
        // A new context and a freshly built tab on every switch; no tab content is kept between
        // switches.
        var context = new CompanyTabContext(Services, Nav, Window, _model, Life, OpenFiling, AskAboutFiling);
        // The default arm covers Overview and any other value.
        _body.Content = _tab switch
        {
            CompanyTab.Announcements => AnnouncementsTab.Build(context),
            CompanyTab.MarketData => MarketDataTab.Build(context),
            CompanyTab.People => PeopleTab.Build(context),
            CompanyTab.Forum => ForumTab.Build(context),
            CompanyTab.Agm => AgmTab.Build(context),
            _ => OverviewTab.Build(context),
        };
    }

    /// <summary>Opens a filing in the reader window.</summary>
    private void OpenFiling(string filingId) => ReaderWindow.Open(_model.Id, filingId);

    /// <summary>Opens a filing in the reader window, ready to ask about it.</summary>
    private void AskAboutFiling(string filingId) => ReaderWindow.Open(_model.Id, filingId, true);

    // MARK: - ICompanyCommands

    public void ToggleFollow()
    {
        // The earlier follow state is read before the await so the confirmation can name the
        // action taken. A non-null message is shown as is, with no Undo. A null message gets an
        // Undo that toggles once more.
        Member(async () =>
        {
            _follow.IsEnabled = false;
            bool wasFollowing = Session.IsFollowing(_model.Id);
            string? message = await Services.ToggleFollow(_model.Id, _model.Name);
            UpdateFollow();
            if (message is not null)
                Window.ShowConfirmation(message);
            else
                Window.ShowConfirmation(wasFollowing ? "Unfollowed " + _model.Name + "." : "Following " + _model.Name + ".", "Undo", () =>
                {
                    // The continuation may run off the UI thread, so the button refresh, and the
                    // message of an undo that failed, are sent back through the UI queue.
                    Services.ToggleFollow(_model.Id, _model.Name).ContinueWith(t => Services.UI.TryEnqueue(() =>
                    {
                        // A non-null result from the undo toggle is shown, and the button is
                        // refreshed either way.
                        if (t.Result is { } undoError) Window.ShowConfirmation(undoError);
                        UpdateFollow();
                    }));
                });
        });
    }

    public void ShowPriceAlert()
    {
        Member(() =>
        {
            // The editor labels the alert by ticker, or by name when there is no ticker, and gets
            // the last price when a price is present.
            var editor = new PriceAlertEditor(_model.Id, _model.Ticker ?? _model.Name, _model.Price?.Last);
            var flyout = new Flyout { Content = editor, Placement = FlyoutPlacementMode.BottomEdgeAlignedRight };
            editor.Done += () =>
            {
                // Done closes the flyout before confirming, so the confirmation is not hidden
                // behind it.
                flyout.Hide();
                Window.ShowConfirmation("Price alert for " + (_model.Ticker ?? _model.Name) + " saved.");
            };
            flyout.ShowAt(_alert);
        });
    }

    public void MessageIR()
    {
        // Opens the message dialog for this company inside Member.
        Member(() => NewMessageDialog.Present(Window, _model.Id));
    }

    /// <summary>
    /// Starts the ask dialog without awaiting it; the returned task is discarded.
    /// </summary>
    public void ToggleAskPanel() => _ = ShowAskDialog();

    private async Task ShowAskDialog()
    {
        // The panel has a fixed height, and the dialog's resource overrides raise its maximum size
        // to fit it. XamlRoot must be set for a ContentDialog in WinUI 3.
        var panel = new AskConversationView(Services, Nav, Window, _model.Id, null, null) { Height = 560 };
        await new ContentDialog
        {
            XamlRoot = Window.Content.XamlRoot,
            Title = "Ask Weldefen · " + _model.Name,
            Content = panel,
            CloseButtonText = "Close",
            DefaultButton = ContentDialogButton.Close,
            Resources = { ["ContentDialogMaxWidth"] = 720.0, ["ContentDialogMaxHeight"] = 780.0 },
        }.ShowAsync();
    }

    public void SelectTab(CompanyTab tab)
    {
        // A tab that is not offered, for example Forum with the feature off, is ignored. Setting
        // SelectedItem raises SelectionChanged, which renders the tab.
        if (_sections.Items.FirstOrDefault(i => i.Tag is CompanyTab t && t == tab) is { } item)
            _sections.SelectedItem = item;
    }

    private MenuFlyout Overflow()
    {
        var menu = new MenuFlyout();
        // An accelerator is added disabled, so pressing the key does not invoke the menu item
        // itself.
        void Add(string text, string glyph, Action action, VirtualKey key = VirtualKey.None, VirtualKeyModifiers mods = VirtualKeyModifiers.None)
        {
            var item = new MenuFlyoutItem { Text = text, Icon = new FontIcon { Glyph = glyph } };
            if (key != VirtualKey.None)
                item.KeyboardAccelerators.Add(new KeyboardAccelerator { Key = key, Modifiers = mods, IsEnabled = false });
            item.Click += (_, _) => action();
            menu.Items.Add(item);
        }
        // This item must stay first, because the Opening handler rewrites Items[0] to the current
        // follow state.
        Add(Session.IsFollowing(_model.Id) ? "Unfollow" : "Follow", "\uE734", ToggleFollow, VirtualKey.D, VirtualKeyModifiers.Control);
        Add("Set price alert…", "\uE7ED", ShowPriceAlert, VirtualKey.A, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift);
        Add("Message investor relations…", "\uE8BD", MessageIR, VirtualKey.M, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift);
        menu.Items.Add(new MenuFlyoutSeparator());
        Add("Announcements", "\uE8A5", () => SelectTab(CompanyTab.Announcements), VirtualKey.Number2, VirtualKeyModifiers.Control);
        Add("Market data", "\uE9D2", () => SelectTab(CompanyTab.MarketData), VirtualKey.Number3, VirtualKeyModifiers.Control);
        Add("People", "\uE716", () => SelectTab(CompanyTab.People), VirtualKey.Number4, VirtualKeyModifiers.Control);
        if (Session.Features.Forum)
            Add("Forum", "\uE8F2", () => SelectTab(CompanyTab.Forum), VirtualKey.Number5, VirtualKeyModifiers.Control);
        menu.Items.Add(new MenuFlyoutSeparator());
        // The block and its trailing separator appear only when at least one of the two features
        // is on.
        if (Session.Features.VerifyHolding || Session.Features.Agm)
        {
            if (Session.Features.VerifyHolding)
                Add("Verify holding…", "\uE73E", () => Member(() => Nav.Go(new Route.SurfaceRoute(Surface.Holdings))));
            if (Session.Features.Agm)
                Add("Join AGM", "\uE787", () => SelectTab(CompanyTab.Agm));
            menu.Items.Add(new MenuFlyoutSeparator());
        }
        Add("Ask about this company…", "\uE945", ToggleAskPanel, VirtualKey.K, VirtualKeyModifiers.Control);
        Add("Share…", "\uE72D", Share, VirtualKey.S, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift);
        // Relabels the follow item every time the menu opens, since the label set at build time
        // can go stale.
        menu.Opening += (_, _) => ((MenuFlyoutItem)menu.Items[0]).Text = Session.IsFollowing(_model.Id) ? "Unfollow" : "Follow";
        return menu;
    }

    public void Share()
    {
        // Opens the same flyout as clicking the share button, anchored to that button.
        _share.Flyout.ShowAt(_share);
    }

    private Flyout ShareFlyout()
    {
        // The content is rebuilt on each Opening, so the name, logo and link reflect the model
        // when it opens.
        var flyout = new Flyout { Placement = FlyoutPlacementMode.BottomEdgeAlignedRight };
        flyout.Opening += (_, _) =>
        {
            var url = ShareLinks.Company(_model.Id);
            // A missing ticker gives a null entry, which is dropped; the link's host is always
            // included.
            string metadata = string.Join(" · ", new[] { _model.Ticker is { } ticker ? Formatters.Listing(_model.Exchange, ticker) ?? "" : null, url.Host }.Where(x => x is not null));
            var card = Card(Row("Auto,*", 12, Logo(_model.Hero?.LogoUri, _model.Name, 36), V(2, SerifTitle(_model.Name, 16), Caption(metadata, null, true))), 12);
            flyout.Content = V(10, card,
                Caption("Opens in the Weldefen app on iPhone, and on the web everywhere else.", null, true),
                Ui.H(8, Ui.Button("Copy link", () => { CopyLink(); flyout.Hide(); }, true), Ui.Button("Share…", () => { flyout.Hide(); ShowShareSheet(); }, false, "\uE72D")));
            ((FrameworkElement)flyout.Content).Width = 320;
        };
        return flyout;
    }

    private void ShowShareSheet()
    {
        // The handler removes itself first, so each share request is answered once and handlers
        // don't pile up.
        void Requested(Windows.ApplicationModel.DataTransfer.DataTransferManager sender, Windows.ApplicationModel.DataTransfer.DataRequestedEventArgs args)
        {
            sender.DataRequested -= Requested;
            args.Request.Data.Properties.Title = _model.Name;
            args.Request.Data.Properties.Description = "Shared from Weldefen";
            args.Request.Data.SetWebLink(ShareLinks.Company(_model.Id));
        }

        // The share UI is reached through the window handle and DataTransferManagerInterop. The
        // handler must be attached before ShowShareUIForWindow raises DataRequested.
        var handle = WinRT.Interop.WindowNative.GetWindowHandle(Window);
        var manager = Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.GetForWindow(handle);
        manager.DataRequested += Requested;
        Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.ShowShareUIForWindow(handle);
    }

    private void CopyLink()
    {
        // Copies the company link as plain text, using the absolute form of the URI, then
        // confirms.
        var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
        package.SetText(ShareLinks.Company(_model.Id).AbsoluteUri);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        Window.ShowConfirmation("Link copied.");
    }
}

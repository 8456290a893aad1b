/*
 * Builds and runs the app's main window: a custom title bar over a navigation pane whose content
 * area stacks an update banner above the current page, plus a bottom-right layer for short
 * confirmation cards. Navigation state lives in Nav, and each change of Nav.Current makes Show
 * tear down the old page, build the new one and sync the pane selection and back button. Session,
 * update and badge events from AppServices feed the account footer, the lock and count badges and
 * the update banner. The constructor wires all handlers, and Start must then be called to apply
 * preferences, pick the start surface and run the services' launch.
 */
using System.Runtime.InteropServices;
using Weldefen.Controls;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Weldefen.Core;
using Weldefen.Dialogs;
using Weldefen.Pages;
using Weldefen.Shell;

namespace Weldefen;

public sealed class MainWindow : Window
{
    /// <summary>
    /// Shared services; their Session, Updates, Toasts and property-change events drive most of
    /// what the window shows.
    /// </summary>
    private readonly AppServices _services;
    private readonly NavigationView _pane = new();
    private readonly ContentControl _host = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
    private readonly TitleBar _titleBar = new();
    /// <summary>
    /// One pane item per surface, filled by Add in BuildPane; Show indexes it directly for surface
    /// routes, so every such surface must be registered here.
    /// </summary>
    private readonly Dictionary<Surface, NavigationViewItem> _items = [];
    private readonly InfoBar _updateBar = new() { IsOpen = false, Margin = new Thickness(0) };
    private readonly NavigationViewItem _accountItem = new() { Content = "Sign in", Icon = new FontIcon { Glyph = "\uE77B" } };
    private readonly InfoBadge _inboxBadge = new() { Visibility = Visibility.Collapsed };
    private readonly InfoBadge _notificationsBadge = new() { Visibility = Visibility.Collapsed };
    private readonly Grid _toastLayer = new() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 24, 24) };
    /// <summary>
    /// Lock badges for member-only surfaces, created once on first need and reused on later account
    /// updates.
    /// </summary>
    private readonly Dictionary<Surface, InfoBadge> _locks = [];
    private readonly InfoBadge _inboxLock = new() { IconSource = new FontIconSource { Glyph = "\uE72E" } };
    private readonly InfoBadge _notificationsLock = new() { IconSource = new FontIconSource { Glyph = "\uE72E" } };
    /// <summary>
    /// The page currently in the host; Show calls Leave on it before replacing it.
    /// </summary>
    private WeldefenPage? _page;
    private PersonPicture? _avatar;
    /// <summary>
    /// Fingerprint of the footer's last layout inputs, so the footer is only re-laid out when one
    /// of them changes.
    /// </summary>
    private string? _footerKey;
    /// <summary>
    /// Null until the first UpdatePaneMode call, so that call always applies a mode whichever width
    /// it sees.
    /// </summary>
    private bool? _compactPane;
    /// <summary>
    /// Width in effective pixels below which the pane switches to compact mode.
    /// </summary>
    private const double CompactPaneBelow = 1200;
    /// <summary>
    /// Returns the window's DPI; dividing by 96 gives the scale factor used to convert effective
    /// sizes to physical pixels.
    /// </summary>
    [DllImport("user32.dll")] private static extern uint GetDpiForWindow(nint hwnd);

    public NavigationModel Nav { get; } = new();
    public TrayController? Tray { get; set; }

    public MainWindow(AppServices services)
    {
        _services = services;
        Title = "Weldefen";
        SystemBackdrop = new MicaBackdrop();
        ExtendsContentIntoTitleBar = true;
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, "Assets", "Weldefen.ico"));
        SizeToDisplay(1440, 920);
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            // At 144 DPI the scale is 1.5, so the minimum size becomes 1350 by 900 physical
            // pixels.
            var scale = GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)) / 96.0;
            presenter.PreferredMinimumWidth = (int)(900 * scale);
            presenter.PreferredMinimumHeight = (int)(600 * scale);
        }

        _titleBar.Title = "Weldefen";
        _titleBar.IconSource = new ImageIconSource { ImageSource = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "Weldefen-256.png"))) };
        _titleBar.IsBackButtonVisible = true;
        _titleBar.IsPaneToggleButtonVisible = false;
        _titleBar.BackRequested += (_, _) => Nav.GoBack();
        AppWindow.Changed += (_, e) =>
        {
            // Returns when the window is already hidden or when there is no tray, or the tray does
            // not hide on minimise.
            if (!AppWindow.IsVisible || Tray?.HidesOnMinimise != true) return;
            // Covers both the minimise button and Win+Down.
            if (AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized })
                AppWindow.Hide();
        };
        BuildPane();
        SizeChanged += (_, e) => UpdatePaneMode(e.Size.Width);
        // AppWindow.Size is in physical pixels while SizeChanged reports effective ones, so divide
        // by the scale to compare against CompactPaneBelow; 1800 physical pixels at scale 1.5
        // gives 1200, which is not narrow.
        UpdatePaneMode(AppWindow.Size.Width / (GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)) / 96.0));

        // Queued onto the window's dispatcher so ShowUpdate touches the InfoBar on its own thread
        // whichever thread raises Changed.
        _services.Updates.Changed += () => DispatcherQueue.TryEnqueue(ShowUpdate);
        // Closing the banner dismisses the offer; it can only be closed by the user when the offer
        // is not required.
        _updateBar.Closed += (_, _) => _services.Updates.Dismiss();
        _services.Updates.Start();

        // Row 0 holds the title bar; the pane and the toast layer share row 1, with the toast
        // layer added later so it draws over the pane.
        var frame = new Grid();
        frame.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        frame.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        frame.Children.Add(_titleBar);
        Grid.SetRow(_pane, 1);
        frame.Children.Add(_pane);
        Grid.SetRow(_toastLayer, 1);
        frame.Children.Add(_toastLayer);
        Content = frame;
        SetTitleBar(_titleBar);
        AddAccelerators(frame);

        Nav.PropertyChanged += (_, e) =>
        {
            // A new route rebuilds the page and records it as a screen view.
            if (e.PropertyName == nameof(NavigationModel.Current)) { Show(); _services.Analytics.Screen(RouteAnalytics.ScreenName(Nav.Current)); }
            if (e.PropertyName == nameof(NavigationModel.CanGoBack)) _titleBar.IsBackButtonEnabled = Nav.CanGoBack;
        };
        // Pages with a refresher reload their data in place; any other page is rebuilt from
        // scratch by Show.
        Nav.RefreshRequested += () => { if (_page is IRefreshablePage { Refresher: var r }) _ = r.Run(); else Show(); };
        Nav.SignInRequested += () => SignInDialog.Present(this);
        _services.Session.PropertyChanged += (_, e) =>
        {
            // Phase or User changes redraw the account footer, Phase changes also rebuild the
            // page, and Features or User changes re-decide whether the Holdings item shows.
            if (e.PropertyName is nameof(SessionStore.Phase) or nameof(SessionStore.User)) UpdateAccount();
            if (e.PropertyName == nameof(SessionStore.Phase)) Show();
            if (e.PropertyName is nameof(SessionStore.Features) or nameof(SessionStore.User)) UpdateFeatureItems();
        };
        _services.PropertyChanged += (_, _) => UpdateBadges();
        _services.Toasts.Activated += route => { BringForward(); RouteFromToast(route); };

        _titleBar.IsBackButtonEnabled = false;
        Activated += (_, e) =>
        {
            if (e.WindowActivationState == WindowActivationState.Deactivated)
            {
                _services.Analytics.Left();
                _ = _services.Analytics.Flush();
            }
            else
            {
                _services.Analytics.Touch();
                // On reactivation, a refreshable page whose data has gone stale is reloaded
                // without awaiting it.
                if (_page is IRefreshablePage { Refresher: { } r } && r.IsStale) _ = r.Run();
            }
        };
    }

    /// <summary>
    /// Sizes the window to the requested effective size scaled by DPI, capped at 92 percent of the
    /// work area, and centres it; at scale 1.5, 1440 wide gives 2160, and on a 2560-wide work area
    /// the cap is 2355, so width is 2160 and x is the area's X plus 200.
    /// </summary>
    private void SizeToDisplay(int width, int height)
    {
        var scale = GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)) / 96.0;
        var work = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        var w = Math.Min((int)(width * scale), (int)(work.Width * 0.92));
        var h = Math.Min((int)(height * scale), (int)(work.Height * 0.92));
        AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(work.X + (work.Width - w) / 2, work.Y + (work.Height - h) / 2, w, h));
    }

    public void ApplyAppearance(string appearance)
    {
        // Only "light" and "dark" force a theme; any other value leaves the root on the default
        // theme. Has no effect until Content is a FrameworkElement.
        if (Content is FrameworkElement root) root.RequestedTheme = appearance switch { "light" => ElementTheme.Light, "dark" => ElementTheme.Dark, _ => ElementTheme.Default };
    }

    public async Task Start()
    {
        // Shows a page from saved preferences before the launch finishes, then rebuilds the
        // account footer and page once the launch has filled the session.
        var prefs = Preferences.Load();
        ApplyAppearance(prefs.Appearance);
        // Discover is never selected here; an unparsable or Discover start surface keeps whatever
        // Nav already has as current.
        if (Enum.TryParse<Surface>(prefs.StartSurface, out var start) && start != Surface.Discover) Nav.Select(start);
        _services.Analytics.Screen(RouteAnalytics.ScreenName(Nav.Current));
        Show();
        await _services.Launch();
        UpdateAccount();
        Show();
        // Onboarding only runs when IsOnboarded is explicitly false, not when there is no user or
        // the flag is null.
        if (_services.Session.IsMember && _services.Session.User?.IsOnboarded == false) await OnboardingDialog.Present(this);
    }

    public void BringForward()
    {
        // Restores from the tray, then from minimised, before activating, so the window ends
        // visible and focused.
        if (!AppWindow.IsVisible) AppWindow.Show(activateWindow: true);
        if (AppWindow.Presenter is OverlappedPresenter o && o.State == OverlappedPresenterState.Minimized) o.Restore();
        Activate();
    }

    private void ShowUpdate()
    {
        var offer = _services.Updates.Offer;
        // No offer closes the banner. A required offer shows as a warning that cannot be closed;
        // an optional one is informational, with its notes or an empty message.
        if (offer == null) { _updateBar.IsOpen = false; return; }
        _updateBar.Severity = offer.Required ? InfoBarSeverity.Warning : InfoBarSeverity.Informational;
        _updateBar.Title = offer.Required ? "Update required" : "Weldefen " + offer.Version + " is available";
        _updateBar.Message = offer.Required ? "This version of Weldefen is no longer supported. Update to " + offer.Version + " to keep using it." : offer.Notes ?? "";
        _updateBar.IsClosable = !offer.Required;
        _updateBar.ActionButton = Ui.Button("Get update", _services.Updates.Open, accent: true);
        _updateBar.IsOpen = true;
    }

    private void BuildPane()
    {
        _pane.IsBackButtonVisible = NavigationViewBackButtonVisible.Collapsed;
        _pane.IsSettingsVisible = true;
        _pane.OpenPaneLength = 320;
        _pane.PaneDisplayMode = NavigationViewPaneDisplayMode.Left;
        _pane.IsPaneToggleButtonVisible = false;

        // Keep the update offer visible above the content whatever page is shown.
        var frame = new Grid();
        frame.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        frame.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        frame.Children.Add(_updateBar);
        Grid.SetRow(_host, 1);
        frame.Children.Add(_host);
        _pane.Content = frame;

        foreach (var s in SurfaceInfo.Top) Add(s);
        _pane.MenuItems.Add(new NavigationViewItemHeader { Content = "Portfolio" });
        foreach (var s in SurfaceInfo.Portfolio) Add(s);
        _pane.MenuItems.Add(new NavigationViewItemHeader { Content = "Markets" });
        foreach (var s in SurfaceInfo.Markets) Add(s);
        // Must follow the Add calls, since it looks up the Holdings item in _items.
        UpdateFeatureItems();
        _accountItem.Tag = "account";
        // Invoking the account item opens settings or sign-in without moving the pane's selection
        // onto it.
        _accountItem.SelectsOnInvoked = false;
        _pane.FooterMenuItems.Add(_accountItem);

        _pane.ItemInvoked += (sender, e) =>
        {
            // Settings, a surface item and the account item are told apart by IsSettingsInvoked, a
            // Surface tag, and reference equality with _accountItem.
            if (e.IsSettingsInvoked) Nav.Go(new Route.Settings("general"));
            else if ((e.InvokedItemContainer as FrameworkElement)?.Tag is Surface s) Nav.Select(s);
            else if (e.InvokedItemContainer == _accountItem)
            {
                if (_services.Session.IsMember) Nav.Go(new Route.Settings("account"));
                else SignInDialog.Present(this);
            }
        };
        // Falls back to the pane itself when the settings item is not a DependencyObject.
        ToolTipService.SetToolTip(_pane.SettingsItem as DependencyObject ?? _pane, "Settings (Ctrl+,)");

        // Pane layout changes can move the settings icon, so the avatar is realigned each time.
        _pane.SizeChanged += (_, _) => AlignAvatar();
    }

    private void Add(Surface s)
    {
        // Inbox and Notifications start with their count badges; the Tag is what ItemInvoked reads
        // to navigate.
        var item = new NavigationViewItem { Content = SurfaceInfo.Title(s), Tag = s, Icon = new FontIcon { Glyph = SurfaceInfo.Glyph(s) } };
        if (s == Surface.Inbox) item.InfoBadge = _inboxBadge;
        if (s == Surface.Notifications) item.InfoBadge = _notificationsBadge;
        _items[s] = item;
        _pane.MenuItems.Add(item);
    }

    /// <summary>Force the footer to re-measure with whatever is now there.</summary>
    private void RelayoutFooter()
    {
        // Removing and reinserting the account item at the same index makes the pane measure it
        // afresh; if the item is not in the footer nothing happens.
        var i = _pane.FooterMenuItems.IndexOf(_accountItem);
        if (i < 0) return;
        _pane.FooterMenuItems.RemoveAt(i);
        _pane.FooterMenuItems.Insert(i, _accountItem);
    }

    private void AlignAvatar()
    {
        // Centre over the Settings icon.
        if (_avatar is not { } avatar || _compactPane == true || _pane.SettingsItem is not NavigationViewItem settings) return;
        // Takes the first icon under the settings item that already has a width, so one not yet
        // laid out is not used.
        if (Descendants(settings).OfType<IconElement>().FirstOrDefault(e => e.ActualWidth > 0) is not { } icon) return;
        var target = icon.TransformToVisual(_pane).TransformPoint(new Windows.Foundation.Point(icon.ActualWidth / 2, 0)).X;
        // Subtracting the current left margin gives where the avatar's centre would be with no
        // margin. With the icon centre at 40 and the avatar centre at 52 with a margin of 10,
        // origin is 42 and the new margin is -2.
        var origin = avatar.TransformToVisual(_pane).TransformPoint(new Windows.Foundation.Point(avatar.ActualWidth / 2, 0)).X - avatar.Margin.Left;
        var left = Math.Round(target - origin);
        // Changes under a pixel are ignored, avoiding a margin reset and another layout pass each
        // time.
        if (Math.Abs(left - avatar.Margin.Left) >= 1) avatar.Margin = new Thickness(left, 0, 0, 0);
    }

    /// <summary>
    /// Lazily walks the visual tree depth first, yielding each child before that child's own
    /// descendants; the root itself is not yielded.
    /// </summary>
    private static IEnumerable<DependencyObject> Descendants(DependencyObject root)
    {
        for (var i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            yield return child;
            foreach (var inner in Descendants(child)) yield return inner;
        }
    }

    private void UpdatePaneMode(double width)
    {
        // Strictly below the threshold is narrow: 1199 is compact, 1200 is full.
        var narrow = width < CompactPaneBelow;
        if (_compactPane == narrow) return;
        _compactPane = narrow;
        _pane.PaneDisplayMode = narrow ? NavigationViewPaneDisplayMode.LeftCompact : NavigationViewPaneDisplayMode.Left;
        _pane.IsPaneToggleButtonVisible = narrow;
        // Entering compact mode closes the pane so it does not stay open over the content.
        if (narrow) _pane.IsPaneOpen = false;
        // The footer depends on the mode, for the compact icon and the layout key, so it is
        // rebuilt on every mode change.
        UpdateAccount();
    }

    private void UpdateAccount()
    {
        var user = _services.Session.User;
        var member = _services.Session.IsMember;
        if (member)
        {
            // Uses the display name when it is not blank, else the email, else "Account".
            var name = string.IsNullOrWhiteSpace(user?.DisplayName) ? user?.Email ?? "Account" : user!.DisplayName!;
            var holdings = _services.Session.VerifiedHoldingCount;
            _avatar = new PersonPicture { DisplayName = name, Width = 28, Height = 28, VerticalAlignment = VerticalAlignment.Center };
            _accountItem.Icon = null;
            // The caption appears only with at least one verified holding: 1 gives "1 verified
            // holding", 3 gives "3 verified holdings".
            var row = Ui.Row("Auto,*", 10, _avatar, Ui.V(0,
                Ui.Body(name),
                holdings > 0 ? Ui.Caption($"{holdings} verified {(holdings == 1 ? "holding" : "holdings")}") : null));
            row.VerticalAlignment = VerticalAlignment.Center;
            row.Padding = new Thickness(0, 4, 0, 4);
            _accountItem.Content = row;
            // The new avatar only has a width and position once loaded, so alignment waits for
            // that.
            _avatar.Loaded += (_, _) => AlignAvatar();
            AutomationProperties.SetName(_accountItem, name + ", account settings");
        }
        else
        {
            var button = Ui.Button("Sign in", () => SignInDialog.Present(this), accent: true);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            _accountItem.Icon = null;
            _accountItem.Content = Ui.V(8, Ui.Caption("Sign in to follow companies, message IR teams and get alerts.", wrap: true), button);
            AutomationProperties.SetName(_accountItem, "Sign in");
        }
        // The account item carries an icon only in compact mode, where its content is not shown.
        _accountItem.Icon = _compactPane == true ? new FontIcon { Glyph = "\uE77B" } : null;
        if (!member) _avatar = null;
        // For example "True|False|Ana|2"; any change in membership, mode, name or holding count
        // forces a footer re-layout.
        var key = $"{member}|{_compactPane}|{user?.DisplayName}|{_services.Session.VerifiedHoldingCount}";
        if (key != _footerKey)
        {
            _footerKey = key;
            RelayoutFooter();
        }
        ToolTipService.SetToolTip(_accountItem, member ? "Account settings" : "Sign in");
        foreach (var (s, item) in _items)
        {
            ToolTipService.SetToolTip(item, SurfaceInfo.IsMemberOnly(s) && !member ? SurfaceInfo.Title(s) + " - sign in to use" : SurfaceInfo.Title(s));
            // Inbox and Notifications are left out here because UpdateBadges decides their badges.
            if (SurfaceInfo.IsMemberOnly(s) && s is not (Surface.Inbox or Surface.Notifications))
            {
                if (!_locks.TryGetValue(s, out var lockBadge))
                    _locks[s] = lockBadge = new InfoBadge { IconSource = new FontIconSource { Glyph = "\uE72E" }, Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent), Foreground = Ui.TextSecondary };
                // Members see no lock badge; everyone else sees the cached lock on each
                // member-only item.
                item.InfoBadge = member ? null : lockBadge;
            }
        }
        UpdateBadges();
    }

    private void UpdateBadges()
    {
        // Non-members get the lock badge in place of the count; members get the count badge, which
        // is hidden when the count is zero.
        void Set(Surface s, InfoBadge count, InfoBadge lockBadge, int n)
        {
            if (!_services.Session.IsMember)
            {
                lockBadge.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
                lockBadge.Foreground = Ui.TextSecondary;
                _items[s].InfoBadge = lockBadge;
            }
            else
            {
                _items[s].InfoBadge = count;
                count.Value = n;
                count.Visibility = n > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        Set(Surface.Inbox, _inboxBadge, _inboxLock, _services.InboxBadge);
        Set(Surface.Notifications, _notificationsBadge, _notificationsLock, _services.UnreadNotifications);
    }

    /// <summary>
    /// Ctrl+F means find: on a page with its own search it must reach that search, not
    /// switch the active tab away from it.
    /// </summary>
    private void FocusSearch()
    {
        // Selecting Discover only when it is not already the current route keeps the existing
        // Discover page and its search.
        if (Nav.Current is not Route.SurfaceRoute { Surface: Surface.Discover }) Nav.Select(Surface.Discover);
        // Runs at low priority so that already-queued UI work, such as loading a page just created
        // by the selection, goes first; if the page is not a DiscoverPage nothing happens.
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () => (_page as DiscoverPage)?.FocusSearch());
    }

    private void Show()
    {
        // The old page is told to leave before a new page is created for the current route and
        // loaded once it sits in the host.
        _page?.Leave();
        _page = PageFactory.Create(Nav.Current, _services, Nav, this);
        _host.Content = _page;
        _page.Load();
        // Settings selects the settings item and a surface route its own item. Any other route
        // selects the item for Nav.PaneSurface, or clears the selection when there is none.
        _pane.SelectedItem = Nav.Current switch
        {
            Route.Settings => _pane.SettingsItem,
            Route.SurfaceRoute sr => _items[sr.Surface],
            _ => _items.GetValueOrDefault(Nav.PaneSurface),
        };
        _titleBar.IsBackButtonEnabled = Nav.CanGoBack;
    }

    private void RouteFromToast(string route)
    {
        // The text before the separator chooses the target and the rest is passed on: "inbox:abc"
        // opens the inbox at "abc". Unknown kinds open Notifications.
        var (kind, _, value) = route.Partition(':');
        switch (kind)
        {
            case "inbox": Nav.Inbox(value); break;
            case "company": Nav.OpenCompany(value, CompanyTab.Announcements); break;
            default: Nav.Select(Surface.Notifications); break;
        }
    }

    // Accelerators are scoped to the focused element: they must live on this window's
    // own element tree, or they fire from other windows.
    private void AddAccelerators(UIElement root)
    {
        void Add(VirtualKey key, VirtualKeyModifiers mods, Action action)
        {
            var acc = new KeyboardAccelerator { Key = key, Modifiers = mods };
            // Marking the key as handled stops it from also reaching the focused control.
            acc.Invoked += (_, e) => { e.Handled = true; action(); };
            root.KeyboardAccelerators.Add(acc);
        }
        Add(VirtualKey.Number1, VirtualKeyModifiers.Control, () => Nav.Select(Surface.Discover));
        Add(VirtualKey.F, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, () => Nav.Select(Surface.Following));
        Add(VirtualKey.I, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, () => Nav.Inbox());
        // Ignored unless the user is a member and the question-counts feature is on.
        Add(VirtualKey.I, VirtualKeyModifiers.Control | VirtualKeyModifiers.Menu, () => { if (_services.Session.IsMember && _services.Session.Features.QuestionCounts) Nav.Inbox(questions: true); });
        Add(VirtualKey.N, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, () => Nav.Select(Surface.Notifications));
        Add(VirtualKey.J, VirtualKeyModifiers.Control, () => Nav.Ask(null));
        Add(VirtualKey.O, VirtualKeyModifiers.Control, () => OpenCompanyDialog.Present(this));
        Add(VirtualKey.F, VirtualKeyModifiers.Control, FocusSearch);
        Add(VirtualKey.N, VirtualKeyModifiers.Control, () => Nav.RequireMember(_services.Session.IsMember, () => NewMessageDialog.Present(this, Nav.CurrentCompany?.Id)));
        Add(VirtualKey.Left, VirtualKeyModifiers.Menu, Nav.GoBack);
        Add(VirtualKey.Right, VirtualKeyModifiers.Menu, Nav.GoForward);
        Add(VirtualKey.F5, VirtualKeyModifiers.None, Nav.Refresh);
        Add(VirtualKey.R, VirtualKeyModifiers.Control, Nav.Refresh);
        Add((VirtualKey)188, VirtualKeyModifiers.Control, () => Nav.Go(new Route.Settings("general")));
        // Company commands do nothing when the current page does not implement ICompanyCommands.
        Add(VirtualKey.D, VirtualKeyModifiers.Control, () => (_page as ICompanyCommands)?.ToggleFollow());
        Add(VirtualKey.A, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, () => (_page as ICompanyCommands)?.ShowPriceAlert());
        Add(VirtualKey.M, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, () => (_page as ICompanyCommands)?.MessageIR());
        Add(VirtualKey.K, VirtualKeyModifiers.Control, () => (_page as ICompanyCommands)?.ToggleAskPanel());
        Add(VirtualKey.S, VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift, () => (_page as ICompanyCommands)?.Share());
        Add(VirtualKey.Number2, VirtualKeyModifiers.Control, () => (_page as ICompanyCommands)?.SelectTab(CompanyTab.Announcements));
        Add(VirtualKey.Number3, VirtualKeyModifiers.Control, () => (_page as ICompanyCommands)?.SelectTab(CompanyTab.MarketData));
        Add(VirtualKey.Number4, VirtualKeyModifiers.Control, () => (_page as ICompanyCommands)?.SelectTab(CompanyTab.People));
        Add(VirtualKey.Number5, VirtualKeyModifiers.Control, () => (_page as ICompanyCommands)?.SelectTab(CompanyTab.Forum));
        // Hides the accelerator hints that would otherwise show in tooltips.
        root.KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    public void ShowConfirmation(string text, string? actionLabel = null, Action? action = null)
    {
        var bar = new InfoBar
        {
            // No Title: the card is handed its width, so the sheen must span it and a
            // title's lower-left flare otherwise paints up the left edge like a stripe.
            Message = text, Severity = InfoBarSeverity.Informational, IsOpen = true, IsClosable = true, MaxWidth = 420
        };
        if (actionLabel != null && action != null)
            bar.ActionButton = Ui.Button(actionLabel, () => { action(); bar.IsOpen = false; });
        // Only one card is shown at a time; a new confirmation replaces the previous one.
        _toastLayer.Children.Clear();
        _toastLayer.Children.Add(bar);
        // A one-shot timer closes the card after six seconds unless the user has closed it
        // already.
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(6);
        timer.IsRepeating = false;
        timer.Tick += (_, _) => bar.IsOpen = false;
        timer.Start();
    }

    private void UpdateFeatureItems()
    {
        var session = _services.Session;
        // Holdings shows only when the Holdings feature is on and either verification is offered
        // or the user has at least one verified holding. A null holdings list counts as none.
        var visible = session.Features.Holdings && (session.Features.VerifyHolding || session.User?.VerifiedHoldings?.Count > 0);
        if (_items.TryGetValue(Surface.Holdings, out var item)) item.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }
}

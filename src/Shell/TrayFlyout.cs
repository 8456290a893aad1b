namespace Weldefen.Shell;

using System.Runtime.InteropServices;
using Core;
using Controls;

using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

/// <summary>
/// The small panel the tray icon opens above the clock: the glance in full — unread replies, the
/// dates coming up, how the followed companies are moving — and the way back into the main
/// window. Like the shell's own flyouts it has no frame and goes away when it loses focus.
/// </summary>
public sealed class TrayFlyout : Window {
	const int FlyoutWidth = 360, FlyoutHeight = 460, Gap = 12;
	// Enough rows to read at a glance; the rest are a click away in the window.
	const int CompaniesShown = 6;

	[DllImport("user32.dll")] static extern uint GetDpiForWindow(nint hwnd);

	readonly TrayController _tray;
	readonly AppServices _services;
	readonly ContentControl _body = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch };
	bool _closed;

	public TrayFlyout(TrayController tray, AppServices services, MainWindow window) {
		_tray     = tray;
		_services = services;
		Title = "Weldefen";
		SystemBackdrop = new DesktopAcrylicBackdrop();
		if (AppWindow.Presenter is OverlappedPresenter presenter) {
			presenter.SetBorderAndTitleBar(true, false);
			presenter.IsResizable = presenter.IsMaximizable = presenter.IsMinimizable = false;
			presenter.IsAlwaysOnTop = true;
		}
		// Not a window of its own to Alt+Tab to or find on the taskbar.
		AppWindow.IsShownInSwitchers = false;

		var root = new Grid { Padding = new Thickness(16) };
		root.Children.Add(new ScrollViewer { Content = _body });
		// The theme chosen in Settings is applied to the main window's content; the flyout follows it.
		if (window.Content is FrameworkElement main) root.RequestedTheme = main.RequestedTheme;
		Content = root;

		// Closing is queued, because a Close already under way deactivates the window too; by the
		// time the queued one runs, that close has happened and it does nothing.
		Activated += (_, e) => {
			if (e.WindowActivationState == WindowActivationState.Deactivated) DispatcherQueue.TryEnqueue(() => { if (!_closed) Close(); });
		};
		// Both can be raised off the UI thread; the handlers are dropped with the flyout.
		Action changed = () => DispatcherQueue.TryEnqueue(() => { if (!_closed) Render(); });
		System.ComponentModel.PropertyChangedEventHandler badge = (_, e) => { if (e.PropertyName == nameof(AppServices.InboxBadge)) changed(); };
		_tray.Glance.Changed += changed;
		_services.PropertyChanged += badge;
		Closed += (_, _) => { _closed = true; _tray.Glance.Changed -= changed; _services.PropertyChanged -= badge; };
		Render();
	}

	/// <summary>
	/// Opens in the corner of the primary display's work area, which is where the taskbar keeps
	/// the notification area, whichever edge it sits on.
	/// </summary>
	public void ShowNearTray() {
		var scale = GetDpiForWindow(WinRT.Interop.WindowNative.GetWindowHandle(this)) / 96.0;
		var work = DisplayArea.Primary.WorkArea;
		int w = (int)(FlyoutWidth * scale), h = (int)(FlyoutHeight * scale), m = (int)(Gap * scale);
		AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(work.X + work.Width - w - m, work.Y + work.Height - h - m, w, h));
		Activate();
	}

	void Render() {
		var glance = _tray.Glance;
		var panel = Ui.V(12, Ui.Row("*,Auto", 8, Ui.Subtitle("Weldefen"), Ui.Button("Open Weldefen", () => Open(null), accent: true)));
		_body.Content = panel;
		if (!_services.Session.IsMember) {
			panel.Children.Add(Ui.Caption("Sign in to Weldefen to see your companies' prices and dates here."));
			return;
		}

		// The same words as the tip, so the two never read differently.
		if (glance.Label([new GlancePiece(GlancePiece.Kinds.UnreadReplies)], _services.InboxBadge, DateTime.Now) is { } replies)
			panel.Children.Add(Ui.Link(replies, () => Open(n => n.Inbox())));

		var dates = DatedItems.ComingUp(glance.Dates, DateTimeOffset.Now);
		if (dates.Count > 0) panel.Children.Add(Ui.SectionHeader("Coming up"));
		foreach (var item in dates) {
			var detail = string.Join(" · ", new[] { item.Label, Formatters.Date(item.Date) is { } d ? Formatters.ShortDate(d) : null }.Where(s => !string.IsNullOrEmpty(s)));
			panel.Children.Add(Ui.RowButton(Ui.V(1, DatedItemControls.Name(item), Ui.Caption(detail)),
				() => Open(n => n.OpenCompany(item.CompanyId)), item.Name + ", " + detail));
		}

		if (glance.Companies.Count == 0) {
			panel.Children.Add(Ui.Caption("Follow companies and their prices show here."));
			return;
		}
		panel.Children.Add(Ui.SectionHeader("Your companies"));
		// Biggest moves first, either way, as the Following page's Movers order has them; an
		// unpriced company sorts last.
		foreach (var company in glance.Companies.OrderByDescending(c => glance.Prices.GetValueOrDefault(c.Id) is { } p ? Math.Abs(p.DeltaPercent) : -1).Take(CompaniesShown)) {
			var price = glance.Prices.GetValueOrDefault(company.Id);
			panel.Children.Add(Ui.RowButton(
				Ui.Row("Auto,*,Auto,Auto", 8, Ui.Logo(company.LogoUri, company.Name, 24), Ui.Body(company.TickerCode ?? company.Name, wrap: false),
					Ui.Figure(price?.Value ?? "-", 12), Ui.Change(price?.DeltaPercent, 12)),
				() => Open(n => n.OpenCompany(company.Id)),
				$"{company.Name}, {price?.Value ?? "no price"}"));
		}
	}

	// The flyout goes first, so its losing focus to the window can't close anything twice.
	void Open(Action<NavigationModel>? go) {
		Close();
		_tray.OpenMain(go);
	}
}

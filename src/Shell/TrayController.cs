namespace Weldefen.Shell;

using Core;
using Controls;

using Microsoft.Win32;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

/// <summary>
/// Weldefen alive though its window is not. The icon, its tip, the menu, and the flyout
/// that opens the window back up — kept in one place so quitting from the tray and quitting
/// from the window go through the same door.
/// </summary>
public sealed class TrayController : IDisposable {
	const string RunKey   = @"Software\Microsoft\Windows\CurrentVersion\Run";
	const string RunValue = "Weldefen";

	readonly AppServices _services;
	readonly MainWindow _window;
	readonly TrayIcon _icon = new();
	readonly CancellationTokenSource _life = new();
	// Closes the moment the tray icon is clicked, so clicking it again has to mean "come
	// back" rather than "wake the panel that just went away".
	TrayFlyout _flyout;
	DateTime _flyoutClosedAt;

	public GlanceModel Glance { get; } = new();

	public TrayController(AppServices services, MainWindow window) {
		_services = services;
		_window   = window;
		// Icon events arrive off the UI thread; everything they touch runs through the dispatcher.
		_icon.Selected += (x, y) => _services.UI.TryEnqueue(ToggleFlyout);
		_icon.MenuRequested += (x, y) => _services.UI.TryEnqueue(() => ShowMenu(x, y));
		Glance.Changed += () => _services.UI.TryEnqueue(UpdateTip);
		_services.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(_services.InboxBadge)) _services.UI.TryEnqueue(UpdateTip); };
		// A sign-in or sign-out changes what the glance can load, so it is fetched again at once
		// instead of at the next tick.
		_services.Session.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(_services.Session.Phase)) _ = Refresh(); };
		Apply();
		_ = Loop();
	}

	// ── The icon ─────────────────────────────────────────────────────────────

	public void Apply() {
		if (!Preferences.Load().ShowInTray) { _icon.Hide(); return; }
		_icon.Show();
		UpdateTip();
	}

	public bool Visible => Preferences.Load().ShowInTray;

	public bool HidesOnMinimise {
		// A missing preferences object counts as not hiding.
		get { var p = Preferences.Load(); return p != null && p.ShowInTray && p.MinimiseToTray; }
	}

	public async Task Refresh() => await Glance.Refresh(
		_services.GraphQL, _services.Session.IsMember,
		async (g, ids) => (await Quotes.Load(g, ids)).Prices,
		_life.Token);

	async Task Loop() {
		// Refreshes now and then every five minutes until Dispose cancels _life; a cancelled delay
		// ends the loop quietly.
		while (!_life.IsCancellationRequested) {
			await Refresh();
			try { await Task.Delay(TimeSpan.FromMinutes(5), _life.Token); } catch (OperationCanceledException) { return; }
		}
	}

	void UpdateTip() {
		var pieces = GlancePiece.Decode(Preferences.Load().TrayPieces);
		var label  = Glance.Label(pieces, _services.InboxBadge, DateTime.Now);
		// With nothing to show, the tip is just the app name, e.g. "Weldefen"; otherwise "Weldefen
		// · " and the label.
		_icon.SetTip(label is null ? "Weldefen" : $"Weldefen · {label}");
	}

	// ── The flyout ───────────────────────────────────────────────────────────

	void ToggleFlyout() {
		if (_flyout is not null) { _flyout.Close(); return; }
		// The flyout closes on deactivation, which the tray icon click itself causes — so a
		// press that was meant to close it reopens it. Hold that press off instead.
		if ((DateTime.Now - _flyoutClosedAt).TotalMilliseconds < 300) return;
		_flyout = new TrayFlyout(this, _services, _window);
		// Clearing _flyout on close is what lets the next click open a fresh one.
		_flyout.Closed += (_, _) => { _flyout = null; _flyoutClosedAt = DateTime.Now; };
		_flyout.ShowNearTray();
		_ = Refresh();
	}

	// ── The menu ─────────────────────────────────────────────────────────────

	void ShowMenu(int x, int y) {
		switch (_icon.ShowMenu(x, y,
			(1, "Open Weldefen"),
			(2, "Talk to Weldefen"),
			(3, "Ask Weldefen…"),
			(0, ""),
			(4, "Settings"),
			(0, ""),
			(5, "Quit Weldefen"))) {
			case 1: OpenMain();                                          break;
			case 2: SecondaryWindows.VoiceWindow.Open(null, null);       break;
			case 3: OpenMain(n => n.Ask(null));                          break;
			case 4: OpenMain(n => n.Go(new Route.Settings("general")));  break;
			case 5: Quit();                                              break;
		}
	}

	// Brings the main window back, optionally taking it somewhere first.
	public void OpenMain(Action<NavigationModel> go = null) {
		// The window is shown and raised before navigating, so the route change lands on a visible
		// window.
		_window.AppWindow.Show(true);
		_window.BringForward();
		if (go is not null) go(_window.Nav);
	}

	public void Quit() {
		// Dispose comes first so the refresh loop stops and the icon leaves the tray before the
		// app exits.
		Dispose();
		Application.Current.Exit();
	}

	// ── Start with Windows ───────────────────────────────────────────────────

	// The background entry stores no window: it comes up in the tray, which is what a person
	// who ticked these has asked for.
	public static bool StartsWithWindows {
		get { using var key = Registry.CurrentUser.OpenSubKey(RunKey); return key?.GetValue(RunValue) is string; }
	}

	public static void SetStartsWithWindows(bool on) {
		using var key = Registry.CurrentUser.CreateSubKey(RunKey);
		// The path is quoted so a folder with spaces still parses as one program; --background
		// starts in the tray.
		if (on) key.SetValue(RunValue, $"\"{Environment.ProcessPath}\" --background");
		else key.DeleteValue(RunValue, false);
	}

	public void Dispose() {
		_life.Cancel();
		_flyout?.Close();
		_icon.Dispose();
	}
}

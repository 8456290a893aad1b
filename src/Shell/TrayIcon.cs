namespace Weldefen.Shell;

using H.NotifyIcon.Core;
using NotifyIcon = H.NotifyIcon.Core.TrayIcon;

/// <summary>
/// The icon in the notification area, over H.NotifyIcon's Shell_NotifyIcon wrapper and its hidden
/// message window. Clicks arrive as points on the screen, which is where the menu opens.
/// </summary>
public sealed class TrayIcon : IDisposable {
	// Held for the process: a collected Icon destroys its handle, and the icon is added again with
	// that handle whenever the taskbar comes back.
	static readonly System.Drawing.Icon Image = new(Path.Combine(AppContext.BaseDirectory, "Assets", "Weldefen.ico"));

	readonly NotifyIcon _icon = new() {
		Icon = Image.Handle,
		// Version 4 icons drop the plain tip unless asked to keep it, and the tip is the glance.
		UseStandardTooltip = true,
	};
	bool _shown;

	/// <summary>A left click, or Enter on the focused icon.</summary>
	public event Action<int, int>? Selected;

	/// <summary>A right click, or the menu key on the focused icon.</summary>
	public event Action<int, int>? MenuRequested;

	public TrayIcon() {
		_icon.MessageWindow.MouseEventReceived += (_, e) => {
			if (e.MouseEvent == MouseEvent.IconLeftMouseUp) Selected?.Invoke(e.Point.X, e.Point.Y);
		};
		// A right click comes as a mouse event too, but only the context-menu message also covers
		// the keyboard, so the menu listens to that one alone.
		_icon.MessageWindow.KeyboardEventReceived += (_, e) => {
			if (e.KeyboardEvent == KeyboardEvent.ContextMenu) MenuRequested?.Invoke(e.Point.X, e.Point.Y);
			else if (e.KeyboardEvent == KeyboardEvent.KeySelect) Selected?.Invoke(e.Point.X, e.Point.Y);
		};
		// Explorer restarting takes every icon with it, and at sign-in (--background) the taskbar
		// may not be there yet; the icon goes back when the taskbar says it has come up.
		_icon.MessageWindow.TaskbarCreated += (_, _) => { if (_shown) { _icon.TryRemove(); Add(); } };
	}

	public void Show() {
		_shown = true;
		Add();
	}

	public void Hide() {
		_shown = false;
		_icon.TryRemove();
	}

	void Add() {
		// With no taskbar yet the icon can't be added; TaskbarCreated adds it later.
		try { _icon.Create(); } catch (InvalidOperationException) { }
	}

	// Tips set while the icon is away are kept for when it comes back. A tip queued on the
	// dispatcher can land after Dispose, and is dropped.
	public void SetTip(string text) {
		if (!_icon.IsDisposed) _icon.UpdateToolTip(text);
	}

	/// <summary>
	/// Shows the menu at the point and waits for it to close. Items with id 0 are separators.
	/// Returns the chosen item's id, or 0 when the menu was dismissed.
	/// </summary>
	public int ShowMenu(int x, int y, params (int Id, string Text)[] items) {
		var menu = new PopupMenu();
		var chosen = 0;
		foreach (var (id, text) in items)
			menu.Items.Add(id == 0 ? new PopupMenuSeparator() : new PopupMenuItem(text, (_, _) => chosen = id));
		// A menu whose owner isn't in front stays open when the person clicks elsewhere.
		WindowUtilities.SetForegroundWindow(_icon.MessageWindow.Handle);
		menu.Show(_icon.MessageWindow.Handle, x, y);
		return chosen;
	}

	public void Dispose() => _icon.Dispose();
}

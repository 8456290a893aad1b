/*
 * Builds a settings screen with five sections chosen from a selector bar, and rebuilds the body
 * for the chosen section on every selection change. Device-side choices (theme, start page,
 * notification-area icon, price arrows) are loaded from Preferences and saved back right away.
 * Account-backed settings are sent to the server as GraphQL mutations, then the user is re-read
 * through Session.RefreshUser and the section is rendered again, so the controls show what the
 * server holds. Load must run first, because Render reads the selection that Load sets up.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Microsoft.UI.Xaml.Controls;
using CheckBox = Microsoft.UI.Xaml.Controls.CheckBox;
using ComboBox = Microsoft.UI.Xaml.Controls.ComboBox;
using TextBox = Microsoft.UI.Xaml.Controls.TextBox;
using MenuItem = Microsoft.UI.Xaml.Controls.MenuFlyoutItem;
using Separator = Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator;
using Border = Microsoft.UI.Xaml.Controls.Border;
using HAlign = Microsoft.UI.Xaml.HorizontalAlignment;
using ToggleSwitch = Microsoft.UI.Xaml.Controls.ToggleSwitch;

namespace Weldefen.Pages;

/// <summary>
/// section is the tag of the section to open first; a tag that matches none of the five opens the
/// first section instead.
/// </summary>
public sealed class SettingsPage(AppServices services, NavigationModel nav, MainWindow window, string section) : WeldefenPage(services, nav, window) {
	// Notification settings live on the user's account and reach every surface through it.
	NotificationSettings? Settings => Session.User?.NotificationSettings;

	readonly SelectorBar _sections = new();
	readonly ContentControl _body = new() { HorizontalContentAlignment = HAlign.Stretch };
	readonly Microsoft.UI.Xaml.Controls.InfoBar _error = new() { Severity = Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error, IsClosable = true };

	/// <summary>
	/// Read only by Load, to pick the initial selection.
	/// </summary>
	string _section = section;

	public override Task Load() {
		// Each tag here must match a case in Render's switch, and the labels feed the breadcrumb.
		foreach (var (tag, label) in new[] { ("general", "General"), ("notifications", "Notifications"), ("account", "Account"), ("privacy", "Privacy"), ("accessibility", "Accessibility") }) {
			var item = Ui.Selector(label, tag);
			_sections.Items.Add(item);
			if (tag == _section || (_section == "account" && tag == "account")) _sections.SelectedItem = item;
		}
		// With section "billing", for example, nothing matches above, so General is selected.
		_sections.SelectedItem ??= _sections.Items[0];
		// A breadcrumb: the first crumb steps back to the first section, and the bar moves within the same page.
		var breadcrumb = new BreadcrumbBar { FontSize = 28 };
		// Setting these resource keys on the control overrides the theme's crumb and chevron font
		// sizes for this bar only.
		breadcrumb.Resources["BreadcrumbBarItemThemeFontSize"] = 28d;
		breadcrumb.Resources["BreadcrumbBarChevronFontSize"] = 16d;
		// The trail is replaced whole each time and always has two crumbs, such as "Settings" then
		// "Privacy".
		void ShowTrail() => breadcrumb.ItemsSource = new[] { "Settings", _sections.SelectedItem!.Text };
		_sections.SelectionChanged += (_, _) => { ShowTrail(); Render(); };
		// Clicking the first crumb selects the first section, which raises SelectionChanged and so
		// re-renders; clicking the current crumb does nothing.
		breadcrumb.ItemClicked += (_, e) => { if (e.Index == 0) _sections.SelectedItem = _sections.Items[0]; };
		ShowTrail();
		Content = WeldefenPage.Scroll(Ui.V(12, breadcrumb, _sections, _error, _body), 860);
		// The selection was set before the SelectionChanged handler was attached, so the first
		// body has to be drawn here.
		Render();
		return Task.CompletedTask;
	}

	void Render() {
		_error.IsOpen = false;
		// Falls back to "general" when nothing is selected or the tag isn't a string.
		var tag = (_sections.SelectedItem as Microsoft.UI.Xaml.Controls.SelectorBarItem)?.Tag as string ?? "general";
		// Settings that live on the user's account are meaningless signed out.
		if (tag is not ("general" or "accessibility") && !Session.IsMember) {
			// Member is given Render as its callback, so this section is drawn again after that
			// call.
			_body.Content = Ui.Empty("\uE77B", "Sign in to change these settings",
				"Notifications, your account and privacy are kept with your Weldefen account.",
				actionLabel: "Sign in", action: () => Member(Render));
			return;
		}
		// Any tag not listed, "general" included, shows General.
		_body.Content = tag switch {
			"notifications" => Notifications(),
			"account" => Account(),
			"privacy" => Privacy(),
			"accessibility" => Accessibility(),
			_ => General()
		};
	}

	// One card per setting: a group is several Card(...) shapes stacked, not one big card.
	// Controls that aren't named yet get the card's title as their accessible name.
	static Border Card(string title, string? description, Microsoft.UI.Xaml.UIElement? control) {
		// Only toggles, combo boxes and text boxes with no name yet are named; a control already
		// named, such as the theme combo box, keeps its name.
		if (control is (Microsoft.UI.Xaml.Controls.ToggleSwitch or ComboBox or TextBox) && string.IsNullOrEmpty(Microsoft.UI.Xaml.Automation.AutomationProperties.GetName(control))) {
			Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(control, title);
			if (description is not null) Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(control, description);
		}
		return Ui.Card(Ui.Row("*,Auto", 16, Ui.V(2, Ui.Body(title), description is null ? null : Ui.Caption(description)), control));
	}

	static StackPanel Group(string heading, params Microsoft.UI.Xaml.UIElement[] cards) {
		var section = Ui.V(4, Ui.SectionHeader(heading));
		// The top margin of 8 separates one group from the one above it.
		section.Margin = new Microsoft.UI.Xaml.Thickness(0, 8, 0, 0);
		foreach (var card in cards) section.Children.Add(card);
		return section;
	}

	Microsoft.UI.Xaml.UIElement General() {
		// Loaded again on each render of General; the handlers below capture this instance and
		// save it.
		var prefs = Weldefen.Core.Preferences.Load();
		var appearance = new ComboBox { Items = { "Use system setting", "Light", "Dark" }, Width = 200 };
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(appearance, "App theme");
		// Any stored value other than "light" or "dark", null included, shows "Use system
		// setting".
		appearance.SelectedIndex = prefs.Appearance switch { "light" => 1, "dark" => 2, _ => 0 };
		appearance.SelectionChanged += (_, _) => {
			// Index 0, or no selection, saves "system".
			prefs.Appearance = appearance.SelectedIndex switch { 1 => "light", 2 => "dark", _ => "system" };
			prefs.Save();
			Window.ApplyAppearance(prefs.Appearance);
		};

		var start = new ComboBox { Items = { "Discover", "Following", "Inbox" }, Width = 200 };
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(start, "Open to");
		// Selection is by string equality with the stored value, so a stored value outside the
		// three items leaves no selection and the next line chooses Discover. The handler is
		// attached afterwards, so this setup doesn't save.
		start.SelectedItem = prefs.StartSurface;
		if (start.SelectedIndex < 0) start.SelectedIndex = 0;
		start.SelectionChanged += (_, _) => { prefs.StartSurface = (string)start.SelectedItem!; prefs.Save(); };

		return Ui.V(4,
			Group("Appearance", Card("App theme", "Weldefen follows Windows unless you choose here.", appearance)),
			Group("Startup",
				Card("Open to", "The page Weldefen shows when it starts.", start),
				StartWithWindowsCard()),
			NotificationArea(prefs),
			Group("Market data", Card("Prices", "ASX prices are 20 minutes delayed, from the exchange's licensed feed. Each price shows its delay.", null)),
			Group("About", Card("Weldefen for Windows", $"Version {AppConfig.AppVersion}", UpdateButton())));
	}

	Border StartWithWindowsCard() {
		// The toggle starts from TrayController's current state, not from Preferences.
		var toggle = new ToggleSwitch { IsOn = TrayController.StartsWithWindows, OnContent = "On", OffContent = "Off" };
		toggle.Toggled += (_, _) => {
			try { TrayController.SetStartsWithWindows(toggle.IsOn); }
			catch (Exception ex) {
				// On failure the toggle is set back to whatever TrayController now reports, so it
				// never shows a state that didn't take.
				_error.Message = $"Couldn't change this. {ex.Message}";
				_error.IsOpen = true;
				toggle.IsOn = TrayController.StartsWithWindows;
			}
		};
		return Card("Start with Windows", "Weldefen opens when you sign in to Windows, in the notification area when its icon is on.", toggle);
	}

	/// <summary>
	/// Notification area: whether the icon shows, whether minimising goes there, and
	/// the pieces its label is made of, in order.
	/// </summary>
	Microsoft.UI.Xaml.UIElement NotificationArea(Weldefen.Core.Preferences prefs) {
		// Tray may be null; every use below goes through ?. so the card still builds without it.
		var tray = Window.Tray;
		var show = new ToggleSwitch { IsOn = prefs.ShowInTray, OnContent = "On", OffContent = "Off" };
		// Minimising to the notification area only makes sense while the icon shows, so this
		// toggle is disabled while ShowInTray is off.
		var minimise = new ToggleSwitch { IsOn = prefs.MinimiseToTray, OnContent = "On", OffContent = "Off", IsEnabled = prefs.ShowInTray };
		// pieces is the working list the editor changes; Changed encodes it back into prefs after
		// each edit.
		var pieces = Weldefen.Core.GlancePiece.Decode(prefs.TrayPieces);

		var list = Ui.V(4);
		var preview = Ui.Caption("");
		var add = new Microsoft.UI.Xaml.Controls.DropDownButton { Content = "Add…" };
		// A flyout has no label of its own.
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(add, "Add to the label");

		// Order matters: save the encoded list, then let the tray pick it up, then rebuild the
		// editor from the same list.
		void Changed() {
			prefs.TrayPieces = Weldefen.Core.GlancePiece.Encode(pieces);
			prefs.Save();
			tray?.Apply();
			Render();
		}

		// This local Render hides the page's Render, so edits rebuild only this label editor, not
		// the whole section.
		void Render() {
			list.Children.Clear();
			if (pieces.Count == 0) list.Children.Add(Ui.Caption("Just the Weldefen icon"));
			// In order, with move up / move down.
			for (var i = 0; i < pieces.Count; i++) {
				// A for loop's variable is shared across iterations, so each row copies its
				// position here; without it every button would act on the final value of i.
				int index = i;
				var piece = pieces[i];
				// Swaps with the previous piece; for [A, B, C], moving B earlier gives [B, A, C].
				// Enabled only when index > 0, so index - 1 stays in range.
				var up = DatedItemControls.IconButton("\uE70E", $"Move {piece.Title} earlier", () => {
					(pieces[index - 1], pieces[index]) = (pieces[index], pieces[index - 1]); Changed();
				});
				var down = DatedItemControls.IconButton("\uE70D", $"Move {piece.Title} later", () => {
					(pieces[index + 1], pieces[index]) = (pieces[index], pieces[index + 1]); Changed();
				});
				var remove = DatedItemControls.IconButton("\uE711", $"Remove {piece.Title}", () => { pieces.RemoveAt(index); Changed(); });
				up.IsEnabled = index > 0;
				// Enabled only above the last row, so index + 1 stays in range.
				down.IsEnabled = index < pieces.Count - 1;
				var title = Ui.Body(piece.Title);
				title.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center;
				list.Children.Add(Ui.Row("*,Auto,Auto,Auto", 2, title, up, down, remove));
			}

			// The menu is rebuilt on every render so its enabled items match the current list.
			var menu = new Microsoft.UI.Xaml.Controls.MenuFlyout { Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom };
			foreach (var kind in new[] { Weldefen.Core.GlancePiece.Kinds.NextDate, Weldefen.Core.GlancePiece.Kinds.UnreadReplies, Weldefen.Core.GlancePiece.Kinds.TopMover }) {
				var piece = new Weldefen.Core.GlancePiece(kind);
				// An item is disabled once a piece with the same Id is in the list, so the menu
				// can't add that piece again.
				var item = new MenuItem { Text = piece.Title, IsEnabled = !pieces.Any(p => p.Id == piece.Id) };
				item.Click += (_, _) => { pieces.Add(piece); Changed(); };
				menu.Items.Add(item);
			}
			// No tray means no companies; the separator appears only when at least one company
			// follows it.
			var companies = tray?.Glance.Companies ?? [];
			if (companies.Count > 0) menu.Items.Add(new Separator());
			foreach (var company in companies) {
				// The title uses the ticker code, falling back to the company name when there is
				// none.
				var piece = new Weldefen.Core.GlancePiece(Weldefen.Core.GlancePiece.Kinds.Company, company.Id, company.TickerCode ?? company.Name);
				var item = new MenuItem { Text = piece.Title, IsEnabled = !pieces.Any(p => p.Id == piece.Id) };
				item.Click += (_, _) => { pieces.Add(piece); Changed(); };
				menu.Items.Add(item);
			}
			add.Flyout = menu;

			// The preview uses the current inbox badge and local time, and stays blank when there
			// is no tray.
			var label = tray?.Glance.Label(pieces, Services.InboxBadge, DateTime.Now);
			preview.Text = label is null ? "" : $"Shows: {label}";
		}

		// Showing or hiding the icon is applied to the tray at once; the minimise choice below is
		// only saved.
		show.Toggled += (_, _) => {
			prefs.ShowInTray = show.IsOn;
			minimise.IsEnabled = show.IsOn;
			prefs.Save();
			tray?.Apply();
		};
		minimise.Toggled += (_, _) => { prefs.MinimiseToTray = minimise.IsOn; prefs.Save(); };

		// Fills the list, menu and preview once before the card is built.
		Render();

		var labelCard = Ui.Card(Ui.V(8,
			Ui.V(2, Ui.Body("Label"), Ui.Caption("What the icon's tooltip shows, in this order. The flyout shows your dates, your companies' moves and unread replies.")),
			list, add, preview));

		return Group("Notification area",
			Card("Show Weldefen in the notification area", "An icon beside the clock, with your dates and prices a click away.", show),
			Card("Minimise to the notification area", "A minimised Weldefen leaves the taskbar; its icon brings it back.", minimise),
			labelCard);
	}

	Microsoft.UI.Xaml.UIElement UpdateButton() {
		var result = Ui.Caption("");
		// Declared first so the click handler can refer to the button it belongs to.
		Microsoft.UI.Xaml.Controls.Button check = null!;
		check = Ui.Button("Check for updates", async () => {
			check.IsEnabled = false;
			result.Text = "Checking…";
			// A false result shows the connection message; on true, a non-null Offer means a newer
			// version, otherwise the app is up to date.
			var found = await Services.Updates.CheckNow();
			check.IsEnabled = true;
			result.Text = found
				? Services.Updates.Offer is { } offer ? $"Weldefen {offer.Version} is available." : "Weldefen is up to date."
				: "Couldn't reach Weldefen. Check your connection and try again.";
		});
		var panel = Ui.V(4, check, result);
		panel.HorizontalAlignment = HAlign.Right;
		return panel;
	}

	/// <summary>
	/// input is a partial settings object, such as { pushEnabled = true }, sent as the mutation's
	/// input variable.
	/// </summary>
	async Task Save(object input) {
		try {
			await GraphQL.Mutate<UpdateNotificationSettingsData>(new { input });
		}
		catch (Exception ex) {
			_error.Message = $"That change wasn't saved, so it's been put back. {ErrorText.UserMessage(ex)}";
			_error.IsOpen = true;
		}
		// Re-read whichever way it went, so the screen can't keep showing a value the server refused
		await Session.RefreshUser();
		Render();
	}

	ToggleSwitch Switch(bool on, Func<bool, object> input) {
		var toggle = new ToggleSwitch { IsOn = on, OnContent = "On", OffContent = "Off" };
		// The save is started without waiting; input turns the new state into the partial object
		// to send.
		toggle.Toggled += (_, _) => _ = Save(input(toggle.IsOn));
		return toggle;
	}

	/// <summary>
	/// Checkbox, not radio: per-method notification toggles are independent.
	/// `input == null` renders a locked (disabled) cell.
	/// </summary>
	CheckBox Check(bool on, string name, Func<bool, object>? input) {
		// CheckBox's template gives it a MinWidth wider than the matrix column.
		var box = new CheckBox { IsChecked = on, MinWidth = 0, IsEnabled = input != null };
		// an unnamed checkbox gives assistive tech nothing to announce beyond "checkbox, checked"
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(box, name);
		// Locked cells get a tooltip instead of handlers.
		if (input == null)
			Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(box, "Only price-sensitive announcements go by email");
		else {
			// Checked and Unchecked each save their own value.
			box.Checked += (_, _) => _ = Save(input(true));
			box.Unchecked += (_, _) => _ = Save(input(false));
		}
		return box;
	}


	Microsoft.UI.Xaml.UIElement Notifications() {
		var settings = Settings;
		var quiet = settings?.QuietHours;
		// Enabled with Start "22:00", End "07:00" and the override on, this reads "22:00–07:00 ·
		// only price-sensitive alerts break through".
		var quietNote = quiet?.Enabled == true
			? $"{quiet?.Start}–{quiet?.End}{(quiet?.OverridePriceSensitive == true ? " · only price-sensitive alerts break through" : "")}"
			: "Hold notifications overnight";

		// Turning quiet hours on sends a timezone: the local IANA id if Windows has one, else one
		// converted from the Windows id, else the fixed "Australia/Sydney" fallback.
		var section = Group("Delivery",
			Card("Notifications", "While Weldefen is running on this PC, and on your phone.",
				Switch(settings?.PushEnabled ?? false, v => new { pushEnabled = v })),
			Card("Quiet hours", quietNote,
				Switch(quiet?.Enabled ?? false, v => new { quietHours = new { enabled = v, timezone = TimeZoneInfo.Local.HasIanaId ? TimeZoneInfo.Local.Id : TimeZoneInfo.TryConvertWindowsIdToIanaId(TimeZoneInfo.Local.Id, out var iana) ? iana : "Australia/Sydney" } })),
			Card("Morning summary", "This week's dates and overnight announcements, on your phone after quiet hours, when there's something to say.",
				Switch(settings?.DailySummary ?? false, v => new { dailySummary = v })),
			Card("Weekly digest", "Mondays, by email",
				Switch(settings?.WeeklyDigest ?? false, v => new { weeklyDigest = v })));

		// The hours editor is added only while quiet hours are on; flipping the switch saves and
		// re-renders, which adds or drops it.
		if (quiet?.Enabled == true) section.Children.Add(QuietHours(quiet));

		// One grid for the matrix, not separate cards.
		var email = settings?.Email;
		var filings = settings?.FilingAnnouncements;

		// Column 0 stretches for the label; columns 1 and 2 are 60 wide, for the push and email
		// boxes.
		var matrix = new Grid { ColumnSpacing = 12, RowSpacing = 6 };
		matrix.ColumnDefinitions.Add(new() { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
		matrix.ColumnDefinitions.Add(new() { Width = new Microsoft.UI.Xaml.GridLength(60) });
		matrix.ColumnDefinitions.Add(new() { Width = new Microsoft.UI.Xaml.GridLength(60) });
		matrix.RowDefinitions.Add(new() { Height = Microsoft.UI.Xaml.GridLength.Auto });
		// Headers take row 0, since Grid.Row defaults to 0.
		foreach (var (label, col) in new[] { ("Push", 1), ("Email", 2) }) {
			var header = Ui.Caption(label);
			Grid.SetColumn(header, col);
			matrix.Children.Add(header);
		}
		// Each call appends a row at index RowDefinitions.Count, so the first lands at row 1 under
		// the headers. A null emailInput gives a locked email cell.
		void MatrixRow(string title, bool push, Func<bool, object> pushInput, bool? email, Func<bool, object>? emailInput) {
			int row = matrix.RowDefinitions.Count;
			matrix.RowDefinitions.Add(new() { Height = Microsoft.UI.Xaml.GridLength.Auto });
			var text = Ui.Body(title);
			text.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center;
			var cells = new Microsoft.UI.Xaml.FrameworkElement[] { text,
				Check(push, $"{title} by push", pushInput), Check(email ?? false, $"{title} by email", emailInput) };
			for (int column = 0; column < 3; column++) {
				Grid.SetRow(cells[column], row);
				Grid.SetColumn(cells[column], column);
				matrix.Children.Add(cells[column]);
			}
		}
		// Push for this row switches filing announcements on or off and always sends the
		// PRICE_SENSITIVE filter with it.
		MatrixRow("Price-sensitive announcements", filings?.Enabled == true, v => new { filingAnnouncements = new { enabled = v, filter = "PRICE_SENSITIVE" } }, email?.NewAnnouncements == true,
			v => new { email = new { newAnnouncements = v } });
		// Checked only when filings are on with filter ALL. Either way the change sends enabled
		// true, so checking it while filings are off turns them on with ALL, and unchecking leaves
		// them on with PRICE_SENSITIVE. Without email input, its email cell is locked.
		MatrixRow("All other announcements", filings?.Enabled == true && filings?.Filter == "ALL", v => new { filingAnnouncements = new { enabled = true, filter = v ? "ALL" : "PRICE_SENSITIVE" } }, null, null);
		MatrixRow("Replies from IR teams", settings?.CompanyReplies ?? false, v => new { companyReplies = v },
			email?.CompanyReplies == true, v => new { email = new { companyReplies = v } });
		MatrixRow("Capital raises", settings?.CapitalRaise ?? false, v => new { capitalRaise = v },
			email?.CapitalRaise == true, v => new { email = new { capitalRaise = v } });
		MatrixRow("AGM reminders", settings?.AgmReminders ?? false, v => new { agmReminders = v },
			email?.AgmReminders == true, v => new { email = new { agmReminders = v } });
		MatrixRow("Calendar reminders", settings?.CalendarReminders ?? false, v => new { calendarReminders = v },
			email?.CalendarReminders == true, v => new { email = new { calendarReminders = v } });
		MatrixRow("Forum replies", settings?.ForumReplies ?? false, v => new { forumReplies = v },
			email?.ForumReplies == true, v => new { email = new { forumReplies = v } });

		var host = new StackPanel { Spacing = 4 };
		// Started without waiting; it fills host after this method has returned the section.
		LoadOverrides(host);

		return Ui.V(4, section, Group("What to send", Ui.Card(matrix)), Group("Per company", host));
	}

	Microsoft.UI.Xaml.UIElement QuietHours(Weldefen.Core.Api.QuietHours q) {
		// Hours "00:00" to "23:00"; a stored time not in this list leaves that box with no
		// selection.
		var hours = Enumerable.Range(0, 24).Select(h => $"{h:00}:00").ToList();
		var from = new ComboBox { Header = "From", ItemsSource = hours, SelectedItem = q?.Start ?? "22:00", Width = 110 };
		var to = new ComboBox { Header = "To", ItemsSource = hours, SelectedItem = q?.End ?? "07:00", Width = 110 };
		var through = new CheckBox { Content = "Price-sensitive alerts break through", IsChecked = q?.OverridePriceSensitive ?? true };
		// Every change sends all three values together. this.Save is needed because this local
		// Save hides the page's method.
		void Save() => _ = this.Save(new { quietHours = new { start = (string)from.SelectedItem!, end = (string)to.SelectedItem!, overridePriceSensitive = through.IsChecked == true } });
		from.SelectionChanged += (_, _) => Save();
		to.SelectionChanged += (_, _) => Save();
		through.Checked += (_, _) => Save();
		through.Unchecked += (_, _) => Save();
		return Ui.Card(Ui.H(16, from, to, through));
	}

	async Task LoadOverrides(StackPanel host) {
		// A placeholder shows while loading; it is cleared on success and on failure.
		host.Children.Add(Ui.Skeleton(double.NaN, 44));
		try {
			// Life is passed to the query and checked in the catch filter below.
			var companies = (await GraphQL.Query<GetFavouritedCompaniesData>(null, Life))?.FavouritedCompanies;
			host.Children.Clear();
			if (companies!.Count == 0) {
				host.Children.Add(Ui.Card(Ui.Body("Follow a company to set its alerts separately.", Ui.TextSecondary)));
				return;
			}
			foreach (var company in companies) {
				var preference = Session.AlertPreference(company.Id);
				// OFF and PRICE_SENSITIVE get their own notes; any other stored override says
				// "Overridden", and no preference says "Uses your defaults".
				string note = preference?.Announcements switch {
					"OFF" => "Overridden · announcements off",
					"PRICE_SENSITIVE" => "Overridden · price-sensitive only",
					_ when preference is not null => "Overridden",
					_ => "Uses your defaults"
				};
				var edit = Ui.Button("Edit…", () => EditCompany(company));
				Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(edit, $"Edit {company?.Name} notifications");
				host.Children.Add(Card(company?.Name ?? "", note, edit));
			}
		}
		catch (Exception ex) when (!Life.IsCancellationRequested) {
			host.Children.Clear();
			host.Children.Add(Ui.Banner("Couldn't load the companies you follow.", ErrorText.UserMessage(ex)));
		}
	}

	/// <summary>Per-company matrix.</summary>
	async Task EditCompany(Weldefen.Core.Api.FlowCompanyRow company) {
		string id = company.Id;
		var existing = Session.AlertPreference(id);
		var announcements = new ComboBox { Header = "Announcements", Width = 240 };
		announcements.Items.Add("All");
		announcements.Items.Add("Price-sensitive only");
		announcements.Items.Add("Off");
		// Stored values map to indexes 0 to 2; the arrays in the save handler must list the same
		// values in the same order as the items.
		announcements.SelectedIndex = existing?.Announcements switch { "PRICE_SENSITIVE" => 1, "OFF" => 2, _ => 0 };
		var capital = new CheckBox { Content = "Capital raises", IsChecked = existing?.CapitalRaise ?? true };
		var agm = new CheckBox { Content = "AGM reminders", IsChecked = existing?.AgmReminder ?? true };
		var calendar = new CheckBox { Content = "Calendar reminders", IsChecked = existing?.CalendarReminders ?? true };
		var channel = new ComboBox { Header = "Send by", Width = 240 };
		channel.Items.Add("Push and email");
		channel.Items.Add("Push only");
		channel.Items.Add("Email only");
		// No channel, or any other value, shows "Push and email", which saves as BOTH.
		channel.SelectedIndex = existing?.Channel switch { "PUSH" => 1, "EMAIL" => 2, _ => 0 };

		var error = new Microsoft.UI.Xaml.Controls.InfoBar { Severity = Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error, IsClosable = false };
		var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog {
			XamlRoot = Window.Content.XamlRoot,
			Title = $"Alerts for {company?.Name}",
			Content = Ui.V(10, announcements, capital, agm, calendar, channel, error),
			PrimaryButtonText = "Save", CloseButtonText = "Cancel", DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Primary
		};
		// The deferral holds the dialog open while the mutation runs; on failure Cancel keeps it
		// open with the error shown.
		dialog.PrimaryButtonClick += async (d, e) => {
			var deferral = e.GetDeferral();
			try {
				await GraphQL.Mutate<SetCompanyAlertPreferenceData>(new {
					input = new {
						companyId = id,
						announcements = new[] { "ALL", "PRICE_SENSITIVE", "OFF" }[announcements.SelectedIndex],
						capitalRaise = capital.IsChecked == true, agmReminder = agm.IsChecked == true, calendarReminders = calendar.IsChecked == true,
						channel = new[] { "BOTH", "PUSH", "EMAIL" }[channel.SelectedIndex]
					}
				});
				await Session.RefreshUser();
			}
			catch (Exception ex) { e.Cancel = true; error.Message = ErrorText.UserMessage(ex); error.IsOpen = true; }
			finally { deferral.Complete(); }
		};
		// Only a successful save re-renders, so the per-company notes show the new override.
		if (await dialog.ShowAsync() == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary) Render();
	}

	Microsoft.UI.Xaml.UIElement Account() {
		var name = new TextBox { Text = Session.User?.DisplayName ?? "", Width = 260 };
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(name, "Display name");
		// Created with an empty action; the real click handler is attached below.
		var saveName = Ui.Button("Save", () => { });
		saveName.IsEnabled = false;
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(saveName, "Save display name");
		// Enabled only when the trimmed name is non-empty and differs from the current one.
		name.TextChanged += (_, _) => saveName.IsEnabled = name.Text.Trim().Length > 0
			&& name.Text.Trim() != (Session.User?.DisplayName ?? "");
		// Enter, losing focus and the button all save; after a successful save the name matches,
		// so a second trigger, such as losing focus after Enter, returns at the guard.
		name.KeyDown += (_, e) => { if (e.Key == Windows.System.VirtualKey.Enter) { e.Handled = true; _ = SaveDisplayName(); } };
		name.LostFocus += (_, _) => _ = SaveDisplayName();
		saveName.Click += (_, _) => _ = SaveDisplayName();

		async Task SaveDisplayName() {
			var text = name.Text.Trim();
			if (text.Length == 0 || text == Session.User?.DisplayName) return;
			try {
				await GraphQL.Mutate<UpdateUserData>(new { input = new { displayName = text } });
				await Session.RefreshUser();
				saveName.IsEnabled = false;
				Window.ShowConfirmation("Name saved.");
			}
			catch (Exception ex) { _error.Message = $"Your name wasn't saved. {ErrorText.UserMessage(ex)}"; _error.IsOpen = true; }
		}

		var exportState = Ui.Caption("A copy of your follows, messages and settings.");
		var export = Ui.Button("Request export", () => { });
		// The button stays disabled during the request and is re-enabled in finally, whatever the
		// outcome.
		export.Click += async (_, _) => {
			export.IsEnabled = false;
			try {
				var request = (await GraphQL.Mutate<RequestDataExportData>(null))?.RequestDataExport;
				// If the server emailed the link the user is told so; otherwise the returned URL
				// is opened.
				exportState.Text = request?.Emailed == true ? "Sent - check your email for the download link" : "Ready - opening the download";
				// Only https - the server hands back a URL, but a malformed one must not open.
				if (request?.Emailed != true && Uri.TryCreate(request?.DownloadUrl, UriKind.Absolute, out var url) && url.Scheme == Uri.UriSchemeHttps) await Windows.System.Launcher.LaunchUriAsync(url);
			}
			catch (Exception ex) { exportState.Text = $"Couldn't start the export. {ErrorText.UserMessage(ex)}"; }
			finally { export.IsEnabled = true; }
		};

		var memberships = new StackPanel { Spacing = 4 };
		// Started without waiting; it adds its cards when the query returns.
		LoadMemberships(memberships);
		var delete = Ui.Button("Delete account…", () => DeleteAccount());
		delete.Foreground = Ui.Down;

		// With no display name, the picture falls back to the email.
		var picture = new Microsoft.UI.Xaml.Controls.PersonPicture {
			DisplayName = Session.User?.DisplayName ?? Session.User?.Email,
			Width = 40,
			Height = 40
		};

		return Ui.V(4,
			Ui.Card(Ui.Row("Auto,*", 14, picture,
				Ui.V(2, Ui.Strong(Session.User?.DisplayName ?? "Your account", 14), Ui.Caption(Session.User?.Email)))),
			Group("Profile",
				Card("Display name", "Shown on messages you send and on forum posts.", Ui.H(8, name, saveName))),
			Group("Company invitations", memberships),
			Group("Your data",
				Card("Export my data", null, Ui.V(4, export, exportState)),
				Card("Sign out", "Notifications on this PC stop until you sign in again.", Ui.Button("Sign out", () => Services.SignOut())),
				Card("Delete account", "Removes your profile, follows and verified holdings. Companies keep their own record of messages you sent them. This can't be undone.", delete)));
	}

	/// <summary>
	/// Companies that have invited this account to their investor portal.
	/// </summary>
	async Task LoadMemberships(StackPanel host) {
		try {
			var memberships = (await GraphQL.Query<InvestorMembershipsData>(null, Life))?.InvestorMemberships;
			if (memberships!.Count == 0) {
				host.Children.Add(Ui.Card(Ui.Body("No company has invited you to its investor portal.", Ui.TextSecondary)));
				return;
			}
			foreach (var m in memberships)
				host.Children.Add(Card($"{m?.CompanyName} - {(m?.RequiresAcceptance == true ? "invited" : "joined")}", m?.Ticker, null));
		}
		catch (Exception ex) when (!Life.IsCancellationRequested) {
			host.Children.Add(Ui.Banner("Couldn't load invitations.", ErrorText.UserMessage(ex)));
		}
	}

	Microsoft.UI.Xaml.UIElement Accessibility() {
		var prefs = Weldefen.Core.Preferences.Load();
		var arrows = new ToggleSwitch { IsOn = prefs.ShowArrows, OnContent = "On", OffContent = "Off" };
		arrows.Toggled += (_, _) => {
			prefs.ShowArrows = arrows.IsOn;
			prefs.Save();
			// Saved for later sessions and assigned to Ui.ShowArrows for this one.
			Ui.ShowArrows = arrows.IsOn;
		};

		return Ui.V(4,
			Group("Prices", Card(Spelling.Text("Show price changes with arrows as well as colour"), "▲ up · ▼ down, alongside green and red", arrows)),
			// Text size, contrast and animation are left to Windows' own Accessibility settings.
			Group("Windows settings", Card("Text size, contrast themes and animation", "Weldefen follows Windows Settings › Accessibility.", Ui.Link("Open", () => _ = Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:easeofaccess"))))));
	}

	Microsoft.UI.Xaml.UIElement Privacy() {
		var optIn = new ToggleSwitch { IsOn = Session.User?.InvestorOptIn ?? false, OnContent = "On", OffContent = "Off" };
		// The toggle already shows the new state; success re-reads the user.
		optIn.Toggled += async (_, _) => {
			try {
				await GraphQL.Mutate<SetInvestorOptInData>(new { optIn = optIn.IsOn });
				await Session.RefreshUser();
			}
			catch (Exception ex) {
				_error.Message = $"That change wasn't saved. {ErrorText.UserMessage(ex)}";
				_error.IsOpen = true;
				// On failure, rebuilding puts the toggle back to the value the session still
				// holds.
				Render();
			}
		};

		return Ui.V(4,
			Group("Companies", Card("Let companies I invest in see I'm on Weldefen", "IR teams of companies where you hold a verified holding can include you in investor updates.", optIn)),
			Group("What Weldefen keeps", Card("Holdings", "Weldefen stores that you hold shares, never your balance.", null)));
	}


	// -------------------------------------------------------------------
	// Delete account
	// -------------------------------------------------------------------

	async Task DeleteAccount() {
		// What gets lost, counted rather than asserted.
		var email = Session.User?.Email ?? "";
		// Stays 0 if the count can't be fetched; the figure only appears in the message.
		int conversations = 0;
		try {
			conversations = (await GraphQL.Query<GetConversationsData>(null, Life))?.Conversations.Count ?? 0;
		}
		catch (Exception) { /* counted for the message only */ }
		// Follows and holdings come from the session, with no server call.
		int follows = Session.FollowedIds.Count, holdings = Session.VerifiedHoldingCount;

		var typed = new TextBox { PlaceholderText = email };
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(typed, "Type your email to confirm");
		var error = new Microsoft.UI.Xaml.Controls.InfoBar { Severity = Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error, IsClosable = false };
		// Cancel is the primary, default button and Delete starts disabled, so pressing Enter
		// cancels.
		var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog {
			XamlRoot = Window.Content.XamlRoot,
			Title = "Delete your Weldefen account?",
			Content = Ui.V(10,
				Ui.Body($"Your {follows} {(follows == 1 ? "follow" : "follows")}, {conversations} {(conversations == 1 ? "conversation" : "conversations")} and {holdings} verified {(holdings == 1 ? "holding" : "holdings")} are deleted permanently. Messages you sent stay with the companies that received them. Type your email to confirm."),
				typed, error),
			PrimaryButtonText = "Cancel",
			SecondaryButtonText = "Delete account",
			DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Primary,
			IsSecondaryButtonEnabled = false
		};
		// Enabled only when the trimmed entry equals the email, ignoring case; an empty email
		// never enables it.
		typed.TextChanged += (_, _) => dialog.IsSecondaryButtonEnabled = email.Length > 0
			&& typed.Text.Trim().Equals(email, StringComparison.OrdinalIgnoreCase);

		var deleted = false;
		// The deferral keeps the dialog open while deleting; on failure it stays open with the
		// error, and deleted is set only on success.
		dialog.SecondaryButtonClick += async (d, e) => {
			var deferral = e.GetDeferral();
			try { await GraphQL.Mutate<DeleteAccountData>(null); deleted = true; }
			catch (Exception ex) { e.Cancel = true; error.Message = $"Your account wasn't deleted. {ErrorText.UserMessage(ex)}"; error.IsOpen = true; }
			finally { deferral.Complete(); }
		};

		await dialog.ShowAsync();
		// Closing the dialog any other way leaves the account and session as they were.
		if (!deleted) return;

		// Signs out locally, which tears down the chat hub and notifications on the way.
		await Session.FinishSignOut();
		// After signing out, the page moves to Discover.
		Nav.Select(Weldefen.Shell.Surface.Discover);
	}

}

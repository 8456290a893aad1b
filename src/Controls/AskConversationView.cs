using Weldefen.Core;
using Weldefen.Core.Api;
using static Weldefen.Core.AskStream;
using Weldefen.Shell;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Weldefen.Controls;

/// <summary>
/// The Ask Weldefen conversation as a reusable <see cref="UserControl"/>.
///
/// It is hosted two ways: full-window on the Ask page, whose scope chip picks the
/// company, and in a company page's Ask dialog, scoped to that company. Scope is NOT its own state -
/// a changed company is a reset of the thread, taken through <see cref="SetScope"/>.
/// </summary>
public sealed class AskConversationView : UserControl
{
	// ---- prompts offered when the conversation isn't about one company -----------------------
	static readonly string[] CrossMarketPrompts = new[]
	{
		"Which ASX companies have raised capital this month, and how much?",
		"What have the big four banks said about arrears and bad debts?",
		"Which miners have changed their production guidance recently?",
		"Summarise this week's price-sensitive announcements from healthcare companies.",
	}.Select(Spelling.Text).ToArray();


	readonly AppServices _services;
	readonly NavigationModel _nav;
	readonly MainWindow _window;
	readonly List<Turn> _turns = new();
	readonly StackPanel _thread = new() { Spacing = 28 };
	readonly ScrollViewer _scroll;
	readonly TextBox _input = new() { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 180 };
	readonly Button _send, _stop;
	readonly TextBlock _offline;
	readonly StackPanel _suggestions = new() { Spacing = 14 };
	readonly ContentPresenter _scopeSlot = new();
	readonly ContentPresenter _othersSlot = new() { Visibility = Visibility.Collapsed };
	string? _conversationId;
	CancellationTokenSource? _streaming, _othersLookup;

	public string? CompanyId { get; private set; }
	public string? CompanyName { get; private set; }

	public SourceDocument? Document { get; private set; }

	public bool IsStreaming => _streaming is not null;
	public bool HasTurns => _turns.Count > 0;

	/// <summary>Companies the empty state offers as a start when unscoped.</summary>
	public IReadOnlyList<FlowCompanyRow> Followed { get; set; } = Array.Empty<FlowCompanyRow>();

	/// <summary>Raised when the turn count or scope changes.</summary>
	public event Action? StateChanged;

	/// <summary>The full window's empty-state picker. Null hides it (a company page's Ask dialog).</summary>
	public Action<FlowCompanyRow>? ChooseCompany { get; set; }

	/// <summary>Opens the full-window company browser - a company is not required
	/// but is how best to start, so the empty state leads somewhere.</summary>
	public Action? BrowseCompanies { get; set; }

	/// <summary>The LLM-scope control, shown in the composer.</summary>
	public UIElement ScopeControl { set => _scopeSlot.Content = value; }

	public AskConversationView(AppServices services, NavigationModel nav, MainWindow window,
		string? companyId, SourceDocument? document, string? seed)
	{
		(_services, _nav, _window) = (services, nav, window);
		CompanyId = companyId;
		Document = document;

		_send = ChatParts.SendButton(() => Ask(_input.Text), "Ask (Enter)");
		_stop = ChatParts.StopButton(() => _streaming?.Cancel());
		// Send and Stop share one slot. UpdateComposer keeps exactly one of them visible, based on
		// IsStreaming.
		_stop.Visibility = Visibility.Collapsed; // Send and Stop are one slot, exactly one visible
		_offline = Ui.Caption("You're offline. Ask when you reconnect.");
		_offline.Visibility = Visibility.Collapsed;

		// Enter submits; Shift+Enter is the newline that was always there.
		_input.KeyDown += (_, e) =>
		{
			// The Shift state is read from the thread itself, because KeyDown's arguments don't
			// say whether a modifier key is down.
			var shift = InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift)
				.HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);
			if (e.Key == Windows.System.VirtualKey.Enter && !shift)
			{
				e.Handled = true;
				_ = Ask(_input.Text);
			}
		};
		_input.TextChanged += (_, _) => { UpdateComposer(); _ = LookUpOthers(); };
		if (seed is not null) _input.Text = seed;
		else if (document is not null) _input.Text = "What does “" + (document.Title ?? "this filing") + "” say?";

		// One centered column; the thread never touches either edge.
		_scroll = new ScrollViewer
		{
			Content = new Border
			{
				Padding = new Thickness(0, 0, 4, 12), MaxWidth = 780,
				Child = Ui.V(16, _suggestions, _thread),
			},
			HorizontalScrollMode = ScrollMode.Disabled,
		};
		_scopeSlot.VerticalAlignment = VerticalAlignment.Center;
		var caveat = Ui.Caption("Answers come only from lodged filings, with the sources beside them. They aren't financial advice.");
		caveat.FontSize = 11;
		caveat.TextAlignment = TextAlignment.Center;
		caveat.HorizontalAlignment = HorizontalAlignment.Center;
		var composerColumn = Ui.V(6, _othersSlot, ChatParts.Composer(_input, _scopeSlot, _send, _stop), caveat, _offline);
		composerColumn.MaxWidth = 780;

		var grid = new Grid { RowSpacing = 8 };
		grid.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
		grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
		grid.Children.Add(_scroll);
		Grid.SetRow(composerColumn, 1);
		grid.Children.Add(composerColumn);
		Content = grid;

		// LoadSuggestions also runs on each Load, so re-hosting the view refreshes the empty
		// state. The method returns early once a thread has begun.
		Loaded += (_, _) => { LoadSuggestions(); UpdateComposer(); };
		// Unloading cancels the stream, which Ask reports as "Stopped", while the turns and the
		// conversation id are kept.
		Unloaded += (_, _) => _streaming?.Cancel();
	}

	/// <summary>
	/// Questions already put to the company that are like the one being typed,
	/// offered above the box and hidden when there's nothing to show. Its follow
	/// toggle sends the question as typed. Only for members with question counts.
	/// </summary>
	async Task LookUpOthers()
	{
		// A keystroke is not a question. Wait for the pause, then ask the service.
		_othersLookup?.Cancel();
		// Each lookup cancels the one before. Only the newest source can reach ShowOthers, so an
		// older, slower reply never replaces a newer one.
		var cts = _othersLookup = new CancellationTokenSource();
		var question = _input.Text.Trim();
		// The company is captured before the delay. SetScope during the pause doesn't cancel this
		// source, so the query still uses the earlier company.
		var companySnapshot = CompanyId;
		if (companySnapshot is null || IsStreaming || !_services.Session.IsMember
			|| !_services.Session.Features.QuestionCounts || !AskedByOthers.WorthMatching(question))
		{
			ShowOthers(null);
			return;
		}
		try
		{
			// A 600 ms pause. Each keystroke cancels the previous delay, so only a pause this long
			// reaches the service.
			await Task.Delay(600, cts.Token);
			ShowChecking();
			var data = await _services.GraphQL.Query<QuestionAskedByOthersData>(new { companyId = companySnapshot, question }, cts.Token);
			// This is checked again after the await, because the query may have completed just as
			// a newer keystroke cancelled it.
			if (!cts.IsCancellationRequested) ShowOthers(data.QuestionAskedByOthers);
		}
		catch (OperationCanceledException) { }
		catch (Exception)
		{
			// Failure is distinct from confirmed none - never red, never an
			// error wall.
			if (cts.IsCancellationRequested) return;
			var subject = CompanyName ?? "the company";
			_othersSlot.Content = Ui.Caption("Couldn't check what " + subject + " has lodged. You can still ask.");
			_othersSlot.Visibility = Visibility.Visible;
		}
	}

	void ShowChecking()
	{
		// A placeholder in the shape of the rows it becomes; its automation
		// name says what's happening.
		var rows = Ui.Card(Ui.V(8, Ui.Skeleton(220, 12), Ui.Skeleton(double.NaN, 44), Ui.Skeleton(260, 12)), 14);
		AutomationProperties.SetName(rows, $"Checking what {CompanyName ?? "the company"} has lodged");
		_othersSlot.Content = rows;
		_othersSlot.Visibility = Visibility.Visible;
	}

	void ShowOthers(QuestionAskedByOthersData.AskedByOthers? match)
	{
		var companyId = CompanyId;
		if (match is null || companyId is null)
		{
			_othersSlot.Visibility = Visibility.Collapsed;
			_othersSlot.Content = null;
			return;
		}
		// The service answers whether the viewer already follows it. The toggle
		// is a flip here, confirmed by the result.
		var following = match.Following;
		var detail = Ui.Caption("", null, true);
		detail.MaxLines = 2;
		detail.TextTrimming = TextTrimming.CharacterEllipsis;
		Button? toggle = null;
		void Render()
		{
			detail.Text = following
				? (match.Answer is null ? "Following. You'll hear if the company answers." : "Following. You'll hear if the company answers again.")
				: AskedByOthers.TopicLine(match.Label);
			// toggle is assigned before the first Render call, so it is never null here.
			toggle.Content = following ? "Following" : "Follow";
			AutomationProperties.SetName(toggle, following ? "Stop following this question" : "Follow this question");
		}
		async void Flip()
		{
			toggle!.IsEnabled = false;
			try
			{
				if (following)
					await _services.GraphQL.Mutate<UnfollowQuestionData>(new { companyId, key = match.Key });
				else
					await _services.GraphQL.Mutate<FollowQuestionData>(new { companyId, key = match.Key,
						question = string.IsNullOrWhiteSpace(_input.Text) ? null : _input.Text.Trim() });
				// The flag flips only after the mutation succeeds. On failure the card stays as it
				// was and the button is enabled again.
				following = !following;
				Render();
			}
			catch (Exception) { /* left as it was */ }
			finally { toggle!.IsEnabled = true; }
		}
		toggle = Ui.Button("Follow", Flip);
		Render();
		var card = new Border
		{
			Background = Ui.CardFill,
			BorderBrush = Ui.CardStroke,
			BorderThickness = new Thickness(1),
			CornerRadius = new CornerRadius(6),
			Padding = new Thickness(10, 6, 10, 6),
			Child = Ui.Row("*,Auto", 10, Ui.V(1, Ui.Strong(AskedByOthers.Line(match.Others), 13), detail), toggle),
		};
		var company = CompanyName ?? "The company";
		if (match.Answer is { } answer)
			_othersSlot.Content = QuestionViews.AnswerCard(answer, companyId, company, company + " has already answered this", footer: card);
		else _othersSlot.Content = card;
		_othersSlot.Visibility = Visibility.Visible;
	}

	/// <summary>
	/// Switch which company the conversation is about. Always a reset: pinning a
	/// company answers from its filings and starts a fresh thread.
	/// </summary>
	public void SetScope(string? companyId, string? companyName)
	{
		// Choosing the same company again is a no-op, so the thread is kept. Only a different id,
		// including null, resets it.
		if (companyId == CompanyId) return;
		CompanyId = companyId;
		CompanyName = companyName;
		// The document belonged to the old company, so it is dropped before the reset.
		Document = null;
		Reset();
		LoadSuggestions();
	}

	/// <summary>Cold start: a fresh conversation, same scope.</summary>
	public void Reset()
	{
		_streaming?.Cancel();
		// Clearing _conversationId means the next question starts a new server conversation
		// instead of continuing the old one.
		_turns.Clear(); _thread.Children.Clear(); _conversationId = null;
		// Setting the text also triggers TextChanged, which hides the others card through
		// LookUpOthers.
		_input.Text = "";
		_suggestions.Visibility = Visibility.Visible;
		UpdateComposer();
		StateChanged?.Invoke();
	}

	/// <summary>Put prompt text in the box without sending it.</summary>
	public void Seed(string text) { _input.Text = text; _input.Focus(FocusState.Programmatic); }

	void UpdateComposer()
	{
		_input.PlaceholderText = CompanyName is null
			? "Ask about any listed company…"
			: "Ask about " + Possessive(CompanyName) + " filings…";
		// Stays disabled while streaming, even with text in the box, because only one answer can
		// stream at a time.
		_send.IsEnabled = _input.Text.Trim().Length > 0 && !IsStreaming;
		_send.Visibility = IsStreaming ? Visibility.Collapsed : Visibility.Visible;
		_stop.Visibility = IsStreaming ? Visibility.Visible : Visibility.Collapsed;
		_offline.Visibility = _services.Session.RestoredOffline ? Visibility.Visible : Visibility.Collapsed;
	}

	/// <summary>
	/// A name ending in s or S gets only an apostrophe, so "Banks" becomes "Banks’" while "Telstra"
	/// becomes "Telstra’s".
	/// </summary>
	static string Possessive(string name) => name.EndsWith('s') || name.EndsWith('S') ? name + "’" : name + "’s";

	public void RefreshEmptyState() => LoadSuggestions();

	async Task LoadSuggestions()
	{
		// The component can move to another company while this runs, so the
		// scope is captured and checked again after the awaits.
		var scoped = CompanyId;
		IReadOnlyList<string> prompts = CrossMarketPrompts;
		if (scoped is not null)
		{
			var id = scoped;
			try
			{
				if (CompanyName is null)
				{
					var data = await _services.GraphQL.Query<GetCompanyData>(new { id });
					var name = data.Company?.Name;
					// The looked-up name is cached only while its company is still the scope, so a
					// lookup that ends after SetScope never names the company that replaced it.
					if (scoped == CompanyId) CompanyName = name;
				}
				UpdateComposer();
				var sugg = await _services.GraphQL.Query<CompanyAskSuggestionsData>(new { companyId = id });
				prompts = sugg.CompanyAskSuggestions.Take(4).ToList();
			}
			catch (Exception) { prompts = Array.Empty<string>(); }
		}
		// The scope moved or the thread began while awaiting - these choices
		// are for a state that no longer holds.
		if (scoped != CompanyId || _turns.Count > 0) return;
		_suggestions.Children.Clear();
		var title = CompanyName is null ? "Ask about any listed company" : "Ask about " + Possessive(CompanyName) + " filings";
		var heading = Ui.Text(title, 24);
		heading.FontFamily = Ui.Serif;
		_suggestions.Children.Add(heading);
		if (scoped is null && ChooseCompany is { } choose && Followed.Count > 0)
		{
			var pickGrid = new VariableSizedWrapGrid
			{
				Orientation = Orientation.Horizontal,
				ItemWidth = 220,
				ItemHeight = 40
			};
			foreach (var company in Followed.Take(6))
			{
				var label = Ui.Body(company.Name);
				label.TextTrimming = TextTrimming.CharacterEllipsis;

				var card = new Button
				{
					Content = Ui.Row("Auto,*", 8,
						Ui.Logo(company.LogoUri, company.Name, 20),
						label),
					HorizontalAlignment = HorizontalAlignment.Stretch,
					HorizontalContentAlignment = HorizontalAlignment.Left,
					Margin = new(0, 0, 8, 8)
				};
				ToolTipService.SetToolTip(card, "Ask about " + company.Name);
				AutomationProperties.SetName(card, company.Name);
				card.Click += (_, _) => choose(company);
				pickGrid.Children.Add(card);
			}
			if (BrowseCompanies is { } browse)
			{
				var browseCard = new Button
				{
					Content = Ui.H(8, new FontIcon { Glyph = "\uE721", FontSize = 14 }, Ui.Body("Search all companies…")),
					HorizontalAlignment = HorizontalAlignment.Stretch,
					HorizontalContentAlignment = HorizontalAlignment.Left,
					Margin = new(0, 0, 8, 8)
				};
				AutomationProperties.SetName(browseCard, "Search all companies");
				browseCard.Click += (_, _) => browse();
				pickGrid.Children.Add(browseCard);
			}
			_suggestions.Children.Add(Ui.V(6,
				Ui.Text("Start with a company you follow", 14, FontWeights.SemiBold),
				pickGrid));
		}
		if (prompts.Count > 0)
		{
			// Two columns on the full window; one on the narrow pane.
			var cols = ChooseCompany is null ? 1 : 2;
			var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10 };
			for (var c = 0; c < cols; c++) grid.ColumnDefinitions.Add(new());
			// Cards fill row by row. With 2 columns, prompt index 3 goes to row 1 and column 1,
			// and a fifth prompt would start row 2.
			for (var i = 0; i < prompts.Count; i++)
			{
				if (i % cols == 0) grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
				var prompt = prompts[i];
				var card = new Button
				{
					Content = Ui.Row("Auto,*", 8,
						new FontIcon
						{
							Glyph = "\uE945", FontSize = 12, Foreground = Ui.AccentInk,
							VerticalAlignment = VerticalAlignment.Top, Margin = new(0, 3, 0, 0)
						},
						Ui.Body(prompt, wrap: true)),
					HorizontalAlignment = HorizontalAlignment.Stretch,
					VerticalAlignment = VerticalAlignment.Stretch,
					HorizontalContentAlignment = HorizontalAlignment.Left,
					VerticalContentAlignment = VerticalAlignment.Top,
					Padding = new(12, 10, 12, 10), MinHeight = 58,
				};
				card.Click += (_, _) => Ask(prompt);
				Grid.SetRow(card, i / cols);
				Grid.SetColumn(card, i % cols);
				grid.Children.Add(card);
			}
			// These are things you can ask, not searches you've made.
			_suggestions.Children.Add(Ui.V(6, Ui.Text("Try asking", 14, FontWeights.SemiBold), grid));
		}
	}

	async Task Ask(string text)
	{
		var question = text.Trim();
		// A second Ask while one streams is dropped rather than queued, so Enter, a prompt card
		// and Try again can't start overlapping streams.
		if (question.Length == 0 || IsStreaming) return;
		// The premium ask is members-only. Handle it in-app with the
		// existing sign-in rather than losing the question. Signing in rebuilds the page, so the
		// question, its scope and document go to the Ask page that shows after it.
		if (!_services.Session.IsMember)
		{
			_nav.RequireMember(false,
				() => _nav.Ask(CompanyId, question, Document));
			return;
		}
		_input.Text = "";
		_suggestions.Visibility = Visibility.Collapsed;

		var turn = new Turn(question);
		_turns.Add(turn);
		_thread.Children.Add(turn.View);

		// The local cts is what the catches test, not _streaming, because _streaming may already
		// be a newer source by the time a cancellation lands.
		var cts = _streaming = new CancellationTokenSource();
		UpdateComposer();
		StateChanged?.Invoke();
		Render(turn);

		var request = new AskStream.Request(_conversationId, CompanyId, question,
			// The sheet's context travels only with the opening question; a
			// follow-up in the same thread is self-contained.
			_turns.Count == 1 ? Document : null);
		try
		{
			await foreach (var evt in _services.Ask.Stream(request, cts.Token))
			{
				switch (evt)
				{
					case AskEvent.TextDelta d: turn.Answer += d.Text; break;
					case AskEvent.Sources s: turn.Sources = s.List; break;
					case AskEvent.LowConfidence: turn.LowConfidence = true; break;
					case AskEvent.Conversation c: _conversationId = c.Id; break; // arrives before Finish
					case AskEvent.Finish: turn.Done = true; break;
					case AskEvent.Failure f: turn.Failure = f.Message; break;
				}
				Render(turn);
			}
			// The stream ENDED but never sent the terminal `finish` - a dropped
			// connection or a server that closed without resolving. An
			// interrupted answer must not pass as a finished one.
			if (!turn.Done && turn.Failure is null)
				turn.Failure = "The answer was cut off before it finished.";
			// Done is set even when the stream was cut off, so the spinner stops. Copy and Report
			// still stay hidden because Failure is set.
			turn.Done = true;
		}
		catch (OperationCanceledException) when (cts.IsCancellationRequested)
		{
			// Stop button, or the conversation unmounted. Whatever streamed is what
			// stays.
			turn.Done = true;
			// Failure is set even when part of an answer streamed. The partial text still shows,
			// but Copy and Report are withheld.
			turn.Failure = turn.Answer.Length == 0 ? "Stopped." : "Stopped. This answer is incomplete.";
		}
		catch (Exception ex)
		{
			// Done is left false here. Render then shows neither the spinner nor the "no filings
			// matched" line, only the failure and Try again.
			turn.Failure = ErrorText.IsOffline(ex) ? "You're offline." : "Couldn't answer just now.";
		}

		// Cleared only after the catches, so IsStreaming stays true through every exit and Send
		// stays hidden until the turn is fully settled; UpdateComposer below relies on this being
		// null.
		_streaming = null;
		Render(turn);
		UpdateComposer();
		StateChanged?.Invoke();

		// Learn the persisted id for reporting (cheap, quiet on failure): the
		// last assistant message in the conversation is this turn's answer.
		if (_conversationId is { } convoId)
		{
			try
			{
				var data = await _services.GraphQL.Query<AskConversationData>(new { id = convoId });
				var messages = data.AskConversation?.Messages ?? new List<AskAiMessageFields>();
				// This takes the last assistant message. If another turn has already finished by
				// then, it may be a later answer than this one.
				turn.MessageId = messages.LastOrDefault(m => m.Role == "assistant")?.Id;
				Render(turn);
			}
			catch (Exception) { /* leave Report disabled */ }
		}
	}

	void Render(Turn turn)
	{
		var view = turn.View;
		view.Children.Clear();
		view.Spacing = 14;
		var bubble = ChatParts.Bubble(Ui.Body(turn.Question, new SolidColorBrush(Colors.White)), mine: true, run: BubbleRun.Only);
		bubble.Margin = new(80, 0, 0, 0);
		view.Children.Add(bubble);

		var card = new StackPanel { Spacing = 10 };
		card.Children.Add(Ui.Text("Ask Weldefen", 12, FontWeights.SemiBold, Ui.TextSecondary));
		if (turn.Answer.Length == 0 && turn.Failure is null && !turn.Done)
			card.Children.Add(Ui.H(8, new ProgressRing { IsActive = true, Width = 14, Height = 14 }, Ui.Caption("Reading the filings…")));
		if (turn.Answer.Length > 0)
		{
			// [n] is a link to that source, not styling.
			card.Children.Add(Markdown.Render(turn.Answer, 14, n => { if (n >= 1 && n <= turn.Sources.Count) Open(turn.Sources[n - 1]); }));
		}
		if (turn.Failure is { } fail)
			card.Children.Add(Ui.H(8, Ui.Caption(fail, Ui.Down), Ui.Link("Try again", () =>
			{
				// The failed turn is removed before asking again, so the retry takes its place
				// rather than adding a duplicate. While another answer streams Ask drops the retry,
				// so the turn is kept and nothing is asked.
				if (IsStreaming) return;
				_turns.Remove(turn); _thread.Children.Remove(turn.View);
				_ = Ask(turn.Question);
			})));
		if (turn.LowConfidence)
			card.Children.Add(Ui.Caption("Weldefen isn't confident in this answer. Check it against the sources.", Ui.Brush("WarnBrush")));
		if (turn.Done && turn.Failure is null && turn.Sources.Count == 0)
			card.Children.Add(Ui.Caption("No filings matched this question, so there are no sources."));

		if (turn.Sources.Count > 0)
		{
			var sources = Ui.V(6, Ui.Text("Sources", 12, FontWeights.SemiBold, Ui.TextSecondary));
			var n = 1;
			foreach (var source in turn.Sources)
			{
				var chip = ChatParts.SourceChip(n++, source.Title, () => Open(source));
				// A chip Open would do nothing with is disabled: one with no URL and no document id,
				// or only a document id while unscoped, since the reader window needs the company.
				chip.IsEnabled = (source.InternalDocId is not null && CompanyId is not null) || source.SourceUrl is not null;
				sources.Children.Add(chip);
			}
			card.Children.Add(sources);
		}

		if (turn.Done && turn.Failure is null)
		{
			var copy = ChatParts.ToolButton("\uE8C8", "Copy answer", () =>
			{
				var data = new Windows.ApplicationModel.DataTransfer.DataPackage();
				data.SetText(turn.Answer);
				Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(data);
			});
			var report = ChatParts.ToolButton("\uE7C1", "Report this answer…", () => _ = ReportDialog(turn.MessageId));
			report.IsEnabled = turn.MessageId is not null;
			var row = Ui.H(2, copy, report);
			row.Margin = new(-6, 0, 0, 0);
			card.Children.Add(row);
		}

		view.Children.Add(Ui.Row("Auto,*", 10, ChatParts.AskMark(), card));
		// Scrolling 400 past the current end allows for growth from this render that
		// ScrollableHeight doesn't include yet. ChangeView clamps the offset to the real end.
		_scroll.ChangeView(null, _scroll.ScrollableHeight + 400, null, true);
	}


	void Open(AskSource source)
	{
		// A cited document opens in the reader window, never switching the whole
		// app's page; otherwise a web source opens in the browser.
		if (source.InternalDocId is { } id && CompanyId is { } companyId)
			SecondaryWindows.ReaderWindow.Open(companyId, id, false, source.SourceUrl);
		else if (Uri.TryCreate(source.SourceUrl, UriKind.Absolute, out var url) && url.Scheme is "https" or "http")
			_ = Windows.System.Launcher.LaunchUriAsync(url);
	}

	async Task ReportDialog(string? messageId)
	{
		var reason = new ComboBox { Header = "Reason", HorizontalAlignment = HorizontalAlignment.Stretch };
		foreach (var (label, value) in new[]
		{
			("It's inaccurate", "INACCURATE"), ("It's misleading", "MISLEADING"),
			("It's offensive", "OFFENSIVE"), ("Something else", "OTHER"),
		}) reason.Items.Add(new ComboBoxItem { Content = label, Tag = value });
		reason.SelectedIndex = 0;
		var detail = new TextBox
		{
			Header = "What's wrong?", PlaceholderText = "Optional",
			AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 64,
		};
		var error = new InfoBar { Severity = InfoBarSeverity.Error, IsClosable = false };

		var dialog = new ContentDialog
		{
			XamlRoot = XamlRoot, Title = "Report this answer",
			Content = Ui.V(12, reason, detail, error),
			PrimaryButtonText = "Send report", CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close,
		};
		dialog.PrimaryButtonClick += async (_, e) =>
		{
			// The deferral keeps the dialog open while the mutation runs. If it fails, e.Cancel
			// keeps the dialog open so the error can be read.
			var deferral = e.GetDeferral();
			try
			{
				await _services.GraphQL.Mutate<ReportAiAnswerData>(new
				{
					input = new
					{
						messageId,
						reason = ((ComboBoxItem)reason.SelectedItem).Tag as string,
						detail = detail.Text.Trim().Length > 0 ? detail.Text.Trim() : null,
					}
				});
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				error.Message = ErrorText.UserMessage(ex);
				error.IsOpen = true;
			}
			finally { deferral.Complete(); }
		};
		// ShowAsync returns Primary only when the handler didn't cancel, so the thanks appears
		// only after a successful report.
		if (await dialog.ShowAsync() == ContentDialogResult.Primary)
			_window.ShowConfirmation("Thanks - Weldefen will review this answer.");
	}

	sealed class Turn
	{
		public string Question { get; }
		public string Answer = "";
		public IReadOnlyList<AskSource> Sources = Array.Empty<AskSource>();
		public bool LowConfidence, Done;
		public string? Failure, MessageId;
		public StackPanel View { get; } = new() { Spacing = 8 };
		public Turn(string question) => Question = question;
	}
}

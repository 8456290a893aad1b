using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Dialogs;
using Weldefen.Shell;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace Weldefen.Pages;

/// <summary>
/// The member's conversations with companies' IR teams: the list, the chosen conversation's
/// thread with a reply box, and, where the service counts followed questions, the questions they
/// follow. Replies arrive live over Realtime while the page is open, so the conversation being read
/// is joined as a room and marked read as the company's messages land.
/// </summary>
public sealed class InboxPage : MemberPage
{
    /// <summary>One message as the thread shows it, whichever source it came from: the
    /// conversation's last message, a live one, or a reply sent from here.</summary>
    sealed record Line(string? Id, string? Text, bool Mine, DateTimeOffset? At, string? Sender);

    readonly ListView _list = new() { SelectionMode = ListViewSelectionMode.Single };
    readonly ContentControl _listHost = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Padding = new Thickness(16, 0, 8, 16),
    };
    readonly ContentControl _detail = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
    };
    readonly ContentControl _body = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
    };
    readonly SelectorBar _view = new();
    Grid? _split;

    List<Conversation> _conversations = [];
    List<FollowedQuestionFields> _questions = [];
    // The messages seen while the page is open, per conversation. The service hands the list a
    // conversation's last message; what arrives or is sent after that is kept here.
    readonly Dictionary<string, List<Line>> _threads = [];
    string? _open;
    // The conversation to open when the list arrives: the one the page was sent to, then the one
    // last read here.
    string? _selection;
    FollowedQuestionFields? _question;
    bool _sending;

    // The open thread's parts, rebuilt each time a conversation opens.
    StackPanel? _lines;
    ScrollViewer? _scroller;
    TextBlock? _typing;
    DispatcherQueueTimer? _typingTimer;

    public InboxPage(AppServices services, NavigationModel nav, MainWindow window) : base(services, nav, window) { }

    protected override string Title => "Inbox";
    protected override string Glyph => "\uE715";
    protected override string GuestMessage =>
        "Ask a company's investor relations team a question and their replies land here.";

    bool IsQuestions => (_view.SelectedItem as FrameworkElement)?.Tag as string == "questions";

    protected override async Task LoadMember()
    {
        var questions = Session.Features.QuestionCounts;
        _view.Items.Add(Ui.Selector("Messages", "messages"));
        _view.Items.Add(Ui.Selector("Questions", "questions"));
        // A conversation to open (a toast, a message just sent) wins over the questions view shown
        // last time. It is taken once, as Ask takes what it is handed, or a conversation read here
        // would keep Ctrl+Alt+I from ever reaching the questions.
        _selection = Nav.InboxSelection;
        Nav.InboxSelection = null;
        _view.SelectedItem = _view.Items[questions && Nav.InboxQuestions && _selection is null ? 1 : 0];
        _view.SelectionChanged += (_, _) =>
        {
            Nav.InboxQuestions = IsQuestions;
            _ = LoadView();
        };
        _list.SelectionChanged += (_, _) =>
        {
            // Rebuilding the list reselects the item already shown, which must not open it again.
            switch ((_list.SelectedItem as FrameworkElement)?.Tag)
            {
                case string id when id != _open:
                    _ = Open(id);
                    break;
                case FollowedQuestionFields q when !Same(q, _question):
                    _ = ShowQuestion(q);
                    break;
            }
        };
        Services.Realtime.MessageReceived += OnMessage;
        Services.Realtime.ConversationUpdated += OnUpdated;
        Services.Realtime.Typing += OnTyping;

        _split = Split(_listHost, _detail);
        // The questions view is offered only where the service counts followed questions.
        Content = HeaderAndBody(questions ? Header("Inbox", null, _view) : Header("Inbox"), _body);
        await LoadView();
    }

    Task LoadView()
    {
        // Leaving the messages view leaves the conversation's room, so no typing or reads run for a
        // thread that is off screen.
        CloseConversation();
        _question = null;
        _body.Content = _split;
        _detail.Content = null;
        _list.Items.Clear();
        _listHost.Content = Ui.V(8, [.. Enumerable.Range(0, 6).Select(_ => Ui.Skeleton(double.NaN, 48))]);
        return IsQuestions ? LoadQuestions() : LoadConversations();
    }

    // MARK: - Conversations

    async Task LoadConversations()
    {
        await Guard(async () =>
        {
            var conversations = (await GraphQL.Query<GetConversationsData>(null, Life)).Conversations;
            // The view may have switched while this loaded; the other view owns the list now.
            if (IsQuestions) return;
            _conversations = conversations;
            RenderConversations();
            // Arriving for one conversation opens it; otherwise the newest is shown.
            var start = _conversations.FirstOrDefault(c => c.Id == _selection) ?? _conversations.FirstOrDefault();
            _list.SelectedItem = _list.Items.OfType<FrameworkElement>().FirstOrDefault(e => e.Tag is string id && id == start?.Id);
        }, error =>
        {
            _listHost.Content = Ui.Empty("\uE783", "Couldn't load your conversations", ErrorText.UserMessage(error),
                "Try again", () => _ = LoadView());
        });
    }

    void RenderConversations()
    {
        // With no conversation yet, the example of one fills the page in place of an empty list.
        if (_conversations.Count == 0)
        {
            _body.Content = Scroll(ExamplePreviews.Inbox(Nav, () => _ = NewMessageDialog.Present(Window, null)));
            return;
        }
        _body.Content = _split;
        _listHost.Content = _list;
        _list.Items.Clear();
        foreach (var c in _conversations)
        {
            var row = ConversationRow(c);
            _list.Items.Add(row);
            if (c.Id == _open) _list.SelectedItem = row;
        }
    }

    static FrameworkElement ConversationRow(Conversation c)
    {
        var name = c.Company?.Name ?? "A company";
        var last = c.LastMessage;
        // The member's own last word reads "You: …", as in the example conversation.
        var preview = last is null ? "" : (last.IsFromCompany ? "" : "You: ") + last.Text;
        var when = Formatters.Date(last?.CreatedAt ?? c.UpdatedAt);
        var unread = c.UnreadCount > 0;

        var text = Ui.Caption(preview, null, true);
        text.MaxLines = 2;
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        var row = Ui.Row("Auto,*", 10,
            Ui.Logo(c.Company?.LogoUri, name, 32),
            Ui.V(2,
                Ui.Row("*,Auto", 8,
                    unread ? Ui.Strong(name, 14, false) : Ui.Body(name, null, false),
                    Ui.Caption(when is { } at ? Formatters.Recency(at) : "", null, false)),
                Ui.Row("*,Auto", 8, text, unread ? new InfoBadge { Value = c.UnreadCount } : null)));
        foreach (var e in row.Children.OfType<FrameworkElement>()) e.VerticalAlignment = VerticalAlignment.Top;
        // The conversation id on the row is what selection opens.
        row.Tag = c.Id;
        row.Padding = new Thickness(0, 8, 0, 8);
        AutomationProperties.SetName(row, $"{name}{(unread ? $", {c.UnreadCount} unread" : "")}. {preview}");
        return row;
    }

    async Task Open(string id)
    {
        CloseConversation();
        var c = _conversations.FirstOrDefault(x => x.Id == id);
        if (c is null) return;
        _open = id;
        // Remembered, so coming back from the questions view returns to this conversation.
        _selection = id;
        Services.Realtime.Join(id);
        if (!_threads.TryGetValue(id, out var thread)) _threads[id] = thread = [];
        if (c.LastMessage is { } last)
            Merge(thread, new Line(last.Id, last.Text, !last.IsFromCompany, Formatters.Date(last.CreatedAt), null));
        ShowThread(c);
        if (c.UnreadCount > 0) await MarkRead(id);
    }

    /// <summary>Leaves the open conversation's room and lets its thread parts go.</summary>
    void CloseConversation()
    {
        if (_open is { } id) Services.Realtime.Leave(id);
        _open = null;
        _lines = null;
        _scroller = null;
        _typing = null;
        _typingTimer?.Stop();
    }

    /// <summary>Adds a message once: a reply sent from here comes back over Realtime too.</summary>
    static void Merge(List<Line> thread, Line line)
    {
        if (line.Id is null || thread.All(l => l.Id != line.Id)) thread.Add(line);
    }

    void ShowThread(Conversation c)
    {
        var name = c.Company?.Name ?? "The company";
        var head = Ui.Row("Auto,*", 12,
            Ui.Logo(c.Company?.LogoUri, name, 40),
            Ui.V(1, Ui.Strong(name, 16, true),
                Ui.Caption(string.Join(" · ", new[] { "Investor relations", ReplyTime(c.TypicalReplyTimeMinutes) }.OfType<string>()))));
        head.Margin = new Thickness(24, 0, 24, 8);

        _lines = new StackPanel { Spacing = 2 };
        _scroller = new ScrollViewer
        {
            Content = new Border { Padding = new Thickness(24, 0, 24, 12), Child = _lines },
            HorizontalScrollMode = ScrollMode.Disabled,
        };
        _typing = Ui.Caption(name + " is typing…");
        _typing.Margin = new Thickness(24, 0, 24, 4);
        _typing.Visibility = Visibility.Collapsed;

        var input = new TextBox { PlaceholderText = "Reply to " + name };
        AutomationProperties.SetName(input, "Reply to " + name);
        var send = ChatParts.SendButton(() => _ = Send(c, input), "Send (Enter)");
        // Enter sends and Shift+Enter is a newline, as in Ask's composer.
        input.KeyDown += (_, e) =>
        {
            var shift = InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift)
                .HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);
            if (e.Key == Windows.System.VirtualKey.Enter && !shift)
            {
                e.Handled = true;
                _ = Send(c, input);
            }
        };
        // Realtime throttles the notices, so every keystroke may ask.
        input.TextChanged += (_, _) => { if (input.Text.Length > 0) Services.Realtime.SendTyping(c.Id!); };
        var composer = ChatParts.Composer(input, null!, send);
        composer.Margin = new Thickness(24, 4, 24, 16);

        var grid = new Grid();
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.Children.Add(head);
        Grid.SetRow(_scroller, 1);
        grid.Children.Add(_scroller);
        Grid.SetRow(_typing, 2);
        grid.Children.Add(_typing);
        Grid.SetRow(composer, 3);
        grid.Children.Add(composer);
        _detail.Content = grid;
        RenderThread(c.Id!);
    }

    void RenderThread(string id)
    {
        if (_lines is null || _scroller is null || id != _open) return;
        var thread = _threads[id];
        // Runs and day dividers follow the reader's local calendar day.
        var keys = thread.Select(l => (l.Mine, Day: l.At?.ToLocalTime().Date)).ToList();
        var runs = Runs(keys);
        _lines.Children.Clear();
        for (var i = 0; i < thread.Count; i++)
        {
            var line = thread[i];
            if (i == 0 || keys[i].Day != keys[i - 1].Day)
                _lines.Children.Add(ChatParts.DayDivider(Formatters.DayHeading(keys[i].Day, DateTime.Today)));
            var text = Ui.Body(line.Text, line.Mine ? Ui.Brush("TextOnAccentFillColorPrimaryBrush") : null, selectable: true);
            _lines.Children.Add(ChatParts.Bubble(text, line.Mine, runs[i]));
            // Who replied and when close each run rather than every bubble.
            if (runs[i] is BubbleRun.Only or BubbleRun.Last)
            {
                var meta = Ui.Caption(string.Join(" · ", new[]
                {
                    line.Mine ? null : line.Sender,
                    line.At is { } at ? Formatters.Clock(at) : null,
                }.OfType<string>()), null, false);
                meta.HorizontalAlignment = line.Mine ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                meta.Margin = new Thickness(6, 2, 6, 10);
                _lines.Children.Add(meta);
            }
        }
        // Past the current end, since ScrollableHeight doesn't yet include what was just added;
        // ChangeView clamps the offset to the real end.
        _scroller.ChangeView(null, _scroller.ScrollableHeight + 400, null, true);
    }

    async Task Send(Conversation c, TextBox input)
    {
        var body = input.Text.Trim();
        // Enter and the button can both fire; one reply goes at a time.
        if (body.Length == 0 || _sending) return;
        _sending = true;
        try
        {
            var sent = (await GraphQL.Mutate<SendMessageData>(new
            {
                input = new { conversationId = c.Id, companyId = c.Company?.Id, body },
            })).SendMessage;
            input.Text = "";
            Merge(_threads[c.Id!], new Line(sent?.Id, sent?.Text ?? body, true,
                Formatters.Date(sent?.CreatedAt) ?? DateTimeOffset.Now, null));
            RenderThread(c.Id!);
            await Refetch(c.Id!, toTop: true);
        }
        catch (Exception error)
        {
            // The typed reply stays in the box to send again.
            if (!Life.IsCancellationRequested)
                Window.ShowConfirmation("Couldn't send your reply. " + ErrorText.UserMessage(error));
        }
        finally { _sending = false; }
    }

    async Task MarkRead(string id)
    {
        try
        {
            var read = (await GraphQL.Mutate<MarkConversationAsReadData>(new { id })).MarkConversationAsRead;
            var i = _conversations.FindIndex(c => c.Id == id);
            if (i >= 0) _conversations[i] = _conversations[i] with { UnreadCount = read?.UnreadCount ?? 0 };
            if (!IsQuestions && !Life.IsCancellationRequested) RenderConversations();
            await Services.RefreshBadges();
        }
        catch (Exception) { }   // the row stays bold until the next load; reading is unaffected
    }

    /// <summary>
    /// Reads one conversation afresh into the list: its last message and unread count changed.
    /// A conversation the list hasn't got yet, such as a company writing first, goes to the top.
    /// </summary>
    async Task Refetch(string id, bool toTop)
    {
        try
        {
            var fresh = (await GraphQL.Query<GetConversationData>(new { id }, Life)).Conversation;
            var i = _conversations.FindIndex(c => c.Id == id);
            if (i >= 0 && !toTop) _conversations[i] = fresh;
            else
            {
                if (i >= 0) _conversations.RemoveAt(i);
                _conversations.Insert(0, fresh);
            }
            if (!IsQuestions && !Life.IsCancellationRequested) RenderConversations();
        }
        catch (Exception) { }   // the list keeps what it had; the next visit reloads it
    }

    // MARK: - Realtime

    void OnMessage(IncomingMessage m) => _ = Arrived(m);

    async Task Arrived(IncomingMessage m)
    {
        if (_threads.TryGetValue(m.ConversationId, out var thread))
            Merge(thread, new Line(m.Id, m.Text, !m.IsFromCompany, m.CreatedAt, m.SenderName));
        if (m.ConversationId == _open)
        {
            if (_typing is not null) _typing.Visibility = Visibility.Collapsed;
            RenderThread(m.ConversationId);
            // The conversation is on screen, so the company's reply is read as it lands.
            if (m.IsFromCompany) await MarkRead(m.ConversationId);
        }
        await Refetch(m.ConversationId, toTop: true);
    }

    void OnUpdated(string conversationId) => _ = Refetch(conversationId, toTop: false);

    void OnTyping(string conversationId, string userId)
    {
        // The member's own typing comes back from the room; only the company's is shown.
        if (conversationId != _open || userId == Session.UserId || _typing is null) return;
        _typing.Visibility = Visibility.Visible;
        if (_typingTimer is null)
        {
            _typingTimer = Services.UI.CreateTimer();
            // A little over the sender's three-second throttle, so steady typing keeps the line up
            // without flicker, and it goes soon after the typing stops.
            _typingTimer.Interval = TimeSpan.FromSeconds(4);
            _typingTimer.IsRepeating = false;
            _typingTimer.Tick += (_, _) => { if (_typing is not null) _typing.Visibility = Visibility.Collapsed; };
        }
        _typingTimer.Stop();
        _typingTimer.Start();
    }

    public override void Leave()
    {
        // Realtime outlives the page, so its handlers must not keep a page that is gone.
        Services.Realtime.MessageReceived -= OnMessage;
        Services.Realtime.ConversationUpdated -= OnUpdated;
        Services.Realtime.Typing -= OnTyping;
        CloseConversation();
        base.Leave();
    }

    // MARK: - Followed questions

    async Task LoadQuestions()
    {
        await Guard(async () =>
        {
            var questions = (await GraphQL.Query<FollowedQuestionsData>(null, Life)).FollowedQuestions;
            if (!IsQuestions) return;
            _questions = questions;
            if (_questions.Count == 0)
            {
                _body.Content = Scroll(Ui.Empty("\uE897", "No questions followed yet",
                    "Follow a question in Ask, and when a company's announcement answers it, the answer lands here.",
                    "Ask Weldefen", () => Nav.Select(Surface.Ask)));
                return;
            }
            RenderQuestions();
            _list.SelectedIndex = 0;
        }, error =>
        {
            _listHost.Content = Ui.Empty("\uE783", "Couldn't load your questions", ErrorText.UserMessage(error),
                "Try again", () => _ = LoadView());
        });
    }

    void RenderQuestions()
    {
        _listHost.Content = _list;
        _list.Items.Clear();
        foreach (var q in _questions)
        {
            var row = QuestionViews.Row(q);
            _list.Items.Add(row);
            if (Same(q, _question)) _list.SelectedItem = row;
        }
    }

    /// <summary>A question is its company and key; the records themselves change as answers land.</summary>
    static bool Same(FollowedQuestionFields a, FollowedQuestionFields? b) =>
        b is not null && a.CompanyId == b.CompanyId && a.Key == b.Key;

    async Task ShowQuestion(FollowedQuestionFields q)
    {
        _question = q;
        _detail.Content = new Border { Padding = new Thickness(24, 16, 32, 0), Child = Ui.V(10, Ui.Skeleton(320, 28), Ui.Skeleton(double.NaN, 200)) };
        try
        {
            // The list may be older than an answer that has since landed, so the question is read
            // afresh when it opens.
            q = (await GraphQL.Query<FollowedQuestionData>(new { companyId = q.CompanyId, key = q.Key }, Life)).FollowedQuestion ?? q;
        }
        catch (Exception) { }   // the list's copy still shows
        // Another question may have been chosen meanwhile, or the page left.
        if (!Same(q, _question) || Life.IsCancellationRequested) return;
        ShowQuestionDetail(q, q.Following);
        if (!q.Unread) return;
        try
        {
            await GraphQL.Mutate<MarkQuestionSeenData>(new { companyId = q.CompanyId, key = q.Key });
            var i = _questions.FindIndex(x => Same(x, q));
            if (i >= 0) _questions[i] = _questions[i] with { Unread = false };
            if (IsQuestions && !Life.IsCancellationRequested) RenderQuestions();
        }
        catch (Exception) { }   // it stays marked new until the next load
    }

    void ShowQuestionDetail(FollowedQuestionFields q, bool following) =>
        _detail.Content = QuestionViews.Detail(q, following, follow => _ = Follow(q, follow), () => _ = NewMessageDialog.Present(Window, q.CompanyId));

    async Task Follow(FollowedQuestionFields q, bool follow)
    {
        try
        {
            if (follow)
                await GraphQL.Mutate<FollowQuestionData>(new { companyId = q.CompanyId, key = q.Key, question = q.Question });
            else
                await GraphQL.Mutate<UnfollowQuestionData>(new { companyId = q.CompanyId, key = q.Key });
            // The row stays in the list until the next visit, so a question let go by mistake can
            // be followed again.
            if (Same(q, _question)) ShowQuestionDetail(q, follow);
        }
        catch (Exception error)
        {
            Window.ShowConfirmation("Couldn't change this question. " + ErrorText.UserMessage(error));
        }
    }

    // MARK: - Rules

    /// <summary>
    /// Where each message sits in its run. Messages from one side on one day stack as a block, so
    /// only the outer ends of a run are fully round; a change of side or of day starts a new run.
    /// </summary>
    internal static BubbleRun[] Runs(IReadOnlyList<(bool Mine, DateTime? Day)> lines)
    {
        var runs = new BubbleRun[lines.Count];
        for (var i = 0; i < lines.Count; i++)
        {
            var joinsPrevious = i > 0 && lines[i - 1] == lines[i];
            var joinsNext = i + 1 < lines.Count && lines[i + 1] == lines[i];
            runs[i] = (joinsPrevious, joinsNext) switch
            {
                (false, false) => BubbleRun.Only,
                (false, true) => BubbleRun.First,
                (true, true) => BubbleRun.Middle,
                (true, false) => BubbleRun.Last,
            };
        }
        return runs;
    }

    /// <summary>
    /// The company's typical reply time, rounded up so the promise is never shorter than the
    /// figure: 45 minutes is within an hour, 150 minutes within 3 hours. None when unknown.
    /// </summary>
    internal static string? ReplyTime(int? minutes) => minutes switch
    {
        null or <= 0 => null,
        <= 60 => "Usually replies within an hour",
        <= 24 * 60 => $"Usually replies within {(minutes + 59) / 60} hours",
        _ => $"Usually replies within {(minutes + 24 * 60 - 1) / (24 * 60)} days",
    };
}

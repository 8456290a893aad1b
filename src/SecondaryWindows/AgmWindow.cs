using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Core.Api;
using Weldefen.Shell;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.System;

namespace Weldefen.SecondaryWindows;

/// <summary>
/// The meeting itself: the webcast on one side, and on the other the resolutions for voting and the questions to the board.
/// </summary>
public sealed class AgmWindow : WeldefenSecondaryWindow
{
    /// <summary>
    /// One window per company id. Opening the same company again brings the existing window forward
    /// and creates no second one.
    /// </summary>
    private static readonly Dictionary<string, AgmWindow> Windows = [];

    public static void Open(string companyId)
    {
        if (Windows.TryGetValue(companyId, out var existing))
        {
            existing.Activate();
            return;
        }

        var w = new AgmWindow(companyId);
        Windows[companyId] = w;
        // The entry is dropped on close so a later Open builds a new window. Cancelling the token
        // stops the 15-second refresh loop, which otherwise keeps running after the window has
        // closed, and clearing the player's source stops the stream, which would otherwise play on.
        w.Closed += (_, _) => { Windows.Remove(companyId); w._refresh.Cancel(); w._player.Source = null; };
        w.Activate();
    }

    /// <summary>One readable line about the meeting.</summary>
    public static string StatusLine(string? status, string? startsAt) => status switch
    {
        "live" => "Live · started " + (Formatters.Date(startsAt) is { } live ? Formatters.Clock(live) : ""),
        "ended" => "Meeting closed. Your votes were counted.",
        _ when Formatters.Date(startsAt) is { } at => "This meeting hasn't started - starts " +
            (at.ToLocalTime().Date == DateTime.Today ? "" : Formatters.ShortDate(at) + " ") + Formatters.Clock(at),
        _ => "This meeting hasn't started",
    };

    // A direct media address plays in the page; anything else is a site the publisher streams on, and we hand over to it.
    internal static bool IsDirectMedia(Uri url)
    {
        // Only the path is checked, so a query string or fragment does not hide the extension;
        // "/agm/Live.M3U8?t=1" counts as direct media.
        var path = url.AbsolutePath.ToLowerInvariant();
        return path.EndsWith(".mp4") || path.EndsWith(".m3u8") || path.EndsWith(".mov") || path.EndsWith(".webm");
    }

    private readonly AppServices _services = AppServices.Shared;
    private readonly string _companyId;
    private readonly CancellationTokenSource _refresh = new();
    /// <summary>
    /// The player sits under the note and the join button in the same grid cell, so all three
    /// overlap on the black stage.
    /// </summary>
    private readonly MediaPlayerElement _player = new() { AreTransportControlsEnabled = true, Stretch = Stretch.Uniform };
    private readonly TextBlock _streamNote = Ui.Body("", new SolidColorBrush(Colors.White), true);
    private readonly StackPanel _votes = new() { Spacing = 10 };
    private readonly StackPanel _questions = new() { Spacing = 8 };
    private readonly TextBox _question = new() { PlaceholderText = "Ask the board a question…", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60 };
    private readonly Button _openStream;
    private AgmSessionData.AgmSessionItem? _session;
    private FlowCompanyHero? _company;
    private string? _playing;
    private Uri? _webStream;

    private AgmWindow(string companyId) : base("AGM", 1200, 820) {
        _companyId = companyId;

        var stage = new Grid { Background = new SolidColorBrush(Colors.Black), MinHeight = 320 };
        stage.Children.Add(_player);
        _streamNote.HorizontalAlignment = HorizontalAlignment.Center;
        _streamNote.VerticalAlignment = VerticalAlignment.Center;
        stage.Children.Add(_streamNote);
        _openStream = Ui.Button("Join the webcast", () => { if (_webStream is { } w) _ = Launcher.LaunchUriAsync(w); }, accent: true, glyph: "\uE8A7");
        _openStream.HorizontalAlignment = HorizontalAlignment.Center;
        _openStream.VerticalAlignment = VerticalAlignment.Center;
        // The 72-pixel top margin puts the button below the centred note, not on top of it.
        _openStream.Margin = new Thickness(0, 72, 0, 0);   // below the line under the player
        _openStream.Visibility = Visibility.Collapsed;
        stage.Children.Add(_openStream);

        var ask = Ui.Button("Submit question", () => _ = SubmitQuestion(), accent: true);
        var side = new ScrollViewer {
            Content = Ui.V(16,
                Ui.Strong("Your votes", 14, bold: true),
                _votes,
                Ui.Hairline(),
                Ui.Strong("Questions", 14, bold: true),
                _question,
                ask,
                _questions),
            Padding = new Thickness(16),
            Width = 380,
        };

        // The meeting on the left; votes and questions on the right.
        var layout = new Grid();
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The side panel takes an Auto column at its fixed 380 width, and the stage gets all the
        // remaining width.
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        layout.Children.Add(new Border { Padding = new Thickness(16), Child = stage });
        Grid.SetColumn(side, 1);
        layout.Children.Add(side);
        Body.Content = layout;
        // The loop is started without being awaited. The constructor returns at once and the first
        // refresh arrives asynchronously.
        _ = Loop();
    }

    private async Task Loop()
    {
        // If the company lookup fails, the title simply stays "AGM" and session polling still goes
        // ahead.
        try { _company = (await _services.GraphQL.Query<GetCompanyData>(new { id = _companyId }))?.Company; }
        catch (Exception) { }
        Bar.Title = _company?.Name is { } n ? n + " AGM" : "AGM";

        // The first refresh runs at once, then every 15 seconds until the close handler cancels
        // the token.
        while (!_refresh.IsCancellationRequested)
        {
            await Refresh();
            try { await Task.Delay(TimeSpan.FromSeconds(15), _refresh.Token); }
            catch (TaskCanceledException) { break; }
        }
    }

    private async Task Refresh()
    {
        try
        {
            // The close token cancels the query too, so a session that answers after the window
            // has closed can't start its stream.
            _session = (await _services.GraphQL.Query<AgmSessionData>(new { id = _companyId }, _refresh.Token))?.AgmSession;
            // With no session there are no votes or questions to render, so the refresh stops
            // after setting the note.
            if (_session is null) { _streamNote.Text = "There's no AGM session for this company."; return; }

            Bar.Subtitle = StatusLine(_session?.Status, _session?.StartsAt);

            // The meeting's address, as the organiser filled it: the live one while it's on, the recording once it's over.
            var raw = _session?.Status == "live" ? _session?.StreamUrl : _session?.Status == "ended" ? _session?.RecordingUrl : null;
            // Only absolute https addresses are accepted. Any other scheme, or an unparsable
            // address, counts as no stream at all.
            var isUrl = Uri.TryCreate(raw, UriKind.Absolute, out var url) && url.Scheme == Uri.UriSchemeHttps;
            // A site's own page - YouTube, Instagram - can't run inside our window; only a direct media file plays here.
            _webStream = isUrl && !IsDirectMedia(url!) ? url : null;
            // The join button shows only for a non-media https page. A direct file plays in the
            // player and never shows the button.
            _openStream.Visibility = _webStream is not null ? Visibility.Visible : Visibility.Collapsed;
            if (_webStream is not null) _streamNote.Text = "The meeting streams on the host's site.";
            else if (isUrl && url!.Scheme == Uri.UriSchemeHttps && raw != _playing)
            {
                // A new address - start playing it. (The same address on the next refresh means carry on, not start over.)
                _playing = raw;
                // This runs only when the address changes. A refresh that returns the same URL
                // leaves playback where it is.
                _player.Source = MediaSource.CreateFromUri(url!);
                // A new handler is attached each time the source changes, so the player may carry
                // several MediaFailed handlers. The note is set through the dispatcher because the
                // event can arrive off the UI thread.
                _player.MediaPlayer.MediaFailed += (_, _) => DispatcherQueue.TryEnqueue(() => _streamNote.Text = "Reconnecting…");
                // A recording is loaded but not started; only a live stream starts playing on its
                // own.
                if (_session?.Status == "live") _player.MediaPlayer.Play();
            }
            // Once something is playing, the note is cleared so it does not sit over the video.
            if (_webStream is null)
            _streamNote.Text = _playing is null
                ? _session?.Status == "scheduled" ? StatusLine(_session?.Status, _session?.StartsAt)
                : _session?.Status == "ended" ? "The meeting has ended." : "The stream will appear here when the meeting starts."
                : "";

            RenderVotes();

            if (_session?.Id is { } id)
            {
                var questions = (await _services.GraphQL.Query<AgmQuestionsData>(new { sessionId = id }))?.AgmQuestions;
                RenderQuestions(questions);
            }
        }
        catch (Exception ex) { Bar.Subtitle = ErrorText.UserMessage(ex); }
    }

    private void RenderVotes()
    {
        // The panel is rebuilt from scratch on every refresh, so each ComboBox and handler belongs
        // to a single render.
        _votes.Children.Clear();
        var resolutions = _session?.Resolutions;

        // The verify prompt comes before the resolutions list. An unverified holder still sees the
        // tallies, with the choices disabled.
        if (!_services.Session.IsVerifiedHolder(_companyId))
        {
            _votes.Children.Add(Ui.Body("Verify your " + _company?.TickerCode + " holding to vote on the resolutions.", Ui.TextSecondary, wrap: true));
            _votes.Children.Add(Ui.Button("Verify holding…", () => {
                App.Window.BringForward();                      // the page asks from its own window, not over this one
                App.Window.Nav.RequireMember(_services.Session.IsMember, () => Dialogs.VerifyHoldingDialog.Present(App.Window, _companyId));
            }));
        }

        // A zero or null resolution list shows the caption and stops here.
        if ((resolutions?.Count ?? 0) == 0)
        {
            _votes.Children.Add(Ui.Caption("No resolutions are open for voting."));
            return;
        }

        // Voting needs the session open and the holding verified - verified is what counts a vote.
        var canVote = _services.Session.IsVerifiedHolder(_companyId) && (_session?.VotingEnabled ?? false) && _session?.Status != "ended";

        var n = 1;
        foreach (var r in resolutions!)
        {
            var choice = new ComboBox { PlaceholderText = "Your vote", IsEnabled = canVote, Width = 140 };
            choice.Items.Add("For"); choice.Items.Add("Against"); choice.Items.Add("Abstain");
            // An unrecognised or missing vote leaves the box empty at -1. Setting the index here
            // fires SelectionChanged, which the MyVote check below ignores.
            choice.SelectedIndex = r?.MyVote switch { "for" => 0, "against" => 1, "abstain" => 2, _ => -1 };
            var resolutionId = r!.ResolutionId;
            choice.SelectionChanged += async (_, _) =>
            {
                if (choice.SelectedIndex < 0) return;
                // Index order must match the Items added above: 0 is For, 1 is Against, 2 is
                // Abstain.
                var vote = new[] { "for", "against", "abstain" }[choice.SelectedIndex];
                if (vote == r?.MyVote) return;   // the combo just shows the current vote when the list is re-rendered
                try
                {
                    await _services.GraphQL.Mutate<SubmitAgmVoteData>(new { vote, companyId = _companyId, resolutionId, sessionId = _session?.Id });
                    // A refresh after voting pulls the new tallies and rebuilds this list.
                    await Refresh();
                }
                catch (Exception ex) { Bar.Subtitle = "Couldn't record your vote. " + ErrorText.UserMessage(ex); }
            };

            var tally = $"For {r?.ForCount ?? 0} · Against {r?.AgainstCount ?? 0} · Abstain {r?.AbstainCount ?? 0}";
            _votes.Children.Add(Ui.Card(Ui.V(6, Ui.Strong($"{n++}. {r?.Title}", 14, bold: true), Ui.Caption(tally), choice)));
        }
    }

    private void RenderQuestions(List<AgmQuestion>? questions)
    {
        _questions.Children.Clear();
        if ((questions?.Count ?? 0) == 0) { _questions.Children.Add(Ui.Caption("No questions yet.")); return; }

        // Questions are shown most upvoted first, and a null count sorts as 0.
        foreach (var q in questions!.OrderByDescending(q => q?.UpvoteCount ?? 0))
        {
            // The click action is empty here because the async handler is attached below, where it
            // can await the mutation and the refresh.
            var up = Ui.Button($"▲ {q?.UpvoteCount ?? 0}", () => { }, accent: false);
            // The screen-reader name gives the count in words, since the visible label is only an
            // arrow and a number.
            AutomationProperties.SetName(up, $"Upvote, {q?.UpvoteCount ?? 0} votes");
            up.Click += async (_, _) =>
            {
                try { await _services.GraphQL.Mutate<UpvoteAgmQuestionData>(new { questionId = q?.Id, companyId = _companyId }); await Refresh(); }
                catch (Exception ex) { Bar.Subtitle = ErrorText.UserMessage(ex); }
            };
            var by = q?.AuthorUserId == _services.Session.UserId ? "You" : q?.AuthorDisplayName;
            _questions.Children.Add(Ui.Row("Auto,*", 10, up,
                Ui.V(2, Ui.Body(q?.Body, wrap: true), Ui.Caption(by + (q?.Answered == true ? " · Answered" : "")))));
        }
    }

    private async Task SubmitQuestion()
    {
        var body = _question.Text.Trim();
        // Blank text, or no session id to attach the question to, does nothing and leaves the text
        // box as it is.
        if (body.Length == 0 || _session?.Id is not { } id) return;
        // Non-members are sent to the main window's membership prompt. The typed question is kept.
        if (!_services.Session.IsMember) { App.Window.BringForward(); App.Window.Nav.RequireMember(false, () => { }); return; }

        try
        {
            await _services.GraphQL.Mutate<SubmitAgmQuestionData>(new { body, companyId = _companyId, sessionId = id });
            // The text is cleared only after the server accepts the question, so a failed submit
            // keeps what was typed.
            _question.Text = "";
            await Refresh();
        }
        catch (Exception ex) { Bar.Subtitle = "Couldn't submit your question. " + ErrorText.UserMessage(ex); }
    }
}

/*
 * Runs the single voice-conversation window. Open creates it once and records it in a static
 * field, and the constructor builds the orb, the status words and the control row, then starts the
 * shared session at once. Each Changed event from the session calls Render. Render rebuilds the
 * orb palette, the headline, the subline and the buttons from the session's status, mute state and
 * connecting step. While the session is connecting, a three-second timer advances an index into
 * the example prompts and renders again. Closing the window unhooks Render, stops the timer,
 * clears the static slot and stops the shared session.
 */
using Weldefen.Controls;
using Weldefen.Core;
using Weldefen.Shell;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Weldefen.SecondaryWindows;

/// <summary>The Ask Aloud window: orb, live words, mute and end. A singleton.</summary>
public sealed partial class VoiceWindow : WeldefenSecondaryWindow
{
    /// <summary>
    /// Holds the one open window; only the Closed handler that Open attaches sets it back to null.
    /// </summary>
    private static VoiceWindow? _open;

    /// <summary>
    /// The session is the shared instance and is not owned by this window, so Open's Closed handler
    /// has to stop it explicitly.
    /// </summary>
    private readonly VoiceSession _session = VoiceSession.Shared;
    private readonly string? _companyId;
    private readonly string? _companyName;
    private readonly VoiceOrb _orb;
    private readonly TextBlock _word, _sub;
    private readonly StackPanel _controls;

    // Shown while the line connects — the old voice-connecting-examples rotation. Matches Ask Mode's
    // examples when unscoped and still speaks well when it is scoped to a company.
    private static readonly string[] BaseExamples =
    {
        "Try \u201cHow are my companies doing today?\u201d", "Try \u201cWhat\u2019s coming up for my companies this week?\u201d",
        "Try \u201cHow\u2019s BHP trading today?\u201d", "Try \u201cWhat did Telstra say about its dividend?\u201d",
        "Try \u201cGive me my daily briefing\u201d", "Try \u201cWhat\u2019s trending on Weldefen?\u201d",
    };
    /// <summary>
    /// When a company name is known, a prompt for that company goes first, so index 0 shows it. For
    /// example, one plus six base examples gives seven entries, and an index of 9 shows entry 2.
    /// </summary>
    private string[] Examples
        => _companyName is { } n ? new[] { "Try \u201cWhat\u2019s the latest from " + n + "?\u201d" }.Concat(BaseExamples).ToArray() : BaseExamples;
    private readonly DispatcherQueueTimer _exampleTimer;
    private int _exampleIndex;
    /// <summary>
    /// Makes Status report the session's status only once Start has been called; before that it
    /// reads as Idle.
    /// </summary>
    private bool _begun;

    private static readonly Color Ink = Color.FromArgb(0xFF, 0xF4, 0xF7, 0xFF);
    private static readonly Color Soft = Color.FromArgb(0xB4, 0xD6, 0xE0, 0xFF);

    public static void Open(string? companyId = null, string? companyName = null)
    {
        // A second call only brings the existing window forward, and the company arguments passed
        // to that call are not used.
        if (_open != null) { _open.Activate(); return; }

        VoiceWindow window = new(companyId, companyName);
        _open = window;
        window.Closed += (_, _) =>
        {
            _open = null;
            // Stopping here ends the shared session however the window was closed, so the voice
            // line does not outlive the window.
            VoiceSession.Shared.Stop();
        };
        window.Activate();
    }

    /// <summary>
    /// The window starts the conversation as it opens; the orb, the words and the controls are
    /// then redrawn from the shared session each time it changes.
    /// </summary>
    private VoiceWindow(string? companyId, string? companyName) : base("Ask Aloud", 420, 620)
    {
        _companyId = companyId;
        _companyName = companyName;
        if (companyName is not null) Bar.Subtitle = companyName;

        // Level is handed over as a delegate, so the orb reads the session's current input level
        // on each frame it draws.
        _orb = new VoiceOrb(220) { Level = Level, HorizontalAlignment = HorizontalAlignment.Center };
        _word = new TextBlock { FontSize = 24, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Foreground = new SolidColorBrush(Ink), HorizontalAlignment = HorizontalAlignment.Center };
        _sub = new TextBlock { FontSize = 14, Foreground = new SolidColorBrush(Soft), TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, MaxWidth = 320 };
        // The status words change without focus moving, so a screen reader is told of them as
        // they change.
        AutomationProperties.SetLiveSetting(_word, AutomationLiveSetting.Polite);
        _controls = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 32, HorizontalAlignment = HorizontalAlignment.Center };
        // The orb and its pale ink are drawn for a dark stage whatever the app's theme.
        Body.Content = new Grid
        {
            Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x0A, 0x17, 0x33)),
            RequestedTheme = ElementTheme.Dark,
            Children = { new StackPanel { Spacing = 16, Padding = new Thickness(24), VerticalAlignment = VerticalAlignment.Center, Children = { _orb, _word, _sub, _controls } } },
        };

        // The timer comes from this window's dispatcher queue, so its ticks, and the Render they
        // call, run on the UI thread.
        _exampleTimer = DispatcherQueue.CreateTimer();
        _exampleTimer.Interval = TimeSpan.FromSeconds(3);
        _exampleTimer.Tick += OnExampleTick;
        // OnClosed runs alongside Open's handler. It detaches Render so the shared session, which
        // outlives the window, no longer calls into it.
        Closed += OnClosed;
        // Subscribing before Begin means status changes raised once Start runs reach Render. Begin
        // also renders once itself, for the state right after Start.
        _session.Changed += Render;
        Begin();
    }

    private void Begin()
    {
        _begun = true;
        _session.Start(AppServices.Shared.GraphQL, Context);
        Render();
    }

    private VoiceStatus Status => _begun ? _session.Status : VoiceStatus.Idle;

    /// <summary>Tells Weldefen which company the conversation is about. Plain status, not an instruction.</summary>
    private string? Context => _companyId is { } id && _companyName is { } name
        ? $"Background, not a question: the investor opened voice from the Weldefen company page of \"{name.Replace('"', '\'')}\" (company id {id}). If they say \"this company\", \"they\" or \"it\", they mean that company."
        : null;

    private void Render()
    {
        VoiceStatus status = Status;
        _orb.Apply(status);

        // Connecting is split by the session's connecting step, and Failed tells a session that
        // never started apart from one that dropped.
        _word.Text = status switch
        {
            VoiceStatus.Connecting => _session.ConnectingStep switch
            {
                VoiceConnectingStep.Microphone => "Checking your microphone",
                VoiceConnectingStep.Voice => "Connecting",
                VoiceConnectingStep.Retrying => "Still connecting",
                _ => "Getting Weldefen ready",
            },
            VoiceStatus.Failed => _session.FailedBeforeStart ? "Voice didn't start" : "Voice stopped",
            VoiceStatus.Listening => "Listening",
            VoiceStatus.Thinking => "Looking that up",
            VoiceStatus.Speaking => "Speaking",
            VoiceStatus.Ended => "Conversation ended",
            _ => "Ask Weldefen",
        };
        // Order of precedence: a failure that carries an error shows that error; Idle shows the
        // invitation to ask; otherwise, while the session is active and muted, the mute notice
        // overrides the hint for each status.
        _sub.Text = status == VoiceStatus.Failed && _session.Error is { } error
            ? error
            : status != VoiceStatus.Idle
                ? _session.IsActive && _session.Muted
                    ? "You\u2019re muted"
                    : status switch
                    {
                        VoiceStatus.Ended => "Prices are delayed.",
                        VoiceStatus.Listening => "Go ahead, I\u2019m listening",
                        VoiceStatus.Connecting => _session.ConnectingStep == VoiceConnectingStep.Retrying
                            ? "Trying again. This can take a few seconds."
                            : Examples[_exampleIndex % Examples.Length],
                        _ => " ",
                    }
                : _companyName == null
                    ? "Ask about your companies, or any listed company."
                    : $"Ask anything about {_companyName}, or any listed company.";

        // The index resets only when the timer goes from stopped to running. Each new connecting
        // phase therefore begins at the first example, while renders during that phase keep the
        // rotation's place.
        if (status == VoiceStatus.Connecting)
        {
            if (!_exampleTimer.IsRunning)
            {
                _exampleIndex = 0;
                _exampleTimer.Start();
            }
        }
        else
        {
            _exampleTimer.Stop();
        }

        // The control row is rebuilt from scratch on every render, so each button's label, colours
        // and click action match the current mute state.
        _controls.Children.Clear();

        // While a call is active the row holds a mute toggle and End; the return skips the single
        // start button below.
        if (_begun && _session.IsActive)
        {
            _controls.Children.Add(Round(
                _session.Muted ? "Unmute" : "Mute",
                _session.Muted ? "\uF781" : "\uE720",
                _session.Muted ? Ink : Color.FromArgb(0x1F, 0xFF, 0xFF, 0xFF),
                _session.Muted ? Color.FromArgb(0xFF, 0x0A, 0x17, 0x33) : Ink,
                64,
                () => _session.SetMuted(!_session.Muted)));
            _controls.Children.Add(Round("End", "\uE711", Color.FromArgb(0xFF, 0xFF, 0x5A, 0x4E), Colors.White, 64, () => _session.Stop()));
            return;
        }

        // Otherwise one larger button, 76 wide, whose label and glyph depend on whether the last
        // attempt failed and whether a start has happened.
        bool failed = status == VoiceStatus.Failed;
        _controls.Children.Add(Round(
            failed ? "Try again" : _begun ? "Talk again" : "Start talking",
            failed ? "\uE72C" : "\uE720",
            Color.FromArgb(0xFF, 0x6F, 0x9B, 0xFF),
            Colors.White,
            76,
            () =>
            {
                // Same steps as Begin: restarts the shared session with the same company context,
                // then renders straight away.
                _begun = true;
                _session.Start(AppServices.Shared.GraphQL, Context);
                Render();
            }));
    }

    private float Level() => _session.Level;

    /// <summary>
    /// One round control with its own caption beneath it. The button carries the accessible name;
    /// the caption is kept out of the accessibility tree so it is not read twice.
    /// </summary>
    private static FrameworkElement Round(string label, string glyph, Color fill, Color ink, double size, Action onClick)
    {
        // A corner radius of half the size makes the button round. The glyph is 40% of the size,
        // so a 64 button gets a 25.6 glyph.
        Button b = new()
        {
            Width = size,
            Height = size,
            CornerRadius = new CornerRadius(size / 2),
            Padding = new Thickness(0),
            Background = new SolidColorBrush(fill),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x2E, 0xFF, 0xFF, 0xFF)),
            Content = new FontIcon { Glyph = glyph, FontSize = size * 0.4, Foreground = new SolidColorBrush(ink) },
        };
        AutomationProperties.SetName(b, label);
        b.Click += (_, _) => onClick();

        TextBlock caption = new()
        {
            Text = label,
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = new SolidColorBrush(Soft),
        };
        AutomationProperties.SetAccessibilityView(caption, AccessibilityView.Raw);

        return new StackPanel { Spacing = 10, Children = { b, caption } };
    }

    /// <summary>
    /// Each tick moves one example on. Render takes the index modulo the examples' length, so the
    /// rotation wraps; with seven entries, tick 7 shows entry 0 again.
    /// </summary>
    private void OnExampleTick(DispatcherQueueTimer timer, object args) { _exampleIndex++; Render(); }
    private void OnClosed(object sender, WindowEventArgs args) { _session.Changed -= Render; _exampleTimer.Stop(); }
}

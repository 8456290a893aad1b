/*
 * Collects usage events (session starts, screen views and a single launch duration) in an
 * in-memory queue and sends them in batches through the injected send function, reading time from
 * the injected clock. The state starts as Pending, where events queue up but nothing is sent until
 * SetEnabled(true). SetEnabled(false) or a Refused send switches to Off for good and discards the
 * queue. The nested Store keeps an install id and the last-active time, and saves them as JSON
 * when it has a path. Launch duration runs from the given start time to the first content shown on
 * the first screen.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Weldefen.Core;

public sealed class AppAnalytics
{
    /// <summary>
    /// A gap longer than this since LastActiveAt starts a new session; exactly 30 minutes does not,
    /// because the test is strictly greater.
    /// </summary>
    public static readonly TimeSpan SessionGap = TimeSpan.FromMinutes(30);
    public static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(20);
    public const int FlushAt = 20;
    private const int MaxPerCall = 50;
    /// <summary>
    /// Track drops the oldest events beyond this limit, so with 201 queued, one is removed from the
    /// front.
    /// </summary>
    private const int MaxQueued = 200;

    public sealed record Event(string Name, string? Screen, int? DurationMs, DateTimeOffset At);

    public enum SendResult { Sent, Refused, Failed }

    private enum State { Pending, On, Off }

    private readonly Func<IReadOnlyList<Event>, Task<SendResult>> _send;
    private readonly Func<DateTimeOffset> _now;
    /// <summary>
    /// When this is null, no launch duration is ever recorded.
    /// </summary>
    private readonly DateTimeOffset? _processStart;
    private readonly Store _store;
    private State _state;
    /// <summary>
    /// Stops Flush calls from overlapping; a call made while a send is awaited returns at once.
    /// </summary>
    private bool _sending;
    private int _screensSeen;
    private string? _lastScreen, _firstScreen;
    private bool _launchRecorded;
    private readonly List<Event> _queue = new();
    private readonly Dictionary<string, DateTimeOffset> _contentShownAt = new();

    public AppAnalytics(
        Store store,
        DateTimeOffset? launchTime,
        Func<DateTimeOffset> now,
        Func<IReadOnlyList<Event>, Task<SendResult>> send)
    {
        _store = store;
        _processStart = launchTime;
        _now = now;
        _send = send;
    }

    public IReadOnlyList<Event> Queue => _queue;
    public bool IsOff => _state == State.Off;
    public string InstallId => _store.InstallId;

    // SESSION_START when the app comes back after the gap.
    public void Touch()
    {
        var now = _now();
        if (StartsSession(_store.LastActiveAt, now))
            Track(new Event("SESSION_START", null, null, now));
        _store.LastActiveAt = now;
    }

    /// <summary>
    /// Marking the time of leaving makes the next Touch measure the gap from when the app was left.
    /// </summary>
    public void Left() => _store.LastActiveAt = _now();

    public void Screen(string? name)
    {
        // Repeated reports of the same screen are ignored and do not raise _screensSeen.
        if (name == _lastScreen) return;
        _lastScreen = name;
        _screensSeen++;
        Track(new Event("SCREEN_VIEW", name, null, _now()));
        if (_firstScreen is null)
        {
            _firstScreen = name;
            // Handles content reported before its screen: the earlier stored time becomes the
            // launch time.
            if (_contentShownAt.TryGetValue(name!, out var shown))
                RecordLaunch(shown);
        }
    }

    // A page owns opening→content only when it is the first thing the user
    // saw.  A second screen change means the user was already navigating, so
    // exactly one launch is recorded.
    public void ContentShown(string screen)
    {
        if (_launchRecorded) return;
        var now = _now();
        // Only the earliest report for each screen is kept, for a later Screen call to use.
        _contentShownAt.TryAdd(screen, now);
        if (_firstScreen == screen && _screensSeen == 1)
            RecordLaunch(now);
    }

    public void SetEnabled(bool on)
    {
        if (_state == State.Off) return;           // latched for the process
        if (!on) { TurnOff(); return; }
        _state = State.On;                         // queue kept from before
        // Events queued while Pending are sent now; the task is not awaited.
        _ = Flush();
    }

    public async Task Flush()
    {
        if (_state != State.On || _sending || _queue.Count == 0) return;
        _sending = true;
        // Up to 50 events are taken from the front and removed before the await, so events tracked
        // during the send queue up behind them; with 120 queued, 50 go and 70 stay until another
        // Flush.
        var batch = _queue.Take(MaxPerCall).ToList();
        _queue.RemoveRange(0, batch.Count);
        try
        {
            switch (await _send(batch))
            {
                case SendResult.Refused:           // ingest off: stop entirely
                    TurnOff();
                    break;
                case SendResult.Failed:            // best effort, keep them
                    // Putting them back at the front keeps their order; the queue may exceed
                    // MaxQueued until the next Track trims the oldest.
                    _queue.InsertRange(0, batch);
                    break;
            }
        }
        finally { _sending = false; }
    }

    private void RecordLaunch(DateTimeOffset shown)
    {
        if (_launchRecorded || _processStart is not { } start) return;
        // Set before the sign check, so a negative duration still ends launch recording for the
        // process.
        _launchRecorded = true;
        _contentShownAt.Clear();
        // Content shown 1.8 seconds after start gives 1800.
        var ms = (int)Math.Round((shown - start).TotalMilliseconds);
        // A clock that went backwards gives nothing worth recording.
        if (ms >= 0) Track(new Event("APP_LAUNCH", null, ms, shown));
    }

    private void Track(Event e)
    {
        if (_state == State.Off) return;
        _queue.Add(e);
        if (_queue.Count > MaxQueued) _queue.RemoveRange(0, _queue.Count - MaxQueued);
        // While Pending, events only pile up; the 20-event trigger applies only when On.
        if (_state == State.On && _queue.Count >= FlushAt) _ = Flush();
    }

    private void TurnOff()
    {
        _state = State.Off;
        _queue.Clear();
    }

    public static bool StartsSession(DateTimeOffset? lastActiveAt, DateTimeOffset now) =>
        lastActiveAt is not { } last || now - last > SessionGap;

    public sealed class Store
    {
        private readonly string? _path;
        private Saved _saved;

        private Store(string? path, Saved saved) => (_path, _saved) = (path, saved);

        public string InstallId => _saved.InstallId;

        public DateTimeOffset? LastActiveAt
        {
            get => _saved.LastActiveAt;
            set
            {
                // Every set rewrites the whole record when a path is given.
                _saved = _saved with { LastActiveAt = value };
                if (_path is null) return;
                try { File.WriteAllText(_path, JsonSerializer.Serialize(_saved)); }
                catch (IOException) { }                    // an unwritable file costs one gap
                catch (UnauthorizedAccessException) { }    // it must never block the app
            }
        }

        public static Store InMemory(string installId, DateTimeOffset? lastActiveAt = null) =>
            new(null, new Saved(installId, lastActiveAt));

        public static Store Load(string path)
        {
            try
            {
                // A record with a missing or empty install id is treated like no file.
                if (File.Exists(path)
                    && JsonSerializer.Deserialize<Saved>(File.ReadAllText(path)) is { InstallId.Length: > 0 } saved)
                    return new Store(path, saved);
            }
            catch (JsonException) { }                      // corrupt is the same as absent
            catch (IOException) { }                        // cannot read: start a new installation
            catch (UnauthorizedAccessException) { }        // no right to read it: the same
            // The initializer runs the LastActiveAt setter, so the new install id is written to
            // the file at once.
            return new Store(path, new Saved(Guid.NewGuid().ToString(), null)) { LastActiveAt = null };
        }

        private sealed record Saved(string InstallId, DateTimeOffset? LastActiveAt);
    }
}

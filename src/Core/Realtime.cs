/*
 * Keeps one Socket.IO connection that carries chat events for the signed-in user: Start sets a
 * wanted flag and Connect fetches an access token, builds a WebSocket-only socket and wires its
 * handlers. Every socket callback is pushed onto the UI dispatcher, so DidConnect, DidDrop, the
 * events and the observable properties are only touched on that thread. Drops and failed connects
 * go through ScheduleReconnect, which uses its own exponential backoff and then calls Connect
 * again. Rooms passed to Join are remembered and re-joined after each connect. Stop clears the
 * wanted flag, which halts any pending or later reconnect.
 */
using SocketIOClient;
using SocketIOClient.Transport;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using System.Text.Json;

namespace Weldefen.Core;

/// Decoded form of the new_message event payload.
public sealed record IncomingMessage(
    string ConversationId, string Id, string Text, string SenderId, bool IsFromCompany,
    string? SenderName, string? SenderRole, DateTimeOffset CreatedAt);

/// Socket.IO client for the Weldefen backend, authenticated with the desktop-issued access token.
/// No-ops until the first Start(), so nothing opens a socket before sign-in. Payload/event names:
/// join_conversation/leave_conversation/typing → { conversationId }; new_message → { conversationId, message };
/// conversation_updated → { conversation.conversationId }; unread_count_updated → { totalUnread };
/// typing ← { conversationId, userId }. All callbacks are marshalled to the UI thread.
public sealed partial class Realtime : ObservableObject
{
    public Realtime(TokenManager tokens, DispatcherQueue ui)
    {
        _tokens = tokens;
        _ui = ui;
    }

    private readonly TokenManager _tokens;
    private readonly DispatcherQueue _ui;
    private SocketIOClient.SocketIO? _socket;
    /// <summary>
    /// Set by Start and cleared by Stop; Connect and ScheduleReconnect check it so nothing
    /// reconnects after sign-out.
    /// </summary>
    private bool _wanted;
    /// <summary>
    /// Counts consecutive retries for the backoff and is reset to zero by DidConnect.
    /// </summary>
    private int _attempt;
    /// <summary>
    /// A timer that has not been cancelled means a reconnect is already pending.
    /// </summary>
    private CancellationTokenSource? _reconnect;
    /// <summary>
    /// Rooms to re-join on every connect, so Join may be called while offline.
    /// </summary>
    private readonly HashSet<string> _rooms = [];
    /// <summary>
    /// Last time a typing event was sent for each conversation, used by SendTyping's throttle.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _lastTyping = [];

    [ObservableProperty] public partial bool IsConnected { get; private set; }
    [ObservableProperty] public partial int? TotalUnread { get; set; }

    public event Action<IncomingMessage>? MessageReceived;
    public event Action<string>? ConversationUpdated;
    public event Action<string, string>? Typing;   // conversationId, userId

    public void Start()
    {
        _wanted = true;
        _ = Connect();
    }

    public void Stop()
    {
        _wanted = false;
        _reconnect?.Cancel();
        _rooms.Clear();
        // The old socket is detached first; its late drop events still run DidDrop, but
        // ScheduleReconnect returns because _wanted is false.
        var s = _socket; _socket = null;
        _ = s?.DisconnectAsync();     // fire-and-forget: don't block sign-out on the close handshake
        s?.Dispose();
        IsConnected = false;
        TotalUnread = null;
    }

    public void Join(string conversationId)
    {
        _rooms.Add(conversationId);
        if (IsConnected) _ = _socket?.EmitAsync("join_conversation", new { conversationId });
    }

    public void Leave(string conversationId)
    {
        _rooms.Remove(conversationId);
        if (IsConnected) _ = _socket?.EmitAsync("leave_conversation", new { conversationId });
    }

    /// Throttled client-side.
    public void SendTyping(string conversationId)
    {
        if (!IsConnected) return;
        var now = DateTimeOffset.UtcNow;
        // For example, a send at 0 s drops a call at 2 s, and the next send happens at 3 s or
        // later.
        if (_lastTyping.TryGetValue(conversationId, out var last) && now - last < TimeSpan.FromSeconds(3)) return;
        _lastTyping[conversationId] = now;
        _ = _socket?.EmitAsync("typing", new { conversationId });
    }

    // --- connection ---------------------------------------------------------

    private async Task Connect()
    {
        if (!_wanted) return;
        string? token;
        try { token = await _tokens.ValidAccessToken(); }
        catch { token = null; }
        // Stop() may also have run while the token was fetched or refreshed.
        if (!_wanted) return;
        // With no token there is no connection attempt; backoff retries the fetch instead.
        if (token is null) { ScheduleReconnect(); return; }

        _socket?.Dispose();
        // Desktop has no same-origin constraint, so go straight to WebSocket and skip polling.
        var s = new SocketIOClient.SocketIO(AppConfig.ApiBaseUrl.ToString().TrimEnd('/'), new SocketIOOptions
        {
            Auth = new Dictionary<string, string> { ["token"] = token },
            Transport = TransportProtocol.WebSocket,
            Reconnection = false,       // we run our own backoff (below)
            EIO = 4
        });
        _socket = s;

        // Socket events arrive off the UI thread, so every handler enqueues its work on the
        // dispatcher.
        s.OnConnected += (_, _) => _ui.TryEnqueue(DidConnect);
        s.OnDisconnected += (_, _) => _ui.TryEnqueue(DidDrop);
        // A drop can raise both error and disconnect; the pending-timer check in ScheduleReconnect
        // keeps this to a single retry.
        s.OnError += (_, _) => _ui.TryEnqueue(DidDrop);

        s.On("new_message", r =>
        {
            var message = Parse(r.GetValue<JsonElement>(0));
            if (message is not null) _ui.TryEnqueue(() => MessageReceived?.Invoke(message));
        });
        s.On("conversation_updated", r =>
        {
            var p = r.GetValue<JsonElement>(0);
            if (p.TryGetProperty("conversation", out var c) && c.TryGetProperty("conversationId", out var cid) &&
                cid.GetString() is { } id) _ui.TryEnqueue(() => ConversationUpdated?.Invoke(id));
        });
        s.On("unread_count_updated", r =>
        {
            var p = r.GetValue<JsonElement>(0);
            if (p.TryGetProperty("totalUnread", out var t) && t.TryGetInt32(out var total))
                _ui.TryEnqueue(() => TotalUnread = total);
        });
        s.On("typing", r =>
        {
            var p = r.GetValue<JsonElement>(0);
            if (p.TryGetProperty("conversationId", out var c) && p.TryGetProperty("userId", out var u))
                _ui.TryEnqueue(() => Typing?.Invoke(c.GetString()!, u.GetString()!));
        });

        // A failed connect is handled like a drop, so it also schedules a retry.
        try { await s.ConnectAsync(); }
        catch { _ui.TryEnqueue(DidDrop); }
    }

    private void DidConnect()
    {
        IsConnected = true;
        _attempt = 0;
        foreach (var id in _rooms) _ = _socket?.EmitAsync("join_conversation", new { conversationId = id });
    }

    private void DidDrop()
    {
        IsConnected = false;
        ScheduleReconnect();
    }

    private void ScheduleReconnect()
    {
        // This stops duplicate timers, since a second drop is ignored while one retry is pending.
        if (!_wanted || _reconnect is { IsCancellationRequested: false }) return;
        _attempt++;
        // Attempts 1, 2, 3 and 4 wait 1, 2, 4 and 8 s; later attempts stay at 8 s, because the
        // exponent is capped.
        var delay = TimeSpan.FromSeconds(Math.Min(10, Math.Pow(2, Math.Min(_attempt, 4) - 1)));
        var cts = _reconnect = new CancellationTokenSource();
        _ = Task.Delay(delay, cts.Token).ContinueWith(t =>
        {
            if (t.IsCanceled) return;
            // Cancelling on the UI thread marks the timer as used, so the next drop can schedule
            // another retry.
            _ui.TryEnqueue(() => { cts.Cancel(); _ = Connect(); });
        }, TaskScheduler.Default);
    }

    // --- payload decoding ---------------------------------------------------

    public static IncomingMessage? Parse(JsonElement payload)
    {
        // The message must have a conversationId, a message object, an id (or _id), text and
        // senderId; if any is missing, the message is dropped.
        if (Str(payload, "conversationId") is not { } conversationId) return null;
        if (!payload.TryGetProperty("message", out var msg)) return null;
        if ((Str(msg, "id") ?? Str(msg, "_id")) is not { } id) return null;
        if (Str(msg, "text") is not { } text) return null;
        if (Str(msg, "senderId") is not { } senderId) return null;
        // Only the JSON literal true counts; a missing value, or a value such as "true", gives
        // false.
        var fromCompany = msg.TryGetProperty("isFromCompany", out var fc) && fc.ValueKind == JsonValueKind.True;
        return new IncomingMessage(conversationId, id, text, senderId, fromCompany,
            Str(msg, "senderName"), Str(msg, "senderRole"),
            Formatters.Date(Str(msg, "createdAt")) ?? DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Returns null for non-object elements and for values that are not strings, so a numeric id
    /// such as 5 counts as missing.
    /// </summary>
    internal static string? Str(JsonElement element, string key) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;
}

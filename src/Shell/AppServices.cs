/*
 * Builds the app's shared services once around a single HttpClient and exposes badge counts and
 * follow toggling to the UI. The constructor creates the token, GraphQL, session, realtime, chat,
 * upload and update clients on that client. It routes analytics batches through a GraphQL mutation
 * and subscribes to realtime events. Launch starts the periodic analytics flush and restores the
 * session. The session then calls MemberChanged, which starts or stops realtime and a 60-second
 * badge polling loop. Badge counts, the newest seen notification id and the pending-follow set are
 * state shared across these calls.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Weldefen.Core;
using Weldefen.Core.Api;
using Microsoft.UI.Dispatching;
using System.Diagnostics;
using System.Net.Http;

namespace Weldefen.Shell;

public sealed partial class AppServices : ObservableObject
{
    // Constructed once; everything reaches it through here.
    public static AppServices? Shared { get; private set; }

    public HttpClient Http { get; }
    public TokenManager Tokens { get; }
    public GraphQLClient GraphQL { get; }
    public SessionStore Session { get; }
    public Realtime Realtime { get; }
    public AskStream Ask { get; }
    public BlobUpload Uploads { get; }
    public Toasts Toasts { get; }

    internal UpdateCheck Updates { get; }
    public AppAnalytics Analytics { get; }
    public DispatcherQueue UI { get; }

    [ObservableProperty]
    public partial int UnreadNotifications { get; private set; }

    [ObservableProperty]
    public partial int UnreadMessages { get; private set; }

    [ObservableProperty]
    public partial int PriceAlertCount { get; private set; }

    public AppServices(DispatcherQueue ui)
    {
        UI = ui;

        // Pooled connections are recycled every five minutes, so this long-lived client picks up
        // DNS changes.
        Http = new HttpClient(new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes(5) })
        {
            // No client-wide timeout applies, so a request runs until it completes or its caller
            // cancels it.
            Timeout = Timeout.InfiniteTimeSpan
        };
        Http.DefaultRequestHeaders.UserAgent.ParseAdd($"WeldefenWindows/{AppConfig.AppVersion}");

        var authApi = new AuthApi(Http);
        Tokens = new TokenManager(new DpapiCredentialStore(null), authApi);
        GraphQL = new GraphQLClient(Http, Tokens);
        Session = new SessionStore(Tokens, GraphQL, authApi);
        Realtime = new Realtime(Tokens, ui);
        Ask = new AskStream(Http, Tokens);
        Uploads = new BlobUpload(Http, Tokens);
        Toasts = new Toasts();
        Updates = new UpdateCheck(Http);

        // The store supplies the InstallId sent with every analytics batch.
        var store = AppAnalytics.Store.Load(Path.Combine(AppConfig.DataDirectory, "analytics.json"));
        Analytics = new AppAnalytics(
            store,
            launchTime: new DateTimeOffset(Process.GetCurrentProcess().StartTime),
            now: () => DateTimeOffset.Now,
            send: async events =>
            {
                // A FORBIDDEN GraphQL error maps to Refused. Any other exception maps to Failed,
                // so the send delegate itself never throws.
                try
                {
                    await GraphQL.Mutate<RecordAppEventsData>(new
                    {
                        input = new
                        {
                            installId = store.InstallId,
                            platform = "WINDOWS",
                            appVersion = AppConfig.AppVersion,
                            events = events.Select(e => new { name = e.Name, screen = e.Screen, durationMs = e.DurationMs, at = e.At.ToString("O") })
                        }
                    });
                    return AppAnalytics.SendResult.Sent;
                }
                catch (GraphQLException gql) when (gql.Code == "FORBIDDEN") { return AppAnalytics.SendResult.Refused; }
                catch { return AppAnalytics.SendResult.Failed; }
            });

        // The session calls this whenever membership changes, including after Restore and SignOut.
        Session.MemberChanged = MemberChanged;

        // Realtime raises no toasts — the shell owns that.
        Realtime.PropertyChanged += (_, e) =>
        {
            // InboxBadge is derived from TotalUnread, so the change is re-raised under the badge's
            // name.
            if (e.PropertyName == "TotalUnread")
                OnPropertyChanged(nameof(InboxBadge));
        };
        Realtime.MessageReceived += message =>
        {
            // Messages the signed-in user sent are not toasted.
            if (message.SenderId != Session.UserId)
                Toasts.Message(message);
        };

        // Shared is assigned only after all wiring is done.
        Shared = this;
    }

    /// <summary>
    /// The realtime count wins; while it is null, the last polled UnreadMessages is shown.
    /// </summary>
    public int InboxBadge => Realtime.TotalUnread ?? UnreadMessages;

    public async Task Launch()
    {
        Analytics.Touch();
        // The timer runs on the UI dispatcher, and it stops itself on the first tick after
        // analytics is turned off.
        var flush = UI.CreateTimer();
        flush.Interval = AppAnalytics.FlushInterval;
        flush.Tick += (_, _) =>
        {
            if (Analytics.IsOff) { flush.Stop(); return; }
            Analytics.Flush();
        };
        flush.Start();

        await Session.Restore();
        // Analytics is enabled or disabled only once the restored session's feature flags are
        // known.
        Analytics.SetEnabled(Session.Features.AppAnalytics);
    }

    private async Task MemberChanged(bool isMember)
    {
        // Any previous loop is cancelled so at most one polling loop runs.
        _badgeLoop?.Cancel();
        if (isMember)
        {
            if (Session.Features.Realtime) Realtime.Start();
            // The first refresh after sign-in never toasts.
            await RefreshBadges(announce: false);
            // The loop checks its own captured source, so a later replacement of _badgeLoop cannot
            // keep an old loop alive.
            var cts = _badgeLoop = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    try { await Task.Delay(TimeSpan.FromSeconds(60), cts.Token); }
                    catch (TaskCanceledException) { break; }
                    // Each refresh is marshalled onto the UI thread and not awaited.
                    UI.TryEnqueue(() => _ = RefreshBadges());
                }
            });
        }
        else
        {
            Realtime.Stop();
            UnreadMessages = 0;
            UnreadNotifications = 0;
            PriceAlertCount = 0;
            OnPropertyChanged(nameof(InboxBadge));
        }
    }

    // Failures keep the last good count.
    private CancellationTokenSource? _badgeLoop;
    /// <summary>
    /// This stays null until the first notification list is fetched. While it is null, the list is
    /// fetched even without announce, to seed it.
    /// </summary>
    private string? _newestNotificationId;

    public async Task RefreshBadges(bool announce = true)
    {
        if (!Session.IsMember) return;
        // Each query is wrapped separately, so one failing does not block the other counts.
        try { UnreadMessages = (await GraphQL.Query<GetTotalUnreadCountData>()).TotalUnreadCount; } catch { }
        try
        {
            var unread = (await GraphQL.Query<GetMyUnreadNotificationCountData>()).MyUnreadNotificationCount;
            // Surface what arrived since the last check (newest first, bell order)
            if (unread > 0 && (announce || _newestNotificationId is null))
            {
                var list = await GraphQL.Query<GetMyNotificationsData>(new { limit = 10 });
                // TakeWhile stops at the previously newest id. For example, with the list [n5, n4,
                // n3] and last seen n4, fresh is [n5], kept only if it is unread.
                var fresh = list.MyNotifications.TakeWhile(IsNewerThanLastSeen).Where(n => n.ReadAt is null).ToList();
                // No toasts are shown on the seeding pass.
                if (announce && _newestNotificationId is not null)
                    foreach (var n in fresh.Take(3).Reverse()) Toasts.Notification(n);
                // An empty list keeps the previous id.
                _newestNotificationId = list.MyNotifications.FirstOrDefault()?.Id ?? _newestNotificationId;
            }
            UnreadNotifications = unread;
        }
        catch { }
        // Counts alert preferences with AppEnabled set, giving 0 when no user is loaded.
        PriceAlertCount = Session.User?.CompanyAlertPreferences.Count(p => p.AppEnabled) ?? 0;
        OnPropertyChanged(nameof(InboxBadge));
    }

    private bool IsNewerThanLastSeen(GetMyNotificationsData.InAppNotification n) => n.Id != _newestNotificationId;

    // Follow is flipped optimistically from a hundred places at once and
    // reconciled by a server round-trip. Without this, rapid clicking on one
    // page raced itself.
    private readonly HashSet<string> _pendingFollows = [];

    public bool IsFollowPending(string companyId) => _pendingFollows.Contains(companyId);

    // Returns the failure message, or null on success.
    public async Task<string?> ToggleFollow(string companyId, string name)
    {
        // A non-member, or a second click while the same company is pending, returns null without
        // doing anything.
        if (!Session.IsMember || !_pendingFollows.Add(companyId)) return null;
        // Captured before the mutation so the failure text names the intended action.
        var was = Session.IsFollowing(companyId);
        try
        {
            await GraphQL.Mutate<ToggleFavouriteData>(new { companyId });
            // Reloading the user reconciles IsFollowing with the server. The finally block always
            // clears the pending mark, on success or on failure.
            await Session.RefreshUser();
            return null;
        }
        catch (Exception e)
        {
            return $"Couldn't {(was ? "unfollow" : "follow")} {name}. {ErrorText.UserMessage(e)}";
        }
        finally { _pendingFollows.Remove(companyId); }
    }

    public async Task SignOut() => await Session.SignOut();

}

using CommunityToolkit.Mvvm.ComponentModel;
using Weldefen.Core.Api;

namespace Weldefen.Core;

/// <summary>
/// Session state. Drives navigation for both shells. Logout failures are ignored.
/// Follow state comes from the user (FavouriteCompanyIds).
/// </summary>
public sealed partial class SessionStore : ObservableObject
{
    private readonly TokenManager tokens;
    private readonly GraphQLClient graphQL;
    private readonly AuthApi authApi;

    [ObservableProperty]
    public partial SessionPhase Phase { get; private set; }

    [ObservableProperty]
    public partial CurrentUserData.User? User { get; private set; }

    /// <summary>True when the shown user was restored offline.</summary>
    [ObservableProperty]
    public partial bool RestoredOffline { get; private set; }

    /// <summary>
    /// Server-advertised feature flags: Agm, Forum, VerifyHolding, Holdings, Realtime and more.
    /// </summary>
    [ObservableProperty]
    public partial FeatureFlags Features { get; private set; }

    /// <summary>
    /// Records the server feature advertisement. Every flag defaults false.
    /// </summary>
    public sealed record FeatureFlags(
        bool Agm = false,
        bool Forum = false,
        bool VerifyHolding = false,
        bool Holdings = false,
        bool Realtime = false,
        bool QuestionCounts = false,
        bool NoteMatches = false,
        bool CompanyAnswers = false,
        bool AppAnalytics = false,
        bool RecordAnswers = false,
        bool MessageTopics = false);

    // Cancels an in-flight profile retry when the session changes underneath it.
    private int _generation;

    public SessionStore(TokenManager tokens, GraphQLClient graphQL, AuthApi authApi)
    {
        this.tokens = tokens;
        this.graphQL = graphQL;
        this.authApi = authApi;
        // All false until the server answers, so features stay hidden on an offline first start.
        Features = new FeatureFlags(false, false, false, false, false, false,
            false, false, false, false, false);
    }

    /// <summary>
    /// Shells subscribe to resume realtime on member, disconnect on guest.
    /// </summary>
    public Func<bool, Task>? MemberChanged { get; set; }

    public TokenManager Tokens => tokens;

    public bool IsMember => Phase == SessionPhase.Member;

    /// <summary>The signed-in user's id, or null for a guest.</summary>
    public string? UserId => User?.Id;

    /// <summary>True if the member follows this company.</summary>
    public bool IsFollowing(string companyId) =>
        User?.FavouriteCompanyIds.Contains(companyId) ?? false;

    /// <summary>Followed company ids (guest has none).</summary>
    public IReadOnlyList<string> FollowedIds => User?.FavouriteCompanyIds ?? new List<string>();

    /// <summary>Verified holdings count (those holding shares of the company).</summary>
    public int VerifiedHoldingCount => User?.VerifiedHoldings
        .Count(h => h.Status.ToLowerInvariant() == "verified") ?? 0;

    /// <summary>True if the member holds verified shares of this company.</summary>
    public bool IsVerifiedHolder(string companyId) =>
        User?.VerifiedHoldings.Any(h =>
            h.CompanyId == companyId && h.Status.ToLowerInvariant() == "verified") ?? false;

    /// <summary>
    /// Per-company alert mode, following user.companyAlertPreferences.
    /// No preference row means none.
    /// </summary>
    public CompanyAlertPreference? AlertPreference(string companyId) =>
        User?.CompanyAlertPreferences.FirstOrDefault(p => p.CompanyId == companyId);

    /// <summary>
    /// Called once at first render: restore a session from the token store.
    /// Guest when no tokens; member when the profile loads. An auth error ends the
    /// session; a transient error keeps the member session and retries in
    /// the background.
    /// </summary>
    public async Task Restore()
    {
        // Hooked before any query, so an auth failure raised inside the token manager during
        // restore also signs out.
        tokens.SessionEnded = SessionEnded;
        await LoadFeatures();

        if (tokens.Current() is null)
        {
            Phase = SessionPhase.Guest;
            return;
        }

        try
        {
            var result = await graphQL.QueryResult<CurrentUserData>();
            User = result.Data.CurrentUser;
            // A cached answer counts as an offline restore even though the query succeeded.
            RestoredOffline = result.FromCache;
            Phase = SessionPhase.Member;
            await Notify(true);
        }
        catch (ApiException e) when (e.EndsSession)
        {
            await SessionEnded();
        }
        catch (GraphQLException gql) when (gql.IsAuthentication)
        {
            await SessionEnded();
        }
        catch (Exception e)
        {
            // A transient failure still shows the member shell; the flag is set only when the
            // error reads as offline.
            RestoredOffline = ErrorText.IsOffline(e);
            Phase = SessionPhase.Member;
            await Notify(true);
            // Not awaited, so Restore returns with a member phase and a null user while the retry
            // runs in the background.
            _ = RetryProfile();
        }
    }

    /// <summary>Backs off 5s to 60s until the profile loads or the session ends.</summary>
    private async Task RetryProfile()
    {
        // The generation is captured once; sign-in and sign-out bump it, so a loop started for an
        // earlier session stops at its next check instead of writing a stale user.
        var session = _generation;
        var delay = 5;
        while (IsMember && User is null && _generation == session)
        {
            await Task.Delay(TimeSpan.FromSeconds(delay));
            // Checked again after the delay because the session may have ended, been replaced or
            // loaded its profile while this loop slept.
            if (!IsMember || User is not null || _generation != session) return;
            try
            {
                var result = await graphQL.Query<CurrentUserData>();
                // Checked a third time after the query, since a sign-in during the await must not
                // be overwritten by this older session's profile.
                if (!IsMember || User is not null || _generation != session) return;
                User = result.CurrentUser;
                RestoredOffline = false;
            }
            catch (ApiException e) when (e.EndsSession)
            {
                await SessionEnded();
            }
            catch (GraphQLException gql) when (gql.IsAuthentication)
            {
                await SessionEnded();
            }
            catch (Exception)
            {
                // Doubles per failure and caps at 60, so waits run 5, 10, 20, 40, 60, 60 seconds.
                delay = Math.Min(delay * 2, 60);
            }
        }
    }

    /// <summary>
    /// Loads the advertised capability set. On failure the current flags stay.
    /// </summary>
    public async Task LoadFeatures()
    {
        try
        {
            var result = await graphQL.Query<AppFeaturesData>();
            var app = result.AppFeatures;
            Features = new FeatureFlags(app.Agm, app.Forum, app.VerifyHolding, app.Holdings, app.Realtime,
                app.QuestionCounts, app.NoteMatches, app.CompanyAnswers, app.AppAnalytics,
                app.RecordAnswers, app.MessageTopics);
        }
        catch (Exception)
        {
            // Keeps the last flags, e.g. on an offline start.
        }
    }

    public Task RequestCode(string email) => authApi.StartPasswordless(email);

    public async Task SignIn(string email, string code)
    {
        var response = await authApi.VerifyPasswordless(email, code);
        // Bumped only after the code verifies, so a failed sign-in leaves a running retry for the
        // current session alone.
        _generation++; // cancels any profile retry from a previous session
        tokens.Install(response);
        // Cleared after installing the new tokens and before querying, so the profile query cannot
        // be answered from the previous user's cache.
        graphQL.ClearCache(); // no holder's cached data survives a user change
        var result = await graphQL.Query<CurrentUserData>();
        User = result.CurrentUser;
        Phase = SessionPhase.Member;
        RestoredOffline = false;
        // Reloaded because the advertised features may differ once signed in.
        await LoadFeatures();
        await Notify(true);
    }

    public async Task RefreshUser()
    {
        // Guests have no profile to load.
        if (!IsMember) return;
        try
        {
            // Only offline errors are caught here; an auth or other failure propagates to the
            // caller.
            var result = await graphQL.Query<CurrentUserData>();
            User = result.CurrentUser;
            RestoredOffline = false;
        }
        catch (Exception e) when (ErrorText.IsOffline(e))
        {
            // Shown user stands until connectivity returns.
            RestoredOffline = true;
        }
    }

    /// <summary>
    /// Server logout revokes the refresh grant, then local state clears regardless.
    /// </summary>
    public async Task SignOut()
    {
        // Without a refresh token there is nothing to revoke on the server, so only local state
        // clears.
        var refreshToken = tokens.Current()?.RefreshToken;
        if (refreshToken is not null)
        {
            try
            {
                await graphQL.Mutate<LogoutData>(new { refreshToken });
            }
            catch (Exception)
            {
                // Local sign-out proceeds regardless.
            }
        }
        await FinishSignOut();
    }

    /// <summary>Local sign-out only, for reauth and 401 paths.</summary>
    public async Task FinishSignOut()
    {
        // Bumped first so a retry waking during the awaited notify sees the session as gone.
        _generation++; // cancels any profile retry
        tokens.Clear();
        graphQL.ClearCache();
        User = null;
        Phase = SessionPhase.Guest;
        await Notify(false);
    }

    private async Task SessionEnded()
    {
        // Guarded so repeated auth failures, or one during a guest restore, do not clear state and
        // notify twice.
        if (Phase != SessionPhase.Guest) await FinishSignOut();
    }

    /// <summary>
    /// With no subscriber the notify completes at once.
    /// </summary>
    private Task Notify(bool member) => MemberChanged?.Invoke(member) ?? Task.CompletedTask;
}

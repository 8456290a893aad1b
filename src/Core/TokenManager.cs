using uniffi.investor_core;

namespace Weldefen.Core;

/// <summary>
/// The one owner of the session's tokens. Every screen goes through
/// <see cref="ValidAccessToken"/>, so a request in flight never races another one into signing
/// the user out.
///
/// Tokens are read from the store the first time anyone asks, and kept in memory after that.
///
/// Every operation in here is fallible. The only call that can decide the session is gone is
/// <see cref="Refresh"/>, and only when the server itself refuses with a status the contract
/// assigns that meaning; anything else -- including an answer this build doesn't recognize -- is
/// reported and leaves the session standing.
/// </summary>
public sealed class TokenManager
{
    private readonly ICredentialStore _store;
    private readonly AuthApi _authApi;

    // A SemaphoreSlim rather than a lock: the refresh slot is guarded around awaits, which a
    // lock can't contain.
    private readonly SemaphoreSlim _gate = new(1, 1);
    private Credentials? _credentials;
    private bool _loaded;
    private Task<Credentials>? _refreshTask;

    public TokenManager(ICredentialStore store, AuthApi authApi)
    {
        _store = store;
        _authApi = authApi;
    }

    /// <summary>
    /// Called when a refresh finds the server refusing this session on its contract
    /// meaning. The owner signs the user out in response.
    /// </summary>
    public Func<Task>? SessionEnded { get; set; }

    /// <summary>The current session, or null. Reads the store the first time.</summary>
    public Credentials? Current()
    {
        // The store object is the lock for every read and write of _credentials and _loaded, so a
        // load can't overwrite tokens that Install or a refresh has just saved.
        lock (_store)
        {
            if (!_loaded)
            {
                _credentials = _store.Load();
                _loaded = true;
            }
            return _credentials;
        }
    }

    /// <summary>True when a session is stored.</summary>
    public bool HasSession => Current() is not null;

    /// <summary>
    /// An access token that is safe to put in an Authorization header, refreshing first when it
    /// is close to expiring. Null means there is no session at all.
    /// </summary>
    public async Task<string?> ValidAccessToken()
    {
        if (Current() is not { } current)
        {
            return null;
        }
        // The refreshed access token is returned without checking again whether it needs
        // refreshing. If Refresh throws, the exception reaches the caller and no token is
        // returned.
        return (current.NeedsRefresh() ? await Refresh() : current).AccessToken;
    }

    /// <summary>
    /// Installs the tokens a sign-in just received, saving them and marking them as loaded so
    /// the store isn't read afterwards.
    /// </summary>
    /// <exception cref="ApiException">The response didn't include a refresh token.</exception>
    public void Install(AuthApi.TokenResponse response)
    {
        if (response.RefreshToken is null)
        {
            throw new ApiException(
                500, null, "The server didn't send a refresh token.", null, null);
        }

        var credentials = new Credentials(
            response.AccessToken,
            response.RefreshToken,
            response.TokenType ?? "Bearer",
            DateTimeOffset.UtcNow.AddSeconds(response.ExpiresIn));

        lock (_store)
        {
            _store.Save(credentials);
            _credentials = credentials;
            _loaded = true;
        }
    }

    /// <summary>
    /// Swaps the refresh token for a fresh session. Concurrent callers share one request.
    /// </summary>
    /// <remarks>
    /// When the server comes back with a status the contract assigns meaning -- and only that --
    /// the session is gone: it is cleared and <see cref="SessionEnded"/> runs. Anything else
    /// leaves everything standing. On the server's contract meaning, see
    /// <see cref="ApiException.EndsSession"/>.
    /// </remarks>
    public async Task<Credentials> Refresh()
    {
        // Start or join inside the gate, so two callers that both see an empty slot can't each
        // start a refresh.
        await _gate.WaitAsync();
        Task<Credentials> task;
        try
        {
            // The first caller to find the slot empty starts the request. Everyone who arrives
            // while it is still there awaits the same task, so one rotated refresh token is never
            // spent twice.
            task = _refreshTask ??= RunRefresh();
        }
        finally
        {
            _gate.Release();
        }

        try
        {
            return await task;
        }
        finally
        {
            // Once the refresh has finished, the slot is emptied -- unless another refresh has
            // already taken its place.
            await _gate.WaitAsync();
            // Only the request that is still in the slot is emptied. A caller that started after
            // another refresh took the slot never empties the newer one, so a later caller joins
            // that refresh and doesn't start a duplicate.
            if (ReferenceEquals(_refreshTask, task) && task.IsCompleted)
            {
                _refreshTask = null;
            }
            _gate.Release();
        }
    }

    private async Task<Credentials> RunRefresh()
    {
        if (Current() is not { } current)
        {
            // With no session there is nothing to send. This exception never reaches the
            // EndsSession handler below, which only covers the network call, so SessionEnded
            // doesn't run.
            throw new ApiException(401, "NO_SESSION", "You're signed out.", null, null);
        }

        try
        {
            var response = await _authApi.Refresh(current.RefreshToken);
            var credentials = new Credentials(
                response.AccessToken,
                InvestorCoreMethods.RotatedRefreshToken(current.RefreshToken, response.RefreshToken),
                response.TokenType ?? current.TokenType,
                DateTimeOffset.UtcNow.AddSeconds(response.ExpiresIn));

            // _loaded isn't set here, because Current already set it above.
            lock (_store)
            {
                _store.Save(credentials);
                _credentials = credentials;
            }
            return credentials;
        }
        catch (ApiException ex) when (ex.EndsSession)
        {
            // Only a status the contract assigns that meaning clears the session. A transport
            // failure, a 5xx, or anything else leaves it standing.
            Clear();
            // Everything is cleared before the handler runs, so anything it reads already sees no
            // session. The original exception is then rethrown to every caller sharing this task.
            if (SessionEnded is { } ended)
            {
                await ended();
            }
            throw;
        }
    }

    /// <summary>
    /// Forgets the tokens, in memory and in the store. Called when a refresh ends the session.
    /// </summary>
    public void Clear()
    {
        lock (_store)
        {
            _credentials = null;
            // The loaded flag stays true after clearing, so Current returns null instead of
            // reading the emptied store again.
            _loaded = true;
            _store.Clear();
        }
    }
}

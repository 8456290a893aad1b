using System.Net.Http.Headers;
using uniffi.investor_core;
using Windows.System;

namespace Weldefen.Core;

/// <summary>
/// The update prompt: the newest version the server offers for this build, unless the user has
/// put it off with "not now".
///
/// What to offer is decided in one place, <see cref="UpdateOffer"/>, so everything that shows
/// the prompt agrees on it.
///
/// A failed check is silent and leaves the last offer standing.
/// </summary>
internal sealed class UpdateCheck
{
    /// <summary>The status document.</summary>
    public static readonly Uri StatusUrl = new("https://investors.example/status.json");

    private readonly HttpClient _http;
    private UpdateOffer? _latest;
    private CancellationTokenSource? _loop;

    public UpdateCheck(HttpClient http) => _http = http;

    /// <summary>The offer to act on, or null when there is none or it was put off.</summary>
    public UpdateOffer? Offer { get; private set; }

    /// <summary>Raised when <see cref="Offer"/> may have changed.</summary>
    public event Action? Changed;

    /// <summary>Checks now, and every six hours after.</summary>
    public void Start()
    {
        // A second Start does nothing, so only one loop runs at a time.
        if (_loop is not null)
        {
            return;
        }
        _loop = new CancellationTokenSource();
        var token = _loop.Token;

        _ = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                // A status the core rejects escapes Check; here it is as silent as a failed
                // request, so the loop still checks again later.
                try { await Check(token); }
                catch (PanicException) { }
                try
                {
                    // When the delay is cancelled the while condition ends the loop. The next
                    // Check happens only after a full six hours has passed.
                    await Task.Delay(TimeSpan.FromHours(6), token);
                }
                catch (OperationCanceledException)
                {
                    // stopping
                }
            }
        });
    }

    /// <summary>Reads the status now. True when the server answered.</summary>
    public async Task<bool> Check(CancellationToken ct = default)
    {
        string body;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, StatusUrl);
            // Without this a stale copy in a cache on the path decides whether anyone gets
            // told to update.
            request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // This 20-second cap is linked to the loop's token, so stopping the loop still cancels
            // a request that is in progress.
            limit.CancelAfter(TimeSpan.FromSeconds(20));
            using var response = await _http.SendAsync(request, limit.Token);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }
            body = await response.Content.ReadAsStringAsync(limit.Token);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return false;
        }

        // Anything that makes the core parse throw escapes Check, unlike the network failures
        // caught above. Only a successful parse replaces _latest and runs Publish, so the previous
        // offer remains otherwise.
        _latest = InvestorCoreMethods.UpdateOffer(body, "windows", AppConfig.AppVersion);
        Publish();
        return true;
    }

    /// <summary>Re-reads the status, forgetting "not now". True when the server answered.</summary>
    public Task<bool> CheckNow()
    {
        // A manual check is explicitly "try again" -- including after "Not now" -- so the
        // remembered dismissal mustn't be able to keep the prompt away from whoever is asking.
        var preferences = Preferences.Load();
        preferences.DismissedUpdateVersion = null;
        preferences.Save();
        return Check();
    }

    /// <summary>Remembers "not now" for this offer. A forced update can't be dismissed.</summary>
    public void Dismiss()
    {
        // Offer is already null when the current version was dismissed. A required offer can't be
        // dismissed, so the preference stays unchanged.
        if (Offer is null || Offer.Required)
        {
            return;
        }
        var preferences = Preferences.Load();
        preferences.DismissedUpdateVersion = Offer.Version;
        preferences.Save();
        Publish();
    }

    /// <summary>Opens the site page for the offered platform. Only ever the https one it names.</summary>
    public void Open()
    {
        // Anything other than an absolute https URI is ignored without any notice to the user.
        if (Offer is not null
            && Uri.TryCreate(Offer.Url, UriKind.Absolute, out var uri)
            && uri.Scheme == Uri.UriSchemeHttps)
        {
            _ = Launcher.LaunchUriAsync(uri);
        }
    }

    private void Publish()
    {
        // A forced update can't be "not now"ed away.
        Offer = _latest is { } latest
            && (latest.Required || latest.Version != Preferences.Load().DismissedUpdateVersion)
            ? latest
            : null;
        Changed?.Invoke();
    }
}

using System.Net;
using System.Text;
using Weldefen.Core;

namespace Weldefen.Tests;

/// <summary>
/// An HttpMessageHandler that answers every request with the given function and keeps each
/// request with its body, so a test can see what the app sent without any network.
/// </summary>
internal sealed class FakeHttp(Func<HttpRequestMessage, string?, HttpResponseMessage> answer) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string? Body)> Sent { get; } = [];

    public HttpClient Client() => new(this);

    /// <summary>The app's token manager over this handler, holding the given sign-in (none by default).</summary>
    public TokenManager Tokens(ICredentialStore? store = null) => new(store ?? new MemoryCredentialStore(), new AuthApi(Client()));

    /// <summary>The app's GraphQL client over this handler, signed in as the store says.</summary>
    public GraphQLClient GraphQL(ICredentialStore? store = null) => new(Client(), Tokens(store));

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        string? body = request.Content is null ? null : await request.Content.ReadAsStringAsync(ct);
        lock (Sent) Sent.Add((request, body));
        return answer(request, body);
    }

    public static HttpResponseMessage Json(string json, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    /// <summary>What a failed connection looks like to the app: no status at all.</summary>
    public static HttpResponseMessage Offline() => throw new HttpRequestException("No route to host.");
}

/// <summary>The machine's remembered sign-in, in memory (the real store is Windows-only DPAPI).</summary>
internal sealed class MemoryCredentialStore(Credentials? saved = null) : ICredentialStore
{
    public Credentials? Saved { get; private set; } = saved;

    /// <summary>A store holding a session whose access token expires after the given time (an hour by default).</summary>
    public static MemoryCredentialStore SignedIn(TimeSpan? expiresIn = null) =>
        new(new Credentials("ey.access-1", "refresh-1", "Bearer", DateTimeOffset.UtcNow + (expiresIn ?? TimeSpan.FromHours(1))));

    public Credentials Load() => Saved!;

    public void Save(Credentials credentials) => Saved = credentials;

    public void Clear() => Saved = null;
}

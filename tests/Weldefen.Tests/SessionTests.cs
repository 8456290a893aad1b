/*
 * Runs sign-in, sign-out and start-up against a fake server, then checks the call order, what is
 * sent, what is stored and each member change. Start wires AuthApi, TokenManager, GraphQLClient
 * and SessionStore the way the app does. The start-up test shares a disk cache: an online start
 * caches the profile that a later offline start reads back, so those steps must stay in order.
 */
using System.Net;
using System.Text.Json.Nodes;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

/// <summary>Sign-in, sign-out and the start of the app, through AuthApi, TokenManager, GraphQLClient and SessionStore.</summary>
[Collection(nameof(TestData))]
public class SessionTests
{
    /// <summary>
    /// The profile answer: user u1, who follows c1.
    /// </summary>
    const string User = """{"data":{"currentUser":{"id":"u1","favouriteCompanyIds":["c1"],"verifiedHoldings":[],"companyAlertPreferences":[]}}}""";

    /// <summary>The auth endpoints, then each GraphQL operation by name.</summary>
    static FakeHttp Server(string? logout = """{"data":{"logout":true}}""") => new((request, body) => request.RequestUri!.AbsolutePath switch
    {
        "/api/auth/passwordless/start" => new HttpResponseMessage(HttpStatusCode.OK),
        "/api/auth/passwordless/verify" => FakeHttp.Json("""{"accessToken":"ey.access-2","refreshToken":"refresh-2","expiresIn":3600,"tokenType":"Bearer"}"""),
        _ => (string?)JsonNode.Parse(body!)!["operationName"] switch
        {
            "CurrentUser" => FakeHttp.Json(User),
            "AppFeatures" => FakeHttp.Json(GraphQLClientTests.Features),
            _ => logout is null ? new HttpResponseMessage(HttpStatusCode.InternalServerError) : FakeHttp.Json(logout),
        },
    });

    /// <summary>
    /// One AuthApi serves both TokenManager and SessionStore, and GraphQLClient asks the same
    /// TokenManager for tokens. Each member change is recorded in order.
    /// </summary>
    static (SessionStore Session, List<bool> Changes) Start(FakeHttp http, MemoryCredentialStore store)
    {
        var auth = new AuthApi(http.Client());
        var tokens = new TokenManager(store, auth);
        var session = new SessionStore(tokens, new GraphQLClient(http.Client(), tokens), auth);
        var changes = new List<bool>();
        session.MemberChanged = member => { changes.Add(member); return Task.CompletedTask; };
        return (session, changes);
    }

    /// <summary>
    /// Names each request by its GraphQL operation, or by its path for auth endpoints, so call
    /// order can be compared.
    /// </summary>
    static string[] Calls(FakeHttp http) => http.Sent.Select(s => s.Request.RequestUri!.AbsolutePath == "/graphql"
        ? (string)JsonNode.Parse(s.Body!)!["operationName"]! : s.Request.RequestUri.AbsolutePath).ToArray();

    [Fact]
    public async Task Signing_in_with_a_code_makes_a_member_and_signing_out_forgets_the_tokens()
    {
        // With logout null, the logout operation fails with 500.
        var http = Server(logout: null);
        var store = new MemoryCredentialStore();
        var (session, changes) = Start(http, store);

        await session.RequestCode("ann@example.com");
        await session.SignIn("ann@example.com", "123456");
        // The verify request must come before CurrentUser and AppFeatures, which need the new
        // token.
        Assert.Equal(["/api/auth/passwordless/start", "/api/auth/passwordless/verify", "CurrentUser", "AppFeatures"], Calls(http));
        Assert.Equal("""{"email":"ann@example.com","code":"123456"}""", http.Sent[1].Body);
        // The first GraphQL call already carries the freshly verified access token.
        Assert.Equal("Bearer ey.access-2", http.Sent[2].Request.Headers.GetValues("authorization").Single());
        Assert.Equal(("ey.access-2", "refresh-2"), (store.Saved!.AccessToken, store.Saved.RefreshToken));
        Assert.Equal((SessionPhase.Member, "u1", true, true), (session.Phase, session.UserId, session.IsFollowing("c1"), session.Features.Realtime));

        // The server's logout fails here; the local sign-out goes ahead regardless.
        await session.SignOut();
        // Logout sends the refresh token held at that moment, even though the server then fails.
        Assert.Equal("refresh-2", (string?)JsonNode.Parse(http.Sent.Last().Body!)!["variables"]!["refreshToken"]);
        Assert.Null(store.Saved);
        Assert.Equal((SessionPhase.Guest, null), (session.Phase, session.User));
        // One change per transition: true on sign-in, false on sign-out.
        Assert.Equal([true, false], changes);
    }

    [Fact]
    public async Task A_bad_code_leaves_the_guest_signed_out()
    {
        // Every request returns 400 with a code. The ApiException carries the server's message and
        // code, nothing is saved, and no member change is raised.
        var http = new FakeHttp((_, _) => FakeHttp.Json("""{"message":"That code has expired.","code":"CODE_EXPIRED"}""", HttpStatusCode.BadRequest));
        var store = new MemoryCredentialStore();
        var (session, changes) = Start(http, store);
        var error = await Assert.ThrowsAsync<ApiException>(() => session.SignIn("ann@example.com", "000000"));
        Assert.Equal(("That code has expired.", "CODE_EXPIRED"), (error.Message, error.Code));
        Assert.Equal((false, null, 0), (session.IsMember, store.Saved, changes.Count));
    }

    [Fact]
    public async Task Starting_restores_the_member_and_offline_shows_the_last_profile()
    {
        var online = Server();
        var (guest, guestChanges) = Start(online, new MemoryCredentialStore());
        await guest.Restore();
        Assert.Equal((SessionPhase.Guest, 0), (guest.Phase, guestChanges.Count));
        // A guest start fetches only AppFeatures and never asks for a profile.
        Assert.Equal(["AppFeatures"], Calls(online));

        // The first start ever, offline: the member shell with no profile yet.
        var offline = new FakeHttp((_, _) => FakeHttp.Offline());
        // A stored sign-in with no cached profile and no network still gives the member phase,
        // with no user and RestoredOffline set.
        var (first, firstChanges) = Start(offline, MemoryCredentialStore.SignedIn());
        await first.Restore();
        Assert.Equal((SessionPhase.Member, null, true), (first.Phase, first.User, first.RestoredOffline));
        Assert.Equal([true], firstChanges);

        var (member, _) = Start(online, MemoryCredentialStore.SignedIn());
        await member.Restore();
        Assert.Equal((SessionPhase.Member, "u1", false), (member.Phase, member.UserId, member.RestoredOffline));
        // The cache write is not awaited, so this waits for it; the offline start below relies on
        // that cached profile to show u1.
        Assert.True(TestData.Cached("CurrentUser"));

        var (later, _) = Start(offline, MemoryCredentialStore.SignedIn());
        await later.Restore();
        Assert.Equal((SessionPhase.Member, "u1", true), (later.Phase, later.UserId, later.RestoredOffline));
    }

    [Fact]
    public async Task A_refused_refresh_at_start_signs_the_member_out()
    {
        // GraphQL answers UNAUTHENTICATED and the refresh endpoint returns 401. The session
        // therefore ends: credentials are cleared and a single false change is raised.
        var http = new FakeHttp((request, body) => request.RequestUri == AppConfig.GraphQLUrl
            ? FakeHttp.Json("""{"errors":[{"message":"Expired","extensions":{"code":"UNAUTHENTICATED"}}]}""")
            : FakeHttp.Json("""{"message":"Refresh token revoked"}""", HttpStatusCode.Unauthorized));
        var store = MemoryCredentialStore.SignedIn();
        var (session, changes) = Start(http, store);
        await session.Restore();
        Assert.Equal((SessionPhase.Guest, null), (session.Phase, store.Saved));
        Assert.Equal([false], changes);
    }
}

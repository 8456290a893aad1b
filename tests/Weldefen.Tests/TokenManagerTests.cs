/*
 * Checks that TokenManager refreshes a token near expiry before handing it out and stores any
 * rotated refresh token. A refused refresh ends the session, while a server failure throws but
 * keeps it.
 */
using System.Net;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

public class TokenManagerTests
{
    [Fact]
    public async Task A_token_near_expiry_is_refreshed_first_and_the_rotated_refresh_token_is_kept()
    {
        string answer = """{"accessToken":"ey.access-2","refreshToken":"refresh-2","expiresIn":3600,"tokenType":"Bearer"}""";
        var http = new FakeHttp((_, _) => FakeHttp.Json(answer));
        // Thirty seconds left is inside the one-minute refresh window, so the first call refreshes
        // before returning a token.
        var store = MemoryCredentialStore.SignedIn(TimeSpan.FromSeconds(30));
        var tokens = http.Tokens(store);

        Assert.Equal("ey.access-2", await tokens.ValidAccessToken());
        Assert.Equal(AppConfig.AuthUrl("refresh-token"), http.Sent.Single().Request.RequestUri);
        Assert.Equal("""{"refreshToken":"refresh-1"}""", http.Sent.Single().Body);
        Assert.Equal("refresh-2", store.Saved!.RefreshToken);
        // The refreshed token is now fresh, so the second call sends no request.
        Assert.Equal("ey.access-2", await tokens.ValidAccessToken());
        Assert.Single(http.Sent);

        // A refresh answer without a new refresh token keeps the one held.
        answer = """{"accessToken":"ey.access-3","expiresIn":3600,"tokenType":"Bearer"}""";
        // Refresh runs even with a fresh token; the answer has no refresh token, so refresh-2 is
        // kept.
        await tokens.Refresh();
        Assert.Equal(("ey.access-3", "refresh-2"), (store.Saved.AccessToken, store.Saved.RefreshToken));
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, """{"message":"Expired"}""", true)]
    [InlineData(HttpStatusCode.ServiceUnavailable, "", false)]
    public async Task A_refusal_ends_the_session_and_a_server_failure_leaves_it_standing(HttpStatusCode status, string body, bool ends)
    {
        // Zero time left forces a refresh on the first call.
        var store = MemoryCredentialStore.SignedIn(TimeSpan.Zero);
        var tokens = new FakeHttp((_, _) => FakeHttp.Json(body, status)).Tokens(store);
        int ended = 0;
        tokens.SessionEnded = () => { ended++; return Task.CompletedTask; };

        await Assert.ThrowsAsync<ApiException>(() => tokens.ValidAccessToken());
        // A 401 calls SessionEnded once and clears the store; a 503 throws but leaves the
        // credentials and session in place.
        Assert.Equal((ends ? 1 : 0, ends), (ended, store.Saved is null));
        Assert.Equal(!ends, tokens.HasSession);
    }
}

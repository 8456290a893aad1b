using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace Weldefen.Core;

/// <summary>
/// The bits of <c>/api/auth/*</c> a signed-out investor needs: request a code, swap it for
/// tokens, and refresh them.
/// </summary>
public sealed class AuthApi(HttpClient http)
{
    /// <summary>
    /// Asks the server to email a sign-in code to the address.
    /// </summary>
    public Task StartPasswordless(string email) =>
        Post<JsonElement>("passwordless/start", new { email });

    /// <summary>Exchange the code for tokens.</summary>
    public async Task<TokenResponse> VerifyPasswordless(string email, string code)
    {
        // Each call gets its own 15-second limit covering both the send and reading the body.
        var tokens = await Post<TokenResponse>("passwordless/verify", new { email, code });

        // A readable sign-in needs an access token beginning "ey" and a refresh token; anything
        // else is reported as a server error rather than stored.
        if (tokens.AccessToken?.StartsWith("ey") != true || tokens.RefreshToken is null)
        {
            throw new ApiException(500, null, "The server sent back a sign-in we couldn't read.");
        }

        return tokens;
    }

    /// <summary>Swap a refresh token for a new pair.</summary>
    public Task<TokenResponse> Refresh(string refreshToken) =>
        Post<TokenResponse>("refresh-token", new { refreshToken });

    /// <summary>
    /// Every auth call goes through here so it carries the app version header and the same timeout
    /// and error handling.
    /// </summary>
    private async Task<T> Post<T>(string path, object body)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, AppConfig.AuthUrl(path))
        {
            Content = JsonContent.Create(body),
        };
        request.Headers.Add("x-app-version", AppConfig.AppVersion);

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        using var response = await http.SendAsync(request, cts.Token);
        var text = await response.Content.ReadAsStringAsync(cts.Token);

        if (!response.IsSuccessStatusCode)
        {
            // A non-success status always throws, so callers only ever see parsed bodies from
            // successful answers.
            throw ApiException.From((int)response.StatusCode, text);
        }

        // An empty answer is accepted only where the caller doesn't read it.
        if (typeof(T) == typeof(JsonElement) && string.IsNullOrWhiteSpace(text))
        {
            return default!;
        }

        // A body that deserialises to null (for example the literal "null") is turned into an
        // error instead of being returned.
        return JsonSerializer.Deserialize<T>(text)
            ?? throw new ApiException(500, null, "The server sent an empty answer.");
    }

    /// <summary>
    /// The token pair the backend hands back on sign-in and refresh.
    /// </summary>
    public sealed record TokenResponse(
        [property: System.Text.Json.Serialization.JsonPropertyName("accessToken")] string AccessToken,
        [property: System.Text.Json.Serialization.JsonPropertyName("refreshToken")] string? RefreshToken,
        [property: System.Text.Json.Serialization.JsonPropertyName("expiresIn")] double ExpiresIn,
        [property: System.Text.Json.Serialization.JsonPropertyName("tokenType")] string TokenType);
}

using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Weldefen.Core;

/// <summary>
/// The one door to the server. Speaks GraphQL over HTTP; everything else in the app goes through
/// here. Three rules it enforces so the screens don't have to think about them: send the access
/// token when there is one (signed out is the normal state, not an error), refresh it once and
/// retry when it's been rejected, and when the network is unreachable serve the last answer that
/// came back from this exact request while signed in the same way.
/// </summary>
public sealed class GraphQLClient
{
    /// <summary>The server may write numbers as quoted strings.</summary>
    private static readonly JsonSerializerOptions ResponseJson = new()
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    private readonly HttpClient http;
    private readonly TokenManager tokens;
    private readonly string _cacheDir;

    public GraphQLClient(HttpClient http, TokenManager tokens)
    {
        this.http = http;
        this.tokens = tokens;
        _cacheDir = Directory.CreateDirectory(Path.Combine(AppConfig.DataDirectory, "cache")).FullName;
    }

    /// <summary>
    /// The cache key is taken before the request, so a refresh during the attempt doesn't change
    /// which file the answer is filed under or looked up in.
    /// </summary>
    private async Task<GraphQLResult> QueryResult(string operation, object? variables, CancellationToken ct)
    {
        string key = CacheKey(operation, variables);
        try
        {
            var data = await Attempt(operation, variables, ct);
            // Not awaited: a slow or failing disk write never delays or fails the answer, and IO
            // errors are swallowed inside.
            _ = WriteCache(key, data);
            return new GraphQLResult(data, FromCache: false, CachedAt: null);
        }
        catch (Exception e) when (e.IsOffline())
        {
            // Only offline failures reach here; a server refusal or a GraphQL error is rethrown as
            // it is, never answered from the cache.
            string path = Path.Combine(_cacheDir, key + ".json");
            JsonObject? cached = null;
            if (File.Exists(path))
            {
                try { cached = JsonNode.Parse(await File.ReadAllTextAsync(path, ct)) as JsonObject; }
                catch (JsonException) { }     // a file cut short by an interrupted write holds nothing
            }

            // A missing file or one that doesn't hold a JSON object leaves nothing to serve, so
            // the original offline error goes back to the caller.
            if (cached == null)
            {
                throw;
            }

            // The file's last write time is when that answer arrived, which lets the screen say
            // how old it is.
            return new GraphQLResult(cached, FromCache: true,
                                     CachedAt: new DateTimeOffset(File.GetLastWriteTimeUtc(path)));
        }
    }

    public async Task<T> Query<T>(object? variables = null, CancellationToken ct = default)
        where T : IOperationData
    {
        var result = await QueryResult<T>(variables, ct);
        return result.Data;
    }

    public async Task<GraphQLResult<T>> QueryResult<T>(object? variables = null, CancellationToken cancellationToken = default)
        where T : IOperationData
    {
        var result = await QueryResult(Operations.Name(typeof(T)), variables, cancellationToken);
        return new GraphQLResult<T>(Read<T>(result.Data), result.FromCache, result.CachedAt);
    }

    /// <summary>
    /// Mutations skip the cache both ways: they are never stored and never served offline.
    /// </summary>
    public async Task<T> Mutate<T>(object? variables = null, CancellationToken ct = default)
        where T : IOperationData
    {
        var data = await Attempt(Operations.Name(typeof(T)), variables, ct);
        return Read<T>(data);
    }

    private static T Read<T>(JsonObject data) where T : IOperationData
    {
        // Null only when the data object reads as JSON null; a missing field doesn't cause it.
        T? parsed = data.Deserialize<T>(ResponseJson);
        if (parsed == null)
        {
            throw new GraphQLException(["The server sent an empty answer."], null);
        }

        return parsed;
    }

    /// <summary>Drops every cached answer.</summary>
    public void ClearCache()
    {
        foreach (var file in Directory.EnumerateFiles(_cacheDir, "*.json"))
        {
            File.Delete(file);
        }
    }

    // Network failures are not retried here: the caller decides whether to try again.
    private async Task<JsonObject> Attempt(string operation, object? variables, CancellationToken ct)
    {
        var (data, error) = await Send(operation, variables, ct);
        if (error is null)
        {
            return data!;
        }

        // Refreshing is worth trying only for an authentication error while a token is held;
        // signed out, the rejection is final.
        if (!error.IsAuthentication || tokens.Current() is null)
        {
            throw error;
        }

        // One refresh and one retry only, so a token the server keeps rejecting can't loop.
        await tokens.Refresh();
        (data, error) = await Send(operation, variables, ct);
        if (error is not null)
        {
            throw error;
        }

        return data!;
    }

    private async Task<(JsonObject? Data, GraphQLException? Error)> Send(string operation, object? variables, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, AppConfig.GraphQLUrl)
        {
            Content = JsonContent.Create(new
            {
                operationName = operation,
                query = Operations.Document(operation),
                variables = variables ?? new { },
            }),
        };

        // The server is told which build is asking.
        request.Headers.Add("x-app-version", AppConfig.AppVersion);

        // No token yet is normal (signed out). The server has to accept that as "no caller".
        string? token = await tokens.ValidAccessToken();
        if (token is not null)
        {
            request.Headers.Add("authorization", "Bearer " + token);
        }

        // The 30 second limit covers both sending and reading the body; the caller's own token
        // still cancels it early.
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(TimeSpan.FromSeconds(30));

        HttpResponseMessage response;
        string body;
        try
        {
            response = await http.SendAsync(request, limit.Token);
            body = await response.Content.ReadAsStringAsync(limit.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new TaskCanceledException("The request timed out.", new TimeoutException());
        }

        // Declared outside the try so the read can use it; disposed here once the body is in hand.
        using (response)
        {
            JsonObject? envelope = null;
            try
            {
                envelope = JsonNode.Parse(body) as JsonObject;
            }
            catch (JsonException)
            {
            }

            // A load balancer or CDN answering with plain text or HTML is as unreadable as no
            // answer at all, and saying so reads better than a stack trace.
            if (envelope is null)
            {
                // A bare 401 with no JSON body is turned into the same authentication error the
                // GraphQL layer would give, so Attempt can refresh and retry.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return (null, new GraphQLException(["Your session has ended."], "UNAUTHENTICATED"));
                }

                throw new HttpRequestException($"The server answered {(int)response.StatusCode}.",
                                               null, response.StatusCode);
            }

            var data = envelope["data"] as JsonObject;
            var errors = envelope["errors"] as JsonArray;
            if (errors is { Count: > 0 })
            {
                var codes = errors.Select(e => e?["extensions"]?["code"]?.GetValue<string>()).ToList();

                // Partial data that comes with errors is still served, unless one of the errors
                // says the caller isn't signed in; that one goes back so the token can be refreshed.
                if (data is not null && !codes.Contains("UNAUTHENTICATED"))
                {
                    return (data, null);
                }

                var messages = errors.Select(e => e?["message"]?.GetValue<string>() ?? "").Where(m => m.Length > 0).ToList();
                // One code is kept: the not-signed-in one wherever it stands, so IsAuthentication
                // sees it among several errors; else the first error's.
                return (null, new GraphQLException(messages, codes.Find(c => c == "UNAUTHENTICATED") ?? codes.FirstOrDefault()));
            }

            if (data is null)
            {
                return (null, new GraphQLException(["The server sent an empty answer."], null));
            }

            return (data, null);
        }
    }

    // Whether the caller is signed in is part of the key: an answer given to a signed-in person
    // can't be served to a signed-out one.
    private string CacheKey(string operation, object? variables)
    {
        string raw = operation
                   + JsonSerializer.Serialize(variables ?? new { })
                   + (tokens.Current() is null ? "g" : "m");
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        // Sixteen hex characters keep the file name short; the operation name in front keeps files
        // readable by name.
        return operation + "-" + Convert.ToHexString(hash)[..16];
    }

    private async Task WriteCache(string key, JsonObject data)
    {
        try
        {
            await File.WriteAllTextAsync(Path.Combine(_cacheDir, key + ".json"), data.ToJsonString());
        }
        catch (IOException)
        {
        }
    }
}

using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core;

/// <summary>The Ask client. This class exists because Ask streams rather than answering in one piece: the answer
/// comes back as server-sent events and is handed over while it is still arriving.</summary>
public sealed class AskStream
{
    private readonly HttpClient _http;

    private readonly TokenManager _tokens;

    public AskStream(HttpClient http, TokenManager tokens)
    {
        _http = http;
        _tokens = tokens;
    }

    /// <summary>Asks the API and streams back what comes.</summary>
    public async IAsyncEnumerable<AskEvent> Stream(Request body, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // Without an access token no request is sent. The failure is yielded as an event rather
        // than thrown, so callers handle it like any other frame.
        string? access = await _tokens.ValidAccessToken();
        if (access is null)
        {
            yield return new AskEvent.Failure("Sign in to ask Weldefen.", false);

            yield break;
        }

        // WhenWritingNull leaves the sourceDocument key out entirely when a question is not tied
        // to a document.
        using var request = new HttpRequestMessage(HttpMethod.Post, AppConfig.Api("ask-ai/stream"))
        {
            Content = JsonContent.Create(body, null, new JsonSerializerOptions
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            }),
        };
        request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/event-stream"));
        request.Headers.Add("authorization", "Bearer " + access);
        request.Headers.Add("x-app-version", AppConfig.AppVersion);

        // The whole answer gets two minutes.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The timeout is linked to the caller's token, so either one cancels. It covers the
        // headers, the body stream and every line read, not just the connect.
        timeout.CancelAfter(TimeSpan.FromSeconds(120));
        using HttpResponseMessage response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
        // A non-success status becomes a single Failure event, and the error body is never read.
        if (!response.IsSuccessStatusCode)
        {
            yield return new AskEvent.Failure("Couldn't answer just now.", false);

            yield break;
        }

        using var stream = new StreamReader(await response.Content.ReadAsStreamAsync(timeout.Token));
        var block = new List<string>();
        while (await stream.ReadLineAsync(timeout.Token) is { } line)
        {
            // SSE frames are blank-line terminated; data lines carry the payload, possibly split.
            if (line.StartsWith("data: "))
            {
                // The six characters of "data: " are stripped, so "data: {...}" buffers "{...}".
                // Lines that start "event:", "id:" or ":", and "data:" with no space, are ignored.
                block.Add(line[6..]);

                continue;
            }

            // A blank line with nothing buffered is skipped, so repeated blank lines never produce
            // empty frames.
            if (line.Length == 0 && block.Count > 0)
            {
                // Split data lines are rejoined with "\n" before parsing, so a payload sent over
                // several lines parses as one.
                AskEvent? frame = Parse(string.Join("\n", block));
                if (frame is not null)
                {
                    yield return frame;
                }

                // The buffer is cleared even when Parse returns null, so a dropped frame never
                // leaks into the next one.
                block.Clear();
            }
        }

        // Anything still buffered when the server closes the connection is one last frame.
        if (block.Count > 0)
        {
            AskEvent? frame = Parse(string.Join("\n", block));
            if (frame is not null)
            {
                yield return frame;
            }
        }
    }

    /// <summary>Reads one complete Ask event frame.</summary>
    public static AskEvent? ParseFrame(string frame) => Map(uniffi.investor_core.InvestorCoreMethods.ParseAskFrame(frame));

    /// <summary>The payload of one event frame.</summary>
    public static AskEvent? Parse(string data) => Map(uniffi.investor_core.InvestorCoreMethods.ParseAskData(data));

    /// <summary>
    /// A null from the core means the frame carries nothing the app shows, so Stream yields nothing
    /// for it.
    /// </summary>
    private static AskEvent? Map(uniffi.investor_core.AskEvent? e) => e switch
    {
        null => null,
        uniffi.investor_core.AskEvent.TextDelta d => new AskEvent.TextDelta(d.Text),
        uniffi.investor_core.AskEvent.Sources s => new AskEvent.Sources(s.SourcesValue.Select(x => new AskSource(x.Title, x.SourceUrl, x.InternalDocId)).ToList()),
        uniffi.investor_core.AskEvent.LowConfidence l => new AskEvent.LowConfidence(l.Reason),
        uniffi.investor_core.AskEvent.Conversation c => new AskEvent.Conversation(c.Id),
        uniffi.investor_core.AskEvent.Finish => new AskEvent.Finish(),
        uniffi.investor_core.AskEvent.Failure f => new AskEvent.Failure(f.Message ?? "Couldn't answer just now.", false),
        uniffi.investor_core.AskEvent.Unreadable => new AskEvent.Failure("Weldefen sent an answer we couldn't read.", true),

        // A switch with no default throws SwitchExpressionException for any frame the core ever learns.
        _ => throw new InvalidOperationException($"The shared core sent an Ask event this app doesn't know: {e}"),
    };

    /// <summary>The source document a resumed conversation is anchored to, matching the API's <c>sourceDocument</c> body block.</summary>
    public sealed record SourceDocument(
        [property: JsonPropertyName("documentId")] string DocumentId,
        [property: JsonPropertyName("title")] string Title,
        [property: JsonPropertyName("sourceUrl")] string SourceUrl);

    /// <summary>What the app sends to the API.</summary>
    public sealed record Request(
        [property: JsonPropertyName("conversationId")] string ConversationId,
        [property: JsonPropertyName("companyId")] string CompanyId,
        [property: JsonPropertyName("question")] string Question,
        [property: JsonPropertyName("sourceDocument")] SourceDocument? SourceDocument);
}

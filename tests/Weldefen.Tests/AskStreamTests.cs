/*
 * Feeds canned server-sent-event text through a fake HTTP handler into AskStream. It checks the
 * events yielded, the request sent, and how refusals, unreadable lines and missing sign-in come
 * out as Failure events.
 */
using System.Net;
using System.Text;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

public class AskStreamTests
{
    /// <summary>
    /// Every request gets the same status and body. The store defaults to a signed-in session, so a
    /// bearer token is present.
    /// </summary>
    static async Task<(List<AskEvent> Events, FakeHttp Http)> Ask(string sse, HttpStatusCode status = HttpStatusCode.OK, MemoryCredentialStore? store = null)
    {
        var http = new FakeHttp((_, _) => new HttpResponseMessage(status)
        {
            Content = new StreamContent(new MemoryStream(Encoding.UTF8.GetBytes(sse))) { Headers = { { "Content-Type", "text/event-stream" } } },
        });
        var ask = new AskStream(http.Client(), http.Tokens(store ?? MemoryCredentialStore.SignedIn()));
        var events = new List<AskEvent>();
        await foreach (var e in ask.Stream(new AskStream.Request(null!, "c1", "Why did it fall?", null))) events.Add(e);
        return (events, http);
    }

    [Fact]
    public async Task An_answer_streams_as_events_until_its_finish()
    {
        // The stream mixes an event-name line, a keep-alive comment, extra blank lines, one JSON
        // object split over two data lines and an unparseable data line, so each parsing rule is
        // hit once.
        var (events, http) = await Ask(
            "event: message\ndata: {\"type\":\"conversation\",\"id\":\"conv-1\"}\n\n: keep-alive\n\n\n" +
            "data: {\"type\":\"text-delta\",\ndata: \"text\":\"Costs rose [1]\"}\n\n" +
            "data: {\"type\":\"sources\",\"sources\":[{\"title\":\"Half-year report\",\"sourceUrl\":null,\"internalDocId\":\"d1\"}]}\n\n" +
            "data: not json\n\ndata: {\"type\":\"finish\"}\n\n");

        Assert.Equal<AskEvent>([new AskEvent.Conversation("conv-1"), new AskEvent.TextDelta("Costs rose [1]")], events[..2]);
        Assert.Equal(new AskSource("Half-year report", null!, "d1"), ((AskEvent.Sources)events[2]).List.Single());
        // The unreadable line becomes a Failure flagged true, and the stream carries on to Finish
        // rather than stopping.
        Assert.Equal<AskEvent>([new AskEvent.Failure("Weldefen sent an answer we couldn't read.", true), new AskEvent.Finish()], events[3..]);

        var (request, body) = http.Sent.Single();
        Assert.Equal((AppConfig.Api("ask-ai/stream"), "Bearer ey.access-1", "text/event-stream"),
            (request.RequestUri, request.Headers.GetValues("authorization").Single(), request.Headers.Accept.Single().MediaType));
        // The two null request fields are absent from the JSON body.
        Assert.Equal("""{"companyId":"c1","question":"Why did it fall?"}""", body);
    }

    [Fact]
    public async Task A_stream_cut_off_before_its_finish_ends_without_one()
    {
        // The last event has no blank line after it yet is still yielded, and no Finish is
        // invented.
        var (events, _) = await Ask("data: {\"type\":\"text-delta\",\"text\":\"Revenue was\"}\n\ndata: {\"type\":\"text-delta\",\"text\":\" up\"}");
        Assert.Equal<AskEvent>([new AskEvent.TextDelta("Revenue was"), new AskEvent.TextDelta(" up")], events);
    }

    [Fact]
    public async Task A_refusal_or_no_session_is_one_failure()
    {
        var (refused, _) = await Ask("{\"error\":\"busy\"}", HttpStatusCode.ServiceUnavailable);
        Assert.Equal<AskEvent>([new AskEvent.Failure("Couldn't answer just now.")], refused);

        // With no saved credentials the failure comes before any request is made.
        var (guest, http) = await Ask("", store: new MemoryCredentialStore());
        Assert.Equal<AskEvent>([new AskEvent.Failure("Sign in to ask Weldefen.")], guest);
        Assert.Empty(http.Sent);
    }
}

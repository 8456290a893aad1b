/*
 * Tests GlanceModel and its summary text built from followed companies, their prices and reporting
 * dates. It covers how the chosen pieces round-trip through a preference string and how each piece
 * turns into text. It also covers how Refresh fills, keeps or clears its data through a fake
 * GraphQL endpoint and an injected quote loader.
 */
using System.Net;
using Weldefen.Core;
using Weldefen.Core.Api;
using Xunit;

namespace Weldefen.Tests;

[Collection(nameof(TestData))]
public class GlanceTests
{
    [Fact]
    public void Pieces_come_back_from_preferences_in_order()
    {
        // Ids and titles are optional, and only the Company piece carries them here.
        List<GlancePiece> pieces = [new(GlancePiece.Kinds.TopMover), new(GlancePiece.Kinds.Company, "c-bhp", "BHP"), new(GlancePiece.Kinds.NextDate)];

        var back = GlancePiece.Decode(GlancePiece.Encode(pieces));

        Assert.Equal(pieces.Select(p => (p.Kind, p.Id, p.Title)), back.Select(p => (p.Kind, p.Id, p.Title)));
        // Null or unreadable stored text decodes to an empty list instead of throwing.
        Assert.Empty(GlancePiece.Decode(null));
        Assert.Empty(GlancePiece.Decode("not a list"));
    }

    [Fact]
    public void Label_says_each_piece_in_the_chosen_order()
    {
        var now = new DateTime(2026, 5, 11, 10, 0, 0);
        var glance = new GlanceModel
        {
            Companies = [new() { Id = "c-bhp", Name = "BHP Group", TickerCode = "BHP" }, new() { Id = "c-cba", Name = "Commonwealth Bank", TickerCode = "CBA" }],
            Prices = new()
            {
                ["c-bhp"] = new() { Value = "A$45.10", DeltaPercent = 1.2 },
                ["c-cba"] = new() { Value = "A$120.00", DeltaPercent = -3.4 },
            },
            Dates = [new() { ItemKey = "k1", CompanyId = "c-bhp", Name = "BHP Group", EventType = "agm", Date = "2026-05-14", SourceId = "f1" }],
        };
        // Builds a label from a single piece, so each case shows that piece's text alone.
        string? Say(GlancePiece.Kinds kind, int badge = 0, string? id = null, string? title = null) => glance.Label([new(kind, id, title)], badge, now);

        // The next date uses the ticker of the company it belongs to, the AGM abbreviation and
        // Formatters.ShortDate, so this expectation follows that formatter.
        Assert.Equal($"BHP AGM {Formatters.ShortDate(new DateTimeOffset(2026, 5, 14, 0, 0, 0, TimeSpan.Zero), now)}", Say(GlancePiece.Kinds.NextDate));
        // With a badge of zero the replies piece has nothing to say, and a label with nothing in
        // it is null.
        Assert.Null(Say(GlancePiece.Kinds.UnreadReplies));
        Assert.Equal("1 unread reply", Say(GlancePiece.Kinds.UnreadReplies, 1));
        Assert.Equal("3 unread replies", Say(GlancePiece.Kinds.UnreadReplies, 3));
        // The top mover is the −3.4% fall rather than the +1.2% rise, so a drop can win. The minus
        // sign is U+2212.
        Assert.Equal("CBA \u22123.40%", Say(GlancePiece.Kinds.TopMover));
        Assert.Equal("BHP A$45.10 +1.20%", Say(GlancePiece.Kinds.Company, id: "c-bhp", title: "BHP"));
        // A company piece whose id is not among the loaded companies drops out.
        Assert.Null(Say(GlancePiece.Kinds.Company, id: "c-gone", title: "GONE"));
        // Pieces with nothing to say drop out (none left, as with no replies above, is a null label).
        Assert.Equal("CBA \u22123.40% · BHP A$45.10 +1.20%",
            glance.Label([new(GlancePiece.Kinds.UnreadReplies), new(GlancePiece.Kinds.TopMover), new(GlancePiece.Kinds.Company, "c-bhp", "BHP")], 0, now));
    }

    [Fact]
    public async Task Refresh_loads_what_is_followed_keeps_the_last_glance_on_failure_and_empties_signed_out()
    {
        var status = HttpStatusCode.OK;
        // Every non-OK status gets an empty body. Otherwise the fake answers according to the
        // operation name found in the request body.
        var http = new FakeHttp((_, body) => status != HttpStatusCode.OK ? new HttpResponseMessage(status)
            : FakeHttp.Json(body!.Contains("FollowedCompaniesReporting")
                ? """{"data":{"followedCompaniesReporting":[{"companyId":"c-bhp","name":"BHP Group","eventType":"agm","date":"2026-05-14","itemKey":"k1"}]}}"""
                : """{"data":{"favouritedCompanies":[{"id":"c-bhp","name":"BHP Group","tickerCode":"BHP"}],"unresolvedFollowCount":0}}"""));
        var graphQL = http.GraphQL();
        var glance = new GlanceModel();
        var changes = 0;
        glance.Changed += () => changes++;
        List<string> priced = [];
        // Stands in for the quote loader and records which company ids it was asked to price.
        Task<Dictionary<string, FlowCompanyQuote.CompanyPrice>> Quotes(GraphQLClient _, IEnumerable<string> ids)
        {
            priced.AddRange(ids);
            return Task.FromResult(new Dictionary<string, FlowCompanyQuote.CompanyPrice> { ["c-bhp"] = new() { Value = "A$45.10" } });
        }

        await glance.Refresh(graphQL, true, Quotes, default);
        // Only the followed company is priced.
        Assert.Equal(["c-bhp"], priced);
        Assert.Equal(("BHP", "A$45.10", "k1"), (glance.Companies.Single().TickerCode, glance.Prices["c-bhp"].Value, glance.Dates.Single().ItemKey));

        // The tray's loop awaits Refresh, so a failure must neither throw nor wipe what is shown.
        status = HttpStatusCode.BadGateway;
        await glance.Refresh(graphQL, true, Quotes, default);
        // Changed fired once, for the successful refresh. The failed refresh raised nothing and
        // kept the single company.
        Assert.Equal((1, 1), (glance.Companies.Count, changes));

        // Signing out clears companies, prices and dates, and counts as a change.
        await glance.Refresh(graphQL, false, Quotes, default);
        Assert.Equal((0, 0, 0, 2), (glance.Companies.Count, glance.Prices.Count, glance.Dates.Count, changes));
    }
}

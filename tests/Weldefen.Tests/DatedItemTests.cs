/*
 * Exercises DatedItems against a fake GraphQL endpoint. Load asks for a 90-day window, ComingUp
 * filters and orders the loaded rows against a given now, and SetDone sends the state mutation.
 * Label maps event types and milestones to one shared wording.
 */
using System.Text.Json.Nodes;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

/// <summary>
/// Belonging to the TestData collection makes xUnit run these tests one at a time with the other
/// classes in it.
/// </summary>
[Collection(nameof(TestData))]
public class DatedItemTests
{
    /// <summary>
    /// Builds one reporting row as JSON, with done and source varying so each of ComingUp's filters
    /// can be hit.
    /// </summary>
    static string Row(string key, string date, bool done = false, bool source = true) =>
        $$"""{"companyId":"c1","name":"Acme","logoUri":null,"eventType":"agm","date":"{{date}}","deepLink":null,"itemKey":"{{key}}","milestone":"meeting","done":{{(done ? "true" : "false")}},"source":{{(source ? """{"id":"f1","title":"Notice","url":"https://x","publishedAt":"2025-05-01"}""" : "null")}}}""";

    [Fact]
    public async Task Reporting_dates_load_for_ninety_days_and_coming_up_keeps_the_next_fortnight_not_done()
    {
        var now = DateTimeOffset.UtcNow;
        string Day(int days) => now.AddDays(days).ToString("yyyy-MM-dd");
        // Dates are offsets from the real current time, so the window stays relative to whenever
        // the test runs.
        var rows = string.Join(",", Row("soon", Day(3)), Row("later", Day(20)), Row("done", Day(1), done: true),
                                    Row("unsourced", Day(2), source: false), Row("past", Day(-3)), Row("first", Day(1)));
        var http = new FakeHttp((_, _) => FakeHttp.Json("""{"data":{"followedCompaniesReporting":[""" + rows + "]}}"));
        var graphQL = http.GraphQL();

        var items = await DatedItems.Load(graphQL, default);
        Assert.Equal(90, (int?)JsonNode.Parse(http.Sent[0].Body!)!["variables"]!["days"]);
        Assert.Equal(("Annual general meeting", "f1", "Notice"), (items[0].Label, items[0].SourceId, items[0].SourceTitle));
        // Only first (1 day out) and soon (3 days) remain. later is beyond the fortnight, done is
        // marked done, unsourced has no source and past is behind now. first comes before soon
        // although it was listed last, so the result is in date order.
        Assert.Equal(["first", "soon"], DatedItems.ComingUp(items, now).Select(i => i.ItemKey));

        await DatedItems.SetDone(graphQL, "soon", true);
        var input = JsonNode.Parse(http.Sent[1].Body!)!["variables"]!["input"]!;
        Assert.Equal(("SetCalendarItemState", "soon", true), ((string?)JsonNode.Parse(http.Sent[1].Body!)!["operationName"], (string?)input["itemKey"], (bool?)input["done"]));
    }

    [Theory]
    [InlineData("share-purchase-plan", "offer-open", "Share purchase plan opens")]
    [InlineData("rights", "offer-close", "Entitlement offer closes")]
    [InlineData(" EGM ", "meeting", "General meeting")]
    [InlineData("half-year", "", "Half-year results")]
    [InlineData("capital_return-notice", "", "Capital Return Notice")]
    [InlineData("", "", "Event")]
    public void A_dated_line_reads_the_same_everywhere(string eventType, string milestone, string label) =>
        Assert.Equal(label, DatedItems.Label(eventType, milestone));
}

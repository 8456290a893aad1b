/*
 * Tests the app's core rules by giving each a fixed input and comparing its result, often as a
 * flat string. The rules cover token refresh timing, which errors end a session, Ask stream frames
 * and events, answer-line markup, filing categories, update offers and share links. Record results
 * compare through their generated ToString text, so an expected string such as "TextDelta { Text =
 * Café ✓ }" is the record's own printed form.
 */
using Weldefen.Core;
using uniffi.investor_core;
using Xunit;

namespace Weldefen.Tests;

/// <summary>
/// The ten rules of the native core, each called the way the app calls it: through its Core
/// caller where there is one, else the uniffi bindings, into the library the build puts beside
/// the tests.
/// </summary>
[Collection(nameof(TestData))]
public class NativeCoreTests
{
    /// <summary>
    /// A fixed Unix time in milliseconds; the cases only give offsets from it, so the result
    /// depends on the distance to expiry.
    /// </summary>
    const long Expiry = 1_800_000_000_000;

    /// <summary>
    /// Exactly 60,000 ms before expiry already needs a refresh and one millisecond earlier does
    /// not, so the boundary is inclusive.
    /// </summary>
    [Theory]
    [InlineData(-60_001, false)]
    [InlineData(-60_000, true)]
    public void Access_token_is_refreshed_from_a_minute_before_it_expires(long nowFromExpiry, bool expected) =>
        Assert.Equal(expected, new Credentials("access", "refresh", "Bearer", DateTimeOffset.FromUnixTimeMilliseconds(Expiry))
            .NeedsRefresh(DateTimeOffset.FromUnixTimeMilliseconds(Expiry + nowFromExpiry)));

    /// <summary>
    /// Both parts must match: invalid_grant ends the session only on a 400, and another code on a
    /// 400 does not.
    /// </summary>
    [Theory]
    [InlineData(400, "invalid_grant", true)]
    [InlineData(400, "VALIDATION_FAILED", false)]
    [InlineData(503, "invalid_grant", false)]
    public void Only_a_refused_refresh_token_ends_the_session(int status, string? code, bool expected) =>
        Assert.Equal(expected, new ApiException(status, code, "Refused.").EndsSession);

    /// <summary>A rotated token, or none, is TokenManagerTests' case; a blank one counts as none.</summary>
    [Fact]
    public void Refresh_keeps_the_stored_token_when_the_rotated_one_is_blank() =>
        Assert.Equal("stored", InvestorCoreMethods.RotatedRefreshToken("stored", " "));

    /// <summary>
    /// A missing reason becomes empty and a null failure message gets default text. Blank data and
    /// an unknown type give no event, while a missing type or a wrongly typed field gives an
    /// unreadable failure.
    /// </summary>
    [Theory]
    [InlineData("""{"type":"text-delta","text":"Caf\u00e9 ✓"}""", "TextDelta { Text = Café ✓ }")]
    [InlineData("""{"type":"low-confidence","reason":"thin"}""", "LowConfidence { Reason = thin }")]
    [InlineData("""{"type":"low-confidence"}""", "LowConfidence { Reason =  }")]
    [InlineData("""{"type":"failure","message":null}""", "Failure { Message = Couldn't answer just now., Unreadable = False }")]
    [InlineData("   ", "nothing")]
    [InlineData("""{"type":"ping"}""", "nothing")]
    [InlineData("""{"text":"no type"}""", "Failure { Message = Weldefen sent an answer we couldn't read., Unreadable = True }")]
    [InlineData("""{"type":"text-delta","text":7}""", "Failure { Message = Weldefen sent an answer we couldn't read., Unreadable = True }")]
    public void Ask_data_becomes_its_event(string data, string expected) =>
        Assert.Equal(expected, AskStream.Parse(data)?.ToString() ?? "nothing");

    [Fact]
    public void Ask_sources_keep_their_order_and_missing_fields()
    {
        // The second source has no title, URL or document id; it keeps its place and gets an empty
        // title and two nulls.
        var sources = Assert.IsType<Core.AskEvent.Sources>(AskStream.Parse(
            """{"type":"sources","sources":[{"title":"Annual report","sourceUrl":"https://x.example/a.pdf","internalDocId":"d1"},{"sourceUrl":null}]}"""));

        Assert.Equal(new[] { new Core.AskSource("Annual report", "https://x.example/a.pdf", "d1"), new Core.AskSource("", null, null) }, sources.List);
    }

    /// <summary>
    /// Event, id and comment lines are skipped, and the expected result shows the data:ignored line
    /// adds nothing. The other data lines join into one JSON object. A frame with no data lines
    /// gives no event.
    /// </summary>
    [Theory]
    [InlineData("event: message\nid: 4\ndata: {\"type\":\"conversation\",\n: comment\ndata:ignored\ndata: \"id\":\"c-9\"}\n", "Conversation { Id = c-9 }")]
    [InlineData("event: ping\n: keep-alive\n", "nothing")]
    public void Ask_frame_is_read_from_its_data_lines(string frame, string expected) =>
        Assert.Equal(expected, AskStream.ParseFrame(frame)?.ToString() ?? "nothing");

    /// <summary>
    /// Adjacent [1][2] merge into one citation, [3, 12] allows a space, [market: BHP] names a
    /// subject, and a bare [market] has an empty one. [see note] and the unclosed [1 stay prose.
    /// </summary>
    [Theory]
    [InlineData("Revenue rose 4% [1][2] on **strong** sales [3, 12] [market: BHP] and [market]",
        "Revenue rose 4% |cite 1,2| on **strong** sales |cite 3,12| |market BHP| and |market ")]
    [InlineData("[see note] and [1 stay prose", "[see note] and [1 stay prose")]
    [InlineData("", "")]
    public void Answer_line_splits_into_prose_citations_and_market_data(string line, string expected)
    {
        // Each part becomes a marker so joining with | shows the boundaries; an unexpected part
        // type throws and fails the case.
        var parts = InvestorCoreMethods.AnswerParts(line).Select(part => part switch
        {
            AnswerPart.Text t => t.TextValue,
            AnswerPart.Cite c => "cite " + string.Join(",", c.Refs),
            AnswerPart.Market m => "market " + m.Subject,
            _ => throw new InvalidOperationException(),
        });

        Assert.Equal(expected, string.Join("|", parts));
    }

    /// <summary>
    /// Codes split on commas with optional spaces. 02002 and 02003 yield one shared label, and
    /// input with no known code gives null.
    /// </summary>
    [Theory]
    [InlineData("02002, 02003,06001", "Security holder details, Rights & options")]
    [InlineData("99001,abc", null)]
    [InlineData(null, null)]
    public void Category_label_names_each_code_group(string? raw, string? expected) =>
        Assert.Equal(expected, FilingCategory.Label(raw!));

    /// <summary>
    /// Category 03002 alone makes a report, and 14001 counts with the Quarterly Report type. A
    /// title mentioning a quarterly report with no type or category does not.
    /// </summary>
    [Theory]
    [InlineData("Half year accounts", null, "03002", true)]
    [InlineData("Investor briefing", "Quarterly Report", "14001", true)]
    [InlineData("Dividend details", null, "10001", false)]
    [InlineData("Change of Director's Interest Notice", null, "02007", false)]
    [InlineData("Appendix 3B quarterly report", null, null, false)]
    public void Report_filing_is_decided_by_title_type_and_category(string title, string? kind, string? category, bool expected) =>
        Assert.Equal(expected, FilingCategory.IsReport(title, kind!, category!));

    /// <summary>The app's own version here is 1.0.0, from the build.</summary>
    [Theory]
    [InlineData("""{"windows":{"version":"1.0.0","url":"https://investors.example/get"}}""", "none")]
    [InlineData("""{"windows":{"version":"1.10.0","url":"https://investors.example/get","minimumVersion":"0.9","notes":"Faster alerts"},"macos":null}""", "1.10.0 https://investors.example/get False Faster alerts")]
    [InlineData("""{"linux":{"version":"9.0","url":"https://x.example"}}""", "none")]
    public async Task Update_offer_is_read_from_the_status_for_this_platform(string status, string expected)
    {
        // Every request gets the same status JSON. An offer equal to the app's 1.0.0, or only a
        // linux entry, gives none; minimumVersion 0.9 leaves the offer optional.
        var updates = new UpdateCheck(new FakeHttp((_, _) => FakeHttp.Json(status)).Client());
        await updates.Check();

        var offer = updates.Offer;
        Assert.Equal(expected, offer is null ? "none" : $"{offer.Version} {offer.Url} {offer.Required} {offer.Notes}");
    }

    [Theory]
    [InlineData("{\"windows\":")]
    [InlineData("""{"windows":{"url":"https://x.example"}}""")]
    [InlineData("""{"windows":{"version":"two","url":"https://x.example"}}""")]
    public async Task Malformed_status_fails_through_the_call_status(string status)
    {
        // Truncated JSON, a missing version and a non-numeric version each surface as
        // PanicException with a message.
        var updates = new UpdateCheck(new FakeHttp((_, _) => FakeHttp.Json(status)).Client());

        var failure = await Assert.ThrowsAsync<PanicException>(() => updates.Check());
        Assert.NotEmpty(failure.Message);
    }

    /// <summary>
    /// The link uses the lowercased, percent-encoded ticker and the file name without its extension
    /// or query. It needs an exchange, an http(s) URL and a file in the path.
    /// </summary>
    [Theory]
    [InlineData("ASX", "BHP", "https://announcements.asx.com.au/asxpdf/20240213/pdf/064dlc6bfm.pdf?v=2", "https://links.example/asx/bhp/064dlc6bfm")]
    [InlineData("ASX", "A&B", "https://x.example/docs/q 1.pdf", "https://links.example/asx/a%26b/q%201")]
    [InlineData(null, "BHP", "https://x.example/docs/1.pdf", null)]
    [InlineData("ASX", "BHP", "https://x.example", null)]
    [InlineData("ASX", "BHP", "ftp://x.example/docs/1.pdf", null)]
    public void Announcement_short_link_is_made_only_from_all_three_parts(string? exchange, string? ticker, string? documentUrl, string? expected) =>
        Assert.Equal(expected, ShareLinks.AnnouncementShortLink(exchange!, ticker!, documentUrl!)?.AbsoluteUri);
}

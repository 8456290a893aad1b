/*
 * Walks one UpdateCheck through an offer, a dismissal, a failed check, a forced check and a
 * required update. It checks what is offered and that dismissing a required update does not hide
 * it.
 */
using System.Net;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

[Collection(nameof(TestData))]
public class UpdateCheckTests
{
    [Fact]
    public async Task A_newer_version_is_offered_until_put_off_and_a_required_one_cannot_be()
    {
        // The offer comes from the windows entry, not the newer macos one.
        string status = """{"windows":{"version":"1.4.0","url":"https://example.com/get","notes":"Faster charts."},"macos":{"version":"9.0.0","url":"https://example.com/mac"}}""";
        var code = HttpStatusCode.OK;
        var http = new FakeHttp((_, _) => FakeHttp.Json(status, code));
        var updates = new UpdateCheck(http.Client());
        int changes = 0;
        updates.Changed += () => changes++;

        Assert.True(await updates.Check());
        Assert.Equal(("1.4.0", false, "Faster charts."), (updates.Offer!.Version, updates.Offer.Required, updates.Offer.Notes));
        Assert.Equal(UpdateCheck.StatusUrl, http.Sent[0].Request.RequestUri);
        // The status request asks for an uncached answer.
        Assert.True(http.Sent[0].Request.Headers.CacheControl!.NoCache);

        updates.Dismiss();
        Assert.Null(updates.Offer);
        // After Dismiss a successful check still returns true but keeps the offer hidden.
        Assert.True(await updates.Check());
        Assert.Null(updates.Offer);

        code = HttpStatusCode.BadGateway;
        // A 502 makes the check report false.
        Assert.False(await updates.Check());
        code = HttpStatusCode.OK;
        // CheckNow brings back the offer that Dismiss hid.
        Assert.True(await updates.CheckNow());
        Assert.Equal("1.4.0", updates.Offer?.Version);

        // minimumVersion 1.2.0 is above the app's 1.0.0, so this offer is required and Dismiss
        // leaves it showing.
        status = """{"windows":{"version":"1.4.0","url":"https://example.com/get","minimumVersion":"1.2.0"}}""";
        await updates.Check();
        updates.Dismiss();
        Assert.True(updates.Offer!.Required);
        Assert.Equal(5, changes);
        // No dismissed version is expected in saved preferences at the end.
        Assert.Null(Preferences.Load().DismissedUpdateVersion);
    }
}

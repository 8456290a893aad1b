/*
 * Runs BlobUpload's two-step upload against a fake handler. A POST asks the API for a client
 * token, then a second request puts the file to blob storage with that token. A failure at either
 * step surfaces as an UploadException with a step-specific message.
 */
using System.Net;
using System.Text.Json.Nodes;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

public class BlobUploadTests
{
    /// <summary>
    /// Writes a three-byte file whose name contains a space. The upload task is returned unawaited,
    /// so each test can either await it or expect it to throw.
    /// </summary>
    static async Task<(Task<BlobUpload.Uploaded> Upload, FakeHttp Http)> Upload(Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        string file = Path.Combine(TestData.Root, "my statement.pdf");
        await File.WriteAllBytesAsync(file, [1, 2, 3]);
        var http = new FakeHttp((request, _) => answer(request));
        var upload = new BlobUpload(http.Client(), http.Tokens(MemoryCredentialStore.SignedIn()));
        return (upload.Upload(file, "verification-statements"), http);
    }

    [Fact]
    public async Task A_file_gets_a_client_token_from_the_api_then_goes_straight_to_blob_storage()
    {
        // The fake tells the steps apart by method: the POST is the token request, and anything
        // else is the upload.
        var (upload, http) = await Upload(request => request.Method == HttpMethod.Post
            ? FakeHttp.Json("""{"type":"blob.generate-client-token","clientToken":"vercel_blob_client_1"}""")
            : FakeHttp.Json("""{"url":"https://store.example/verification-statements/1-my-statement.pdf"}"""));
        var uploaded = await upload;

        // Uploaded holds the URL the storage returned, the original file name with its space, the
        // content type and the size of 3 bytes.
        Assert.Equal(new BlobUpload.Uploaded("https://store.example/verification-statements/1-my-statement.pdf", "my statement.pdf", "application/pdf", 3), uploaded);
        var (tokenRequest, tokenBody) = http.Sent[0];
        Assert.Equal((AppConfig.Api("media/upload/token"), "Bearer ey.access-1"), (tokenRequest.RequestUri, tokenRequest.Headers.Authorization!.ToString()));
        var payload = JsonNode.Parse(tokenBody!)!["payload"]!;
        // The pathname is the folder, a run of digits and the file name with its space turned into
        // a hyphen.
        Assert.Matches(@"^verification-statements/\d+-my-statement\.pdf$", (string?)payload["pathname"]);

        var (put, _) = http.Sent[1];
        Assert.Equal("https://blob.vercel-storage.com/" + payload["pathname"], put.RequestUri!.ToString());
        // The client token travels in both the authorization header and the blob-token header, and
        // the content type comes from the .pdf extension.
        Assert.Equal(("Bearer vercel_blob_client_1", "vercel_blob_client_1", "application/pdf"),
            (put.Headers.GetValues("authorization").Single(), put.Headers.GetValues("x-vercel-blob-token").Single(), put.Content!.Headers.ContentType!.MediaType));
    }

    [Theory]
    [InlineData(HttpStatusCode.Forbidden, HttpStatusCode.OK, "Couldn't start the upload. Try again.")]
    [InlineData(HttpStatusCode.OK, HttpStatusCode.BadRequest, "File type not allowed.")]
    public async Task A_failed_step_says_why(HttpStatusCode tokenStatus, HttpStatusCode putStatus, string message)
    {
        var (upload, _) = await Upload(request => request.Method == HttpMethod.Post
            ? FakeHttp.Json("""{"clientToken":"t"}""", tokenStatus)
            : FakeHttp.Json("""{"error":{"message":"File type not allowed."}}""", putStatus));
        Assert.Equal(message, (await Assert.ThrowsAsync<BlobUpload.UploadException>(() => upload)).Message);
    }
}

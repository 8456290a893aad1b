/*
 * Uploads a local file in two requests. First it posts the target pathname, with the session's
 * bearer access token, to the API's upload-token endpoint to get a client token. Then it PUTs the
 * raw bytes to blob storage under that same pathname, authorised by the client token. Both
 * requests share one two-minute cancellation limit. A failure at any step becomes an
 * UploadException carrying a user-facing message; success returns the blob URL with the file's
 * name, MIME type and byte count.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Weldefen.Core;

/// <summary>
/// Client-direct upload via the API's <c>api/media/upload/token</c>: the API hands out a client
/// token, then we PUT the bytes straight to Vercel Blob.
/// </summary>
public sealed class BlobUpload(HttpClient http, TokenManager tokens)
{
    /// <summary>The stored blob: its URL plus the file's name, type and size.</summary>
    public sealed record Uploaded(string Url, string Filename, string MimeType, long Size);

    /// <summary>Largest file accepted for upload (10 MB).</summary>
    private const int MaximumBytes = 10 * 1024 * 1024;

    /// <summary>
    /// The folder becomes the pathname prefix; the whole file is read into memory first, so the
    /// size check applies to exactly the bytes that get sent.
    /// </summary>
    public async Task<Uploaded> Upload(string filePath, string folder)
    {
        var token = await tokens.ValidAccessToken() ?? throw new UploadException("Sign in to upload a statement.");
        var bytes = await File.ReadAllBytesAsync(filePath);
        // The limit is 10,485,760 bytes; a file of exactly that size still passes.
        if (bytes.Length > MaximumBytes)
        {
            throw new UploadException("That file is larger than 10 MB. Try a smaller scan or a PDF.");
        }

        var name = Path.GetFileName(filePath);
        // The extension is lowercased first, so "SCAN.JPG" maps to image/jpeg; any unlisted
        // extension falls back to application/octet-stream.
        var mime = Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".heic" => "image/heic",
            _ => "application/octet-stream",
        };
        // The seconds timestamp keeps repeat uploads of a name apart, since the random suffix is
        // turned off below; a file "my scan.pdf" in folder "statements" becomes
        // "statements/<seconds>-my-scan.pdf".
        var pathname = $"{folder}/{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}-{name.Replace(' ', '-')}";

        using var tokenRequest = new HttpRequestMessage(HttpMethod.Post, AppConfig.Api("media/upload/token"))
        {
            Content = JsonContent.Create(new
            {
                type = "blob.generate-client-token",
                payload = new { pathname, clientPayload = (string?)null, multipart = false },
            }),
        };
        tokenRequest.Headers.Add("Authorization", $"Bearer {token}");
        // This one limit covers the token request, the PUT and the reading of both bodies.
        using var limit = new CancellationTokenSource(TimeSpan.FromMinutes(2));
        using var tokenResponse = await http.SendAsync(tokenRequest, limit.Token);
        // A non-success status and a reply without a clientToken both end up as null, giving the
        // same generic error.
        string? clientToken = tokenResponse.IsSuccessStatusCode
            ? Json.String(JsonNode.Parse(await tokenResponse.Content.ReadAsStringAsync(limit.Token)), "clientToken")
            : null;
        if (clientToken is null)
        {
            throw new UploadException("Couldn't start the upload. Try again.");
        }

        // EscapeDataString also encodes slashes, so %2F is turned back into "/" to keep the folder
        // as a path segment.
        using var put = new HttpRequestMessage(HttpMethod.Put, "https://blob.vercel-storage.com/" + Uri.EscapeDataString(pathname).Replace("%2F", "/"))
        {
            Content = new ByteArrayContent(bytes),
        };
        put.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mime);
        put.Headers.Add("authorization", $"Bearer {clientToken}");
        put.Headers.Add("x-vercel-blob-token", clientToken);
        // These ask the store to commit the blob at once under the exact pathname, with no random
        // suffix added.
        put.Headers.Add("x-vercel-blob-commit", "true");
        put.Headers.Add("x-vercel-blob-add-random-suffix", "false");
        using var response = await http.SendAsync(put, limit.Token);
        // The body is parsed before the status is checked so a server error message can be shown
        // to the user; an empty or non-JSON body has none.
        JsonNode? parsed = null;
        try { parsed = JsonNode.Parse(await response.Content.ReadAsStringAsync(limit.Token)); }
        catch (JsonException) { }
        var url = response.IsSuccessStatusCode ? Json.String(parsed, "url") : null;
        if (url is null)
        {
            // A reply shaped like {"error":{"message":...}} supplies the shown text; otherwise the
            // generic message is used.
            var serverMessage = Json.String(Json.Object(parsed, "error"), "message");
            throw new UploadException(serverMessage ?? "The upload failed. Try again.");
        }
        return new Uploaded(url, name, mime, bytes.Length);
    }

    public sealed class UploadException : Exception
    {
        public UploadException(string message)
            : base(message) { }
    }
}

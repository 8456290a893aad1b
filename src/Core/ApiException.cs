using System.Text.Json;

namespace Weldefen.Core;

/// <summary>A failed request. <see cref="EndsSession"/> is the seam the session layer reads.</summary>
public sealed class ApiException(int status, string? code, string message, int? attemptsRemaining = null, int? retryAfterSeconds = null) : Exception(message)
{
    public int Status { get; } = status;

    public string? Code { get; } = code;

    public int? AttemptsRemaining { get; } = attemptsRemaining;

    public int? RetryAfterSeconds { get; } = retryAfterSeconds;

    /// <summary>Whether this failure ends the session. Read from the error body, never from the message text.</summary>
    public bool EndsSession => uniffi.investor_core.InvestorCoreMethods.EndsSession(Status, Code);

    /// <summary>Reads a failure out of an HTTP response. Prefers the API's <c>message</c> field.</summary>
    public static ApiException From(int status, string body)
    {
        // If parsing fails, root stays default with ValueKind Undefined. Text and Number then
        // return null, and every fallback below applies.
        JsonElement root = default;
        try
        {
            root = JsonDocument.Parse(body).RootElement;
        }
        catch (JsonException)
        {

            // A non-JSON body is a server failure, not a reason to throw reading the failure.
        }

        string? message = Text(root, "message");
        // This is checked only when "message" is not a string. An empty array leaves message null.
        if (message is null && root.ValueKind == JsonValueKind.Object
            && root.TryGetProperty("message", out JsonElement list) && list.ValueKind == JsonValueKind.Array && list.GetArrayLength() > 0)
        {
            // Validation failures arrive as an array of messages; the first one is used.
            message = list[0].GetString();
        }

        // Code falls back to "error". With no usable message, status 503 gives "The request failed
        // (503)."
        return new ApiException(status, Text(root, "code") ?? Text(root, "error"), message ?? $"The request failed ({status}).",
            Number(root, "attemptsRemaining") ?? Number(root, "remainingAttempts"), Number(root, "retryAfter") ?? Number(root, "retryAfterSeconds"));
    }

    private static string? Text(JsonElement root, string name) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    /// <summary>
    /// Only a JSON number is read. A quoted "30" yields null, and the alternate field name is tried
    /// next.
    /// </summary>
    private static int? Number(JsonElement root, string name) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Number ? value.GetInt32() : null;
}

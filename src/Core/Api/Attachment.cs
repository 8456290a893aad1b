using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// A file sent with a message, under the same names the app sends it with.
/// </summary>
public record Attachment
{
    [JsonPropertyName("url")]
    public string? Url { get; init; }

    [JsonPropertyName("filename")]
    public string? Filename { get; init; }

    [JsonPropertyName("mimetype")]
    public string? Mimetype { get; init; }

    [JsonPropertyName("size")]
    public long? Size { get; init; }
}

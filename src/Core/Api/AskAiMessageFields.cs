using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// One stored message of an Ask AI conversation. Role is "user" or "assistant".
/// </summary>
public record AskAiMessageFields
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("role")]
    public string? Role { get; init; }
}

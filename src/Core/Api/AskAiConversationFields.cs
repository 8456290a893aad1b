using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// An Ask AI conversation as the server keeps it; the app reads its messages to learn the id of
/// the answer it just streamed.
/// </summary>
public record AskAiConversationFields
{
    [JsonPropertyName("messages")]
    public List<AskAiMessageFields>? Messages { get; init; }
}

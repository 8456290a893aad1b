/*
 * Maps a JSON object whose conversations array deserializes into a list of Conversation records.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetConversationsData : IOperationData
{
    public static string OperationName { get; } = "GetConversations";

    [JsonPropertyName("conversations")]
    public required List<Conversation> Conversations { get; init; }
}

/*
 * Maps a JSON object holding a single Conversation under the conversation key, paired with a fixed
 * OperationName.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetConversationData : IOperationData
{
    public static string OperationName { get; } = "GetConversation";

    [JsonPropertyName("conversation")]
    public required Conversation Conversation { get; init; }
}

/*
 * Maps a JSON object holding one Conversation under conversationByCompanyId. Because the property
 * is required, System.Text.Json rejects payloads that lack it.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetConversationByCompanyIdData : IOperationData
{
    public static string OperationName { get; } = "GetConversationByCompanyId";

    [JsonPropertyName("conversationByCompanyId")]
    public required Conversation ConversationByCompanyId { get; init; }
}

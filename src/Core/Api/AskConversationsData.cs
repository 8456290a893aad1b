/*
 * Payload of the AskConversations operation: a required list read from askConversations, where an
 * empty array still deserializes.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record AskConversationsData : IOperationData
{
    public static string OperationName => "AskConversations";

    [JsonPropertyName("askConversations")]
    public required List<AskAiConversationFields> AskConversations { get; init; }
}

/*
 * Payload of the AskConversation operation: one required conversation read from the
 * askConversation JSON key.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record AskConversationData : IOperationData
{
    public static string OperationName => "AskConversation";

    [JsonPropertyName("askConversation")]
    public required AskAiConversationFields AskConversation { get; init; }

}

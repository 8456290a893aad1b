/*
 * Maps the MarkConversationAsRead response to a Conversation record with an id and unread count; a
 * missing object leaves the property null.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarkConversationAsReadData : IOperationData
    {
        public static string OperationName => "MarkConversationAsRead";

        [JsonPropertyName("markConversationAsRead")]
        public Conversation? MarkConversationAsRead { get; init; }

        public record Conversation
        {
            [JsonPropertyName("id")]
            public string? Id { get; init; }

            /// <summary>
            /// An int, so an absent unreadCount reads as 0.
            /// </summary>
            [JsonPropertyName("unreadCount")]
            public int UnreadCount { get; init; }
        }
    }
}

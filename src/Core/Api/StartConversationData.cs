/*
 * Holds the JSON result of the StartConversation operation. The payload under the
 * startConversation key deserializes into the nested Conversation record, which carries the id,
 * company, last message, unread count and timestamps.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record StartConversationData : IOperationData
{
    [JsonPropertyName("startConversation")]
    public Conversation StartConversation { get; init; }
    
    public static string OperationName =>  "StartConversation";

    public record Conversation
    {
        [JsonPropertyName("id")]
        public string Id { get; init; }
        
        [JsonPropertyName("company")]
        public Company Company { get; init; }
        
        [JsonPropertyName("lastMessage")]
        public Message LastMessage { get; init; }
        
        [JsonPropertyName("unreadCount")]
        public int UnreadCount { get; init; }
        
        /// <summary>
        /// Both timestamps stay as raw strings, so no date parsing happens during deserialization.
        /// </summary>
        [JsonPropertyName("createdAt")]
        public string CreatedAt { get; init; }
        
        [JsonPropertyName("updatedAt")]
        public string UpdatedAt { get; init; }
    }
}

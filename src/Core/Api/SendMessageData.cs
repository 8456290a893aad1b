/*
 * Holds the SendMessage result: one message record carrying an id, text, sender id, company flag,
 * creation time and attachments, each bound to a camelCase JSON key.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldefen.Core;

namespace Weldefen.Core.Api
{
    public sealed record SendMessageData : IOperationData
    {
        public static string OperationName
        {
            get => "SendMessage";
        }
        [JsonPropertyName("sendMessage")]
        public SendMessageData.Message? SendMessage { get; init; } = null;
        public record Message
        {
            [JsonPropertyName("id")]
            public string? Id { get; init; } = null;
            [JsonPropertyName("text")]
            public string? Text { get; init; } = null;
            [JsonPropertyName("senderId")]
            public string? SenderId { get; init; } = null;
            /// <summary>
            /// This field is not nullable, so a missing isFromCompany key reads as false rather
            /// than null.
            /// </summary>
            [JsonPropertyName("isFromCompany")]
            public bool IsFromCompany { get; init; }
            /// <summary>
            /// CreatedAt stays the raw JSON string, and nothing here parses it into a date.
            /// </summary>
            [JsonPropertyName("createdAt")]
            public string? CreatedAt { get; init; } = null;
            [JsonPropertyName("attachments")]
            public List<Attachment>? Attachments { get; init; } = null;
        }
    }
}

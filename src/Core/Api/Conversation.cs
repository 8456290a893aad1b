/*
 * Describes one message thread with a company, nesting the Company record and the latest Message,
 * and keeps its timestamps as raw strings rather than parsed dates.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public record Conversation
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("company")]
    public Company? Company { get; init; }

    [JsonPropertyName("lastMessage")]
    public Message? LastMessage { get; init; }

    /// <summary>
    /// Non-nullable, so a missing field deserializes as zero unread.
    /// </summary>
    [JsonPropertyName("unreadCount")]
    public int UnreadCount { get; init; }

    /// <summary>
    /// Null when the payload gives no typical reply time, unlike UnreadCount.
    /// </summary>
    [JsonPropertyName("typicalReplyTimeMinutes")]
    public int? TypicalReplyTimeMinutes { get; init; }

    [JsonPropertyName("createdAt")]
    public string? CreatedAt { get; init; }

    [JsonPropertyName("updatedAt")]
    public string? UpdatedAt { get; init; }
}

/*
 * Reply of GetMyNotifications: the member's in-app notifications, each with its company, type,
 * text and timestamps. The timestamps are kept as the strings the server sends.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// The member's in-app notifications, newest first.
/// </summary>
public sealed record GetMyNotificationsData : IOperationData
{
    public static string OperationName => "GetMyNotifications";

    [JsonPropertyName("myNotifications")]
    public required List<InAppNotification> MyNotifications { get; init; }

    /// <summary>A null ReadAt means unread.</summary>
    public record InAppNotification
    {
        /// <summary>
        /// Nullable like every field of a notification, so a notification may arrive without an id.
        /// </summary>
        [JsonPropertyName("id")]
        public string? Id { get; init; }

        [JsonPropertyName("companyId")]
        public string? CompanyId { get; init; }

        [JsonPropertyName("type")]
        public string? Type { get; init; }

        [JsonPropertyName("title")]
        public string? Title { get; init; }

        [JsonPropertyName("body")]
        public string? Body { get; init; }

        [JsonPropertyName("createdAt")]
        public string? CreatedAt { get; init; }

        /// <summary>
        /// Kept as a raw string; only its presence matters for read state, and null means unread.
        /// </summary>
        [JsonPropertyName("readAt")]
        public string? ReadAt { get; init; }
    }
}

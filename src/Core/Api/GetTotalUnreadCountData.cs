using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Unread replies across all of the member's conversations, for the Inbox badge.
/// </summary>
public sealed record GetTotalUnreadCountData : IOperationData
{
    public static string OperationName => "GetTotalUnreadCount";

    [JsonPropertyName("totalUnreadCount")]
    public int TotalUnreadCount { get; init; }
}

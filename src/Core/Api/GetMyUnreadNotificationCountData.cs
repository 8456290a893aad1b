using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Unread in-app notifications, for the Notifications badge.
/// </summary>
public sealed record GetMyUnreadNotificationCountData : IOperationData
{
    public static string OperationName => "GetMyUnreadNotificationCount";

    [JsonPropertyName("myUnreadNotificationCount")]
    public int MyUnreadNotificationCount { get; init; }
}

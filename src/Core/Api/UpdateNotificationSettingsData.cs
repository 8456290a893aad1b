/*
 * Maps the updateNotificationSettings JSON field to a nested object that holds an id and
 * notification settings, under the operation name UpdateNotificationSettings.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record UpdateNotificationSettingsData : IOperationData
{
    public static string OperationName => "UpdateNotificationSettings";

    [JsonPropertyName("updateNotificationSettings")]
    public UpdateNotificationSettingsData.User UpdateNotificationSettings { get; init; }

    /// <summary>
    /// Both properties are init-only, so an instance's id and settings stay fixed once it is built.
    /// </summary>
    public record User
    {
        [JsonPropertyName("id")]
        public string Id { get; init; }

        [JsonPropertyName("notificationSettings")]
        public NotificationSettings NotificationSettings { get; init; }
    }
}

/*
 * Models the JSON result of the EnableAccountPush operation: the updateNotificationSettings object
 * carries the user's id and nested notification settings whose pushEnabled flag gives the push
 * state.
 */
using System.Text.Json.Serialization;
using System.Text.Json;


namespace Weldefen.Core.Api;

#nullable enable

public sealed record EnableAccountPushData : IOperationData
{
    public record User
{
    [global::System.Text.Json.Serialization.JsonPropertyName("id")]
    public string Id { get; init; } = default!;

    [global::System.Text.Json.Serialization.JsonPropertyName("notificationSettings")]
    public User.NotificationSettingsData NotificationSettings { get; init; } = default!;

    public record NotificationSettingsData
    {
        [global::System.Text.Json.Serialization.JsonPropertyName("pushEnabled")]
        public bool PushEnabled { get; init; } = default!;
    }

}

    public static string OperationName => "EnableAccountPush";

    [global::System.Text.Json.Serialization.JsonPropertyName("updateNotificationSettings")]
    public User UpdateNotificationSettings { get; init; } = default!;
}

/*
 * Holds the MarkAllNotificationsRead response as one int, which reads as 0 when the field is
 * absent.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarkAllNotificationsReadData : IOperationData
    {
        public static string OperationName => "MarkAllNotificationsRead";

        [JsonPropertyName("markAllNotificationsRead")]
        public int MarkAllNotificationsRead { get; init; }
    }
}

/*
 * Carries the boolean JSON result of MarkNotificationRead; if the key is absent, the value stays
 * false.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MarkNotificationReadData : IOperationData
    {
        [JsonPropertyName("markNotificationRead")]
        public bool MarkNotificationRead { get; init; }

        public static string OperationName => "MarkNotificationRead";
    }
}

/*
 * Maps the JSON field unregisterPushToken to a boolean, under the operation name
 * UnregisterPushToken.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record UnregisterPushTokenData : IOperationData
{
    public static string OperationName => "UnregisterPushToken";

    [JsonPropertyName("unregisterPushToken")]
    public bool UnregisterPushToken { get; init; }
}

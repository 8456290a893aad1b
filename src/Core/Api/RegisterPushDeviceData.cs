/*
 * Maps the RegisterPushDevice operation's JSON data to one required boolean; a missing key fails
 * deserialization.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record RegisterPushDeviceData : IOperationData {
    public static string OperationName => "RegisterPushDevice";

    [JsonPropertyName("registerPushDevice")]
    public required bool RegisterPushDevice { get; init; }
}

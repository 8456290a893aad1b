/*
 * Reply of MyVerificationStatus, with the member's verification status as a plain string from the
 * server.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MyVerificationStatusData : IOperationData
    {
        public static string OperationName { get; } = "MyVerificationStatus";

        [JsonPropertyName("myVerificationStatus")]
        public string MyVerificationStatus { get; init; }
    }
}

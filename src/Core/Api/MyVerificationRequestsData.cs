/*
 * Reply of MyVerificationRequests, with the member's verification requests read from the
 * myVerificationRequests field.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MyVerificationRequestsData : IOperationData
    {
        public static string OperationName { get; } = "MyVerificationRequests";

        [JsonPropertyName("myVerificationRequests")]
        public List<VerificationRequest> MyVerificationRequests { get; init; }
    }
}

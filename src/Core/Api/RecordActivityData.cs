/*
 * Reply of RecordActivity, a single boolean read from the recordActivity field.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record RecordActivityData : IOperationData
    {
        public static string OperationName { get; } = "RecordActivity";

        [JsonPropertyName("recordActivity")]
        public bool RecordActivity { get; init; }
    }
}

/*
 * Describes the LiveAgmSessions operation's response data: the liveAgmSessions JSON array
 * deserializes into AgmSession records, each field matched by its JSON name.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record LiveAgmSessionsData : IOperationData
    {
        public static string OperationName => "LiveAgmSessions";

        [JsonPropertyName("liveAgmSessions")]
        public List<AgmSession>? LiveAgmSessions { get; init; }

        /// <summary>
        /// Every field is a nullable string, so a missing field reads as null; StartsAt stays as
        /// text and is not parsed into a date.
        /// </summary>
        public record AgmSession
        {
            [JsonPropertyName("id")]
            public string? Id { get; init; }

            [JsonPropertyName("companyId")]
            public string? CompanyId { get; init; }

            [JsonPropertyName("title")]
            public string? Title { get; init; }

            [JsonPropertyName("status")]
            public string? Status { get; init; }

            [JsonPropertyName("startsAt")]
            public string? StartsAt { get; init; }
        }
    }
}

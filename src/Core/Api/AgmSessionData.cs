/*
 * Maps a JSON response holding one agmSession object, with session details and a list of
 * resolutions carrying vote tallies, for System.Text.Json. Each property binds to its JSON name
 * through JsonPropertyName and is init-only, so values are fixed once deserialized.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record AgmSessionData : IOperationData
    {
        /// <summary>
        /// Static, so the operation name can be read from the type without an instance.
        /// </summary>
        public static string OperationName => "AgmSession";

        /// <summary>
        /// Nullable, so a response lacking the agmSession key yields null here.
        /// </summary>
        [JsonPropertyName("agmSession")]
        public AgmSessionItem? AgmSession { get; init; }

        public record AgmSessionItem
        {
            [JsonPropertyName("id")]
            public string? Id { get; init; }

            [JsonPropertyName("companyId")]
            public string? CompanyId { get; init; }

            [JsonPropertyName("title")]
            public string? Title { get; init; }

            [JsonPropertyName("status")]
            public string? Status { get; init; }

            [JsonPropertyName("streamUrl")]
            public string? StreamUrl { get; init; }

            /// <summary>
            /// Timestamps stay raw strings; nothing here parses them, so callers handle the format.
            /// </summary>
            [JsonPropertyName("startsAt")]
            public string? StartsAt { get; init; }

            [JsonPropertyName("recordingUrl")]
            public string? RecordingUrl { get; init; }

            /// <summary>
            /// A non-nullable bool reads as false when the field is absent.
            /// </summary>
            [JsonPropertyName("votingEnabled")]
            public bool VotingEnabled { get; init; }

            /// <summary>
            /// Null when the key is absent, which differs from an empty list for an empty array.
            /// </summary>
            [JsonPropertyName("resolutions")]
            public List<AgmResolution>? Resolutions { get; init; }

            [JsonPropertyName("createdAt")]
            public string? CreatedAt { get; init; }

            [JsonPropertyName("updatedAt")]
            public string? UpdatedAt { get; init; }

            public record AgmResolution
            {
                [JsonPropertyName("resolutionId")]
                public string? ResolutionId { get; init; }

                [JsonPropertyName("title")]
                public string? Title { get; init; }

                /// <summary>
                /// Tallies are non-nullable ints, so a missing count reads as 0, the same as a real
                /// zero.
                /// </summary>
                [JsonPropertyName("forCount")]
                public int ForCount { get; init; }

                [JsonPropertyName("againstCount")]
                public int AgainstCount { get; init; }

                [JsonPropertyName("abstainCount")]
                public int AbstainCount { get; init; }

                [JsonPropertyName("status")]
                public string? Status { get; init; }

                [JsonPropertyName("myVote")]
                public string? MyVote { get; init; }

                [JsonPropertyName("votedAt")]
                public string? VotedAt { get; init; }

                /// <summary>
                /// Nullable, unlike the tallies, so a missing share count stays null instead of
                /// becoming 0.
                /// </summary>
                [JsonPropertyName("sharesAtRecordDate")]
                public int? SharesAtRecordDate { get; init; }
            }
        }
    }
}

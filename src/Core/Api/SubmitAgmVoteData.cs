/*
 * Holds the shape of a "submitAgmVote" response for System.Text.Json to deserialize into: one AGM
 * session with its status, links, timestamps and resolutions, each resolution carrying for,
 * against and abstain tallies. The JsonPropertyName attributes map the camelCase JSON keys onto
 * these properties.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Weldefen.Core.Api
{
public sealed record SubmitAgmVoteData : IOperationData
{
    public static string OperationName => "SubmitAgmVote";
    [JsonPropertyName("submitAgmVote")]
    public AgmSession? SubmitAgmVote { get; init; }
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
        [JsonPropertyName("streamUrl")]
        public string? StreamUrl { get; init; }
        /// <summary>
        /// StartsAt, CreatedAt and UpdatedAt stay strings with no date parsing here, so their
        /// format is whatever the response holds.
        /// </summary>
        [JsonPropertyName("startsAt")]
        public string? StartsAt { get; init; }
        [JsonPropertyName("recordingUrl")]
        public string? RecordingUrl { get; init; }
        /// <summary>
        /// Non-nullable bool, so a missing "votingEnabled" reads as false and hides voting
        /// rather than failing.
        /// </summary>
        [JsonPropertyName("votingEnabled")]
        public bool VotingEnabled { get; init; }
        /// <summary>
        /// A missing "resolutions" key gives null rather than an empty list.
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
            /// Each tally is a non-nullable int, so a missing key reads as 0, the same as zero
            /// votes cast.
            /// </summary>
            [JsonPropertyName("forCount")]
            public int ForCount { get; init; }
            [JsonPropertyName("againstCount")]
            public int AgainstCount { get; init; }
            [JsonPropertyName("abstainCount")]
            public int AbstainCount { get; init; }
        }
    }
}
}

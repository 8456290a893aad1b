/*
 * Defines the shape that the GetCompanyBoard reply is deserialized into. The outer record wraps
 * one company object. Its nested records mirror the JSON: two member lists, governance counts and
 * a people list. Members marked required must be present in the JSON, while the others fall back
 * to defaults.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Data envelope for the GetCompanyBoard operation response.
/// </summary>
public sealed record GetCompanyBoardData : IOperationData
{
    /// <summary>
    /// Wire-format operation name, sent as the request's operationName.
    /// </summary>
    public static string OperationName => "GetCompanyBoard";

    [JsonPropertyName("company")]
    public required CompanyData Company { get; init; }

    public record CompanyData
    {
        [JsonPropertyName("id")]
        public required string Id { get; init; }

        [JsonPropertyName("name")]
        public required string Name { get; init; }

        [JsonPropertyName("exchangeCode")]
        public required string ExchangeCode { get; init; }

        /// <summary>
        /// Board members and leadership share the FlowBoardMember shape and differ only by JSON
        /// key.
        /// </summary>
        [JsonPropertyName("boardMembers")]
        public required List<FlowBoardMember> BoardMembers { get; init; }

        [JsonPropertyName("leadership")]
        public required List<FlowBoardMember> Leadership { get; init; }

        [JsonPropertyName("governance")]
        public required GovernanceCounts Governance { get; init; }

        [JsonPropertyName("people")]
        public required List<CompanyPerson> People { get; init; }

        /// <summary>
        /// Counts are taken as sent, and nothing here checks them against the lengths of the lists.
        /// </summary>
        public record GovernanceCounts
        {
            /// <summary>
            /// Not required, so a missing key leaves zero.
            /// </summary>
            [JsonPropertyName("boardSize")]
            public int BoardSize { get; init; }

            [JsonPropertyName("independentCount")]
            public int IndependentCount { get; init; }

            [JsonPropertyName("nonExecutiveCount")]
            public int NonExecutiveCount { get; init; }
        }

        /// <summary>
        /// Only Name is required, so any other key that is absent becomes null.
        /// </summary>
        public record CompanyPerson
        {
            [JsonPropertyName("name")]
            public required string Name { get; init; }

            [JsonPropertyName("bio")]
            public string? Bio { get; init; }

            [JsonPropertyName("role")]
            public string? Role { get; init; }

            [JsonPropertyName("title")]
            public string? Title { get; init; }

            /// <summary>
            /// A nullable flag keeps an absent value distinct from false.
            /// </summary>
            [JsonPropertyName("independent")]
            public bool? Independent { get; init; }

            [JsonPropertyName("nonExecutive")]
            public bool? NonExecutive { get; init; }

            [JsonPropertyName("group")]
            public string? Group { get; init; }
        }
    }
}

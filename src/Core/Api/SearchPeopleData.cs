/*
 * Holds the deserialized result of the SearchPeople operation: a nullable list of person matches,
 * each pairing a person's name, role, title and group with a company id, company name, ticker,
 * exchange and logo URI.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldefen.Core;

namespace Weldefen.Core.Api
{
    public sealed record SearchPeopleData : IOperationData
    {
        public static string OperationName
        {
            get => "SearchPeople";
        }
        /// <summary>
        /// Null when the searchPeople key is absent or null in the response, which is distinct from
        /// an empty list of matches.
        /// </summary>
        [JsonPropertyName("searchPeople")]
        public List<SearchPeopleData.PersonSearchResult>? SearchPeople { get; init; } = null;
        public record PersonSearchResult
        {
            [JsonPropertyName("name")]
            public string? Name { get; init; } = null;
            [JsonPropertyName("role")]
            public string? Role { get; init; } = null;
            [JsonPropertyName("title")]
            public string? Title { get; init; } = null;
            [JsonPropertyName("group")]
            public string? Group { get; init; } = null;
            /// <summary>
            /// Each field is an optional string, so a match may lack any of its company details,
            /// and a missing key leaves that field null.
            /// </summary>
            [JsonPropertyName("companyId")]
            public string? CompanyId { get; init; } = null;
            [JsonPropertyName("companyName")]
            public string? CompanyName { get; init; } = null;
            [JsonPropertyName("ticker")]
            public string? Ticker { get; init; } = null;
            [JsonPropertyName("exchange")]
            public string? Exchange { get; init; } = null;
            [JsonPropertyName("logoUri")]
            public string? LogoUri { get; init; } = null;
        }
    }
}

/*
 * Maps the SearchAnnouncements operation's JSON data to a required list of flat search results,
 * one record per array element, bound through JSON key names.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record SearchAnnouncementsData : IOperationData {
    public static string OperationName => "SearchAnnouncements";

    [JsonPropertyName("searchAnnouncements")]
    public required List<AnnouncementSearchResult> SearchAnnouncements { get; init; }

    /// <summary>
    /// Every property is required, so any element missing a key makes deserialization of the whole
    /// response throw.
    /// </summary>
    public record AnnouncementSearchResult {
        [JsonPropertyName("id")]
        public required string Id { get; init; }

        [JsonPropertyName("title")]
        public required string Title { get; init; }

        [JsonPropertyName("companyId")]
        public required string CompanyId { get; init; }

        [JsonPropertyName("companyName")]
        public required string CompanyName { get; init; }

        [JsonPropertyName("ticker")]
        public required string Ticker { get; init; }

        [JsonPropertyName("category")]
        public required string Category { get; init; }

        [JsonPropertyName("snippet")]
        public required string Snippet { get; init; }

        /// <summary>
        /// The only non-string field; it binds from a JSON boolean.
        /// </summary>
        [JsonPropertyName("isPriceSensitive")]
        public required bool IsPriceSensitive { get; init; }

        [JsonPropertyName("deepLink")]
        public required string DeepLink { get; init; }

        /// <summary>
        /// Kept as a raw string, so no date parsing happens here.
        /// </summary>
        [JsonPropertyName("publishedAt")]
        public required string PublishedAt { get; init; }
    }
}

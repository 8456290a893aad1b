/*
 * Records that System.Text.Json fills from the EducationArticle query response, with each JSON
 * property name mapped explicitly. The nesting runs from the article, to a holdings context, to
 * one entry per holding. With the `required` modifier the deserializer rejects JSON that leaves
 * out any of these keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Response data from EducationArticle query
/// </summary>
public sealed record EducationArticleData : IOperationData {
    public static string OperationName => "EducationArticle";

    /// <summary>
    /// Education article, if found for this request.
    /// 
    /// May be null.
    /// </summary>
    [JsonPropertyName("educationArticle")]
    public required EducationArticleItem? EducationArticle { get; init; }

    public record EducationArticleItem {
        [JsonPropertyName("id")]
        public required string Id { get; init; }

        [JsonPropertyName("title")]
        public required string Title { get; init; }

        [JsonPropertyName("category")]
        public required string Category { get; init; }

        [JsonPropertyName("shortDefinition")]
        public required string ShortDefinition { get; init; }

        [JsonPropertyName("body")]
        public required string Body { get; init; }

        [JsonPropertyName("disclaimer")]
        public required string Disclaimer { get; init; }

        [JsonPropertyName("contentSource")]
        public required string ContentSource { get; init; }

        /// <summary>
        /// Reuses EducationArticleSummary, the same row type that EducationArticlesData uses for
        /// its index list, so related links and index rows share one shape.
        /// </summary>
        [JsonPropertyName("related")]
        public required List<EducationArticleSummary> Related { get; init; }

        [JsonPropertyName("holdingsContext")]
        public required EducationHoldingsContext HoldingsContext { get; init; }

        public record EducationHoldingsContext {
            [JsonPropertyName("hasHoldings")]
            public required bool HasHoldings { get; init; }

            [JsonPropertyName("frankingDataAvailable")]
            public required bool FrankingDataAvailable { get; init; }

            /// <summary>
            /// Declared as a non-nullable string, so the response is expected to carry a string
            /// value here.
            /// </summary>
            [JsonPropertyName("frankingUnavailableReason")]
            public required string FrankingUnavailableReason { get; init; }

            [JsonPropertyName("holdings")]
            public required List<EducationHoldingContext> Holdings { get; init; }

            public record EducationHoldingContext {
                [JsonPropertyName("companyId")]
                public required string CompanyId { get; init; }

                [JsonPropertyName("name")]
                public required string Name { get; init; }

                [JsonPropertyName("tickerCode")]
                public required string TickerCode { get; init; }

                [JsonPropertyName("exchangeCode")]
                public required string ExchangeCode { get; init; }

                [JsonPropertyName("relationship")]
                public required string Relationship { get; init; }

                /// <summary>
                /// Kept as raw text rather than parsed into a date type, so callers must do any
                /// parsing and handle any format problems themselves.
                /// </summary>
                [JsonPropertyName("verifiedAt")]
                public required string VerifiedAt { get; init; }

                [JsonPropertyName("frankingStatus")]
                public required string FrankingStatus { get; init; }

                [JsonPropertyName("frankingDataAvailable")]
                public required bool FrankingDataAvailable { get; init; }
            }
        }
    }
}

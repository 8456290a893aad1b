/*
 * Describes the data returned by an operation named GetTrendingMentions, as records read and
 * written with System.Text.Json. The root holds one trendingMentions result, which carries a list
 * of topics and a list of influencers. Each JSON property name is fixed by an attribute, so
 * renaming a C# property leaves the wire format unchanged. The default! initializers only silence
 * nullability warnings; nothing here ensures that a field is present in the JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetTrendingMentionsData : IOperationData
{
    /// <summary>
    /// Static, so callers can read the name from the type itself without an instance.
    /// </summary>
    public static string OperationName => "GetTrendingMentions";

    [JsonPropertyName("trendingMentions")]
    public TrendingMentionsResult TrendingMentions { get; init; } = default!;

    public record TrendingMentionsResult
    {
        [JsonPropertyName("topics")]
        public List<TrendingMentionTopic> Topics { get; init; } = default!;

        [JsonPropertyName("influencers")]
        public List<SocialInfluencer> Influencers { get; init; } = default!;

        public record TrendingMentionTopic
        {
            [JsonPropertyName("topic")]
            public string Topic { get; init; } = default!;

            /// <summary>
            /// A missing volume reads as 0 and cannot be told apart from a real zero.
            /// </summary>
            [JsonPropertyName("volume")]
            public int Volume { get; init; }

            [JsonPropertyName("trendDirection")]
            public string TrendDirection { get; init; } = default!;

            /// <summary>
            /// Nullable, so an absent or null changePct stays null instead of becoming 0.
            /// </summary>
            [JsonPropertyName("changePct")]
            public double? ChangePct { get; init; }

            [JsonPropertyName("sentiment")]
            public string Sentiment { get; init; } = default!;

            /// <summary>
            /// Declared non-nullable here, unlike the influencer's company fields, so each topic is
            /// expected to name a company.
            /// </summary>
            [JsonPropertyName("companyId")]
            public string CompanyId { get; init; } = default!;

            [JsonPropertyName("companyName")]
            public string CompanyName { get; init; } = default!;

            [JsonPropertyName("ticker")]
            public string? Ticker { get; init; }

            [JsonPropertyName("exchange")]
            public string? Exchange { get; init; }

            [JsonPropertyName("logo")]
            public string? Logo { get; init; }

            [JsonPropertyName("sampleExcerpt")]
            public string SampleExcerpt { get; init; } = default!;

            [JsonPropertyName("sampleUrl")]
            public string? SampleUrl { get; init; }
        }

        public record SocialInfluencer
        {
            [JsonPropertyName("handle")]
            public string Handle { get; init; } = default!;

            [JsonPropertyName("name")]
            public string Name { get; init; } = default!;

            [JsonPropertyName("verified")]
            public bool Verified { get; init; }

            [JsonPropertyName("platforms")]
            public List<string> Platforms { get; init; } = default!;

            [JsonPropertyName("reach")]
            public int Reach { get; init; }

            [JsonPropertyName("mentionCount")]
            public int MentionCount { get; init; }

            [JsonPropertyName("sentiment")]
            public string Sentiment { get; init; } = default!;

            /// <summary>
            /// The company fields are nullable, so an influencer need not be tied to a company.
            /// </summary>
            [JsonPropertyName("companyId")]
            public string? CompanyId { get; init; }

            [JsonPropertyName("companyName")]
            public string? CompanyName { get; init; }

            [JsonPropertyName("ticker")]
            public string? Ticker { get; init; }

            [JsonPropertyName("logo")]
            public string? Logo { get; init; }

            /// <summary>
            /// Non-nullable like the topic excerpt, although the influencer has no matching URL
            /// field.
            /// </summary>
            [JsonPropertyName("sampleExcerpt")]
            public string SampleExcerpt { get; init; } = default!;
        }
    }
}

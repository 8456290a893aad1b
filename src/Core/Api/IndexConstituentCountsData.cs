using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Generated type representing the anonymous object projection of the IndexConstituentCounts query operation.
/// public class IndexConstituentCountsData {
///   indexConstituentCounts: [IndexConstituentCount!]!
/// }
/// </summary>
public sealed record IndexConstituentCountsData : IOperationData
{
    /// <summary>
    /// Distinct, non-null constituent company counts per major market index.
    /// </summary>
    [JsonPropertyName("indexConstituentCounts")]
    public List<IndexConstituentCount> IndexConstituentCounts { get; init; }

    /// <summary>
    /// The name of this generated operation.
    /// </summary>
    public static string OperationName => "IndexConstituentCounts";

    /// <summary>
    /// Generated type representing the anonymous object projection of the indexConstituentCounts field.
    /// public record IndexConstituentCount {
    ///   symbol: String!
    ///   constituentCount: Int!
    /// }
    /// </summary>
    public record IndexConstituentCount
    {
        /// <summary>
        /// An index symbol entitled to display counts.
        /// </summary>
        [JsonPropertyName("symbol")]
        public string Symbol { get; init; }

        /// <summary>
        /// Number of distinct constituent companies.
        /// </summary>
        [JsonPropertyName("constituentCount")]
        public int ConstituentCount { get; init; }
    }
}

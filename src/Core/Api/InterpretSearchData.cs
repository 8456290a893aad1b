using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Generated type representing the anonymous object projection of the InterpretSearch query operation.
/// public class InterpretSearchData {
///   interpretSearch: SearchInterpretation!
/// }
/// </summary>
public sealed record InterpretSearchData : IOperationData
{
    /// <summary>
    /// The AI's read of a free-text search query.
    /// </summary>
    [JsonPropertyName("interpretSearch")]
    public SearchInterpretation InterpretSearch { get; init; }

    /// <summary>
    /// The name of this generated operation.
    /// </summary>
    public static string OperationName => "InterpretSearch";

    /// <summary>
    /// Generated type representing the anonymous object projection of the interpretSearch field.
    /// public record SearchInterpretation {
    ///   restatement: String!
    ///   matchedCompanyCount: Int!
    ///   lowConfidence: Boolean!
    ///   notes: [String!]!
    /// }
    /// </summary>
    public record SearchInterpretation
    {
        /// <inheritdoc cref="API.SearchInterpretation.Restatement" />
        [JsonPropertyName("restatement")]
        public string Restatement { get; init; }

        /// <inheritdoc cref="API.SearchInterpretation.MatchedCompanyCount" />
        [JsonPropertyName("matchedCompanyCount")]
        public int MatchedCompanyCount { get; init; }

        /// <inheritdoc cref="API.SearchInterpretation.LowConfidence" />
        [JsonPropertyName("lowConfidence")]
        public bool LowConfidence { get; init; }

        /// <inheritdoc cref="API.SearchInterpretation.Notes" />
        [JsonPropertyName("notes")]
        public List<string> Notes { get; init; }
    }
}

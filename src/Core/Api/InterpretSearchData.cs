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
        [JsonPropertyName("restatement")]
        public string Restatement { get; init; }

        [JsonPropertyName("matchedCompanyCount")]
        public int MatchedCompanyCount { get; init; }

        [JsonPropertyName("lowConfidence")]
        public bool LowConfidence { get; init; }

        [JsonPropertyName("notes")]
        public List<string> Notes { get; init; }
    }
}

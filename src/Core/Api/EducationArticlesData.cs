using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Education-article index data.
/// </summary>
public sealed record EducationArticlesData : IOperationData {
    /// <summary>
    /// Must match the query name for the article index.
    /// </summary>
    public static string OperationName => "EducationArticles";

    /// <summary>
    /// Education-article index rows.
    /// 
    /// May be empty.
    /// </summary>
    [JsonPropertyName("educationArticles")]
    public required List<EducationArticleSummary> EducationArticles { get; init; }
}

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Generated type representing the anonymous object projection of the IndexConstituents query operation.
/// public class IndexConstituentsData {
///   indexConstituents: [FlowCompanyRow!]!
/// }
/// </summary>
public sealed record IndexConstituentsData : IOperationData
{
    /// <summary>
    /// Companies tagged as constituents of a major market index.
    /// </summary>
    [JsonPropertyName("indexConstituents")]
    public List<FlowCompanyRow> IndexConstituents { get; init; }

    /// <summary>
    /// The name of this generated operation.
    /// </summary>
    public static string OperationName => "IndexConstituents";
}

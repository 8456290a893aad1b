using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Response shape for trending companies, returned as company rows.
/// </summary>
public sealed record GetTrendingData : IOperationData
{
    public static string OperationName { get; } = "GetTrending";

    [JsonPropertyName("trending")]
    public required List<FlowCompanyRow> Trending { get; init; }
}

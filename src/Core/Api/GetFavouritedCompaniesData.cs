/*
 * Maps a JSON object that pairs a FlowCompanyRow list with an integer count. Both are required, so
 * deserialization fails if either is missing.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetFavouritedCompaniesData : IOperationData
{
    public static string OperationName { get; } = "GetFavouritedCompanies";

    [JsonPropertyName("favouritedCompanies")]
    public required List<FlowCompanyRow> FavouritedCompanies { get; init; }

    [JsonPropertyName("unresolvedFollowCount")]
    public required int UnresolvedFollowCount { get; init; }
}

/*
 * Maps a JSON object whose companyQuotes array deserializes into a list of FlowCompanyQuote
 * entries.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetCompanyQuotesData : IOperationData
{
    public static string OperationName { get; } = "GetCompanyQuotes";

    [JsonPropertyName("companyQuotes")]
    public required List<FlowCompanyQuote> CompanyQuotes { get; init; }
}

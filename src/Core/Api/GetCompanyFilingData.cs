/*
 * Holds the GetCompanyFiling result: a single Filing read from the companyFiling JSON key.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetCompanyFilingData : IOperationData
{
    public static string OperationName => "GetCompanyFiling";

    [JsonPropertyName("companyFiling")]
    public required Filing CompanyFiling { get; init; }
}

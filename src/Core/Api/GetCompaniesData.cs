using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Data envelope for the GetCompanies operation response.
/// </summary>
public sealed record GetCompaniesData : IOperationData
{
    /// <summary>
    /// Wire-format operation name, sent as the request's operationName.
    /// </summary>
    public static string OperationName => "GetCompanies";

    /// <summary>
    /// The reply nests a second "companies" object inside this one, so the list sits at
    /// data.companies.companies.
    /// </summary>
    [JsonPropertyName("companies")]
    public required CompaniesResponse Companies { get; init; }

    public record CompaniesResponse
    {
        [JsonPropertyName("companies")]
        public required List<FlowCompanyRow> Companies { get; init; }

        /// <summary>
        /// Not required, so a reply without "total" deserializes as zero; it can exceed the list's
        /// length when only one page is returned.
        /// </summary>
        [JsonPropertyName("total")]
        public int Total { get; init; }
    }
}

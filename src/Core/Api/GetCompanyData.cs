using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Response data for the GetCompany operation — single company detail.
/// </summary>
public sealed record GetCompanyData : IOperationData
{
    /// <summary>
    /// Wire-format operation name, sent as the request's operationName.
    /// </summary>
    public static string OperationName => "GetCompany";

    /// <summary>
    /// Required, so a reply that lacks "company" fails deserialization.
    /// </summary>
    [JsonPropertyName("company")]
    public required FlowCompanyHero Company { get; init; }
}

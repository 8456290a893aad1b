/*
 * Holds the GetCompanyFinancials result: the company object, read from the company key into a
 * FlowCompanyFinancials record.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record GetCompanyFinancialsData : IOperationData
{
    public static string OperationName => "GetCompanyFinancials";

    [JsonPropertyName("company")]
    public required FlowCompanyFinancials Company { get; init; }
}

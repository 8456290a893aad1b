/*
 * Holds the GetCompanyFilings result: the list of Filing records read from the companyFilings key,
 * in JSON order.
 */
using System.Text.Json.Serialization;

using System.Collections.Generic;

namespace Weldefen.Core.Api;

#nullable enable

public sealed record GetCompanyFilingsData : IOperationData
{
    public static string OperationName => "GetCompanyFilings";

    [JsonPropertyName("companyFilings")]
    public required List<Filing> CompanyFilings { get; init; }
}

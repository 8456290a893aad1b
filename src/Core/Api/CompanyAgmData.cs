/*
 * Payload of the CompanyAgm operation: an AgmWidget holding the upcoming and most recent past AGM
 * events.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record CompanyAgmData : IOperationData
{
    public static string OperationName => "CompanyAgm";

    [JsonPropertyName("companyAgm")]
    public required CompanyAgmData.AgmWidget CompanyAgm { get; init; }

    /// <summary>
    /// Both properties are required yet nullable, so each key must appear in the JSON but may carry
    /// null.
    /// </summary>
    public record AgmWidget
    {
        [JsonPropertyName("upcoming")]
        public required AgmEvent? Upcoming { get; init; }

        [JsonPropertyName("mostRecentPast")]
        public required AgmEvent? MostRecentPast { get; init; }
    }
}

/*
 * The shape both SubmitCustodialVerificationData and SubmitHinChessVerificationData return. Every
 * member is a nullable string, so a field the reply omits is null.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// A company verification request.
/// </summary>
public record VerificationRequest
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("companyId")]
    public string? CompanyId { get; init; }

    [JsonPropertyName("method")]
    public string? Method { get; init; }

    [JsonPropertyName("status")]
    public string? Status { get; init; }

    /// <summary>
    /// Kept as the server's text; no date parsing happens here.
    /// </summary>
    [JsonPropertyName("submittedAt")]
    public string? SubmittedAt { get; init; }

    [JsonPropertyName("rejectionReason")]
    public string? RejectionReason { get; init; }
}

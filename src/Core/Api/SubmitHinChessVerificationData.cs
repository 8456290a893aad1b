/*
 * Carries the SubmitHinChessVerification reply as a VerificationRequest; the literal below must
 * match the embedded .graphql file's name.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Weldefen.Core.Api
{
public sealed record SubmitHinChessVerificationData : IOperationData
{
    public static string OperationName => "SubmitHinChessVerification";
    [JsonPropertyName("submitHinChessVerification")]
    public VerificationRequest? SubmitHinChessVerification { get; init; }
}
}

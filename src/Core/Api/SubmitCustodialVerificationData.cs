/*
 * Carries the SubmitCustodialVerification reply as a VerificationRequest; the literal below must
 * match the embedded .graphql file's name.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace Weldefen.Core.Api
{
public sealed record SubmitCustodialVerificationData : IOperationData
{
    public static string OperationName => "SubmitCustodialVerification";
    [JsonPropertyName("submitCustodialVerification")]
    public VerificationRequest? SubmitCustodialVerification { get; init; }
}
}

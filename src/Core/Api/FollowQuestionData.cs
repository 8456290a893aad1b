/*
 * Response payload for the FollowQuestion operation, carrying one boolean result from the
 * "followQuestion" field.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record FollowQuestionData : IOperationData
{
    [JsonPropertyName("followQuestion")]
    public required bool FollowQuestion { get; init; }

    public static string OperationName => "FollowQuestion";
}

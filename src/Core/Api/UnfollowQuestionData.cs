/*
 * Maps the JSON field unfollowQuestion to a boolean, under the operation name UnfollowQuestion.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record UnfollowQuestionData : IOperationData
{
    public static string OperationName => "UnfollowQuestion";

    [JsonPropertyName("unfollowQuestion")]
    public bool UnfollowQuestion { get; init; }
}

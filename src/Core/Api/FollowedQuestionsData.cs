/*
 * Response payload for the FollowedQuestions operation: a list read from the "followedQuestions"
 * JSON field, which must be present.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record FollowedQuestionsData : IOperationData
{
    [JsonPropertyName("followedQuestions")]
    public required List<FollowedQuestionFields> FollowedQuestions { get; init; }

    public static string OperationName => "FollowedQuestions";
}

/*
 * Reply of the AgmQuestions operation, with the questions read from the agmQuestions field.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record AgmQuestionsData : IOperationData
{
    public static string OperationName { get; } = "AgmQuestions";

    [JsonPropertyName("agmQuestions")]
    public List<AgmQuestion> AgmQuestions { get; init; }
}

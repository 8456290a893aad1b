/*
 * Holds the SubmitAgmQuestion result, deserializing the submitAgmQuestion JSON key into an
 * AgmQuestion object.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record SubmitAgmQuestionData : IOperationData
{
    [JsonPropertyName("submitAgmQuestion")]
    public AgmQuestion SubmitAgmQuestion { get; init; }
    
    public static string OperationName =>  "SubmitAgmQuestion";
}

/*
 * Wraps the FollowedQuestion operation result, whose followedQuestion JSON object is deserialized
 * into FollowedQuestionFields.
 */
using System.Text.Json.Serialization;
using System.Text.Json;


namespace Weldefen.Core.Api;

#nullable enable

public sealed record FollowedQuestionData : IOperationData
{
    public static string OperationName => "FollowedQuestion";

    [global::System.Text.Json.Serialization.JsonPropertyName("followedQuestion")]
    public FollowedQuestionFields FollowedQuestion { get; init; } = default!;
}

using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

#nullable enable

/// <summary>
/// Toggle upvote on an AGM question
/// </summary>
public sealed record UpvoteAgmQuestionData : IOperationData
{
    /// <summary>
    /// Used to pair this record with the server operation of the same name; a mismatch leaves the
    /// response unread.
    /// </summary>
    public static string OperationName => "UpvoteAgmQuestion";

    /// <summary>
    /// Null when the server returns no question for the toggled upvote.
    /// </summary>
    [JsonPropertyName("upvoteAgmQuestion")]
    public AgmQuestion? UpvoteAgmQuestion { get; init; }
}

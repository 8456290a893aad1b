/*
 * Carries the boolean JSON result of ModerateForumContent; an absent key leaves the value false.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record ModerateForumContentData : IOperationData
    {
        [JsonPropertyName("moderateForumContent")]
        public bool ModerateForumContent { get; init; }

        public static string OperationName => "ModerateForumContent";
    }
}

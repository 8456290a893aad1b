/*
 * Reply of QuestionAskedByOthers: a question identified by Key, with a display Label, a count of
 * others, whether the member follows it, and its answer fields.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record QuestionAskedByOthersData : IOperationData
    {
        public static string OperationName { get; } = "QuestionAskedByOthers";

        [JsonPropertyName("questionAskedByOthers")]
        public AskedByOthers QuestionAskedByOthers { get; init; }
        public record AskedByOthers
        {
            [JsonPropertyName("key")]
            public string Key { get; init; }

            [JsonPropertyName("label")]
            public string Label { get; init; }

            [JsonPropertyName("others")]
            public int Others { get; init; }

            [JsonPropertyName("following")]
            public bool Following { get; init; }

            /// <summary>
            /// Reuses the shared answer shape, so this reply deserializes answers the same way
            /// other question operations do.
            /// </summary>
            [JsonPropertyName("answer")]
            public QuestionAnswerFields Answer { get; init; }
        }
    }
}

/*
 * Holds the deserialized "CompanyAnswers" response: a list of question-and-answer entries, each
 * with a nested citation record. System.Text.Json fills every property through its init accessor,
 * matching the camelCase JsonPropertyName names, so an instance cannot change after it is built.
 * Any JSON member that is absent leaves its field null. OperationName is static, so it is read
 * from the type rather than from an instance.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record CompanyAnswersData : IOperationData
    {
        /// <summary>
        /// The reference is readonly but the list itself can still be modified. Record equality
        /// compares this list by reference, so two instances holding equal answers in separate
        /// lists are not equal.
        /// </summary>
        private readonly List<CompanyAnswersData.CompanyAnswer> _companyAnswers;
        public static string OperationName => "CompanyAnswers";

        [JsonPropertyName("companyAnswers")]
        public List<CompanyAnswersData.CompanyAnswer> CompanyAnswers
        {
            get => _companyAnswers;
            init => _companyAnswers = value;
        }

        /// <summary>
        /// Every field keeps the raw JSON string. Nothing here checks that Id is present or unique,
        /// or that Answer is non-empty.
        /// </summary>
        public record CompanyAnswer
        {
            private readonly string _id;
            private readonly string _question;
            private readonly string _answer;
            /// <summary>
            /// The date is kept as unparsed text, so callers must parse it before sorting or
            /// comparing dates.
            /// </summary>
            private readonly string _publishedAt;
            private readonly CompanyAnswerCitation _citation;

            [JsonPropertyName("id")]
            public string Id
            {
                get => _id;
                init => _id = value;
            }

            [JsonPropertyName("question")]
            public string Question
            {
                get => _question;
                init => _question = value;
            }

            [JsonPropertyName("answer")]
            public string Answer
            {
                get => _answer;
                init => _answer = value;
            }

            [JsonPropertyName("publishedAt")]
            public string PublishedAt
            {
                get => _publishedAt;
                init => _publishedAt = value;
            }

            /// <summary>
            /// This is null when the response has no "citation" member, so callers must check it
            /// before reading its fields.
            /// </summary>
            [JsonPropertyName("citation")]
            public CompanyAnswerCitation Citation
            {
                get => _citation;
                init => _citation = value;
            }

            /// <summary>
            /// The citation has its own "publishedAt" value, separate from the answer's, and the
            /// two are not required to match.
            /// </summary>
            public record CompanyAnswerCitation
            {
                private readonly string _documentId;
                private readonly string _title;
                private readonly string _url;
                private readonly string _publishedAt;

                [JsonPropertyName("documentId")]
                public string DocumentId
                {
                    get => _documentId;
                    init
                    {
                        _documentId = value;
                    }
                }

                [JsonPropertyName("title")]
                public string Title
                {
                    get => _title;
                    init
                    {
                        _title = value;
                    }
                }

                [JsonPropertyName("url")]
                public string Url
                {
                    get => _url;
                    init
                    {
                        _url = value;
                    }
                }

                [JsonPropertyName("publishedAt")]
                public string PublishedAt
                {
                    get => _publishedAt;
                    init
                    {
                        _publishedAt = value;
                    }
                }
            }
        }
    }
}

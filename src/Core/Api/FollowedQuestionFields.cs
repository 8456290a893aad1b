using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Followed-questions feed row: the question's company, key, label and text,
/// follow state, the nested company preview under "company" and the answer.
/// </summary>
public record FollowedQuestionFields
{
    [JsonPropertyName("companyId")] public string CompanyId { get; init; }
    [JsonPropertyName("key")] public string Key { get; init; }
    [JsonPropertyName("label")] public string Label { get; init; }
    [JsonPropertyName("question")] public string Question { get; init; }
    /// <summary>
    /// A missing count reads as 0 and a missing flag as false, so neither can be told apart from a
    /// sent value.
    /// </summary>
    [JsonPropertyName("followers")] public int Followers { get; init; }
    [JsonPropertyName("following")] public bool Following { get; init; }
    /// <summary>
    /// FollowedAt is kept as the raw JSON string; no date parsing happens here.
    /// </summary>
    [JsonPropertyName("followedAt")] public string FollowedAt { get; init; }
    [JsonPropertyName("unread")] public bool Unread { get; init; }
    /// <summary>
    /// Company and Answer are null when their JSON objects are absent or null.
    /// </summary>
    [JsonPropertyName("company")] public FlowCompanyRow? Company { get; init; }
    [JsonPropertyName("answer")] public QuestionAnswerFields? Answer { get; init; }
}

using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace Weldefen.Core.Api;
/// <summary>
/// CreateForumPostData
/// </summary>
public sealed record CreateForumPostData : IOperationData {
  #nullable disable
  /// <summary>
  /// The name of the operation.
  /// </summary>
  public static string OperationName {
    // This name must stay identical to the operation that returns createForumPost, or the response
    // is matched to the wrong data type.
    get {
      // Nullable checks are off from here through ForumPost, so Body, Sources and the timestamps
      // may be null when the JSON omits them, and reading them without a check can fail.
      return "CreateForumPost";
    }
  }
  /// <summary>
  /// ForumPost
  /// </summary>
  public record ForumPost {
    /// <summary>
    /// id
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; init; }
    /// <summary>
    /// threadId
    /// </summary>
    [JsonPropertyName("threadId")]
    public string ThreadId { get; init; }
    /// <summary>
    /// companyId
    /// </summary>
    [JsonPropertyName("companyId")]
    public string CompanyId { get; init; }
    /// <summary>
    /// authorUserId
    /// </summary>
    [JsonPropertyName("authorUserId")]
    public string AuthorUserId { get; init; }
    /// <summary>
    /// authorDisplayName
    /// </summary>
    [JsonPropertyName("authorDisplayName")]
    public string AuthorDisplayName { get; init; }
    /// <summary>
    /// body
    /// </summary>
    [JsonPropertyName("body")]
    public string Body { get; init; }
    /// <summary>
    /// isIssuerReply
    /// </summary>
    [JsonPropertyName("isIssuerReply")]
    public bool IsIssuerReply { get; init; }
    /// <summary>
    /// pinned
    /// </summary>
    [JsonPropertyName("pinned")]
    public bool Pinned { get; init; }
    /// <summary>
    /// sources
    /// </summary>
    [JsonPropertyName("sources")]
    public List<ForumPostSource> Sources { get; init; }
    /// <summary>
    /// createdAt
    /// </summary>
    [JsonPropertyName("createdAt")]
    public string CreatedAt { get; init; }
    /// <summary>
    /// updatedAt
    /// </summary>
    [JsonPropertyName("updatedAt")]
    public string UpdatedAt { get; init; }
  }
  #nullable restore
  /// <summary>
  /// createForumPost
  /// </summary>
  [JsonPropertyName("createForumPost")]
  public CreateForumPostData.ForumPost CreateForumPost { get; init; }
}
#nullable enable

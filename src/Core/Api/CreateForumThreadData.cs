using System.Text.Json.Serialization;
namespace Weldefen.Core.Api;
/// <summary>
/// CreateForumThreadData
/// </summary>
public sealed record CreateForumThreadData : IOperationData {
  #nullable disable
  /// <summary>
  /// The name of the operation.
  /// </summary>
  public static string OperationName {
    // This name must stay identical to the operation that returns createForumThread, or the
    // response is matched to the wrong data type.
    get {
      // Nullable checks are off through ForumThread, so an absent postCount or pinned reads as 0
      // or false rather than failing, and absent strings stay null.
      return "CreateForumThread";
    }
  }
  /// <summary>
  /// ForumThread
  /// </summary>
  public record ForumThread {
    /// <summary>
    /// id
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; init; }
    /// <summary>
    /// companyId
    /// </summary>
    [JsonPropertyName("companyId")]
    public string CompanyId { get; init; }
    /// <summary>
    /// title
    /// </summary>
    [JsonPropertyName("title")]
    public string Title { get; init; }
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
    /// type
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; init; }
    /// <summary>
    /// pinned
    /// </summary>
    [JsonPropertyName("pinned")]
    public bool Pinned { get; init; }
    /// <summary>
    /// postCount
    /// </summary>
    [JsonPropertyName("postCount")]
    public int PostCount { get; init; }
    /// <summary>
    /// lastActivityAt
    /// </summary>
    [JsonPropertyName("lastActivityAt")]
    public string LastActivityAt { get; init; }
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
  /// createForumThread
  /// </summary>
  [JsonPropertyName("createForumThread")]
  public CreateForumThreadData.ForumThread CreateForumThread { get; init; }
}
#nullable enable

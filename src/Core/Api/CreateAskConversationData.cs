using System.Text.Json.Serialization;
namespace Weldefen.Core.Api;
/// <summary>
/// CreateAskConversationData
/// </summary>
public sealed record CreateAskConversationData : IOperationData {
  #nullable disable
  /// <summary>
  /// The name of the operation.
  /// </summary>
  public static string OperationName {
    // The returned text is used as-is as the operation name, so changing it changes which
    // operation this data is tied to.
    get {
      return "CreateAskConversation";
    }
  }
  #nullable restore
  /// <summary>
  /// createAskConversation
  /// </summary>
  [JsonPropertyName("createAskConversation")]
  public AskAiConversationFields CreateAskConversation { get; init; }
}
#nullable enable

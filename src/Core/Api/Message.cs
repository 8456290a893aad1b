namespace Weldefen.Core.Api;

/// <summary>
/// A message in a conversation: the same shape SendMessage returns for the message it stored.
/// </summary>
public record Message : SendMessageData.Message;

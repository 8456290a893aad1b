/*
 * Defines event kinds as sealed records nested in one abstract record, so a consumer can
 * pattern-match on which kind it received.
 */
namespace Weldefen.Core;

public abstract record AskEvent {
    public sealed record TextDelta(string Text) : AskEvent;
    public sealed record Sources(System.Collections.Generic.IReadOnlyList<AskSource> List) : AskEvent;
    public sealed record LowConfidence(string Reason) : AskEvent;
    public sealed record Conversation(string Id) : AskEvent;
    public sealed record Finish : AskEvent;
    /// <summary>
    /// Unreadable defaults to false when omitted.
    /// </summary>
    public sealed record Failure(string Message, bool Unreadable = false) : AskEvent;
}

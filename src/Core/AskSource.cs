/*
 * A record holding a title, source URL and internal document id.
 */
namespace Weldefen.Core;

public sealed record AskSource(string Title, string SourceUrl, string InternalDocId);

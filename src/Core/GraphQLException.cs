namespace Weldefen.Core;

/// <summary>
/// The server answered with GraphQL errors. Code is the first error's extensions code; an
/// UNAUTHENTICATED one means the access token was refused, which the client answers with one
/// refresh and one retry and the session answers by signing out.
/// </summary>
public sealed class GraphQLException(IReadOnlyList<string> messages, string? code)
    : Exception(messages.FirstOrDefault() ?? "The request failed.")
{
    public IReadOnlyList<string> Messages { get; } = messages;

    public string? Code { get; } = code;

    public bool IsAuthentication => Code == "UNAUTHENTICATED";
}

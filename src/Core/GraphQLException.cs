namespace Weldefen.Core;

/// <summary>
/// The server answered with GraphQL errors. Code is an error's extensions code: UNAUTHENTICATED
/// if any error has it, else the first error's. UNAUTHENTICATED means the access token was
/// refused, which the client answers with one refresh and one retry and the session answers by
/// signing out.
/// </summary>
public sealed class GraphQLException(IReadOnlyList<string> messages, string? code)
    : Exception(messages.FirstOrDefault() ?? "The request failed.")
{
    public IReadOnlyList<string> Messages { get; } = messages;

    public string? Code { get; } = code;

    public bool IsAuthentication => Code == "UNAUTHENTICATED";
}

using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Weldefen.Core;

/// <summary>
/// A given transport failure has to read the same whichever screen's request happened to carry it.
/// </summary>
public static class ErrorText
{
    /// <summary>Didn't reach the server at all, as opposed to reaching it and being refused.</summary>
    public static bool IsOffline(this Exception error) => error switch
    {
        HttpRequestException { StatusCode: null } or HttpRequestException { InnerException: SocketException } => true,

        // A timeout counts as offline; a cancellation the user asked for does not.
        TaskCanceledException { InnerException: TimeoutException } => true,

        _ => false,
    };

    /// <summary>
    /// Offline is checked first, so an offline failure reads the same whatever exception type
    /// carried it.
    /// </summary>
    public static string UserMessage(this Exception error) => error switch
    {
        var e when e.IsOffline() => "You're offline.",
        GraphQLException g => g.Messages.FirstOrDefault() ?? "The request failed.",
        ApiException a => a.Message,
        CryptographicException => "Windows wouldn't let Weldefen store your sign-in securely on this PC, so you're still signed out.",
        _ => "Something went wrong.",
    };
}

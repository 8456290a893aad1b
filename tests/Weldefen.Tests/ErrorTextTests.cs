/*
 * Feeds a table of exceptions through IsOffline and UserMessage, and a set of error bodies through
 * ApiException.From, to pin the wording each failure shows.
 */
using System.Net;
using System.Net.Sockets;
using Weldefen.Core;
using Xunit;

namespace Weldefen.Tests;

/// <summary>How a failure reads, whichever request carried it.</summary>
public class ErrorTextTests
{
    /// <summary>
    /// No status, an inner SocketException even alongside a status, or an inner TimeoutException
    /// counts as offline. A bare cancellation or a server status does not, and reads generically.
    /// GraphQL and API errors show their own first message, or a fallback when there is none.
    /// </summary>
    public static TheoryData<Exception, bool, string> Failures => new()
    {
        { new HttpRequestException("down"), true, "You're offline." },
        { new HttpRequestException("reset", new SocketException(), HttpStatusCode.BadGateway), true, "You're offline." },
        { new TaskCanceledException("slow", new TimeoutException()), true, "You're offline." },
        { new TaskCanceledException("closed"), false, "Something went wrong." },
        { new HttpRequestException("The server answered 500.", null, HttpStatusCode.InternalServerError), false, "Something went wrong." },
        { new GraphQLException(["Not yours.", "Other"], "FORBIDDEN"), false, "Not yours." },
        { new GraphQLException([], null), false, "The request failed." },
        { new ApiException(429, "RATE_LIMITED", "Slow down."), false, "Slow down." },
    };

    [Theory, MemberData(nameof(Failures))]
    public void Offline_is_told_apart_from_a_refusal(Exception error, bool offline, string message)
    {
        Assert.Equal(offline, error.IsOffline());
        Assert.Equal(message, error.UserMessage());
    }

    [Theory]
    [InlineData("""{"message":["Code expired","Other"],"error":"CODE_EXPIRED","attemptsRemaining":"2","remainingAttempts":1,"retryAfterSeconds":30}""", "Code expired", "CODE_EXPIRED", 1, 30)]
    [InlineData("""{"message":"Wrong code","code":"INVALID_CODE","error":"x","attemptsRemaining":4}""", "Wrong code", "INVALID_CODE", 4, null)]
    [InlineData("<html>busy</html>", "The request failed (503).", null, null, null)]
    public void Api_failures_are_read_from_the_error_body(string body, string message, string? code, int? attempts, int? retryAfter)
    {
        var e = ApiException.From(503, body);
        Assert.Equal((503, message, code, attempts, retryAfter), (e.Status, e.Message, e.Code, e.AttemptsRemaining, e.RetryAfterSeconds));
    }
}

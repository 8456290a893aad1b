using System;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Generated type representing the anonymous object projection of the IssueWidgetToken query operation.
/// public class IssueWidgetTokenData {
///   issueWidgetToken(scope: $scope!): String!
/// }
/// </summary>
public sealed record IssueWidgetTokenData : IOperationData
{
    /// <summary>
    /// Mints an unscoped, audience=&quot;widget&quot; API token for an embedded data-room viewer iframe, restricted to the caller's single company (= the caller's company for an admin, = the investor's company for an investor; an investor staged to a different company id is rejected). &apos;scope&apos; is CSV of preset scope names, default &quot;investor.view&quot;; the preset scopes are registered with audienceRestriction [widget] so ordinary tokens (PAT, weldefen CLI, investor) cannot carry them. Also 1 hour, revocable, revalidates the caller. Call it right before you need the embed URL and do not cache it.
    /// </summary>
    [JsonPropertyName("issueWidgetToken")]
    public string IssueWidgetToken { get; init; }

    /// <summary>
    /// The name of this generated operation.
    /// </summary>
    public static string OperationName => "IssueWidgetToken";
}

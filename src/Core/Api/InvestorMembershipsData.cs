using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Generated type representing the anonymous object projection of the InvestorMemberships query operation.
/// public class InvestorMembershipsData {
///   investorMemberships: [InvestorMembership!]!
/// }
/// </summary>
public sealed record InvestorMembershipsData : IOperationData
{
    /// <summary>
    /// Gets access to the list of investor data rooms a (signed-in or pending-claim) investor is a member of.
    /// </summary>
    [JsonPropertyName("investorMemberships")]
    public List<InvestorMembership> InvestorMemberships { get; init; }

    /// <summary>
    /// The name of this generated operation.
    /// </summary>
    public static string OperationName => "InvestorMemberships";

    /// <summary>
    /// Generated type representing the anonymous object projection of the investorMemberships field.
    /// public record InvestorMembership {
    ///   invitationId: String!
    ///   companyId: String!
    ///   companyName: String!
    ///   companySlug: String!
    ///   ticker: String
    ///   scope: String!
    ///   requiresAcceptance: Boolean!
    ///   pendingSignInUrl: String
    ///   lastSignInAt: String
    /// }
    /// </summary>
    public record InvestorMembership
    {
        /// <summary>
        /// The invitation id; it doubles as the sign-in URL token.
        /// </summary>
        [JsonPropertyName("invitationId")]
        public string InvitationId { get; init; }

        /// <summary>
        /// Marked non-null in the schema, so this arrives in every membership row; only Ticker,
        /// PendingSignInUrl and LastSignInAt may be null.
        /// </summary>
        [JsonPropertyName("companyId")]
        public string CompanyId { get; init; }

        [JsonPropertyName("companyName")]
        public string CompanyName { get; init; }

        [JsonPropertyName("companySlug")]
        public string CompanySlug { get; init; }

        /// <summary>
        /// Nullable because the schema leaves ticker optional; callers must handle a company
        /// without one.
        /// </summary>
        [JsonPropertyName("ticker")]
        public string? Ticker { get; init; }

        /// <summary>
        /// Kept as the raw schema string; no enum mapping is applied during deserialization.
        /// </summary>
        [JsonPropertyName("scope")]
        public string Scope { get; init; }

        /// <summary>
        /// Whether the data room membership agreement must be (re-)accepted before opening.
        /// </summary>
        [JsonPropertyName("requiresAcceptance")]
        public bool RequiresAcceptance { get; init; }

        /// <summary>
        /// Nullable in the schema, so a membership row may arrive without a pending sign-in URL.
        /// </summary>
        [JsonPropertyName("pendingSignInUrl")]
        public string? PendingSignInUrl { get; init; }

        /// <summary>
        /// A string rather than a DateTime, so System.Text.Json passes the value through without
        /// parsing; any date handling is left to the caller.
        /// </summary>
        [JsonPropertyName("lastSignInAt")]
        public string? LastSignInAt { get; init; }
    }
}

/*
 * Describes the JSON response shapes for two operations: reading the current user's account and
 * deleting it. Each sealed record pairs a static OperationName with one property bound to the
 * top-level JSON key. The nested records mirror the user payload. All properties are init-only, so
 * System.Text.Json fills them during deserialization and they stay fixed afterwards.
 */
#pragma warning disable

using System.Collections.Generic;
using System.Text.Json.Serialization;

// ReSharper disable RedundantNameQualifier
// ReSharper disable MergeIntoPattern
// ReSharper disable MergeCastWithTypeCheck
// ReSharper disable ConvertCastPatternToIsPattern.1
// ReSharper disable LoopCanBeConvertedToQuery
namespace Weldefen.Core.Api
{
    /// <summary>
    /// The current user's full account data.
    /// </summary>
    public sealed record CurrentUserData : IOperationData
    {
        /// <summary>
        /// Static, so the operation name is read from the type without an instance.
        /// </summary>
        public static string OperationName => "CurrentUser";

        /// <summary>
        /// If the "currentUser" key is missing or null in the payload, this property stays null.
        /// </summary>
        [JsonPropertyName("currentUser")]
        public User CurrentUser { get; init; }

        public record User
        {
            [JsonPropertyName("id")]
            public string Id { get; init; }

            [JsonPropertyName("email")]
            public string Email { get; init; }

            [JsonPropertyName("displayName")]
            public string DisplayName { get; init; }

            [JsonPropertyName("avatarUri")]
            public string AvatarUri { get; init; }

            /// <summary>
            /// A missing or null JSON array leaves these lists null rather than empty, so callers
            /// must check before iterating.
            /// </summary>
            [JsonPropertyName("favouriteCompanyIds")]
            public List<string> FavouriteCompanyIds { get; init; }

            [JsonPropertyName("mutedFilingCompanyIds")]
            public List<string> MutedFilingCompanyIds { get; init; }

            [JsonPropertyName("companyAlertPreferences")]
            public List<CompanyAlertPreference> CompanyAlertPreferences { get; init; }

            [JsonPropertyName("portfolioAlertConfig")]
            public PortfolioAlertConfig PortfolioAlertConfig { get; init; }

            [JsonPropertyName("isOnboarded")]
            public bool IsOnboarded { get; init; }

            [JsonPropertyName("verifiedHoldings")]
            public List<VerifiedHolding> VerifiedHoldings { get; init; }

            [JsonPropertyName("issuerCompanyIds")]
            public List<string> IssuerCompanyIds { get; init; }

            [JsonPropertyName("investorOptIn")]
            public bool InvestorOptIn { get; init; }

            [JsonPropertyName("notificationSettings")]
            public NotificationSettings NotificationSettings { get; init; }

            /// <summary>
            /// Timestamps stay raw strings with no date parsing, so their format is whatever the
            /// payload carries.
            /// </summary>
            [JsonPropertyName("createdAt")]
            public string CreatedAt { get; init; }

            [JsonPropertyName("updatedAt")]
            public string UpdatedAt { get; init; }

            public record VerifiedHolding
            {
                [JsonPropertyName("companyId")]
                public string CompanyId { get; init; }

                /// <summary>
                /// Method and Status are plain strings rather than enums, so any value deserializes
                /// without error.
                /// </summary>
                [JsonPropertyName("method")]
                public string Method { get; init; }

                [JsonPropertyName("verifiedAt")]
                public string VerifiedAt { get; init; }

                [JsonPropertyName("status")]
                public string Status { get; init; }

            }

        }

    }

    /// <summary>
    /// Deletes the current user's account.
    /// </summary>
    public sealed record DeleteAccountData : IOperationData
    {
        public static string OperationName => "DeleteAccount";

        /// <summary>
        /// A missing "deleteAccount" key leaves this false, the bool default.
        /// </summary>
        [JsonPropertyName("deleteAccount")]
        public bool DeleteAccount { get; init; }

    }
}

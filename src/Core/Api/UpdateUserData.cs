using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

#nullable enable

/// <summary>
/// Update the authenticated user profile (display name, avatar, notification settings, favourites)
/// </summary>
public sealed record UpdateUserData : IOperationData
{
    /// <summary>
    /// Static so the operation name can be read from the type without an instance, through the
    /// IOperationData contract; it must match the server operation name exactly.
    /// </summary>
    public static string OperationName => "UpdateUser";

    /// <summary>
    /// The JSON key is the operation's root field, so the profile sits one level down. When the
    /// response carries no such field or a null one, this property stays null and callers must
    /// check it before reading the user.
    /// </summary>
    [JsonPropertyName("updateUser")]
    public User? UpdateUser { get; init; }

    /// <summary>
    /// A user account on the platform
    /// </summary>
    public record User
    {
        /// <summary>
        /// Unique user identifier
        /// </summary>
        [JsonPropertyName("id")]
        public string? Id { get; init; }

        /// <summary>
        /// User email address
        /// </summary>
        [JsonPropertyName("email")]
        public string? Email { get; init; }

        /// <summary>
        /// User display name
        /// </summary>
        [JsonPropertyName("displayName")]
        public string? DisplayName { get; init; }

        /// <summary>
        /// URL to user avatar image
        /// </summary>
        [JsonPropertyName("avatarUri")]
        public string? AvatarUri { get; init; }

        /// <summary>
        /// IDs of favourited companies
        /// </summary>
        [JsonPropertyName("favouriteCompanyIds")]
        public List<string>? FavouriteCompanyIds { get; init; }

        /// <summary>
        /// Whether the user has completed onboarding
        /// </summary>
        [JsonPropertyName("isOnboarded")]
        public bool IsOnboarded { get; init; }

        /// <summary>
        /// Whether user opts into investor features
        /// </summary>
        [JsonPropertyName("investorOptIn")]
        public bool InvestorOptIn { get; init; }

        /// <summary>
        /// Account creation timestamp
        /// </summary>
        [JsonPropertyName("createdAt")]
        public string? CreatedAt { get; init; }

        /// <summary>
        /// Last profile update timestamp
        /// </summary>
        [JsonPropertyName("updatedAt")]
        public string? UpdatedAt { get; init; }

        /// <summary>
        /// User notification preferences
        /// </summary>
        [JsonPropertyName("notificationSettings")]
        public NotificationSettingsData? NotificationSettings { get; init; }

        /// <summary>
        /// User notification preferences
        /// </summary>
        public record NotificationSettingsData
        {
            /// <summary>
            /// Master toggle for all push notifications
            /// </summary>
            [JsonPropertyName("pushEnabled")]
            public bool PushEnabled { get; init; }

            /// <summary>
            /// Notify when companies reply on threads
            /// </summary>
            [JsonPropertyName("companyReplies")]
            public bool CompanyReplies { get; init; }

            /// <summary>
            /// Notify on new announcements
            /// </summary>
            [JsonPropertyName("newAnnouncements")]
            public bool NewAnnouncements { get; init; }

            /// <summary>
            /// Notify on capital raise events
            /// </summary>
            [JsonPropertyName("capitalRaise")]
            public bool CapitalRaise { get; init; }

            /// <summary>
            /// Notify on AGM reminders
            /// </summary>
            [JsonPropertyName("agmReminders")]
            public bool AgmReminders { get; init; }

            /// <summary>
            /// Notify on forum replies
            /// </summary>
            [JsonPropertyName("forumReplies")]
            public bool ForumReplies { get; init; }

            /// <summary>
            /// Receive weekly digest
            /// </summary>
            [JsonPropertyName("weeklyDigest")]
            public bool WeeklyDigest { get; init; }

            /// <summary>
            /// Receive daily summary
            /// </summary>
            [JsonPropertyName("dailySummary")]
            public bool DailySummary { get; init; }

            /// <summary>
            /// Calendar reminders
            /// </summary>
            [JsonPropertyName("calendarReminders")]
            public bool CalendarReminders { get; init; }

            /// <summary>
            /// The quiet hours window is kept as raw strings for start, end and timezone, with no
            /// parsing here, so the format is whatever the server sends. A null object means the
            /// response held no quiet hours block, which is distinct from a block whose Enabled
            /// flag is false. Because the booleans above are non-nullable, a missing key
            /// deserializes as false, so an absent setting cannot be told apart from one turned
            /// off.
            /// </summary>
            [JsonPropertyName("quietHours")]
            public QuietHoursData? QuietHours { get; init; }

            /// <summary>
            /// Do-not-disturb time window
            /// </summary>
            public record QuietHoursData
            {
                /// <summary>
                /// Enable quiet hours schedule
                /// </summary>
                [JsonPropertyName("enabled")]
                public bool Enabled { get; init; }

                /// <summary>
                /// Start time
                /// </summary>
                [JsonPropertyName("start")]
                public string? Start { get; init; }

                /// <summary>
                /// End time
                /// </summary>
                [JsonPropertyName("end")]
                public string? End { get; init; }

                /// <summary>
                /// Timezone identifier
                /// </summary>
                [JsonPropertyName("timezone")]
                public string? Timezone { get; init; }
            }
        }
    }
}

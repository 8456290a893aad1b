using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// Announcements and events of the companies the member follows, mixed in one feed.
/// </summary>
public sealed record GetFollowingFeedData : IOperationData
{
    public static string OperationName => "GetFollowingFeed";

    [JsonPropertyName("followingFeed")]
    public required List<FollowingFeedItem> FollowingFeed { get; init; }

    /// <summary>
    /// Kind tells an announcement from an "event"; events carry EventDate and EventType, and may
    /// have no publish date.
    /// </summary>
    public record FollowingFeedItem
    {
        [JsonPropertyName("companyId")]
        public string? CompanyId { get; init; }

        [JsonPropertyName("kind")]
        public string? Kind { get; init; }

        [JsonPropertyName("publishedAt")]
        public string? PublishedAt { get; init; }

        [JsonPropertyName("eventDate")]
        public string? EventDate { get; init; }

        [JsonPropertyName("title")]
        public string? Title { get; init; }

        [JsonPropertyName("eventType")]
        public string? EventType { get; init; }

        [JsonPropertyName("isPriceSensitive")]
        public bool? IsPriceSensitive { get; init; }
    }
}

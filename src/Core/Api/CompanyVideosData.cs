using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

/// <summary>
/// A company's webcasts and videos, newest first.
/// </summary>
public sealed record CompanyVideosData : IOperationData
{
    public static string OperationName => "CompanyVideos";

    [JsonPropertyName("companyVideos")]
    public List<CompanyVideo>? CompanyVideos { get; init; }

    /// <summary>Url is played only when it is an absolute https address.</summary>
    public record CompanyVideo
    {
        [JsonPropertyName("title")]
        public string? Title { get; init; }

        [JsonPropertyName("category")]
        public string? Category { get; init; }

        [JsonPropertyName("duration")]
        public string? Duration { get; init; }

        [JsonPropertyName("publishedAt")]
        public string? PublishedAt { get; init; }

        [JsonPropertyName("url")]
        public string? Url { get; init; }
    }
}

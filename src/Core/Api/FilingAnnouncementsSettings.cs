/*
 * Pairs an on/off flag with a filter string; System.Text.Json requires both keys.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public record FilingAnnouncementsSettings
{
    [JsonPropertyName("enabled")]
    public required bool Enabled { get; init; }

    [JsonPropertyName("filter")]
    public required string Filter { get; init; }
}

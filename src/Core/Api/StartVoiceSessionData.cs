/*
 * Holds the JSON result of StartVoiceSession: a single grant object under startVoiceSession. It
 * carries two separate connection grants, live and agent, each with its own URL, token and expiry,
 * plus instruction text, an opening line and a cap in whole seconds.
 */
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api;

public sealed record StartVoiceSessionData : IOperationData
{
    [JsonPropertyName("startVoiceSession")]
    public VoiceSessionGrantEntity StartVoiceSession { get; init; }
    
    public static string OperationName =>  "StartVoiceSession";

    public record VoiceSessionGrantEntity
    {
        [JsonPropertyName("live")] 
        public VoiceLiveGrant Live { get; init; }

        [JsonPropertyName("agent")] 
        public VoiceAgentGrant Agent { get; init; }

        [JsonPropertyName("instructions")] 
        public string Instructions { get; init; }

        [JsonPropertyName("opening")] 
        public string Opening { get; init; }

        [JsonPropertyName("maxSeconds")] 
        public int MaxSeconds { get; init; }

        public record VoiceLiveGrant
        {
            [JsonPropertyName("url")] 
            public string Url { get; init; }

            [JsonPropertyName("model")] 
            public string Model { get; init; }

            [JsonPropertyName("token")] 
            public string Token { get; init; }

            /// <summary>
            /// ExpiresAt is typed as double, so a JSON number with a fractional part deserializes.
            /// A quoted string here would fail under default System.Text.Json settings.
            /// </summary>
            [JsonPropertyName("expiresAt")]
            public double ExpiresAt { get; init; }
        }

        /// <summary>
        /// Same shape as VoiceLiveGrant except that it has no model field, so only a URL, token and
        /// expiry come back for the agent connection.
        /// </summary>
        public record VoiceAgentGrant
        {
            [JsonPropertyName("url")] 
            public string Url { get; init; }

            [JsonPropertyName("token")] 
            public string Token { get; init; }

            [JsonPropertyName("expiresAt")]
            public double ExpiresAt { get; init; }
        }
    }
}

using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record LogoutData : IOperationData
    {
        public static string OperationName => "Logout";

        /// <summary>
        /// A bool, so an absent "logout" field reads as false.
        /// </summary>
        [JsonPropertyName("logout")]
        public bool Logout { get; init; }
    }
}

/*
 * Holds the SetCalendarItemState result as a single flag, so an absent setCalendarItemState key
 * leaves it false, the same as an explicit false.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Weldefen.Core;

namespace Weldefen.Core.Api
{
    public sealed record SetCalendarItemStateData : IOperationData
    {
        public static string OperationName
        {
            get => "SetCalendarItemState";
        }
        [JsonPropertyName("setCalendarItemState")]
        public bool SetCalendarItemState { get; init; } = false;
    }
}

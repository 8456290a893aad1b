/*
 * Maps the MoverExplanations JSON response to a list of headline records, each tied to a company
 * id and giving a source and publish time as text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MoverExplanationsData : IOperationData
    {
        /// <summary>
        /// Both the list and its entries are nullable, and a JSON null entry stays in the list as
        /// null.
        /// </summary>
        [JsonPropertyName("moverExplanations")]
        public List<MoverExplanation?>? MoverExplanations { get; init; }

        public static string OperationName => "MoverExplanations";
        public record MoverExplanation
        {
            [JsonPropertyName("companyId")]
            public string? CompanyId { get; init; }

            [JsonPropertyName("headline")]
            public string? Headline { get; init; }

            [JsonPropertyName("source")]
            public string? Source { get; init; }

            [JsonPropertyName("publishedAt")]
            public string? PublishedAt { get; init; }
        }
    }
}

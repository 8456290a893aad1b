/*
 * Holds the "CompanyAskSuggestions" response as a flat list of suggestion strings, taken from the
 * "companyAskSuggestions" JSON member. The list is null when that member is absent.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record CompanyAskSuggestionsData : IOperationData
    {
        private readonly List<string> _companyAskSuggestions;
        public static string OperationName => "CompanyAskSuggestions";

        [JsonPropertyName("companyAskSuggestions")]
        public List<string> CompanyAskSuggestions
        {
            get => _companyAskSuggestions;
            init => _companyAskSuggestions = value;
        }
    }
}

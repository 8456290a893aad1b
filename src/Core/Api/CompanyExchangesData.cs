/*
 * Models the "CompanyExchanges" response as a list of exchange summaries. Each summary has a code,
 * a name, a company count and some sample tickers. Deserialization sets each field once through
 * its init accessor, and the records hold no further logic.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record CompanyExchangesData : IOperationData
    {
        private readonly List<CompanyExchangesData.ExchangeSummary> _companyExchanges;
        public static string OperationName => "CompanyExchanges";

        [JsonPropertyName("companyExchanges")]
        public List<CompanyExchangesData.ExchangeSummary> CompanyExchanges
        {
            get => _companyExchanges;
            init => _companyExchanges = value;
        }

        public record ExchangeSummary
        {
            private readonly string _code;
            private readonly string _name;
            /// <summary>
            /// Because this is an int, a missing "companyCount" member becomes 0. That result
            /// cannot be told apart from an exchange that reports no companies.
            /// </summary>
            private readonly int _companyCount;
            /// <summary>
            /// No length, ordering or relation to CompanyCount is enforced here. The list is null
            /// when "sampleTickers" is absent.
            /// </summary>
            private readonly List<string> _sampleTickers;

            [JsonPropertyName("code")]
            public string Code
            {
                get => _code;
                init
                {
                    _code = value;
                }
            }

            [JsonPropertyName("name")]
            public string Name
            {
                get => _name;
                init
                {
                    _name = value;
                }
            }

            [JsonPropertyName("companyCount")]
            public int CompanyCount
            {
                get => _companyCount;
                init
                {
                    _companyCount = value;
                }
            }

            [JsonPropertyName("sampleTickers")]
            public List<string> SampleTickers
            {
                get => _sampleTickers;
                init
                {
                    _sampleTickers = value;
                }
            }
        }
    }
}

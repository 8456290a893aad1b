/*
 * Wraps the "CompanyScreener" response, whose single member is an object holding FlowCompanyRow
 * entries and a low-confidence flag. Both levels are set only through init accessors during
 * deserialization.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record CompanyScreenerData : IOperationData
    {
        /// <summary>
        /// This is null if the response has no "companyScreener" member, so check it before reading
        /// Companies.
        /// </summary>
        private readonly CompanyScreenerData.ScreenerResult _companyScreener;
        public static string OperationName => "CompanyScreener";

        [JsonPropertyName("companyScreener")]
        public CompanyScreenerData.ScreenerResult CompanyScreener
        {
            get => _companyScreener;
            init => _companyScreener = value;
        }

        public record ScreenerResult
        {
            private readonly List<FlowCompanyRow> _companies;
            /// <summary>
            /// Because this is a bool, an absent "lowConfidence" member reads as false, the same as
            /// an explicit false.
            /// </summary>
            private readonly bool _lowConfidence;

            [JsonPropertyName("companies")]
            public List<FlowCompanyRow> Companies
            {
                get => _companies;
                init
                {
                    _companies = value;
                }
            }

            [JsonPropertyName("lowConfidence")]
            public bool LowConfidence
            {
                get => _lowConfidence;
                init
                {
                    _lowConfidence = value;
                }
            }
        }
    }
}

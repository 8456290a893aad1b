using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Weldefen.Core.Api
{
    public sealed record MoverSparklinesData : IOperationData
    {


        /// <summary>
        /// This name pairs the record with its query; two records sharing one name would make the
        /// pairing ambiguous.
        /// </summary>
        public static string OperationName { get; } = "MoverSparklines";


        /// <summary>
        /// A missing "companyQuotes" key leaves this null, not empty, because System.Text.Json only
        /// sets properties that appear in the reply.
        /// </summary>
        [JsonPropertyName("companyQuotes")]
        public List<Company> CompanyQuotes { get; init; }
        public record Company
        {


            [JsonPropertyName("id")]
            public string Id { get; init; }

            /// <summary>
            /// Each point carries only a price, so its position in the list is the only ordering a
            /// sparkline can use.
            /// </summary>
            [JsonPropertyName("priceHistory")]
            public List<PricePoint> PriceHistory { get; init; }
            public record PricePoint
            {


                [JsonPropertyName("price")]
                public double Price { get; init; }
                public PricePoint() { }
            }
            public Company() { }
        }
        public MoverSparklinesData() { }




    }
    public sealed record MyVerificationRequestsData : IOperationData
    {


        public static string OperationName { get; } = "MyVerificationRequests";


        [JsonPropertyName("myVerificationRequests")]
        public List<VerificationRequest> MyVerificationRequests { get; init; }
        public MyVerificationRequestsData() { }




    }
    public sealed record MyVerificationStatusData : IOperationData
    {


        public static string OperationName { get; } = "MyVerificationStatus";


        /// <summary>
        /// Held as raw text, so an unexpected status value still deserializes instead of failing.
        /// </summary>
        [JsonPropertyName("myVerificationStatus")]
        public string MyVerificationStatus { get; init; }
        public MyVerificationStatusData() { }




    }
    public sealed record NewListingsData : IOperationData
    {


        public static string OperationName { get; } = "NewListings";


        [JsonPropertyName("newListings")]
        public List<RecentListing> NewListings { get; init; }
        public record RecentListing
        {


            [JsonPropertyName("companyId")]
            public string CompanyId { get; init; }

            [JsonPropertyName("name")]
            public string Name { get; init; }

            [JsonPropertyName("ticker")]
            public string Ticker { get; init; }

            [JsonPropertyName("sector")]
            public string Sector { get; init; }

            /// <summary>
            /// Kept as the raw reply text; nothing here parses it as a date, so any formatting or
            /// comparison must parse it first.
            /// </summary>
            [JsonPropertyName("dateListed")]
            public string DateListed { get; init; }

            [JsonPropertyName("logoUri")]
            public string LogoUri { get; init; }
            public RecentListing() { }
        }
        public NewListingsData() { }




    }
    public sealed record QuestionAskedByOthersData : IOperationData
    {


        public static string OperationName { get; } = "QuestionAskedByOthers";


        [JsonPropertyName("questionAskedByOthers")]
        public AskedByOthers QuestionAskedByOthers { get; init; }
        public record AskedByOthers
        {


            [JsonPropertyName("key")]
            public string Key { get; init; }

            [JsonPropertyName("label")]
            public string Label { get; init; }

            /// <summary>
            /// A count of other investors; a reply with a missing key deserializes to 0, which
            /// reads the same as nobody.
            /// </summary>
            [JsonPropertyName("others")]
            public int Others { get; init; }

            [JsonPropertyName("following")]
            public bool Following { get; init; }

            [JsonPropertyName("answer")]
            public QuestionAnswerFields Answer { get; init; }
            public AskedByOthers() { }
        }
        public QuestionAskedByOthersData() { }




    }
    public sealed record RecordActivityData : IOperationData
    {


        public static string OperationName { get; } = "RecordActivity";


        [JsonPropertyName("recordActivity")]
        public bool RecordActivity { get; init; }
        public RecordActivityData() { }




    }
}

// ReSharper disable once CheckNamespace
namespace Bribenia.DNS {
    public struct DNSResponse {
        public int Status;
        public DNSQuery[] Queries;
        public DNSAnswer[] Answers;

        /// <summary>
        /// True only for result code 0; QueryRecords also returns replies with code 3, for which
        /// this is false.
        /// </summary>
        public bool IsSuccess => Status == 0;

        public DNSResponse( int status, DNSQuery[] queries, DNSAnswer[] answers ) {
            Status = status;
            Queries = queries;
            Answers = answers;
        }
    }
} //Bribenia.DNS

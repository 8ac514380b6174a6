// ReSharper disable once CheckNamespace
namespace Bribenia.DNS {
    /// <summary>
    /// Record types by their QTYPE number.
    /// </summary>
    public enum DNSRecordType : ushort {
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        SRV = 33,
    } //DNSRecordType
} //Bribenia.DNS

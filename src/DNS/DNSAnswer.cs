// ReSharper disable once CheckNamespace
namespace Bribenia.DNS {
    /// <summary>
    /// One answer record; Data holds the raw record data.
    /// </summary>
    public struct DNSAnswer {
        public string Name;
        public DNSRecordType Type;
        public int Class;
        public int TTL;
        public int DataLength;
        public byte[] Data;

        public DNSAnswer( string name, DNSRecordType type, int @class, int ttl, int dataLength, byte[] data ) {
            Name = name;
            Type = type;
            Class = @class;
            TTL = ttl;
            DataLength = dataLength;
            Data = data;
        }
    } //DNSAnswer
} //Bribenia.DNS

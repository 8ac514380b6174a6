// ReSharper disable once CheckNamespace
namespace Bribenia.DNS {
    /// <summary>
    /// One question as parsed from a reply: the name with its trailing dot, the record type, and
    /// the class number as read.
    /// </summary>
    public struct DNSQuery {
        public string Name;
        public DNSRecordType Type;
        public int Class;

        public DNSQuery( string name, DNSRecordType type, int @class ) {
            Name = name;
            Type = type;
            Class = @class;
        }

        public override string ToString() =>
            $"{Name} {Type} {Class}";
    } //DNSQuery
} //Bribenia.DNS

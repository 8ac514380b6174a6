/*
 * Sends one DNS question over UDP to a single resolver and parses the reply into a DNSResponse.
 * GetDNSAddresses collects resolver addresses from the machine's active interfaces, or returns a
 * fixed pair when RuntimeInfo.IsWin9x or IsWin2kOrOlder is set, and GetRandomDnsServer picks one
 * for the parameterless constructor. The constructor connects a datagram socket to port 53 of that
 * address. QueryRecords builds the header and question by hand, checks the reply header, then
 * walks the question and answer sections with ReadLabels, which seeks within the buffered reply to
 * follow name compression.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Bribenia.DNS {
    public class DNSClient : IDisposable {
        /// <summary>
        /// Connected once in the constructor, so Send and Receive need no endpoint and Receive
        /// takes datagrams only from that server's address.
        /// </summary>
        private readonly Socket Sock;
        /// <summary>
        /// Lets DoDispose close the socket once even when Dispose is called more than once.
        /// </summary>
        private bool IsDisposed;

        /// <summary>
        /// Returns the IPv4 and IPv6 DNS server addresses of interfaces that are up and not
        /// receive-only, skipping IPv6 multicast and site-local ones; an address listed by two
        /// interfaces appears twice, and the array is empty when none qualify.
        /// </summary>
        public static IPAddress[] GetDNSAddresses() {
            if ( RuntimeInfo.IsWin9x || RuntimeInfo.IsWin2kOrOlder ) return new IPAddress[] {
                // OpenDNS Resolvers
                IPAddress.Parse( "208.67.222.222" ),
                IPAddress.Parse( "208.67.220.220" )
            };

            var addresses = new List<IPAddress>();

            foreach ( NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces() ) {
                if ( n.IsReceiveOnly )
                    continue;

                if ( n.OperationalStatus != OperationalStatus.Up )
                    continue;

                IPAddressCollection dnsAddresses = n.GetIPProperties().DnsAddresses;

                foreach ( IPAddress dnsAddress in dnsAddresses ) {
                    AddressFamily family = dnsAddress.AddressFamily;

                    if ( family != AddressFamily.InterNetwork && family != AddressFamily.InterNetworkV6 )
                        continue;

                    if ( dnsAddress.IsIPv6Multicast )
                        continue;

                    if ( dnsAddress.IsIPv6SiteLocal )
                        continue;

                    addresses.Add( dnsAddress );
                }
            }

            return addresses.ToArray();
        }

        /// <returns>
        /// DNS Server IP Address or IPAddress.None if cannot determine
        /// </returns>
        public static IPAddress GetRandomDnsServer() {
            IPAddress[] addresses = GetDNSAddresses();

            if ( addresses.Length < 1 )
                return IPAddress.None;

            return addresses[ RNG.Next( addresses.Length ) ];
        }

        public DNSClient()
            : this( GetRandomDnsServer() ) { }

        public DNSClient( string ipAddr )
            : this( IPAddress.Parse( ipAddr ?? throw new ArgumentNullException( nameof( ipAddr ) ) ) ) { }

        public DNSClient( IPAddress ipAddr ) {
            if ( ipAddr == null )
                throw new ArgumentNullException( nameof( ipAddr ) );

            Sock = new Socket( ipAddr.AddressFamily, SocketType.Dgram, ProtocolType.Udp );
            Sock.Connect( ipAddr, 53 );
            // Send and Receive throw SocketException after three seconds without progress, so a
            // lost datagram doesn't block the caller forever.
            Sock.ReceiveTimeout = 3000;
            Sock.SendTimeout = 3000;
        }


        /// <summary>
        /// Sends one question of type qType for qName and returns the reply's result code,
        /// questions and answers; authority and additional records are counted but not parsed. Bad
        /// names give ArgumentException, replies failing a header check give DNSClientException,
        /// and socket errors pass through.
        /// </summary>
        public DNSResponse QueryRecords( DNSRecordType qType, string qName ) {
            if ( qName == null )
                throw new ArgumentNullException( nameof( qName ) );

            if ( string.IsNullOrEmpty( qName ) )
                throw new ArgumentException( "domain may not be empty", nameof( qName ) );

            // A random 16-bit ID lets the reply be matched to this query further down.
            var randomTransactionId = new byte[ 2 ];
            RNG.NextBytes( randomTransactionId );

            int bytesRead;
            var recvBuff = new byte[ 1024 ];
            var queries = new List<DNSQuery>();
            var answers = new List<DNSAnswer>();

            using ( var queryStream = new MemoryStream() ) {
                queryStream.Write( randomTransactionId, 0, 2 );
                // Flags 0x0100 set only the recursion-desired bit; then QDCOUNT is 1 and the
                // answer, authority and additional counts are 0, each a big-endian 16-bit field.
                queryStream.WriteByte( 0x01 );
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x01 );
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x00 );

                // A trailing dot leaves an empty last label, which is written as the zero
                // terminator; without one, the terminator is written after the loop.
                string[] labels = qName.Split( '.' );

                for ( int i = 0; i < labels.Length; i++ ) {
                    string label = labels[ i ];
                    // ASCII encoding turns each non-ASCII character into one '?' byte, so the
                    // count matches the bytes written below.
                    int numBytes = Encoding.ASCII.GetByteCount( label );

                    // Only the last label may be empty, so "a..b" and ".a" are rejected while
                    // "a.b." is accepted.
                    if ( i != labels.Length - 1 && numBytes < 1 )
                        throw new ArgumentException( "Malformed domain (label too short)", nameof( qName ) );

                    // A length byte holds only six bits of length, because its top two bits mark a
                    // compression pointer.
                    if ( numBytes > 63 )
                        throw new ArgumentException( "Malformed domain (label too long)", nameof( qName ) );

                    queryStream.WriteByte( ( byte )numBytes );

                    if ( numBytes > 0 )
                        queryStream.Write( Encoding.ASCII.GetBytes( label ), 0, numBytes );
                }

                if ( labels[ labels.Length - 1 ].Length > 0 )
                    queryStream.WriteByte( 0x00 );

                // QTYPE
                int recordType = ( ushort )qType;
                // QTYPE goes out big-endian; e.g. a type value of 28 gives bytes 0x00 0x1C.
                queryStream.WriteByte( ( byte )( recordType >> 8 ) );
                queryStream.WriteByte( ( byte )( recordType & 0xFF ) );

                // QCLASS
                queryStream.WriteByte( 0x00 );
                queryStream.WriteByte( 0x01 );

                // The datagram goes out in one call; a short count is reported, not retried.
                if ( Sock.Send( queryStream.ToArray() ) != queryStream.Length )
                    throw new DNSClientException( "Was unable send whole packet" );

                using ( var recvStream = new MemoryStream() ) {
                    bytesRead = Sock.Receive( recvBuff );

                    // A reply shorter than the 12-byte header can't be checked, so it is rejected
                    // before any parsing.
                    if ( bytesRead < 12 )
                        throw new DNSClientException( "Did not receive a full DNS response header" );

                    recvStream.Write( recvBuff, 0, bytesRead );

                    // Another datagram is read only when the previous one filled the whole buffer,
                    // and each is appended, so the parsing below sees them as one reply.
                    while ( bytesRead >= recvBuff.Length ) {
                        bytesRead = Sock.Receive( recvBuff );
                        recvStream.Write( recvBuff, 0, bytesRead );
                    }

                    // Back to the beginning of the stream
                    recvStream.Seek( 0, SeekOrigin.Begin );

                    // Check if transaction IDs match
                    if ( recvStream.ReadByte() != randomTransactionId[ 0 ] ||
                         recvStream.ReadByte() != randomTransactionId[ 1 ] )
                        throw new DNSClientException( "Response received did not contain the same transaction ID" );

                    // Check if this is a response
                    int flags = recvStream.ReadByte() << 8 | recvStream.ReadByte();

                    if ( ( flags & 0x8000 /* QR - 1 bit */ ) == 0 )
                        throw new DNSClientException( "Response did not have the response bit set" );

                    // TC means the server cut the reply short, so the sections below would be
                    // incomplete.
                    if ( ( flags & 0x0200 /* TC - 1 bit */ ) > 0 )
                        throw new DNSClientException( "Truncated responses are not supported" );

                    // Without RA the server won't resolve on the client's behalf, so its reply is
                    // refused even if it holds records.
                    if ( ( flags & 0x0080 /* RA - 1 bit */ ) == 0 )
                        throw new DNSClientException( "This server does not allow recursion" );

                    // The low four bits carry the result code; e.g. flags 0x8183 pass the checks
                    // above and give 3.
                    int rCode = flags & 0x000F /* RCODE - 4 bits */;

                    if ( rCode == 0x01 /* FormErr */ )
                        throw new DNSClientException( "Request was incorrectly formatted" );

                    if ( rCode == 0x02 /* ServFail */ )
                        throw new DNSClientException( "Name server was unable to process the query" );

                    if ( rCode == 0x04 /* NotImp */ )
                        throw new DNSClientException( "Name server does not support this type of query" );

                    if ( rCode == 0x05 /* Refused */ )
                        throw new DNSClientException( "Name server refused to respond to this query" );

                    // Only codes 0 and 3 get past here and become Status, so a nonexistent name
                    // returns a response with IsSuccess false instead of throwing.
                    if ( rCode != 0x00 /* No Error */ && rCode != 0x03 /* NXDName */ )
                        throw new DNSClientException( $"An error occurred while processing this query: {rCode}" );

                    int qdCount = recvStream.ReadByte() << 8 | recvStream.ReadByte();
                    int anCount = recvStream.ReadByte() << 8 | recvStream.ReadByte();

                    // ReSharper disable once UnusedVariable
                    int nsCount = recvStream.ReadByte() << 8 | recvStream.ReadByte();
                    // ReSharper disable once UnusedVariable
                    int arCount = recvStream.ReadByte() << 8 | recvStream.ReadByte();

                    // Extract all queries
                    for ( int i = 0; i < qdCount; i++ ) {
                        // ReadLabels leaves the stream just past the name even after following a
                        // pointer, so type and class are read from the right place; names keep a
                        // trailing dot, as in "example.com.".
                        string qDomain = string.Join( ".", ReadLabels( recvStream ) );
                        var queryType = ( DNSRecordType )( ushort )( recvStream.ReadByte() << 8 | recvStream.ReadByte() );
                        int qClass = recvStream.ReadByte() << 8 | recvStream.ReadByte();

                        queries.Add( new DNSQuery( qDomain, queryType, qClass ) );
                    }

                    // Extract all answers
                    for ( int i = 0; i < anCount; i++ ) {
                        string aDomain = string.Join( ".", ReadLabels( recvStream ) );
                        var aType = ( DNSRecordType )( ushort )( recvStream.ReadByte() << 8 | recvStream.ReadByte() );
                        int aClass = recvStream.ReadByte() << 8 | recvStream.ReadByte();
                        // Shifts bind tighter than |, so the four bytes combine big-endian; e.g.
                        // 00 00 0E 10 gives 3600.
                        int ttl = recvStream.ReadByte() << 24 | recvStream.ReadByte() << 16 | recvStream.ReadByte()
                                  << 8 | recvStream.ReadByte();
                        int dataLength = recvStream.ReadByte() << 8 | recvStream.ReadByte();

                        // Record data is kept raw; a zero length gives an empty array and skips
                        // the read.
                        var data = dataLength < 1 ? new byte[ 0 ] : new byte[ dataLength ];

                        if ( dataLength > 0 ) {
                            // A short read here means the reply ended inside this record, which
                            // the check below reports.
                            bytesRead = recvStream.Read( data, 0, dataLength );

                            if ( bytesRead != dataLength )
                                throw new DNSClientException( "Could not read data field of record" );
                        }

                        answers.Add( new DNSAnswer( aDomain, aType, aClass, ttl, dataLength, data ) );
                    }

                    return new DNSResponse( rCode, queries.ToArray(), answers.ToArray() );
                }
            }
        }

        /// <summary>
        /// Reads one name as labels, following the compression pointers at its start and after
        /// ordinary labels. The result always ends with an empty label, so joining with "." gives
        /// a trailing dot.
        /// </summary>
        private static string[] ReadLabels( Stream stream ) {
            // get this off the label length/pointer
            int labelLength = stream.ReadByte();

            // is it a pointer?
            bool pointer = ( labelLength & 0xc0 ) == 0xc0;

            // To reset to our position after we follow a pointer.
            long offsetBackTo = 0;

            // remove the leading two bits from the length
            labelLength &= 0x3F;

            // A name that starts with a pointer: its 14-bit offset is the six low bits plus the
            // next byte, counted from the start of the reply, which is why the reply is buffered
            // from offset 0; e.g. C0 0C points to offset 12, the first question's name.
            if ( pointer ) {
                // Position pointer
                labelLength <<= 8;
                labelLength |= stream.ReadByte();

                offsetBackTo = stream.Position;
                stream.Seek( labelLength, SeekOrigin.Begin );

                // Read the label length
                labelLength = stream.ReadByte();
            }

            var block = new byte[ 63 ];
            var labels = new List<string>();

            while ( true ) {
                if ( labelLength < 1 ) {
                    // We reached the end of the label.
                    labels.Add( string.Empty );
                    break;
                }

                // A pointer after ordinary labels carries on with the rest of the name elsewhere;
                // parsing resumes after the first pointer's two bytes.
                if ( ( labelLength & 0xc0 ) == 0xc0 ) {
                    int target = ( labelLength & 0x3F ) << 8 | stream.ReadByte();
                    // Only the first pointer records where to return; a later pointer in a chain
                    // must not move that point into another stored name.
                    if ( !pointer )
                        offsetBackTo = stream.Position;
                    pointer = true;
                    stream.Seek( target, SeekOrigin.Begin );
                    labelLength = stream.ReadByte();
                    continue;
                }

                if ( labelLength > 63 )
                    throw new DNSClientException( "Received label field that claims to be longer than 63 bytes" );

                int size = stream.Read( block, 0, labelLength );

                if ( size != labelLength )
                    throw new DNSClientException( "Wasn't able to read the entire label (end of stream?)" );

                labels.Add( Encoding.ASCII.GetString( block, 0, size ) );
                labelLength = stream.ReadByte();
            }

            // Returning to just after the first pointer's two bytes leaves the stream on the field
            // after the name; with no pointer it already sits past the zero byte.
            if ( pointer )
                stream.Seek( offsetBackTo, SeekOrigin.Begin );

            return labels.ToArray();
        }

        #region IDisposable Members

        ~DNSClient() {
            DoDispose();
        }

        public void Dispose() {
            DoDispose();
            GC.SuppressFinalize( this );
        }

        private void DoDispose() {
            if ( IsDisposed )
                return;

            IsDisposed = true;

            Sock?.Close();
        }

        #endregion
    }
} //Bribenia.DNS

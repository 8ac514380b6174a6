/*
 * Carries a file path as a four-byte length in host byte order followed by that many UTF-8 bytes.
 * Write sends the byte count rather than the character count, so non-ASCII paths keep their
 * length, and Read gathers the bytes in chunks before decoding them.
 */
using System;
using System.IO;
using System.Text;

// ReSharper disable once CheckNamespace
namespace Bribenia.IPC.Messages  {
    [IpcOpcode( IpcOpcode.OpenFile )]
    public sealed class OpenFileMessage : IpcMessage {
        public string Path { get; private set; }

        /// <summary>
        /// GetObject creates the message through this constructor before Read fills Path.
        /// </summary>
        public OpenFileMessage() { }

        public OpenFileMessage( string path ) => Path = path;

        #region Message methods

        public override void Read( Stream source ) {
            // Grab the length, which a stream may hand over in pieces
            var length = new byte[ 4 ];

            for ( int got = 0, read; got < length.Length; got += read )
                if ( ( read = source.Read( length, got, length.Length - got ) ) < 1 )
                    break;

            // E.g. a 10-byte path arrives as 0A 00 00 00 on a little-endian machine.
            int remaining = BitConverter.ToInt32( length, 0 );
            var chunk = new byte[ 4096 ];

            using ( var fileNameBuffer = new MemoryStream() ) {
                // If the connection closes early the loop stops, and Path is decoded from the
                // bytes received so far.
                while ( remaining > 0 ) {
                    int read = source.Read( chunk, 0, Math.Min( chunk.Length, remaining ) );

                    if ( read < 1 )
                        break;

                    fileNameBuffer.Write( chunk, 0, read );
                    remaining -= read;
                }

                Path = Encoding.UTF8.GetString( fileNameBuffer.ToArray() );
            }
        }

        public override void Write( Stream destination ) {
            byte[] length = BitConverter.GetBytes( Encoding.UTF8.GetByteCount( Path ) );
            byte[] buffer = Encoding.UTF8.GetBytes( Path );

            destination.Write( length, 0, length.Length );
            destination.Write( buffer, 0, buffer.Length );
        }

        #endregion
    } //OpenFileMessage
} //Bribenia.IPC.Messages

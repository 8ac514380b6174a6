/*
 * Connects over TCP to a port on the loopback address and writes messages to it. Each message is
 * its two-byte opcode in host byte order, which the server reads the same way on the same machine,
 * followed by whatever the message's Write puts on the stream. If connecting fails, the client is
 * closed before the exception propagates.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Bribenia.IPC {
    public class IpcClient : IDisposable {
        private TcpClient Client;
        private NetworkStream Stream;

        public IpcClient( ushort port ) {
            Client = new TcpClient();
            try {
                Client.Connect( IPAddress.Loopback, port );
            }
            catch {
                Client.Close();
                throw;
            }
            Stream = Client.GetStream();
        }

        public void Send( IpcMessage message ) {
            byte[] opcodeBuffer = BitConverter.GetBytes( (ushort)message.GetOpcode() );

            Stream.Write( opcodeBuffer, 0, opcodeBuffer.Length );

            // Write it out to our stream
            message.Write( Stream );
        }

        public void Dispose() {
            Stream?.Dispose();
            Stream = null;

            Client?.Close();
            Client = null;
        }
    } //IpcClient
} //Bribenia.IPC

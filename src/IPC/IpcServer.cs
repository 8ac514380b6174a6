/*
 * Listens on a loopback TCP port and handles one connection at a time on a polling loop. Each
 * connection carries one message, an opcode then its payload, which is created through
 * IpcMessage.GetObject, filled by its Read and passed to OnMessage before the connection is
 * closed. StartThread runs the loop on a background thread, and Dispose sets a flag the loop
 * checks between polls before stopping the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Bribenia.IPC {
    public class IpcServer : IDisposable {
        private TcpListener Listener;
        public int Port { get; }

        private bool Stopped;

        public event Action<IpcOpcode, IpcMessage> OnMessage;

        /// <summary>
        /// Port 0 lets the system choose, and Port reports the number actually bound. When the port
        /// is taken, Listener is null and Port is 0 instead of an exception, so the caller can tell
        /// another listener holds it; other socket errors propagate.
        /// </summary>
        public IpcServer( ushort port ) {
            Listener = new TcpListener( IPAddress.Loopback, port );

            try {
                Listener.Start();
                Port = ( (IPEndPoint)Listener.LocalEndpoint ).Port;
            }
            catch ( SocketException exception ) {
                Listener = null;
                Port = 0;

                if ( exception.SocketErrorCode != SocketError.AddressAlreadyInUse )
                    throw;
            }
        }

        public void StartThread() =>
            new Thread( Start ) { IsBackground = true }.Start();

        public void Start() {
            while ( !Stopped ) {
                // Polling Pending every 10 ms lets the loop notice Stopped instead of blocking
                // inside AcceptTcpClient.
                if ( !Listener.Pending() ) {
                    Thread.Sleep( 10 );
                    continue;
                }

                using ( var client = Listener.AcceptTcpClient() )
                using ( NetworkStream stream = client.GetStream() ) {
                    try {
                        var opcodeBuf = new byte[ 2 ];
                        // The stream may return the two bytes separately; a closed connection ends
                        // the loop early and leaves the rest of the buffer zero.
                        for ( int got = 0, read; got < opcodeBuf.Length; got += read )
                            if ( ( read = stream.Read( opcodeBuf, got, opcodeBuf.Length - got ) ) < 1 )
                                break;

                        var opcode = (IpcOpcode)BitConverter.ToUInt16( opcodeBuf, 0 );

                        IpcMessage message = IpcMessage.GetObject( opcode );

                        if ( message != null ) {
                            message.Read( stream );
                            // Handlers run on the loop's thread, so the next connection waits
                            // until they return.
                            OnMessage?.Invoke( opcode, message );
                        }
                    }
                    catch ( Exception ) {
                        // A broken connection or a failing handler loses only this message.
                    }
                }
            }

            Listener.Stop();
            Listener = null;
        }

        public void Dispose() {
            if ( Listener != null )
                Stopped = true;
        }
    } //IpcServer
} //Bribenia.IPC

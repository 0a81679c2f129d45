/*
 * TCP transport for a GARSAREX_IpConnection: it creates a stream socket, reports connection state,
 * closes gracefully, and reads ALTCP messages off the byte stream. GetAltcpMessage calls
 * ReadExactly to take each fixed-size header first, then exactly as many payload bytes as that
 * header announces. This keeps the stream aligned on message boundaries. Disconnect runs under
 * connectionSyncRoot and clears the shared socket field before the base class disconnects.
 */
using System;
using System.Net.Sockets;

namespace GARSAREX
{
    public class GARSAREX_TcpConnection : GARSAREX_IpConnection
    {
        /// <summary>
        /// Uses localhost and port 4321 by default, with no MAC address.
        /// </summary>
        public GARSAREX_TcpConnection(bool keepAlive = false, bool autoReconnect = false) : base("localhost", 4321, null, keepAlive, autoReconnect)
        {
        }

        public GARSAREX_TcpConnection(string addr, bool keepAlive = false, bool autoReconnect = false) : base(addr, 4321, null, keepAlive, autoReconnect)
        {
        }

        public GARSAREX_TcpConnection(string addr, int port, bool keepAlive = false, bool autoReconnect = false) : base(addr, port, null, keepAlive, autoReconnect)
        {
        }

        public GARSAREX_TcpConnection(string addr, int port, byte[] macAddress, bool keepAlive = false, bool autoReconnect = false, bool altIPUsed = false) : base(addr, port, macAddress, keepAlive, autoReconnect, altIPUsed)
        {
        }

        protected override void CreateSocket()
        {
            this.socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        }

        public override bool Connected
        {
            get
            {
                try
                {
                    // When keep-alive is on, has not failed and is not paused, the socket's own
                    // Connected flag decides; otherwise the base class does. A null socket or any
                    // exception reads as not connected.
                    return socket != null && (keepAlive && !keepAliveKaput && !PauseKeepAlive ? socket.Connected : base.Connected);
                }
                catch
                {
                    return false;
                }
            }
        }

        public override void Disconnect(bool reset = false)
        {
            lock (connectionSyncRoot)
            {
                if (this.socket != null)
                {
                    try
                    {
                        // Shuts down sending first, then drains incoming data until the peer
                        // closes (Receive returns 0) or a check finds that 10 seconds have passed.
                        // Each Receive can also block for up to 10 seconds, and a timeout
                        // exception simply ends the drain.
                        this.socket.Shutdown(System.Net.Sockets.SocketShutdown.Send);
                        try
                        {
                            socket.ReceiveTimeout = 10000;
                            var sw = System.Diagnostics.Stopwatch.StartNew();
                            TimeSpan ts;
                            do
                            {
                                ts = sw.Elapsed;
                            } while (ts.TotalMilliseconds < 10000 && socket.Receive(new byte[1024]) > 0);
                        }
                        catch
                        { }
                        this.socket.Close();
                    }
                    catch (System.ObjectDisposedException)
                    { }
                    catch (System.Net.Sockets.SocketException)
                    { this.socket.Close(); }
                    // Cleared even when closing threw, before the base class runs its own
                    // disconnect.
                    this.socket = null;
                }
                base.Disconnect(reset);
            }

        }

        /// <summary>
        /// Blocks until exactly byte_count bytes have arrived. It throws ServerException TimedOut
        /// when Poll sees nothing within timeout milliseconds (Poll takes microseconds, hence the
        /// *1000). When the peer has closed, it closes the socket and throws a SocketException. A
        /// count of 0 returns an empty array without reading.
        /// </summary>
        private byte[] ReadExactly(int byte_count)
        {
            if (byte_count < 0)
                throw new ArgumentOutOfRangeException(nameof(byte_count));
            // grow the buffer as data arrives instead of trusting the announced size up front
            byte[] bytes = new byte[Math.Min(byte_count, 4096)];
            int asz = 0;
            while (asz < byte_count)
            {
                if (this.socket.Poll(timeout * 1000, System.Net.Sockets.SelectMode.SelectRead))
                {
                    // The buffer grows by doubling and is capped at byte_count. For 10000 bytes it
                    // goes 4096, 8192, 10000, so a large announced size only costs memory as data
                    // actually arrives.
                    if (asz == bytes.Length)
                        Array.Resize(ref bytes, (int)Math.Min((long)byte_count, (long)bytes.Length * 2));
                    // Each Receive asks for at most two bytes and never more than the buffer has
                    // room for, which never exceeds what remains, so no byte of the next message
                    // is taken.
                    int pktsz = Math.Min(bytes.Length - asz, 2);
                    int rxsz = this.socket.Receive(bytes, asz, pktsz, System.Net.Sockets.SocketFlags.None);
                    if (rxsz == 0)
                    {
                        this.socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                        this.socket.Close();
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    asz += rxsz;
                }
                else
                    throw new ServerException(ServerError.TimedOut);
            }
            return bytes;
        }


        protected override AltcpMessage GetAltcpMessage()
        {   // generally will usually only have one record returned
            // waits for [A] [L] .... header and then determines what kind of message it is.
            // The expectation is that this is only used for arclink messages. ALTCP can contain scream
            // the message here only gets the header, determines the size and then we grab that much data

            AltcpMessage retMsg = new AltcpMessage { header = new AltcpHeader(ReadExactly(AltcpHeader.bytes_size)) };
            // An Arclink response carries a response header, a record header and then rsSize data
            // bytes. A request carries a request header and then payload_size bytes. Each size
            // comes from the header just parsed, so these reads must follow the wire order.
            if (retMsg.header.IsArclink())
            {
                if (retMsg.header.IsResponse())
                {
                    retMsg.response = new AltcpResponse();
                    retMsg.response.header = new AltcpResponseHeader(ReadExactly(AltcpResponseHeader.bytes_size), 0);
                    retMsg.response.response_rec.header = new AltcpRsRecordHeader(ReadExactly(AltcpRsRecordHeader.bytes_size), 0);
                    retMsg.response.response_rec.data = ReadExactly(retMsg.response.response_rec.header.rsSize);
                }
                else
                {
                    retMsg.request.header = new AltcpRequestHeader(ReadExactly(AltcpRequestHeader.bytes_size), 0);
                    retMsg.request.payload = ReadExactly(retMsg.request.header.payload_size);
                }
            }
            else if (retMsg.header.data_length > 0)  // we have scream data only
            {
                // Other messages have a body only when data_length is positive; otherwise only the
                // header is returned.
                retMsg.unknown_payload = ReadExactly(retMsg.header.data_length);
            }
            return retMsg;
        }
    }
}

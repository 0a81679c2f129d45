using System;
using System.Net.Sockets;
using System.Threading;

namespace GARSAREX
{
    /// <summary>
    /// A GARSAREX UDP connection class 
    /// </summary>
    public class GARSAREX_UdpConnection : GARSAREX_IpConnection
    {
        /// <summary>
        /// A GARSAREX_UdpConnection constructor overload.
        /// </summary>
        /// <param name="keepAlive">A flag to keep the connection alive so no need to reconnect once disconnected.</param>
        /// <param name="autoReconnect">A flag to have the class perform an auto reconnect if disconnected.</param>
        public GARSAREX_UdpConnection(bool keepAlive = false, bool autoReconnect = false) : base("localhost", 4321, null, keepAlive, autoReconnect)
        {
        }

        /// <summary>
        /// A GARSAREX_UdpConnection constructor overload.
        /// </summary>
        /// <param name="addr">A machine IP address.</param>
        /// <param name="keepAlive">A flag to keep the connection alive so no need to reconnect once disconnected.</param>
        /// <param name="autoReconnect">A flag to have the class perform an auto reconnect if disconnected.</param>
        public GARSAREX_UdpConnection(string addr, bool keepAlive = false, bool autoReconnect = false) : base(addr, 4321, null, keepAlive, autoReconnect)
        {
        }

        /// <summary>
        /// A GARSAREX_UdpConnection constructor overload.
        /// </summary>
        /// <param name="addr">A machine IP address.</param>
        /// <param name="port">A machine's port ID.</param>
        /// <param name="keepAlive">A flag to keep the connection alive so no need to reconnect once disconnected.</param>
        /// <param name="autoReconnect">A flag to have the class perform an auto reconnect if disconnected.</param>
        public GARSAREX_UdpConnection(string addr, int port, bool keepAlive = false, bool autoReconnect = false) : base(addr, port, null, keepAlive, autoReconnect)
        {
        }

        /// <summary>
        /// A GARSAREX_UdpConnection constructor.
        /// </summary>
        /// <param name="addr">A machine IP address.</param>
        /// <param name="port">A machine's port ID.</param>
        /// <param name="macAddress">A machine's MAC address.</param>
        /// <param name="keepAlive">A flag to keep the connection alive so no need to reconnect once disconnected.</param>
        /// <param name="autoReconnect">A flag to have the class perform an auto reconnect if disconnected.</param>
        /// <param name="altIPUsed">A flag if the IP address passed in is a NAT address or not.</param>
        public GARSAREX_UdpConnection(string addr, int port, byte[] macAddress, bool keepAlive = false, bool autoReconnect = false, bool altIPUsed = false) : base(addr, port, macAddress, keepAlive, autoReconnect, altIPUsed)
        {
        }

        /// <summary>
        /// Called by the base class; it only makes the IPv4 datagram socket.
        /// </summary>
        protected override void CreateSocket()
        {
            this.socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
        }

        /// <summary>
        /// A protocol specific version of performing a soft reset on a socket.
        /// </summary>
        protected override void SoftResetConnection()
        {
            // Ends in blocking mode whatever the mode was before.
            socket.Blocking = false;
            socket.Blocking = true;
        }


        /// <summary>
        /// Returns an empty array, never null, so callers can enumerate it directly.
        /// </summary>
        public override String[] GetPortList()
        {
            // this call is not supported by GARSAREX_UdpConnection
            return new string[] { };
        }

        /// <summary>
        /// Releases the port with retries off and a 10 ms receive timeout so closing cannot wait
        /// long, then closes the socket.
        /// </summary>
        public override void Disconnect(bool reset = false)
        {
            lock (connectionSyncRoot)
            {
                // Saved so the finally block restores the caller's retry count even when releasing
                // or closing fails.
                int initialRetries = this.Retries;
                try
                {
                    this.Retries = 0;
                    if (this.socket != null)
                        this.socket.ReceiveTimeout = 10;
                    // A failed ReleasePort is ignored so the socket is still closed.
                    try
                    {
                        if (this.socket != null)
                            this.ReleasePort();
                    }
                    catch
                    { }
                    if (this.socket != null)
                    {
                        this.socket.Close();
                        this.socket = null;
                    }
                }
                catch
                { }
                finally
                {
                    this.Retries = initialRetries;
                }
                // Runs whether or not there was a socket.
                base.Disconnect(reset);
            }
        }


        /// <summary>
        /// Reads one datagram of up to 1024 bytes; it throws on timeout or on an empty read.
        /// </summary>
        private byte[] ReadDatagram()
        {
            // fetch a datagram / UDP
            byte[] bytes = new byte[1024];
            int rxsz = 0;
            // Poll takes microseconds, so timeout is in milliseconds.
            if (this.socket.Poll(timeout * 1000, System.Net.Sockets.SelectMode.SelectRead))
            {
                rxsz = this.socket.Receive(bytes, 0, bytes.Length, System.Net.Sockets.SocketFlags.None);
                if (rxsz == 0)
                {
                    this.socket.Close();
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
            }
            else
            {
                logger.LogDebug("Timeout waiting for data");
                throw new ServerException(ServerError.TimedOut);
            }
            // Trims the buffer to the bytes actually received.
            System.Array.Resize(ref bytes, rxsz);
            return bytes;
        }


        /// <summary>
        /// One datagram is one whole message, so no header-driven reads are needed as on TCP.
        /// </summary>
        protected override AltcpMessage GetAltcpMessage()
        {
            return new AltcpMessage(ReadDatagram());
        }
    }
}

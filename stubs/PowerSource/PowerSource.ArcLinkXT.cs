// Part of the stand-in for the power source: its ArcLinkXT peer on the fixed peer port 4323.
// It sends the node recognition, assignment, reads, writes, actions and events, returns what
// the node answered, and answers the node's own requests from the machine like the TCP side.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PowerSource
{
    public partial class PowerSourceServer
    {
        /// <summary>Starts the ArcLinkXT peer on 127.0.0.1:4323 for a node listening on nodePort.</summary>
        public ArcLinkXTPeer ArcLinkXT(int nodePort) => new ArcLinkXTPeer(this, nodePort);
    }

    public class ArcLinkXTPeer : IDisposable
    {
        public const int PeerPort = 4323;
        public int Timeout = 1000;

        private readonly PowerSourceServer server;
        private readonly Socket socket;
        private readonly Client client;
        private readonly Dictionary<int, byte[]> replies = new Dictionary<int, byte[]>();
        private ushort sequence;

        public ArcLinkXTPeer(PowerSourceServer server, int nodePort)
        {
            this.server = server;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, PeerPort));
            // The node's requests are answered as from a client that holds a port.
            client = new Client { Socket = socket, UdpPeer = new IPEndPoint(IPAddress.Loopback, nodePort), Acquired = true };
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
        }

        public void Dispose() => socket.Close();

        private void ReceiveLoop()
        {
            byte[] buf = new byte[65536];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = socket.ReceiveFrom(buf, ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                byte[] msg = buf.Take(n).ToArray();
                if (n < 10) continue;
                if ((msg[1] & 0x03) == 0x02)
                {
                    // A request of the node to the power source.
                    byte[] reply = server.Handle(msg, client);
                    if (reply != null) client.Send(reply);
                }
                else
                    lock (replies) { replies[PowerSourceServer.U16(msg, 2)] = msg; Monitor.PulseAll(replies); }
            }
        }

        /// <summary>
        /// Sends one ArcLink request to the node (address: object address, group, or 0xFF) and
        /// returns the reply data; an error reply throws DeviceError, unconfirmed events return null.
        /// </summary>
        public byte[] Send(int address, int service, int id, byte[] payload = null, int property = 0, int state = 0, int mode = 6, int source = 0)
        {
            payload = payload ?? new byte[0];
            int seq;
            lock (replies) seq = ++sequence;
            byte[] body = new byte[18 + payload.Length];
            PowerSourceServer.BE16(Timeout * 75 / 1000).CopyTo(body, 0);
            body[2] = 0x08; body[5] = (byte)mode; body[6] = 0x0F; body[7] = 1;
            PowerSourceServer.BE16(id).CopyTo(body, 8);
            body[10] = (byte)state; body[11] = (byte)property; body[12] = (byte)source; body[13] = (byte)address;
            body[14] = (byte)service; body[15] = 254; body[16] = (byte)payload.Length;
            payload.CopyTo(body, 18);
            socket.SendTo(PowerSourceServer.Frame(0x0002, (ushort)seq, 0, body), client.UdpPeer);
            if (service == 3 || service == 8) return null;

            byte[] r;
            lock (replies)
            {
                DateTime end = DateTime.Now.AddMilliseconds(Timeout);
                while (!replies.Remove(seq, out r))
                    if (!Monitor.Wait(replies, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                        throw new TimeoutException("No answer from the ArcLinkXT node");
            }
            if ((r[0] & 0xE0) != 0) throw new DeviceError((int)PowerSourceServer.U32(r, 4));
            return r.Skip(16).Take(r[14]).ToArray();
        }

        /// <summary>
        /// Maps the node: recognition (action 0 to 0xFF), then address assignment (action 1) with
        /// the vendor id and serial it answered and the first address after the machine's objects.
        /// </summary>
        public int Map()
        {
            byte[] recognition = Send(0xFF, 4, 0);
            int baseAddress = server.Machine.Objects.Max(o => o.Number) + 1;
            Send(0xFF, 4, 1, recognition.Take(4).Append((byte)baseAddress).ToArray());
            return baseAddress;
        }
    }
}

/*
 * Finds robots on the local network by sending a UDP broadcast and turning their replies into
 * FanucFinderRecord objects. FindRobots binds a socket to the active adapter's address, broadcasts
 * an ASCII query to port 60007, and starts an asynchronous receive. The callback, OnReadSocket,
 * parses each reply and then starts the next receive. Replies are only collected during the
 * one-second sleep. After that the socket is closed and a copy of the list is returned. FindRobots
 * and the callback share receiveBuffer and returnList, and each add to returnList and the final
 * copy run under its lock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;

namespace GARSAREX
{
    public class FanucFinder
    {
        /// <summary>
        /// Replaced on each FindRobots call and filled from the receive callback; it is only added
        /// to and copied while locked on itself.
        /// </summary>
        List<FanucFinderRecord> returnList;

        /// <summary>
        /// One buffer that every receive on the socket writes into, so it holds only one reply at a
        /// time.
        /// </summary>
        byte[] receiveBuffer;
        private const int receiveBufferSize = 1024;

        public FanucFinder()
        {
            
            receiveBuffer = new byte[receiveBufferSize];
        }

        public List<FanucFinderRecord> FindRobots()
        {
            returnList = new List<FanucFinderRecord>();
            Socket socket = null;

            try
            {
                NetworkAdapter adapter = Functions.GetActiveNetworkAdapter();
                socket = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.ReceiveTimeout = 1000;  // wait one seconds for responses
                socket.EnableBroadcast = true; // send broadcast packets


                // Ports 60007 through 60017 are tried in turn. If all of them fail, port reaches
                // 60018 and the empty list is returned; the finally block still closes the socket.
                int port = 60007;
                while (true)
                {
                    try
                    {
                        IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(adapter.adapterIP), port);
                        socket.Bind(ipep);
                        break;
                    }
                    catch
                    {
                        port++;
                        if (port > 60017)
                        {
                            return returnList;
                        }
                    }
                }
                // Sends FRDM, VER:1, CMD:3 and two blank lines, each ending in LF CR.
                // FanucFinderRecord only accepts replies that contain CMD:4.
                string finder = "FRDM" + "\n\r" +
                    "VER:1" + "\n\r" +
                    "CMD:3" + "\n\r" +
                    "\n\r" +
                    "\n\r";

                byte[] bytes = Encoding.ASCII.GetBytes(finder);
                IPEndPoint sendPoint = new IPEndPoint(Functions.BroadcastAddress, 60007);
                socket.SendTo(bytes, sendPoint);


                EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                // Only the first receive is started here; OnReadSocket starts each later one, so
                // replies keep arriving until the socket is closed.
                socket.BeginReceiveFrom(receiveBuffer, 0, receiveBufferSize, SocketFlags.None, ref remoteEP, new AsyncCallback(OnReadSocket), socket);

                // This sleep is the whole collection window. Anything that arrives after the
                // socket is closed below is lost.
                System.Threading.Thread.Sleep(1000);  // sleep for 1 second
            }
            catch
            {
            }
            finally
            {
                if (socket != null)
                {
                    try
                    {
                        // Only TCP sockets are shut down; Shutdown throws on a UDP socket.
                        if (socket.ProtocolType == ProtocolType.Tcp)
                            socket.Shutdown(SocketShutdown.Both);
                    }
                    finally
                    {
                        socket.Close();
                    }
                }
            }

            // A copy, so a reply still being handled cannot change the list the caller reads.
            lock (returnList)
                return new List<FanucFinderRecord>(returnList);
        }

        // angry mobs require an onReadSocket that is LOWERCASE "o" ... probably not torches though...
        public void onReadSocket(IAsyncResult ar)
        {
            OnReadSocket(ar);
        }

        /// <summary>
        /// Finishes one receive and builds a FanucFinderRecord from the sender address and the
        /// reply bytes. The record is kept only if it is valid. The next receive is started from
        /// the finally block whether the reply was empty, invalid or kept. Once FindRobots closes
        /// the socket, the receive calls throw, and the outer catch swallows that, which ends the
        /// chain.
        /// </summary>
        public void OnReadSocket(IAsyncResult ar)
        {
            try
            {
                Socket socket = (Socket)ar.AsyncState;
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int rxsz = socket.EndReceiveFrom(ar, ref sender);
                try
                {
                    if (rxsz <= 0)
                        return;

                    byte[] bytes = new byte[rxsz];
                    // receiveBuffer is reused by the next receive, so the reply is copied out first.
                    Array.Copy(receiveBuffer, bytes, rxsz);
                    FanucFinderRecord mfr = new FanucFinderRecord(((System.Net.IPEndPoint)sender).Address, bytes);
                    if (mfr.valid == false)
                        return;

                    lock (returnList)
                        returnList.Add(mfr);
                }
                finally
                {
                    EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                    socket.BeginReceiveFrom(receiveBuffer, 0, receiveBufferSize, SocketFlags.None, ref remoteEP, new AsyncCallback(OnReadSocket), socket);
                }
            }
            catch
            {
            }
        }
    }


    /// <summary>
    /// One parsed discovery reply. valid is set only when the ASCII text contains CMD:4. toolName
    /// and softwareRevision stay empty unless a line carrying them is found.
    /// </summary>
    public class FanucFinderRecord
    {
        public bool valid = false;
        public IPAddress ip;
        public string toolName = string.Empty;
        public string softwareRevision = string.Empty;

        public FanucFinderRecord(IPAddress ip, byte[] bytes)
        {
            this.ip = new IPAddress(ip.GetAddressBytes());  // copy the IP address

            var text = Encoding.ASCII.GetString(bytes);
            if (text.Contains("CMD:4") == false)
                return;

            valid = true;

            var lines = text.Split('\r', '\n');

            foreach (var line in lines)
            {
                if (line.Contains("SVER"))
                {
                    // Keeps only the text between the first and second colon, so SVER:abc gives
                    // abc. A line containing both keys is read as SVER.
                    softwareRevision = line.Split(':')[1];  // split @ : and get second part

                }
                else if (line.Contains("TOOL"))
                {
                    toolName = line.Split(':')[1];  // split @ : and get second part
                }
            }

        }

        /// <summary>
        /// Maps softwareRevision to modelName and toolName to prodMonName, and shares the same
        /// IPAddress object.
        /// </summary>
        public MachineFinderRecord ToMachineFinderRecord()
        {
            return new MachineFinderRecord
            {
                ip = ip,
                modelName = softwareRevision,
                prodMonName = toolName
            };
        }
    }
}

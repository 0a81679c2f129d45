using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARSAREX
{
    /// <summary>
    /// Helper class with public methods and data structures to perform a search for machines on the network.
    /// This includes scanning the networks as well as ethernet and wifi adapters.
    /// </summary>
    public class MachineFinder
    {
        /// <summary>
        /// Used when the board scanner URL is null or empty.
        /// </summary>
        private const string DefaultRemoteMachURL = "http://boardscanner.example:8080/boards";

        /// <summary>
        /// A list of found machines as MachineFinderRecord
        /// </summary>
        public List<MachineFinderRecord> Machines { get; private set; }

        /// <summary>
        /// Used to store the sockets to send out network datagrams to find out machines.
        /// This is a resizeable array to support a single machine needing to send out on multiple
        /// sockets at once to support wired ethernet and wifi connections.
        /// </summary>
        public Socket[] Sockets = new Socket[0];

        /// <summary>
        /// Kept so OnReadSocket can map the local address a reply came in on to an adapter index.
        /// </summary>
        List<NetworkAdapter> networkAdapters;
        private const int receiveBufferSize = 1024;
        /// <summary>
        /// Both the multicast join in BroadcastWifiMessage and the drop in ResetSockets use this
        /// group.
        /// </summary>
        private static readonly IPAddress multicastIPAddress = System.Net.IPAddress.Parse("226.1.1.1");
        private const int multicastPort = 4320;

        /// <summary>
        /// A constructor for MachineFinder class. 
        /// </summary>
        public MachineFinder()
        {
        }

        /// <summary>
        /// A method to look for machines on all networks on all network adapters.
        /// This method does not setup the sockets required to listen for machines.
        /// </summary>
        /// <returns>A list of machines as a MachineFinderRecord.</returns>
        public List<MachineFinderRecord> FindMachines(List<NetworkAdapter> adapters = null, bool multicast = true)
        {
            // The caller gets this same list object. The sockets stay open after return, so
            // replies that come late may still be appended, under the list's lock: hold it to read.
            Machines = new List<MachineFinderRecord>();

            try
            {
                if (adapters == null)
                {
                    this.networkAdapters = new List<NetworkAdapter>();
                    Functions.GetAdapterFromNetworkInterface(ref networkAdapters);
                }
                else
                {
                    this.networkAdapters = adapters;  // use the list provided
                }

                // The socket array is rebuilt only when the adapter count changes; the old sockets
                // are closed in both cases.
                if (networkAdapters.Count != Sockets.Length)
                {
                    this.ResetSockets();
                    this.Sockets = new Socket[networkAdapters.Count];
                }
                else
                    this.ResetSockets();

                // Each adapter waits one second in turn, so the search takes about one second per
                // adapter.
                for (int i = 0; i < networkAdapters.Count; i++)
                    BroadcastMessage(i, multicast);
            }
            catch
            {
                // fail quietly and finish listening for responses
            }

            return (Machines);
        }

        /// <summary>
        /// Sends the search on one adapter and starts listening. Errors are swallowed; the socket
        /// stays in Sockets so ResetSockets closes it.
        /// </summary>
        private void BroadcastMessage(int adapterIndex = 0, bool multicast = true)
        {
            this.Sockets[adapterIndex] = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            try
            {
                // Multicast is used only for wireless adapters and only when asked for; every
                // other case broadcasts.
                if ((networkAdapters[adapterIndex].interfaceType == NetworkInterfaceType.Wireless80211) &
                    multicast)
                {
                    BroadcastWifiMessage(Sockets[adapterIndex], networkAdapters[adapterIndex].adapterIP, networkAdapters[adapterIndex].adapterMAC);
                }
                else
                {
                    BroadcastWiredEnetMessage(Sockets[adapterIndex], networkAdapters[adapterIndex].adapterIP, networkAdapters[adapterIndex].adapterMAC);
                }
                EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                // Each socket receives into its own buffer, so replies on several sockets at once
                // do not overwrite each other.
                byte[] buffer = new byte[receiveBufferSize];
                this.Sockets[adapterIndex].BeginReceiveFrom(buffer, 0, receiveBufferSize, SocketFlags.None, ref remoteEP, new AsyncCallback(OnReadSocket), Tuple.Create(this.Sockets[adapterIndex], buffer));
                System.Threading.Thread.Sleep(1000); // wait for a second to pickup return results
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The socket keeps EnableBroadcast false, and ResetSockets uses that to know it must drop
        /// the group.
        /// </summary>
        private void BroadcastWifiMessage(System.Net.Sockets.Socket socket, string nicIP, byte[] nicMAC)
        {
            // setup a multicast socket
            int TTL = 1;
            IPAddress localHostAddress = IPAddress.Any;
            localHostAddress = IPAddress.Parse(nicIP); // be able to break down the use of the NIC as well

            // Multicast socket setup
            // A TTL of 1 keeps the multicast inside the local subnet.
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, TTL);
            IPEndPoint ipep = new IPEndPoint(multicastIPAddress, multicastPort);
            MulticastOption option = new MulticastOption(multicastIPAddress, localHostAddress);
            byte[] bytes = localHostAddress.GetAddressBytes();
            // Makes outgoing multicast leave through this NIC instead of the default route.
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, bytes);
            socket.ReceiveTimeout = 500;  // wait 1/2 second for responses

            // setup a sending socket that pulls from the standard port set
            int port = 1234;
            // Binds the first free port from 1234 to 1284 on this NIC and rethrows once 1284
            // fails.
            while (true)
            {
                try
                {
                    var ipp = new IPEndPoint(IPAddress.Parse(nicIP), port);
                    socket.Bind(ipp);
                }
                catch
                {
                    port++;
                    if (port > 1284)
                        throw;  // give up

                    continue;
                }
                break;
            }
            // Joined only once bound: joining on an unbound socket fails on Windows.
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, option);

            // build up the packet for frame finding
            byte[] fbytes = new byte[10];
            // Packet layout: the 4-byte constant after conv_endian, then the six MAC bytes.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(305419896u)), 0, fbytes, 0, 4);
            for (int n = 0; n < 6; n++)
                fbytes[4 + n] = Convert.ToByte(Functions.MacToString(nicMAC).Substring(n * 3, 2), 16);
            // send packet to multicast group addr
            socket.SendTo(fbytes, 0, fbytes.Length, SocketFlags.None, ipep);
        }

        private void BroadcastWiredEnetMessage(Socket socket, string nicIP, byte[] nicMAC)
        {
            // configure listen socket and setup to listen for replies
            socket.ReceiveTimeout = 500;
            // This flag also marks the socket as not multicast for ResetSockets.
            socket.EnableBroadcast = true;

            // start at 1234 and incriment by 1 if bind fails on that port
            int port = 1234;
            // Same port search as the wifi path: 1234 to 1284, then the error is rethrown.
            while (true)
            {
                try
                {
                    var ipp = new IPEndPoint(IPAddress.Parse(nicIP), port);
                    socket.Bind(ipp);
                }
                catch
                {
                    port++;
                    if (port > 1284)
                        throw;  // give up

                    continue;
                }
                break;
            }

            byte[] bbytes = new byte[10];
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(305419896u)), 0, bbytes, 0, 4);
            for (int n = 0; n < 6; n++)
            {
                bbytes[4 + n] = Convert.ToByte(Functions.MacToString(nicMAC).Substring(n * 3, 2), 16);
            }
            // Limited broadcast to the same port the multicast search uses.
            IPEndPoint sendPoint = new IPEndPoint(Functions.BroadcastAddress, multicastPort);
            socket.SendTo(bbytes, sendPoint);
        }

        /// <summary>
        /// A method to look for machines on all networks on all network adapters on another thread.
        /// This method does not setup the sockets required to listen for machines.
        /// </summary>
        /// <param name="adapters">A list of network adapters to use, or null to use all adapters.</param>
        /// <param name="multicast">A flag to use multicast on wifi adapters.</param>
        /// <returns>A list of machines as a MachineFinderRecord.</returns>
        public Task<List<MachineFinderRecord>> FindMachinesAsync(List<NetworkAdapter> adapters = null, bool multicast = true)
        {
            return Task.Run(() => // <- starts it on a new thread
            {
                return FindMachines(adapters, multicast);
            });
        }

		/// <summary>
        /// A method to look for machines on all networks on all network adapters. If a http address is passed in
        /// this method will use that as source for obtaining a list of machines on the network.
        /// This method does not setup the sockets required to listen for machines.
        /// </summary>
		/// <param name="source">The URL source of machines as a http address, or an adapter name.</param>
        /// <returns>A list of machines as a MachineFinderRecord.</returns>
        public List<MachineFinderRecord> FindMachines(string source)
        {
            // Null or any case of "http" goes to the board scanner, null with the default URL;
            // anything else is an adapter name.
            if (source == null || source.ToLower().StartsWith("http", StringComparison.InvariantCulture))  // Use Board Scanner if http is passed
            {
                return this.FindMachinesUsingBoardScanner(source);
            }

            // assume its an adapter name
            return FindMachinesOnSingleNetwork(source);
        }


        /// <summary>
        /// A method to look for machines on all networks on all network adapters on another thread. If a http address is passed in
        /// this method will use that as source for obtaining a list of machines on the network.
        /// This method does not setup the sockets required to listen for machines.
        /// </summary>
		/// <param name="source">The URL source of machines as a http address, or an adapter name.</param>
        /// <returns>A list of machines as a MachineFinderRecord.</returns>
        public Task<List<MachineFinderRecord>> FindMachinesAsync(string source)
        {
            return Task.Run(() => // <- starts it on a new thread
            {
                return FindMachines(source);

            });
        }

        /// <summary>
        /// A method to look for machines on all networks on all network adapters that matches a specific adapterName
        /// This method does not setup the sockets required to listen for machines.
        /// </summary>
		/// <param name="adapterName">The name of the network adapter.</param>
        /// <returns>A list of machines as a MachineFinderRecord.</returns>
        public List<MachineFinderRecord> FindMachinesOnSingleNetwork(string adapterName)
        {
            Machines = new List<MachineFinderRecord>();

            try
            {
                this.networkAdapters = new List<NetworkAdapter>();
                Functions.GetAdapterFromNetworkInterface(ref networkAdapters);
                var na = networkAdapters.FirstOrDefault(n => n.name == adapterName);
                this.ResetSockets();
                this.Sockets = new Socket[networkAdapters.Count];

                if (na != null)
                {
                    this.BroadcastMessage(networkAdapters.IndexOf(na));
                }

            }
            catch
            {
                // fail quietly and finish listening for responses
            }

            return Machines;
        }

        /// <summary>
        /// Method to use the machine autoscan webpage to find machines.
        /// </summary>
        /// <param name="url">The URL of the Board Scanner or Machine Find Utility computer. http://[IP]:8080"</param>
        /// <returns>A list of machines as a MachineFinderRecord.</returns>
        public List<MachineFinderRecord> FindMachinesUsingBoardScanner(string url)
        {
            List<MachineFinderRecord> ret = new List<MachineFinderRecord>();
            try
            {
                if (String.IsNullOrEmpty(url))
                    url = MachineFinder.DefaultRemoteMachURL;
                // The "/boards" path is appended when missing, so a bare host and port also works.
                if (!url.EndsWith("/boards"))
                    url += "/boards";
                var req = new MyWebRequest(url, "GET");
                var str = req.GetResponse();

                // kill the two [ brackets
                str = str.Replace("[", "");
                str = str.Replace("]", "");
                // The text after the last '}' yields an empty record, skipped below.
                var recs = str.Split('}');

                foreach (var record in recs)
                {
                    string line = record;
                    line = line.Replace("\"", "");  //remove
                    line = line.Replace("{", "");
                    line = line.Trim();

                    if (string.IsNullOrEmpty(line))
                        continue;  // last was a empty fill for the inital json list

                    MachineFinderRecord mfr = new MachineFinderRecord();

                    // Splitting on ':' also breaks the MAC into six fields, e.g.
                    // "mac:00:1a:2b:3c:4d:5e" gives "mac", "00", "1a" and so on.
                    var fields = line.Split(new char[] { ',', ':' });
                    for (int i = 0; i < fields.Length; i++)
                    {
                        // Each known key consumes its value through i++; unknown keys are skipped
                        // one field at a time.
                        switch (fields[i])
                        {
                            case "ip":
                                mfr.ip = IPAddress.Parse(fields[i + 1]);
                                i++;
                                break;
                            case "last_heard":
                                i++;
                                break;
                            case "mac":
                                byte[] mac = new byte[6];
                                int index = 0;
                                do
                                {
                                    i++;
                                    mac[index] = Convert.ToByte(fields[i].Substring(0, 2), 16);
                                    index++;
                                } while (index < 6);
                                Array.Copy(mac, mfr.machineMAC, 6);
                                break;
                            case "name": // format: "name": "\"<name>\u0000\u0000...",
                                fields[i + 1] = fields[i + 1].Replace("\\u0000", ",");
                                var names = fields[i + 1].Split(',');
                                if (names.Length > 0)
                                    mfr.prodMonName = names[0];

                                i++;
                                break;
                            case "model": // format "model": "\"<model>,<part number>\u0000\u0000...\"},"
                                fields[i + 1] = fields[i + 1].Replace("\\u0000", ",");
                                var models = fields[i + 1].Split(',');
                                if (models.Length > 0)
                                    mfr.modelName = models[0];
                                i++;
                                break;
                            case "subnet_mask":
                                mfr.subnetMask = IPAddress.Parse(fields[i + 1]);
                                i++;
                                break;
                            case "gateway_ip":
                                mfr.gateway = IPAddress.Parse(fields[i + 1]);
                                i++;
                                break;
                        }
                    }

                    // Records are added even when keys are missing; any parse error stops the loop
                    // but keeps the records already added.
                    ret.Add(mfr);
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// A helper method to reset {multicast} sockets as well as setup sockets for UDP 
        /// sending and listening for datagrams.
        /// </summary>
        public void ResetSockets()
        {
            // reset sockets and remove mutlicast groups
            for (int i = 0; i < this.Sockets.Length; i++)
            {
                if (this.Sockets[i] != null)
                {
                    // Multicast sockets are the ones without broadcast; they leave the group on
                    // their bound address, or on Any if unbound.
                    if (!this.Sockets[i].EnableBroadcast)
                    {
                        IPAddress address = IPAddress.Any;
                        if (this.Sockets[i].LocalEndPoint != null)
                            address = ((System.Net.IPEndPoint)(this.Sockets[i].LocalEndPoint)).Address;
                        MulticastOption option = new MulticastOption(multicastIPAddress, address);

                        try
                        {
                            this.Sockets[i].SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, option);
                        }
                        catch { }
                    }
                    // Only TCP sockets are shut down here; datagram sockets are closed directly.
                    if (this.Sockets[i].ProtocolType == ProtocolType.Tcp)
                        this.Sockets[i].Shutdown(SocketShutdown.Both);

                    this.Sockets[i].Close();
                    // Nulled so a later reset skips this entry.
                    this.Sockets[i] = null;
                }
            }
        }

        /// <summary>
        /// A call back method for receiving datagrams on UDP sockets.
        /// </summary>
        /// <param name="ar">The asynchronous result object.</param>
        public void OnReadSocket(IAsyncResult ar)
        {
            try
            {
                var state = (Tuple<Socket, byte[]>)ar.AsyncState;
                Socket socket = state.Item1;
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                int rxsz = socket.EndReceiveFrom(ar, ref sender);
                if (rxsz > 0)
                {
                    byte[] bytes = new byte[rxsz];
                    for (int i = 0; i < rxsz; i++)
                        bytes[i] = state.Item2[i];

                    MachineFinderRecord mfr = new MachineFinderRecord(bytes);

                    // Stays -1 when the receiving local address matches no adapter.
                    mfr.interfaceIndex = -1;
                    for (int i = 0; i < this.networkAdapters.Count; i++)
                    {
                        if (this.networkAdapters[i].adapterIP == ((System.Net.IPEndPoint)socket.LocalEndPoint).Address.ToString())
                        {
                            mfr.interfaceIndex = i;
                            break;
                        }
                    }
                    // Only replies carrying one of the two magic values are kept; others still
                    // start the next receive below.
                    if (mfr.magic == 305419897 | mfr.magic == 305419901)
                        lock (Machines)
                            Machines.Add(mfr);
                }
                // Starts the next receive so more replies are collected on this socket.
                EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                socket.BeginReceiveFrom(state.Item2, 0, receiveBufferSize, SocketFlags.None, ref remoteEP, new AsyncCallback(OnReadSocket), state);
            }
            catch
            {
            }
        }

        /// <summary>
        /// A helper method to setup a series of sockets for UDP datagrams and can act as a way to have create different
        /// sockets for different networks and NICs.
        /// </summary>
        /// <param name="count">Number of sockets to initialize.</param>
        public void InitSockets(int count)
        {
            this.ResetSockets();
            this.Sockets = new Socket[count];
        }
    }
}

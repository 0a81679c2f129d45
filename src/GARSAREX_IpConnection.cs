/*
 * Talks to a welding device's network server over one socket, in two framings. ServerTransaction
 * sends a 12-byte command header and reads a reply with a matching sequence. ArcLinkTransaction
 * sends AltcpMessage requests built by CreateArclinkRequest. Both take connectionSyncRoot and draw
 * sequence numbers from the shared msgSequence, and replies carrying another sequence are skipped
 * against a retry budget. Connect picks a port, using GetPortList when none is named, and the
 * reset paths rebuild the link with Retries forced to zero. A weld data stream is started by an
 * action; a background thread then parses checksummed frames from the same socket and hands each
 * valid one to a caller delegate until StopWeldDaqStream sets the terminate flag and joins.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using GARSAREX.ArcLink;
using GARSAREX.Support;

namespace GARSAREX
{
    /// <summary>
    /// IP transport for a GARSAREX_Connection: one socket carries server commands, ArcLink requests
    /// and the weld data stream, with subclasses supplying the socket through CreateSocket and the
    /// ArcLink reply reader through GetAltcpMessage.
    /// </summary>
    public class GARSAREX_IpConnection : GARSAREX_Connection
    {
        /// <summary>
        /// Created by a CreateSocket override; the connect, transaction and reset paths take
        /// connectionSyncRoot before using it.
        /// </summary>
        protected Socket socket;
        protected int port;
        protected IPAddress address;
        protected byte[] macAddress;
        protected bool alternateIPUsed;
        /// <summary>
        /// Shared sequence counter: CreateArclinkRequest and ServerTransaction each post-increment
        /// it, so both request kinds draw from one series and each reply is matched against the
        /// value taken for its request.
        /// </summary>
        private UInt16 msgSequence;
        /// <summary>
        /// Reused send buffer for ServerTransaction: a request is 12 header bytes plus the payload,
        /// so a payload over 2036 bytes does not fit.
        /// </summary>
        private byte[] sendBytes;
        /// <summary>
        /// Receive buffer filled by one Receive call in PollForValidResponse; ServerTransaction
        /// parses the header and copies the data out before the next request reuses it.
        /// </summary>
        byte[] responseBytes;
        public bool IsVirtualPort;

        // Weld Daq thread code details
        private Thread weldDaqThread;
        /// <summary>
        /// Set by StopWeldDaqStream and polled by the weld data loops; volatile so the reading
        /// thread sees the change without taking a lock.
        /// </summary>
        private volatile bool weldDaqThreadTerminate;
        private WeldDaq.WeldDaqDataDelegate weldDaqRecvData;
        /// <summary>
        /// Holds the data bytes of the frame being assembled; the delegate gets this same array,
        /// which the next frame overwrites, so a handler that keeps data must copy its first sz
        /// bytes.
        /// </summary>
        byte[] weldDaqPacket;
        const int weldDaqPacketMaxSize = 4096;
        /// <summary>
        /// Object and data ID of the running stream, kept so the stop action sent after the read
        /// loop addresses the same stream.
        /// </summary>
        int weldDaqObj;
        int weldDaqDataId;
        /// <summary>
        /// Frame parser states, in the order a frame arrives: two 0xF0 sync bytes, a two-byte size
        /// sent high byte first, that many data bytes, then a two-byte checksum sent high byte
        /// first.
        /// </summary>
        enum WeldDaqRecvState
        {
            WaitSync = 0,
            RecvSize = 1,
            RecvData = 2,
            RecvChksum = 3,
        };

        /// <summary>
        /// Current parser state; being a field it persists across reads, and StartWeldDaqStream
        /// resets it to WaitSync before each stream.
        /// </summary>
        WeldDaqRecvState weldDaqRecvState;

        /// <summary>
        /// Resolves addr through DNS once, at construction; a name with no addresses throws
        /// ServerException(WindowsError). The send and receive buffers are allocated here and
        /// reused for the life of the connection.
        /// </summary>
        public GARSAREX_IpConnection(String addr, int port, byte[] macAddress, bool keepAlive = false, bool autoReconnect = false, bool altIPUsed = false) : base(keepAlive: keepAlive, autoReconnect: autoReconnect)
        {
            IPAddress[] addresses = Dns.GetHostAddresses(addr);
            if ((addresses == null) || (addresses.Length == 0))
            {
                throw new ServerException(ServerError.WindowsError);
            }
            else
            {
                this.address = addresses[0];

                // Find IPv4 address if there are multiple addresses
                if (addresses.Length > 1)
                {
                    // When DNS returns several addresses, the first IPv4 one replaces the default
                    // first entry, e.g. a host resolving to an IPv6 and an IPv4 address connects
                    // over IPv4; if none is IPv4 the first address stays.
                    foreach (IPAddress currentAddr in addresses)
                    {
                        if (currentAddr.AddressFamily == AddressFamily.InterNetwork)
                        {
                            this.address = currentAddr;
                            break;// get out of the loop
                        }
                    }
                }
            }

            this.port = port;
            alternateIPUsed = altIPUsed;

            sendBytes = new byte[2048];
            responseBytes = new byte[2048];
            // A non-null macAddress must hold at least six bytes; only those six are copied, so
            // later edits to the caller's array leave this connection unchanged, and MacAddress
            // keeps the text form for ResetConnectionByMAC.
            if (macAddress != null)
            {
                this.macAddress = new byte[6];
                Array.Copy(macAddress, this.macAddress, 6);
                this.MacAddress = Functions.MacToString(macAddress);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread and goes through Disconnect, which takes connectionSyncRoot
        /// and may send the alternate-IP release.
        /// </summary>
        ~GARSAREX_IpConnection()
        {
            Disconnect();

            macAddress = null;
        }

        public override string Address { 
            get
            { 
                return address.ToString(); 
            } 
        }
        public string MacAddress{ get; private set; }

        /// <summary>
        /// Timeout is in milliseconds, as Poll is given timeout * 1000 microseconds; values under
        /// 10 are raised to 10, and a live socket's ReceiveTimeout is updated at once.
        /// </summary>
        public override int Timeout { get { return timeout; } set { timeout = Math.Max(10, value); if (socket != null) { socket.ReceiveTimeout = timeout; } } }

        /// <summary>
        /// Hook for subclasses to create socket; this version does nothing, and Connect sets
        /// options on socket right after calling it.
        /// </summary>
        protected virtual void CreateSocket()
        {
        }

        /// <summary>
        /// Holds connectionSyncRoot for the whole attempt. A ServerException is logged and rethrown
        /// as is; any other exception is logged and, after a one-second pause, replaced by
        /// ServerException(WindowsError), since only the success path returns early.
        /// </summary>
        public override void Connect(String portName, Boolean reset = false)
        {
             lock (this.connectionSyncRoot) // Only allow single access to GARSAREXConnection objects
            {
                try
                {
                    // Closing any earlier link first lets Connect also serve as a reconnect.
                    this.Disconnect(reset);

                    // With an alternate IP in use, the device is first sent the target address for
                    // its MAC, and a 250 ms pause follows before connecting.
                    if (alternateIPUsed && macAddress != null)
                    {
                        Functions.SendAltIPRequest(macAddress, address);
                        Thread.Sleep(250);
                    }

                    CreateSocket();

                    socket.ReceiveTimeout = timeout;
                    socket.ReceiveBufferSize = 8192;

                    socket.Connect(address, port);

                    // Port choice when none is named: an empty port list gives "EN1", a single
                    // port is used directly, and several are offered to SelectPort as "port-model"
                    // labels.
                    if (portName == null)
                    {
                        String[] ports = GetPortList();

                        if (ports.Length == 0)
                        {
                            portName = "EN1";
                        }
                        else if (ports.Length == 1)
                        {
                            portName = ports[0];
                        }
                        else
                        {
                            List<String> portChoices = GetPortChoices(ports);

                            // The chosen label is "port-model"; the port is the part before the dash.
                            portName = SelectPort(portChoices).Split('-')[0];
                        }
                    }

                    // The port is acquired before base.Connect, and numConnects counts only
                    // attempts that get this far.
                    this.AcquirePort(portName);
                    this.ComPortName = portName;
                    base.Connect(portName, false);
                    this.numConnects++;
                    return;
                }
                catch (ServerException e)
                {
                    logger.LogError(String.Format("Connect exception: {0}", e));
                    throw;
                }
                catch (Exception e)
                {
                    logger.LogDebug(String.Format("Connect exception: {0}", e));
                }

                Thread.Sleep(1000);
                throw new ServerException(ServerError.WindowsError, "Exception");
            }
        }

        /// <summary>
        /// Builds one "port-model" label per listed port by briefly acquiring each port and reading
        /// its module model number. A failed read labels the port with the localized unknown text,
        /// and a port that cannot be acquired gets the localized no-port text, so a failing port
        /// still gets an entry.
        /// </summary>
        private List<String> GetPortChoices(String[] ports)
        {
            logger.LogDebug("GARSAREXConnection GetPortChoices");

            List<String> choiceList = new List<string>();

            for (int idx = 0; idx < ports.Length; idx++)
            {
                String machName = String.Empty;

                try
                {
                    logger.LogDebug("GetPortChoices: Acquire Port");
                    this.AcquirePort(ports[idx]);
                    // The port is open for the model read, though Connect has not finished.
                    this.SetConnected(true);
                    try
                    {
                        if (this.Connected)
                        {
                            machName = this.ReadStringAttribute(0, ArcLink.Attributes.General.ModuleModelNumber);
                        }
                    }
                    catch (Exception)
                    {
                        machName = Localizer.GetLocalizedUIString("msg_Unknown");
                    }
                    // Cleared before the release so the connection does not look connected between
                    // ports.
                    this.SetConnected(false);
                    logger.LogDebug("GetPortChoices: Release Port");
                    this.ReleasePort();
                }
                catch (Exception)
                {
                    logger.LogDebug("GetPortChoices: No Port Captured");
                    machName = Localizer.GetLocalizedUIString("ServerError_NoPortCaptured");
                }

                String option = ports[idx] + "-" + machName;
                logger.LogDebug("GetPortChoices: Add machine " + option);
                choiceList.Add(option);
            }

            return choiceList;
        }

        public override void Disconnect(Boolean reset = false)
        {
            lock (this.connectionSyncRoot)
            {
                if (alternateIPUsed && macAddress != null)
                {
                    Functions.SendAltIPRequest(macAddress, IPAddress.Parse("0.0.0.0"));
                    Thread.Sleep(250);
                }

                base.Disconnect(reset);
            }
        }

        /// <summary>
        /// Reconnects to the same port with reset set. Retries is forced to zero meanwhile, so
        /// transactions in the reconnect fail on their first error instead of looping into
        /// SoftResetConnection again; the finally restores the caller's count even when Connect
        /// throws.
        /// </summary>
        public override void ResetConnection()
        {
            lock (this.connectionSyncRoot)
            {
                int tmpRetries = this.Retries;
                this.Retries = 0;
                try
                {
                    this.Disconnect(reset: true);
                    this.Connect(ComPortName, true);
                    base.ResetConnection();
                }
                finally
                {
                    this.Retries = tmpRetries;
                }
            }
        }

        /// <summary>
        /// Looks the device up by MAC and reconnects at whatever address it now has. With no
        /// argument the MAC from construction is used, and with neither the method returns at once.
        /// The comparison ignores letter case; if discovery finds no match, the old address is kept
        /// and the reconnect still runs.
        /// </summary>
        public void ResetConnectionByMAC(String macAddress = null)
        {
            if (macAddress == null)
            {
                if (MacAddress != null)
                    macAddress = MacAddress;
                else
                    return;
            }

            lock (this.connectionSyncRoot)
            {
                var newMachFinder = new MachineFinder();
                var found = newMachFinder.FindMachines(null, true);
                MachineFinderRecord machInfo;
                lock (found) // late replies are added under the list's lock
                    machInfo = found.FirstOrDefault(x => Functions.MacToString(x.machineMAC)?.ToUpper() == macAddress?.ToUpper());
                if (machInfo != null)
                {
                    this.address = machInfo.ip;
                }

                int tmpRetries = this.Retries;
                this.Retries = 0;
                try
                {
                    this.Disconnect(false);
                    this.Connect(ComPortName);
                    base.ResetConnection();
                }
                finally
                {
                    this.Retries = tmpRetries;
                }
            }
        }

        /// <summary>
        /// Runs ResetConnectionByMAC on the thread pool; its exceptions surface through the
        /// returned task.
        /// </summary>
        public Task ResetConnectionByMACAsync(String macAddress)
        {
            return Task.Run(() => this.ResetConnectionByMAC(macAddress));
        }

        /// <summary>
        /// Finds the device's Ethernet object whose current or static IP equals the address this
        /// connection uses and returns its MAC with dashes, or null when none matches. Each IP
        /// attribute is read as a number, passed through conv_endian and turned into bytes to build
        /// the dotted string compared with Address.
        /// </summary>
        public String GetAdapterMACAddress()
        {
            int[] ethObjs = SearchObjects(0, ObjectClass.Ethernet);
            for (int objIdx = 0; objIdx < ethObjs.Length; objIdx++)
            {
                String devIPAddress = (new System.Net.IPAddress(BitConverter.GetBytes(Functions.conv_endian(ReadLongAttribute(ethObjs[objIdx], ArcLink.Attributes.Ethernet.IPAddress))))).ToString();
                String devStaticIP = (new System.Net.IPAddress(BitConverter.GetBytes(Functions.conv_endian(ReadLongAttribute(ethObjs[objIdx], ArcLink.Attributes.Ethernet.StaticIP))))).ToString();

                if ((Address == devIPAddress) || (Address == devStaticIP))
                {
                    String ethAddr = ReadStringAttribute(ethObjs[objIdx], ArcLink.Attributes.Ethernet.MACAddress);

                    if (ethAddr.Contains(":"))
                    {
                        ethAddr = ethAddr.Replace(':', '-');
                    }
                    else if (ethAddr.Length == 12)
                    {
                        // Dashes go in from the right so earlier indices stay valid:
                        // "AABBCCDDEEFF" becomes "AABBCCDDEE-FF", then "AABBCCDD-EE-FF", and so on
                        // to "AA-BB-CC-DD-EE-FF". A MAC string in any other form is returned
                        // unchanged.
                        for (int idx = 10; idx > 0; idx -= 2)
                        {
                            ethAddr = ethAddr.Insert(idx, "-");
                        }
                    }
                    return ethAddr;
                }
            }
            return null;
        }

        /// <summary>
        /// Recovery hook called by both transaction loops after errors; by default a full
        /// ResetConnection, and subclasses may override it.
        /// </summary>
        protected virtual void SoftResetConnection()
        {
            logger.LogDebug("SoftResetConnection for " + Address);
            this.ResetConnection();
        }

        /// <summary>
        /// Builds the AltcpMessage for one ArcLink request and takes the next sequence number.
        /// data_length is 18 plus the payload length, so a 4-byte payload gives 22; a null payload
        /// counts as zero and leaves request.payload unset.
        /// </summary>
        AltcpMessage CreateArclinkRequest(byte[] requestPayload, int obj, Service service, UInt16 id, Property property, WeldSeqState state)
        {
            AltcpMessage altcpMsg = new AltcpMessage();

            altcpMsg.header.flags = 0x02;
            altcpMsg.header.sequence = this.msgSequence++;
            altcpMsg.header.last_error = 0;

            altcpMsg.header.data_length = (ushort)(18 + (requestPayload != null ? requestPayload.Length : 0));

            // Older devices get a value scaled from Timeout (Timeout 2000 gives 2000 * 75 / 1000 =
            // 150); otherwise the client's canTimeoutAction applies to the Action service and
            // canTimeout to all others.
            if (!isNewHat)
                altcpMsg.request.header.timeout = (ushort)((Timeout * 75) / 1000);
            else
                altcpMsg.request.header.timeout = (ushort)(service == Service.Action ? this.canTimeoutAction : this.canTimeout);     // Change timeout based on client preference

            altcpMsg.request.header.flags = 0x0008;
            altcpMsg.request.header.retries = 0x01;
            altcpMsg.request.header.message_counter = 0;
            altcpMsg.request.header.address_mode = 0x06;
            altcpMsg.request.header.connection_id = 0x0F;
            altcpMsg.request.header.max_object_responses = 0x01;

            altcpMsg.request.header.id = id;

            altcpMsg.request.header.state = (byte)state;
            altcpMsg.request.header.property = (byte)property;
            altcpMsg.request.header.source_addr = 0x00;
            altcpMsg.request.header.dest_addr = (byte)obj;
            altcpMsg.request.header.service = (byte)service;
            altcpMsg.request.header.max_rs_size = 0xFE;
            altcpMsg.request.header.payload_size = (byte)(requestPayload != null ? requestPayload.Length : 0);
            altcpMsg.request.header.reserved = 0x00;

            if (requestPayload != null)
            {
                altcpMsg.request.payload = requestPayload;
            }

            return altcpMsg;
        }

        /// <summary>
        /// Fails fast when not connected, then sends one request and reads replies until a matching
        /// one arrives. Replies with another sequence are read past without resending, each using
        /// up one of Retries. Busy and fragment-timeout errors are read past without using any
        /// retries. Fragment sequence errors rebuild the request and resend it. Timeouts and bad
        /// formats resend the same message, sharing a budget of five extra attempts with other
        /// server errors.
        /// </summary>
        public override byte[] ArcLinkTransaction(byte[] inBytes, int obj, Service service, UInt16 id, Property property, WeldSeqState state)
        {
            // The connected flag is checked under its own lock before connectionSyncRoot is taken.
            lock (this.connectFlagSyncRoot)
            {
                if (!this.connected)
                {
                    logger.LogError("ArcLinkTx>ServerError.ConnectionNotEstablished for " + Address);
                    throw new ServerException(ServerError.ConnectionNotEstablished);
                }
            }

            lock (this.connectionSyncRoot) // Only allow single access to GARSAREXConnection objects
            {
                int retryCount = this.Retries;
                long start = DateTime.Now.Ticks;
                // devRetryMax counts ServerExceptions: five are retried and the sixth is rethrown,
                // since --devRetryMax yields 4, 3, 2, 1, 0 and then -1.
                int devRetryMax = 5;

                // Read before CreateArclinkRequest post-increments msgSequence, so it equals the
                // sequence written into the request header.
                UInt16 sendSequenceNumber = this.msgSequence;

                AltcpMessage altcpMsg = this.CreateArclinkRequest(inBytes, obj, service, id, property, state);

                while (true)
                {
                    try
                    {
                        socket.Send(altcpMsg.ToBytes());
                    }
                    catch (SocketException ex)
                    {
                        // A send failure is not rethrown; error code 10061 triggers
                        // SoftResetConnection, and either way the loop goes on to read a reply.
                        if (ex.ErrorCode == 10061)
                        {
                            SoftResetConnection();
                        }
                    }

                    try
                    {
                        // Timing starts after the send, and each received message adds its elapsed
                        // ticks to the list for this service and object; errors while recording
                        // stats are ignored.
                        if (this.enableStats)
                        {
                            start = DateTime.Now.Ticks;
                        }

                        AltcpMessage response = null;
                        while (true)
                        {
                            response = this.GetAltcpMessage();

                            if (this.enableStats)
                            {
                                try
                                {
                                    long elapsedTicks = DateTime.Now.Ticks - start;

                                    GARSAREX_Connection.AvgResponseList rl = this.GetRespList(service, obj);
                                    if (rl != null)
                                    {
                                        rl.Add(elapsedTicks);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // A reply from an earlier request: reading continues without resending
                            // while retries remain, and the stats timer restarts. Once retryCount
                            // falls below zero, the SequenceError thrown here lands in the
                            // ServerException handler below like any other server error.
                            if (response.header.sequence != sendSequenceNumber)
                            {
                                if (--retryCount >= 0)
                                {
                                    if (this.enableStats)
                                    {
                                        this.statNumRetries++;
                                        start = DateTime.Now.Ticks;
                                    }
                                    logger.LogDebug(string.Format("ArcLinkRx>ArcLinkErr> returnSeq ({0:X4}) != expectedSeq ({1:X4}) occurred for {2}:{3} RetryCnt={4}", (int)response.header.sequence, (int)sendSequenceNumber, this.address, ((IPEndPoint)socket.LocalEndPoint).Port, retryCount));
                                    continue;
                                }
                                else
                                {
                                    throw new ServerException(ServerError.SequenceError);
                                }
                            }

                            AltcpHeader.ErrorType errType = response.header.GetErrorType();
                            if (errType == AltcpHeader.ErrorType.kArclinkError)
                            {
                                ErrorCode ec = (ErrorCode)response.header.last_error;
                                // These codes make the loop read the next message without touching
                                // any retry count.
                                if (ec == ErrorCode.Busy ||
                                    ec == ErrorCode.ProxyBusy ||
                                    ec == ErrorCode.FragmentBusy ||
                                    ec == ErrorCode.FragmentTimeout)
                                {
                                    logger.LogDebug(string.Format("ArcLinkRx>ArcLinkErr> got Arclink error that shouldn't count as retry {0}", (int)ec));
                                    continue; // try to reread this one....
                                }

                                // Other ArcLink errors go to the ArcLinkError handler below, which
                                // retries only fragment sequence errors.
                                throw new ArcLinkError((ErrorCode)response.header.last_error, obj, service, property, id);
                            }
                            if (errType != AltcpHeader.ErrorType.kNoError)
                            {
                                throw new ServerException((ServerError)response.header.last_error);
                            }

                            // A nonzero record status turns the first data byte into the ArcLink
                            // error code.
                            if (response.response.response_rec.header.status != 0)
                            {
                                throw new ArcLinkError((ErrorCode)response.response.response_rec.data[0], obj, service, property, id);
                            }
                            return response.response.response_rec.data;
                        }
                    }
                    catch (ArcLinkError ex)
                    {
                        logger.LogDebug(string.Format("ArcLinkRx>ArcLinkErr>err={0} {1} occurred for {2}:{3} RetryCnt={4}", (int)ex.error, ex.Message, this.address, ((IPEndPoint)socket.LocalEndPoint).Port, retryCount));
                        // Only a fragment sequence error or code -1 is retried, spending the same
                        // retryCount as sequence mismatches; once it is spent, or for any other
                        // code, the error is rethrown.
                        if (ex.error == ErrorCode.FragmentSeqError || ex.error == (ErrorCode)(-1))
                        {
                            logger.LogDebug(string.Format("ArcLinkRx>ArcLinkErr> Fragment sequence error (or undefined?). {0} of {1} retries remaining.", retryCount, this.Retries));
                            if (--retryCount >= 0)
                            {
                                if (this.enableStats)
                                {
                                    this.statNumRetries++;
                                }
                                // The rebuilt request takes a fresh sequence number, so replies to
                                // the failed one are later skipped as mismatches; the 100 ms pause
                                // comes before the resend.
                                sendSequenceNumber = this.msgSequence;
                                altcpMsg = this.CreateArclinkRequest(inBytes, obj, service, id, property, state);
                                Thread.Sleep(100);
                                continue;// retry with a new sequence number
                            }
                        }
                        // Else pass it on up....
                        throw;
                    }
                    catch (ServerException ex)
                    {
                        logger.LogDebug(string.Format("ArcLinkRX>ServerExc>err={0} {1} occurred for {2}:{3} RetryCnt={4}", (int)ex.error, ex.Message, this.address, ((IPEndPoint)socket.LocalEndPoint).Port, retryCount));
                        if (this.enableStats)
                        {
                            this.statNumRetries++;
                        }
                        // The budget is spent before the error type is checked. With budget left,
                        // a timeout or bad format resends at once, and any other server error
                        // falls through to the reset below before resending. With no budget left,
                        // every server error is rethrown.
                        if (--devRetryMax >= 0)
                        {
                            if ((ex.error == ServerError.TimedOut) || (ex.error == ServerError.DataFormatInvalid))
                            {
                                logger.LogDebug(string.Format("Retry after timeout, count is {0}.", devRetryMax));
                                continue;
                            }
                        }
                        else
                        {
                            throw; // Else pass it on up....
                        }
                        // When auto-reconnect is enabled the reset is left to the monitor;
                        // failures of the soft reset are swallowed so the loop still resends.
                        if (!this.AutoReconnectIsEnabled)
                        {
                            try { SoftResetConnection(); } catch { };
                        }
                        // else it will be handled in the Monitor
                    }
                    catch (SocketException)
                    {
                        // A socket error while reading leaves the loop and ends in
                        // ServerException(TimedOut).
                        break;
                    }
                }

                throw new ServerException(ServerError.TimedOut);
            }
        }

        /// <summary>
        /// Runs one server command: sends a 12-byte header plus payload and parses the reply's
        /// error code and data length. The sequence is taken once, before the loop, so every resend
        /// reuses it and a late reply to an earlier send still matches. One numRetries budget
        /// covers sequence mismatches inside PollForValidResponse and every exception type here.
        /// </summary>
        public override byte[] ServerTransaction(byte[] inBytes, ServerCommands command)
        {
            byte[] response = null;

            lock (this.connectionSyncRoot) // Only allow single access to GARSAREXConnection objects
            {
                int numRetries = this.Retries;

                ushort expectedSeq = this.msgSequence++;

                Boolean firstTry;

                while (true)
                {
                    // firstTry stays true only until the send completes, so the logs tell
                    // send-side (TX) failures from receive-side (RX) ones.
                    firstTry = true;
                    ComposeOutgoingPacket(inBytes, command, expectedSeq);

                    try
                    {
                        // 12 header bytes (flags 2, sequence 2, error 4, length 2, command 2) plus
                        // the payload; a 4-byte payload sends 16 bytes.
                        int numBytes = 12 + (inBytes != null ? inBytes.Length : 0);

                        this.socket.Send(this.sendBytes, numBytes, SocketFlags.None);

                        int bytePtr = 0;
                        firstTry = false;

                        ushort flags;
                        // Returns with bytePtr at 4, past flags and sequence; the next two reads
                        // move it to 10, where the data starts.
                        PollForValidResponse(expectedSeq, ref bytePtr, ref numRetries, out flags);

                        UInt32 respErrorCode = Functions.conv_endian(BitConverter.ToUInt32(this.responseBytes, bytePtr));
                        bytePtr += sizeof(UInt32);

                        ushort respDataLength = Functions.conv_endian(BitConverter.ToUInt16(this.responseBytes, bytePtr));
                        bytePtr += sizeof(UInt16);

                        // The top three flag bits give the reply type: flags 0xA000 gives (0xA000
                        // & 0xE000) >> 13 = 5, an ArcLink error; 0 is success and any other value
                        // is a server error.
                        int flagType = (flags & 0xE000) >> 13;
                        if (flagType == 5) // ArcLink error
                        {
                            throw new ArcLinkError((ErrorCode)respErrorCode, 0, Service.Read, Property.Value, 0);
                        }
                        else if (flagType != 0)
                        {
                            // ReleasePort answered with error 19100 is taken as success and
                            // returns no data.
                            if ((command == ServerCommands.ReleasePort) && (respErrorCode == 19100))
                            {
                                return response;
                            }
                            throw new ServerException((ServerError)respErrorCode);
                        }
 
                        // With no data the method returns null rather than an empty array.
                        if (respDataLength > 0)
                        {
                            response = new byte[respDataLength];

                            Array.Copy(this.responseBytes, bytePtr, response, 0, respDataLength);
                        }

                        break;
                    }
                    catch (ArcLinkError ex)
                    {
                        logger.LogDebug("ServerTx>ArcLinkErr>err=" + ((int)ex.error).ToString() + " " + ex.Message + " for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port);
                        // ArcLink errors resend without a reset until numRetries runs out.
                        if (--numRetries < 0)
                        {
                            throw; // end of the line.  We have to eating Arclink Errors
                        }
                        else if (this.enableStats)
                        {
                            this.statNumRetries++;
                        }
                    }
                    catch (ServerException ex)
                    {
                        if (firstTry && logger.IsDebugSupported)
                        {
                            logger.LogDebug("ServerTX>ServerExc>err=" + ((int)ex.error).ToString() + " " + ex.Message + " occurred for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port + " RetryCnt=" + numRetries);
                        }
                        else
                        {
                            logger.LogDebug("ServerRX>ServerExc>err=" + ((int)ex.error).ToString() + " " + ex.Message + " occurred for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port + " RetryCnt=" + numRetries);
                        }
                        // Other server errors use up a retry and soft-reset the connection before
                        // resending; failures of the reset are ignored.
                        if (--numRetries < 0)
                        {
                            throw;
                        }
                        else if (this.enableStats)
                        {
                            this.statNumRetries++;
                        }
                        try { SoftResetConnection(); } catch { };// Problem with the port reset it!
                    }
                    catch (SocketException ex)
                    {
                        // Resend current status and continue the loop only if it's a receive time-out.
                        if (firstTry && logger.IsDebugSupported)
                        {
                            logger.LogDebug("ServerTX>SockExc>err=" + ex.NativeErrorCode.ToString() + " Seq=" + expectedSeq.ToString("X4") + " occurred for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port + " RetryCnt=" + numRetries);
                        }
                        else
                        {
                            logger.LogDebug("ServerRX>SockExc>err=" + ex.NativeErrorCode.ToString() + " Seq=0x" + expectedSeq.ToString("X4") + "RetryCnt=" + numRetries + " occurred for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port);
                        }

                        if (--numRetries < 0)
                        {
                            throw new ServerException(ServerError.WindowsError, ex.Message);
                        }

                        if (this.enableStats)
                        {
                            this.statNumRetries++;
                        }

                        // A receive timeout, raised by PollForValidResponse when Poll sees no
                        // data, resends without a reset; other socket errors reset first.
                        if (ex.NativeErrorCode == (int)SocketError.TimedOut)// wsaETIMEDOUT)
                        {
                            continue;
                        }

                        try { SoftResetConnection(); } catch { };// Problem with the port reset it!
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as a declared data length running past the
                        // buffer, is retried after a soft reset and becomes
                        // ServerException(WindowsError) when retries run out.
                        logger.LogDebug("ServerTx>Exception>err=" + ex.Message + " for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port);
                        if (--numRetries < 0)
                        {
                            throw new ServerException(ServerError.WindowsError, ex.Message);
                        }
                        else if (this.enableStats)
                        {
                            this.statNumRetries++;
                        }
                        try { SoftResetConnection(); } catch { };// Problem with the port reset it!
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Waits up to timeout milliseconds for data, then reads one message into responseBytes and
        /// checks its sequence. A silent socket throws a timed-out SocketException, an empty read
        /// throws TimedOut, and fewer than 10 bytes throws DataFormatInvalid. A reply with another
        /// sequence is dropped and the wait repeats, spending the caller's retries through the ref
        /// parameter until SequenceError.
        /// </summary>
        private void PollForValidResponse(ushort expectedSeq, ref int bytePtr, ref int retryCount, out ushort flags)
        {
            while (true)
            {
                bytePtr = 0;
                long sendTime = DateTime.Now.Ticks;
                int numReceived = 0;

                if (this.socket.Poll(timeout * 1000, SelectMode.SelectRead))
                {
                    numReceived = this.socket.Receive(this.responseBytes);
                }
                else // times out
                {
                    long tValue = DateTime.Now.Ticks - sendTime;
                    logger.LogTrace("ArcLinkRX>Timeout Seq=0x" + expectedSeq.ToString("X4") + " took " + tValue / 10000.0 + " ms RetryCnt=" + retryCount + " occurred for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port);
                    throw new SocketException((int)SocketError.TimedOut);
                }

                if (numReceived <= 0)
                {
                    throw new ServerException(ServerError.TimedOut);
                }
                else if (numReceived < 10)
                {
                    throw new ServerException(ServerError.DataFormatInvalid);
                }

                flags = Functions.conv_endian(BitConverter.ToUInt16(this.responseBytes, bytePtr));
                bytePtr += sizeof(UInt16);

                UInt16 returnSequence = Functions.conv_endian(BitConverter.ToUInt16(this.responseBytes, bytePtr));
                bytePtr += sizeof(UInt16);

                if (returnSequence == expectedSeq)
                {
                    break;
                }

                if (--retryCount < 0)
                {
                    throw new ServerException(ServerError.SequenceError);
                }

                if (this.enableStats)
                {
                    this.statNumRetries++;
                }

                logger.LogTrace("ArcLinkRx>ArcLinkErr> returnSeq (" + returnSequence.ToString("X4") + ") != expectedSeq (" + expectedSeq.ToString("X4") + ") occurred for " + this.address + ":" + ((IPEndPoint)socket.LocalEndPoint).Port + " RetryCnt=" + retryCount);
                continue;
            }
        }

        /// <summary>
        /// Reads a four-byte session ID with GetSessionID. When the object cache is in use and the
        /// ID changed, the cached object list is reset and OnSessionIDChanged is raised. Any
        /// failure, including a reply with no data or fewer than four bytes, marks session IDs as
        /// unsupported; UpdatingSessionId is true only while this runs.
        /// </summary>
        void UpdateSessionID()
        {
            this.UpdatingSessionId = true;
            try
            {
                int? prevSessionId = this.SessionId;

                logger.LogDebug(string.Format("SessionID: {0}", SessionId));
                this.SessionId = BitConverter.ToInt32(this.ServerTransaction(null, ServerCommands.GetSessionID), 0);
                logger.LogDebug(string.Format("Updated SessionID: {0}", SessionId));

                if (this.UseGARSAREXCache)
                {
                    if (prevSessionId != this.SessionId)
                    {
                        this.GARSAREXResetObjectList(false);
                        OnSessionIDChanged();
                    }
                }
            }
            catch
            {
                logger.LogDebug("Session ID unsupported!");
                this.SupportsSessionId = false;
            }
            this.UpdatingSessionId = false;
        }

        /// <summary>
        /// Writes the request header into sendBytes, each field passed through conv_endian: flags
        /// 0, the sequence, error 0, a length of 2 plus the payload length (covering the command
        /// word and the payload), and the command, followed by the payload at offset 12. A 4-byte
        /// payload gives length 6.
        /// </summary>
        private void ComposeOutgoingPacket(byte[] inBytes, ServerCommands command, ushort expectedSeq)
        {
            int ptr = 0;

            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)0)), 0, this.sendBytes, ptr, sizeof(ushort));
            ptr += sizeof(ushort);

            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(expectedSeq)), 0, this.sendBytes, ptr, sizeof(UInt16));
            ptr += sizeof(UInt16);

            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)0)), 0, this.sendBytes, ptr, sizeof(uint));
            ptr += sizeof(uint);

            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(2 + (inBytes != null ? inBytes.Length : 0)))), 0, this.sendBytes, ptr, sizeof(UInt16));
            ptr += sizeof(UInt16);

            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)command)), 0, this.sendBytes, ptr, sizeof(UInt16));
            ptr += sizeof(UInt16);

            if (inBytes != null && inBytes.Length != 0)
            {
                Array.Copy(inBytes, 0, this.sendBytes, ptr, inBytes.Length);
            }
        }

        /// <summary>
        /// Hook that yields the next ArcLink reply for ArcLinkTransaction; this version returns a
        /// new AltcpMessage without reading the socket.
        /// </summary>
        protected virtual AltcpMessage GetAltcpMessage()
        {
            return new AltcpMessage();
        }

        /// <summary>
        /// Local IP of the socket, or an empty string before a socket exists or while it is
        /// unbound.
        /// </summary>
        public string LocalEndPointAddress { get {
                if (socket?.LocalEndPoint != null)
                    return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Stops any running stream, asks the device to start sending the chosen data ID, then
        /// starts WeldDaqThread to read frames. The 14-byte action leaves its first 12 bytes zero;
        /// byte 12 is 1 to start (the stop action sends 0), and byte 13 is the data ID truncated to
        /// a byte.
        /// </summary>
        public override void StartWeldDaqStream(int obj, int dataId, WeldDaq.WeldDaqDataDelegate recvData)
        {
            if (weldDaqThread != null)
                this.StopWeldDaqStream();

            weldDaqObj = obj;
            weldDaqDataId = dataId;

            // action invoked to start the data stream
            byte[] actionData = new byte[14];
            int i = 0;
            i += 4; // action type
            i += 6; // props
            i += 2; // service
            actionData[i++] = 0x01;
            actionData[i++] = (byte)dataId;

            Action(obj, GARSAREX.ArcLink.Actions.Ethernet.StartWeldDaq, actionData);

            this.weldDaqPacket = new byte[weldDaqPacketMaxSize];
            this.weldDaqRecvData = recvData;
            this.weldDaqThreadTerminate = false;
            this.weldDaqRecvState = WeldDaqRecvState.WaitSync;
            // The parser state and packet buffer are set before the thread starts, since the
            // thread uses them without any lock of their own.
            this.weldDaqThread = new Thread(WeldDaqThread);
            this.weldDaqThread.Start();
        }

        /// <summary>
        /// Sets the terminate flag and waits for the reading thread, which finishes its current
        /// pass, sleeps up to 100 ms and then sends the stop action; the async callback is cleared
        /// so a later start builds a new one.
        /// </summary>
        public override void StopWeldDaqStream()
        {
            this.weldDaqThreadTerminate = true;
            this.weldDaqThread.Join();
            this.weldDaqThread = null;
            s1rcvCB = null;
        }

        public byte[] rs;
        public bool listening = false;
        public AsyncCallback s1rcvCB = null;

        /// <summary>
        /// Arms one asynchronous receive into rs; the buffer and callback are created only when no
        /// callback exists yet. The socket is passed as the async state so onReadSocket can end the
        /// receive on it, and a failure to arm clears listening so WeldDaqThread2 tries again.
        /// </summary>
        private void weldDaqSocketStart()
        {
            if (s1rcvCB == null)
            {
                rs = new byte[8192];
                s1rcvCB = new AsyncCallback(onReadSocket);
            }
            try
            {
                lock (this.connectionSyncRoot)
                {
                    socket.BeginReceive(rs, 0, 8192, SocketFlags.None, s1rcvCB, socket);
                }
            }
            catch (Exception)
            {
                this.listening = false;
            }
        }
        /// <summary>
        /// Completes one asynchronous receive, runs the bytes through the same frame rules as
        /// WeldDaqThread, and re-arms the next receive unless the stream is stopping. Any exception
        /// clears listening, which WeldDaqThread2 watches in order to re-arm.
        /// </summary>
        public void onReadSocket(IAsyncResult ar)
        {
            byte b;

            int sz = 0;
            int ptr = 0;
            ushort sum = 0;
            ushort chksum = 0;

            try
            {
                int read = ((Socket)ar.AsyncState).EndReceive(ar);
                if (read > 0)
                {
                    byte[] rd = new byte[read];
                    Array.Copy(rs, rd, read);

                    for (int bidx = 0; (bidx < read); bidx++)
                    {
                        b = rd[bidx];

                        if (weldDaqRecvState == WeldDaqRecvState.WaitSync)
                        {
                            if (ptr == 0)
                            {
                                if (b == 0xF0) // sync1 byte
                                    ptr++;
                            }
                            else if (ptr == 1)
                            {
                                if (b == 0xF0) // sync2 byte
                                {
                                    ptr = 0;
                                    weldDaqRecvState = WeldDaqRecvState.RecvSize;
                                    sz = 0;
                                }
                                else
                                    ptr = 0;
                            }
                        }
                        else if (weldDaqRecvState == WeldDaqRecvState.RecvSize)
                        {
                            if (ptr == 0)
                            {
                                ptr++;
                                sz = b;  // msb
                            }
                            else if (ptr == 1)
                            {
                                ptr = 0;
                                sz <<= 8;
                                sz += b; // lsb
                                sum = 0;

                                if (sz >= weldDaqPacketMaxSize)
                                    weldDaqRecvState = WeldDaqRecvState.WaitSync;
                                else if (sz == 0)
                                    weldDaqRecvState = WeldDaqRecvState.RecvChksum; // no data bytes: the checksum follows
                                else
                                    weldDaqRecvState = WeldDaqRecvState.RecvData;
                            }
                        }
                        else if (weldDaqRecvState == WeldDaqRecvState.RecvData)
                        {
                            weldDaqPacket[ptr++] = b;
                            sum += b;

                            if (ptr == sz)
                            {
                                ptr = 0;
                                weldDaqRecvState = WeldDaqRecvState.RecvChksum;
                            }
                        }
                        else if (weldDaqRecvState == WeldDaqRecvState.RecvChksum)
                        {
                            if (ptr == 0)
                            {
                                ptr++;
                                chksum = b;  // msb
                            }
                            else if (ptr == 1)
                            {
                                ptr = 0;
                                chksum <<= 8;
                                chksum += b; // lsb
                                weldDaqRecvState = WeldDaqRecvState.WaitSync;

                                if (chksum == sum)
                                {
                                    this.weldDaqRecvData(this.weldDaqPacket, sz);
                                }
                            }
                        }
                    }
                }

                // Re-arming only while the stream runs lets StopWeldDaqStream end the chain of
                // receives.
                if (!this.weldDaqThreadTerminate)
                {
                    this.weldDaqSocketStart();
                }
            }
            catch (Exception)
            {
                this.listening = false;
            }
        }

        /// <summary>
        /// Reading loop for the weld data stream. It holds connectionSyncRoot for the whole loop,
        /// so other transactions on this connection wait until the stream stops. Each pass reads
        /// whatever is available, feeds it to the frame parser and sleeps 100 ms; the parser's
        /// position, size and sum are locals that survive between passes, so a frame split across
        /// reads is still assembled.
        /// </summary>
        private void WeldDaqThread()
        {
            byte b;
            int sz = 0;
            int ptr = 0;
            ushort sum = 0;
            ushort chksum = 0;

            this.rs = new byte[8192];
            lock (this.connectionSyncRoot) // Only allow single access to GARSAREXConnection objects
            while (!this.weldDaqThreadTerminate)
            {
                int msglen = 0;
                try
                {
                    // Reading only when data is waiting keeps Receive from blocking, so the
                    // terminate flag is checked on every pass; a read error counts as no data.
                    if (this.socket.Available > 0)
                    {
                        msglen = this.socket.Receive(this.rs);
                    }
                }
                catch (Exception)
                {
                    msglen = 0;
                }
                if (msglen <= 0)
                {
                    Thread.Sleep(100);
                    continue;
                }
                byte[] rd = new byte[msglen];
                Array.Copy(rs, rd, msglen);
                for (int bidx = 0; (bidx < msglen); bidx++)
                {
                    b = rd[bidx];

                    if (weldDaqRecvState == WeldDaqRecvState.WaitSync)
                    {
                        // Two 0xF0 bytes in a row start a frame; any other byte after the first
                        // 0xF0 restarts the hunt.
                        if (ptr == 0)
                        {
                            if (b == 0xF0) // sync1 byte
                                ptr++;
                        }
                        else if (ptr == 1)
                        {
                            if (b == 0xF0) // sync2 byte
                            {
                                ptr = 0;
                                weldDaqRecvState = WeldDaqRecvState.RecvSize;
                                sz = 0;
                            }
                            else
                                ptr = 0;
                        }
                    }
                    else if (weldDaqRecvState == WeldDaqRecvState.RecvSize)
                    {
                        // The size arrives high byte first: 01 2C gives 1 * 256 + 44 = 300.
                        if (ptr == 0)
                        {
                            ptr++;
                            sz = b;  // msb
                        }
                        else if (ptr == 1)
                        {
                            ptr = 0;
                            sz <<= 8;
                            sz += b; // lsb
                            sum = 0;

                            // Sizes of 4096 or more cannot fit weldDaqPacket, so the frame is
                            // dropped by going back to sync hunting; a zero size goes straight to
                            // the checksum and, if that is 0, delivers an empty packet.
                            if (sz >= weldDaqPacketMaxSize)
                                weldDaqRecvState = WeldDaqRecvState.WaitSync;
                            else if (sz == 0)
                                weldDaqRecvState = WeldDaqRecvState.RecvChksum; // no data bytes: the checksum follows
                            else
                                weldDaqRecvState = WeldDaqRecvState.RecvData;
                        }
                    }
                    else if (weldDaqRecvState == WeldDaqRecvState.RecvData)
                    {
                        weldDaqPacket[ptr++] = b;
                        sum += b;

                        if (ptr == sz)
                        {
                            ptr = 0;
                            weldDaqRecvState = WeldDaqRecvState.RecvChksum;
                        }
                    }
                    else if (weldDaqRecvState == WeldDaqRecvState.RecvChksum)
                    {
                        if (ptr == 0)
                        {
                            ptr++;
                            chksum = b;  // msb
                        }
                        else if (ptr == 1)
                        {
                            ptr = 0;
                            chksum <<= 8;
                            chksum += b; // lsb
                            weldDaqRecvState = WeldDaqRecvState.WaitSync;

                            // Example frame: F0 F0 00 03 01 02 03 00 06 carries three data bytes
                            // whose sum 1 + 2 + 3 = 6 matches the checksum, so the delegate gets
                            // the packet with size 3. The sum is 16-bit, so long frames compare it
                            // modulo 65536, and a mismatch drops the frame without notice.
                            if (chksum == sum)
                            {
                                this.weldDaqRecvData(this.weldDaqPacket, sz);
                            }
                        }
                    }
                }

                Thread.Sleep(100);
            }
            // The lock covers only the loop, so it is released by here; the stop action then sends
            // data byte 0 for the same object and data ID.
            this.rs = null;

            // action invoked to stop the data stream
            byte[] actionData = new byte[14];
            int i = 0;
            i += 4; // action type
            i += 6; // props
            i += 2; // service
            actionData[i++] = 0x00;
            actionData[i++] = (byte)this.weldDaqDataId;
            this.Action(this.weldDaqObj, GARSAREX.ArcLink.Actions.Ethernet.StartWeldDaq, actionData);
        }

        /// <summary>
        /// Reader that uses asynchronous receives instead of polling: whenever listening is false
        /// it arms a new receive, checking every 100 ms, and after termination it sends the same
        /// stop action as WeldDaqThread.
        /// </summary>
        private void WeldDaqThread2()
        {
            while (!this.weldDaqThreadTerminate)
            {
                if (!this.listening)
                {
                    this.listening = true;
                    this.weldDaqSocketStart();
                }
                Thread.Sleep(100);
            }

            // action invoked to stop the data stream
            byte[] actionData = new byte[14];
            int i = 0;
            i += 4; // action type
            i += 6; // props
            i += 2; // service
            actionData[i++] = 0x00;
            actionData[i++] = (byte)this.weldDaqDataId;
            this.Action(this.weldDaqObj, GARSAREX.ArcLink.Actions.Ethernet.StartWeldDaq, actionData);
        }
    }
}

/*
 * Acts as an ArcLinkXT device endpoint over UDP. MapTo binds and connects a socket and starts a
 * receive loop, and each incoming datagram is sorted by its first word. A request goes to
 * ProcessRequest, which answers on the same socket. A response is handed through a shared buffer
 * to a caller polling in SocketTransaction. ProcessRequest routes each request to ArcLinkXTObject
 * entries by address mode and address byte, dispatches it by service to the action, attribute
 * read/write or block read handlers, and frames their payload into a reply; unconfirmed events and
 * events raise the public C# events instead. Mapping state (the mapped flag, object addresses,
 * group lists) is built by assign actions and torn down by Unmap, the Mapped setter or a Bootstrap
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using GARSAREX.ArcLink;

namespace GARSAREX.ArcLinkXT
{
    /// <summary>
    /// One instance answers for a set of objects: objects[0] is made by the constructor and takes
    /// every request addressed with 0xFF, and the AssignObjAddress action numbers the rest after
    /// it.
    /// </summary>
    public class ArcLinkXTMapper
    {
        /// <summary>
        /// Carries one text line for each request ProcessRequest handles and for each reply it
        /// builds, plus a few action and event notes; with no subscriber the text is built and
        /// dropped.
        /// </summary>
        public delegate void DebugMessageHandler(string message);
        public event DebugMessageHandler OnDebugMessage;

        private void DebugMessage(string message)
        {
            if (OnDebugMessage != null)
            {
                OnDebugMessage(message);
            }
        }

        /// <summary>
        /// Raised only for the GroupData action, with the six payload bytes split as group,
        /// instance, group mask, address and a two-byte class that passes through conv_endian; no
        /// reply payload is produced either way.
        /// </summary>
        public delegate void Action2MsgHandler(byte Grp, byte ObjInst, byte GrpMsk, byte ALAddr, ushort ObjClass);
        public event Action2MsgHandler OnAction2Msg;

        private void Action2Msg(byte Grp, byte ObjInst, byte GrpMsk, byte ALAddr, ushort ObjClass)
        {
            if (OnAction2Msg != null)
            {
                OnAction2Msg(Grp, ObjInst, GrpMsk, ALAddr, ObjClass);
            }
        }

        /// <summary>
        /// Raised for a BlockUnconfEvent whose event code is 0x0208; Obj is the request's data-type
        /// byte, and FB1 and FB2 are the first two 16-bit words of the payload.
        /// </summary>
        public delegate void HiSpeedMsgHandler(byte Obj, ushort FB1, ushort FB2);
        public event HiSpeedMsgHandler OnHiSpeedFBMsg;

        private void HiSpeedMsg(byte Obj, ushort FB1, ushort FB2)
        {
            if (OnHiSpeedFBMsg != null)
            {
                OnHiSpeedFBMsg(Obj, FB1, FB2);
            }
        }

        /// <summary>
        /// Raised for an UnconfEvent or Event with code 0x0202 and data-type byte 1, carrying the
        /// first payload word.
        /// </summary>
        public delegate void ArcStatusHandler(ushort status);
        public event ArcStatusHandler OnArcStatusMsg;

        private void ArcStatusMsg(ushort status)
        {
            if (OnArcStatusMsg != null)
            {
                OnArcStatusMsg(status);
            }
        }

        /// <summary>
        /// Raised for an unconfirmed event or event with code 0, carrying the ALID from the first
        /// payload word and a value of datalength bytes read four bytes further on.
        /// </summary>
        public delegate void AttributeChangeHandler(byte Obj, ushort ALID, byte datalength, ulong Data);
        public event AttributeChangeHandler OnAttributeChangeMsg;

        private void AttributeChangeMsg(byte Obj, ushort ALID, byte datalength, ulong Data)
        {
            if (OnAttributeChangeMsg != null)
            {
                OnAttributeChangeMsg(Obj, ALID, datalength, Data);
            }
        }


        /// <summary>
        /// Local port bound by MapTo; a change takes effect only at the next MapTo. The remote port
        /// is always the constant below.
        /// </summary>
        public int ArcLinkXTPort = 4323;
        public const int ArcLinkXT_BC_Port = 4323;


        private Socket udpSocket = null;
        private Socket udpSocketBC = null;
        private EndPoint remoteEndPoint;
        private EndPoint remoteEndPointBC;
        /// <summary>
        /// Size of every receive, send and hand-off buffer; one datagram and one reply must each
        /// fit in it.
        /// </summary>
        const int bufferSize = 2048;
        /// <summary>
        /// Filled by the receive loop. A new receive is started only after ProcessRequest has
        /// finished with it, so the buffer is not overwritten while a request is parsed.
        /// </summary>
        private byte[] recvBuf;
        private byte[] recv_BC_Buf;
        private int recvLength;
        private int recvLengthBC;
        /// <summary>
        /// Reused for each reply ProcessRequest builds; replies are sent one at a time from inside
        /// the receive callback.
        /// </summary>
        private byte[] sendBuf;

        /// <summary>
        /// Hand-off from onReadSocket to SocketTransaction. The length is -1 while no response has
        /// arrived, and is set only after the bytes are copied, so a caller that sees it set finds
        /// complete data.
        /// </summary>
        private byte[] userResponseBuf;
        private int userResponseLength;

        private int timeout = 1000;
        public byte GroupAssignments = 0x01;
        public byte InstanceAssignments = 0;
        public ushort VendorID = 1;
        public string VendorName = "The Example Vendor Co.";
        public ushort SiliconSerialNumber = 12345;
        public string ModuleModelNumber = "My Model Number";
        public string ModuleModelName = "My Model Name";
        public string HardwareRevision = "G9999-1A0";
        public string SoftwareRevision = "S99999-1";
        /// <summary>
        /// Objects this mapper answers for; index 0 always exists from the constructor, and list
        /// order gives the consecutive addresses assigned by AssignObjAddress.
        /// </summary>
        public List<ArcLinkXTObject> objects;
        /// <summary>
        /// Counts successful AssignObjAddress actions for the life of the instance; nothing here
        /// resets it.
        /// </summary>
        public int NumberTimesMapped = 0;
        public bool Indicator = false;
        /// <summary>
        /// When false, read requests get no reply at all rather than an error reply.
        /// </summary>
        public bool process_Reads = true;

        /// <summary>
        /// Set directly by the Recognition and AssignObjAddress actions, which bypasses the group
        /// clearing done by the Mapped setter.
        /// </summary>
        private bool mapped = false;

        /// <summary>
        /// Setting false wipes every object's group memberships and COS items, so group-addressed
        /// requests reach no object until groups are assigned again.
        /// </summary>
        public bool Mapped
        {
            get
            {
                return mapped;
            }
            set
            {
                mapped = value;
                if (!mapped)
                {
                    foreach (ArcLinkXTObject obj in objects)
                    {
                        obj.myGroups.Clear();
                        obj.COS_Items.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Turned true by a one-byte write of 1 to ALID 23 in DoWriteAttribute, the only place in
        /// this class that sets it.
        /// </summary>
        private bool online;
        public bool OnLine
        {
            get
            {
                return online;
            }
        }

        /// <summary>
        /// With skip_Reads true, the next Reads_to_skip read requests get no reply; for example 2
        /// drops the next two reads and answers the third, after which the counter stays at 0.
        /// </summary>
        public bool skip_Reads = false;
        public byte Reads_to_skip = 0;      // The amount of consecutive reads which will be ignored

        private bool bootstrap = false;

        public bool Bootstrap
        {
            get
            {
                return bootstrap;
            }
            set
            {
                // Only a real change resets mapping; assigning the same value keeps the current
                // groups.
                if (value != bootstrap)
                {
                    // Unmapping runs before the new value is stored, so group lists are already
                    // cleared when the flag changes.
                    Mapped = false;
                    bootstrap = value;
                }
            }
        }

        public IPAddress DestIPAddress { get; private set; }
        /// <summary>
        /// Set by the AssignObjAddress action and zero until then; replies carry it as their
        /// address byte unless the request used PeerPeer addressing.
        /// </summary>
        public byte BaseObjAddress { get; private set; }

        public List<NetworkAdapter> adapters;

        /// <summary>
        /// Also pushed to an open socket's receive timeout; SocketTransaction takes its own timeout
        /// argument instead of this value.
        /// </summary>
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
                if (udpSocket != null)
                {
                    udpSocket.ReceiveTimeout = timeout;
                }
            }
        }

        /// <summary>
        /// Allocates all buffers once, so receives and replies never allocate per packet, and
        /// creates object zero with a back-reference to this mapper.
        /// </summary>
        public ArcLinkXTMapper()
        {
            DestIPAddress = new IPAddress(0);
            recvBuf = new byte[bufferSize];
            recv_BC_Buf = new byte[bufferSize];
            sendBuf = new byte[bufferSize];
            userResponseBuf = new byte[bufferSize];
            objects = new List<ArcLinkXTObject>();
            ArcLinkXTObject zero = new ArcLinkXTObject(this);
            objects.Add(zero);
        }

        ~ArcLinkXTMapper()
        {
            Unmap();
        }

        /// <summary>
        /// Locks on the instance, the same monitor the receive callback and user sends take, so a
        /// remap cannot interleave with a packet being handled.
        /// </summary>
        public void MapTo(IPAddress ipAddr)
        {
            lock (this)
            {
                try
                {
                    // Closes any earlier socket first; its pending receive then fails and that
                    // loop ends, leaving only the new socket's loop running.
                    Unmap();

                    DestIPAddress = ipAddr;

                    udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    udpSocket.ReceiveTimeout = 1000;
                    int port = ArcLinkXTPort;
                    IPEndPoint ep = new IPEndPoint(IPAddress.Any, port);

                    // Binding to any local address on the fixed port means datagrams sent to that
                    // port on any local interface reach this socket.
                    udpSocket.Bind(ep);
                    remoteEndPoint = new IPEndPoint(DestIPAddress, ArcLinkXT_BC_Port);

                    // Connecting fixes the peer, so Send needs no address and the socket receives
                    // datagrams only from that address and port.
                    udpSocket.Connect(remoteEndPoint);
                    // Starts the receive chain: each onReadSocket call starts the next receive, so
                    // there is at most one outstanding receive per socket.
                    udpSocket.BeginReceive(recvBuf, 0, bufferSize, SocketFlags.None, new AsyncCallback(onReadSocket), udpSocket);
                }
                catch (Exception e)
                {
                    // Every setup failure, such as the port already being bound, surfaces as a
                    // ServerException carrying the socket error text.
                    throw new ServerException(ServerError.WindowsError, e.Message);
                }
            }
        }

        public void Unmap()
        {
            // Unmapping clears groups even if the socket close below fails. A socket that cannot
            // be shut down (one that never connected) is still closed.
            Mapped = false;

            try
            {
                if (udpSocket != null)
                {
                    udpSocket.Shutdown(SocketShutdown.Both);
                    udpSocket.Close();
                    udpSocket = null;
                }
            }
            catch
            {
                udpSocket?.Close();
                udpSocket = null;
            }
        }

        /// <summary>
        /// Sends a request and waits for the next datagram that onReadSocket classes as a response,
        /// copying it into outBytes. outBytes must be at least as long as that response or
        /// Array.Copy throws. With no socket the call returns at once and leaves the outputs
        /// untouched.
        /// </summary>
        public void SocketTransaction(ref byte[] inBytes, int inLength, ref byte[] outBytes, ref int outLength, int timeout)
        {
            if (udpSocket != null)
            {
                // Cleared before sending so a response that arrived earlier is not taken as the
                // answer to this request.
                userResponseLength = -1;
                lock (this)
                {
                    udpSocket.Send(inBytes, inLength, SocketFlags.None);
                }
                int i;
                // Polls in 5 ms steps, so timeout is roughly milliseconds: 1000 gives up to 200
                // checks before giving up.
                for (i = 0; i < timeout; i += 5)
                {
                    if (userResponseLength >= 0)
                    {
                        outLength = userResponseLength;
                        if (outLength > 0)
                        {
                            Array.Copy(userResponseBuf, outBytes, outLength);
                        }
                        break;
                    }
                    else
                        Thread.Sleep(5);
                }
                // The counter reaches timeout only when no response was seen in any check; a found
                // response breaks out with i still below it.
                if (i >= timeout)
                    throw new ServerException(ServerError.TimedOut);
            }
        }

        public void SocketTransaction2(ref byte[] inBytes, int inLength, ref byte[] outBytes, ref int outLength, int timeout)
        {
            if (udpSocket != null)
            {
                lock (this)
                {
                    udpSocket.Send(inBytes, inLength, SocketFlags.None);
                }
            }
        }


        void onBC_ReadSocket(IAsyncResult ar)
        {
            lock (this)
            {
                try
                {
                    Socket socket = (Socket)ar.AsyncState;

                    recvLengthBC = socket.EndReceive(ar);

                    if (recvLengthBC > 0)
                    {
                        ushort ControlInformation = Functions.conv_endian(BitConverter.ToUInt16(recv_BC_Buf, 0));

                        if ((ControlInformation & 0x03) == 0x02)
                        {
                            /* Receiving a request from ArcLinkXT device */
                            ProcessRequest(recv_BC_Buf, recvLengthBC);
                        }
                        else
                        {
                            /* Receiving a response from ArcLinkXT device */
                            Array.Copy(recv_BC_Buf, userResponseBuf, recvLengthBC);
                            userResponseLength = recvLengthBC;
                        }
                    }
                    udpSocketBC.BeginReceiveFrom(recv_BC_Buf, 0, bufferSize, SocketFlags.None, ref remoteEndPointBC, new AsyncCallback(onBC_ReadSocket), udpSocketBC);
                }
                catch
                {
                    // A failure re-arms the receive; on a closed socket that throws and the loop ends.
                    try
                    {
                        udpSocketBC.BeginReceiveFrom(recv_BC_Buf, 0, bufferSize, SocketFlags.None, ref remoteEndPointBC, new AsyncCallback(onBC_ReadSocket), udpSocketBC);
                    }
                    catch
                    {
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Receive loop for the connected socket; runs under the instance lock so request handling,
        /// reply sending and response hand-off are serialized with MapTo and user sends.
        /// </summary>
        void onReadSocket(IAsyncResult ar)
        {
            lock (this)
            {
                try
                {
                    Socket socket = (Socket)ar.AsyncState;

                    // EndReceive throws once the socket is closed, which ends the loop through the
                    // catch block below.
                    recvLength = socket.EndReceive(ar);

                    // An empty datagram is ignored, but the loop still starts the next receive.
                    if (recvLength > 0)
                    {
                        // The low two bits of the first word decide direction: 0x02 marks a
                        // request from the device; any other value is taken as a response to a
                        // SocketTransaction.
                        ushort ControlInformation = Functions.conv_endian(BitConverter.ToUInt16(recvBuf, 0));

                        if ((ControlInformation & 0x03) == 0x02)
                        {
                            /* Receiving a request from ArcLinkXT device */
                            ProcessRequest(recvBuf, recvLength);
                        }
                        else
                        {
                            /* Receiving a response from ArcLinkXT device */
                            Array.Copy(recvBuf, userResponseBuf, recvLength);
                            // Publishing the length after the copy lets the polling
                            // SocketTransaction pick the response up.
                            userResponseLength = recvLength;
                        }
                    }
                    // The next receive starts only after the datagram is fully handled, so recvBuf
                    // stays stable during ProcessRequest.
                    socket.BeginReceive(recvBuf, 0, bufferSize, SocketFlags.None, new AsyncCallback(onReadSocket), socket);
                }
                catch
                {
                    // A failure (a reset from an unreachable reply, a failed reply send) re-arms
                    // the receive. After Unmap closes the socket, that throws and the loop stops.
                    try
                    {
                        Socket socket = (Socket)ar.AsyncState;
                        socket.BeginReceive(recvBuf, 0, bufferSize, SocketFlags.None, new AsyncCallback(onReadSocket), socket);
                    }
                    catch
                    {
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Parses the fixed header, picks the destination objects and, for each one, runs the
        /// requested service and sends one reply. Some paths send nothing: reads that are disabled
        /// or skipped, unconfirmed events, and an Action with event code 0 while mapped. Any
        /// exception inside a service becomes an error status in the reply.
        /// </summary>
        void ProcessRequest(byte[] inBuf, int RecvLength)
        {
            // The header occupies offsets 0 through 27 and the payload starts at 28, so anything
            // shorter cannot hold a full header and is dropped without a reply.
            if (RecvLength < 28)
                return;

            int index = 0;

            // Header layout: control word at 0, sequence at 2, a 4-byte ID at 4, two more words at
            // 8 and 10, then single bytes from 12 to 17 (protocol, message, type, address mode,
            // status, instance), event word at 18, then state, property, data type, address byte,
            // service, pending flag and payload length at 20 through 26.
            ushort ControlInformation = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
            index += 2;
            if ((ControlInformation & 0x03) != 0x02)
                return;
            // Kept so the reply can echo it back, which lets the sender pair the reply with its
            // request.
            ushort Sequence = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
            index += 2;

            Functions.conv_endian(BitConverter.ToUInt32(inBuf, index));    // ID
            index += 4;

            Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));    // IP
            index += 2;

            Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));    // DataLength
            index += 2;

            _ = inBuf[index++];     // ProtocolID

            _ = inBuf[index++];     // MessageID

            _ = inBuf[index++];     // MessageType


            AddressMode addressMode = (AddressMode)inBuf[index++];
            _ = inBuf[index++];     // Status
            _ = inBuf[index++];     // Instance
            ushort Event = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
            index += 2;
            WeldSeqState state = (WeldSeqState)inBuf[index++];
            // Any state value above 15 is folded into Reserved2 before the attribute getters and
            // setters see it.
            if ((byte)state > 15)
                state = WeldSeqState.Reserved2;
            Property property = (Property)inBuf[index++];
            byte DataType = inBuf[index++];
            byte AddrMask = inBuf[index++];
            Service service = (Service)inBuf[index++];
            _ = inBuf[index++];     // Req_Pend
            byte PayloadLength = inBuf[index++];
            // Skips the byte at offset 27, leaving index at 28, the start of the payload that
            // every handler below reads from.
            index++;

            List<ArcLinkXTObject> destObjects = new List<ArcLinkXTObject>();

            // Group modes deliver to every object whose group list holds the address byte, so one
            // request can produce several replies; 0xFF goes to object zero only.
            if (addressMode == AddressMode.MasterSlaves || addressMode == AddressMode.PeerPeers)
            {
                if (AddrMask == 0xFF)
                    destObjects.Add(objects[0]);
                else
                {
                    for (int j = 0; j < objects.Count; j++)
                    {
                        if (objects[j].myGroups.Contains(AddrMask))
                        {
                            destObjects.Add(objects[j]);
                        }
                    }
                }
            }
            else if (addressMode == default(AddressMode) || addressMode == AddressMode.PeerPeer)
            {
                if (AddrMask == 0xFF)
                    destObjects.Add(objects[0]);
                else
                {
                    for (int j = 0; j < objects.Count; j++)
                    {
                        if (objects[j].objAddress == AddrMask)
                        {
                            destObjects.Add(objects[j]);
                            break;
                        }
                    }
                }
            }
            // No matching object means the request is dropped with no reply.
            if (destObjects.Count == 0)
                return;

            foreach (ArcLinkXTObject theObject in destObjects)
            {
                byte[] outPayload = null;
                ErrorCode status = ErrorCode.Success;
                uint status32;
                try
                {
                    /* Get request information */
                    if (service == Service.Action)
                    {
                        DebugMessage("Request: Obj " + theObject.objAddress + ", Action " + Event);
                        // The return leaves the whole method, so no reply is sent and later
                        // destination objects are not handled either.
                        if (Event == 0)			// If got reset action and module is mapped then don't reset Vendor ID
                        {
                            if (mapped == true)
                                return;
                        }
                        // The count passed is everything after the 28-byte header in the datagram,
                        // not the header's payload-length byte.
                        outPayload = DoAction(theObject, (Actions.General)Event, inBuf, index, RecvLength - index);
                    }
                    else if (service == Service.Read)
                    {
                        // continue skips the reply for this object only; other destination objects
                        // are still processed.
                        if (!process_Reads)
                            continue;
                        if (skip_Reads && Reads_to_skip > 0)
                        {
                            if (Reads_to_skip > 0) Reads_to_skip--;
                            continue;
                        }
                        DebugMessage("Request: Obj " + AddrMask + ", Read attr " + Event);
                        outPayload = DoReadAttribute(theObject, Event, property, state);
                    }
                    else if (service == Service.Write)
                    {
                        DebugMessage("Request: Obj " + AddrMask + ", Write attr " + Event);
                        DoWriteAttribute(theObject, Event, property, state, inBuf, index, RecvLength - index);
                    }
                    else if (service == Service.BlockRead)
                    {
                        DebugMessage("Request: Obj " + AddrMask + ", Block read " + Event);
                        outPayload = DoReadBlock(theObject, Event);
                    }
                    else if (service == Service.BlockUnconfEvent || service == Service.UnconfEvent)
                    {
                        // Unconfirmed events only notify subscribers; the return at the end of
                        // this branch sends no reply and leaves any remaining destination objects
                        // unprocessed.
                        if (service == Service.BlockUnconfEvent && Event == 0x0208 && OnHiSpeedFBMsg != null)
                        {
                            ushort FB1 = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
                            ushort FB2 = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index + 2));
                            HiSpeedMsg(DataType, FB1, FB2);
                        }

                        if (service == Service.UnconfEvent && Event == 0x0202 && DataType == 1 && OnArcStatusMsg != null)
                        {
                            ushort status16 = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
                            ArcStatusMsg(status16);
                        }

                        if (Event == 0 && OnAttributeChangeMsg != null)
                        {
                            // The payload holds the 2-byte ALID, two bytes not read here, then the
                            // value, so its size is the payload length minus 4. For example a
                            // payload length of 6 gives a 2-byte value read from payload offset 4.
                            // Sizes other than 1, 2 or 4 report 0, and a payload length below 4
                            // wraps the byte to a large size that also reports 0.
                            byte ALID_Length = (byte)(PayloadLength - 4);
                            ushort ALID = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
                            ulong Data;

                            if (ALID_Length == 1)
                            {
                                Data = inBuf[index + 4];
                            }
                            else if (ALID_Length == 2)
                            {
                                Data = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index + 4));
                            }
                            else if (ALID_Length == 4)
                            {
                                Data = Functions.conv_endian(BitConverter.ToUInt32(inBuf, index + 4));
                            }
                            else
                            {
                                Data = 0;
                            }
                            AttributeChangeMsg(DataType, ALID, ALID_Length, Data);
                        }

                        // Event code 2 is only logged, with the first payload word shown in hex.
                        if (service == Service.UnconfEvent && Event == 2)
                        {
                            uint EXT_Event = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
                            DebugMessage("Event 2: From Obj " + DataType + ", Code 0x" + EXT_Event.ToString("X4"));
                        }
                        return;
                    }
                    else if (service == Service.Event)
                    {
                        // Unlike unconfirmed events, a plain Event falls through to the reply code
                        // below and is acknowledged with an empty payload.
                        if (Event == 0x0202 && DataType == 1 && OnArcStatusMsg != null)
                        {
                            ushort status16 = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
                            ArcStatusMsg(status16);
                        }

                        if (Event == 0 && OnAttributeChangeMsg != null)
                        {
                            byte ALID_Length = (byte)(PayloadLength - 4);
                            ushort ALID = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index));
                            ulong Data;

                            if (ALID_Length == 1)
                            {
                                Data = inBuf[index + 4];
                            }
                            else if (ALID_Length == 2)
                            {
                                Data = Functions.conv_endian(BitConverter.ToUInt16(inBuf, index + 4));
                            }
                            else if (ALID_Length == 4)
                            {
                                Data = Functions.conv_endian(BitConverter.ToUInt32(inBuf, index + 4));
                            }
                            else
                            {
                                Data = 0;
                            }
                            AttributeChangeMsg(DataType, ALID, ALID_Length, Data);
                        }
                        DebugMessage("Request: Obj " + AddrMask + ", Event " + Event);
                    }
                    else
                    {
                        DebugMessage("Request: Obj " + AddrMask + ", Service " + service);
                        // Unknown services become a ServiceNotSupported status in the reply
                        // through the catch below.
                        throw new ArcLinkError(ErrorCode.ServiceNotSupported, AddrMask, service, property, Event);
                    }
                }
                catch (ArcLinkError aE)
                {
                    // Protocol errors keep their own code.
                    status = aE.error;
                }
                catch (Exception)
                {
                    // Any other failure, such as a read past the end of the buffer or an attribute
                    // of an unexpected class, is reported as ReadFailed.
                    status = ErrorCode.ReadFailed;
                }

                /* Build response */
                int n = 0;
                // Replies carry 0x03 in the control word, which never has the low-bit pattern 0x02
                // that marks a request; errors also set the 0xA000 bits and put the error code in
                // the status word.
                ControlInformation = 0x03;
                status32 = 0;
                if (status != ErrorCode.Success)
                {
                    ControlInformation |= 0xA000;
                    status32 = (uint)status;
                    DebugMessage("Response: Error " + status);
                }
                else
                    DebugMessage("Response: Success");

                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(ControlInformation)), 0, sendBuf, n, 2);
                n += 2;
                // The sequence is echoed back unchanged.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(Sequence)), 0, sendBuf, n, 2);
                n += 2;
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(status32)), 0, sendBuf, n, 4);
                n += 4;
                // The length counts the six bytes that follow it plus the payload. An
                // AttributeSearch that finds 3 IDs gives a 6-byte payload, a length of 12 and a
                // 22-byte datagram.
                ushort responselength = (ushort)(6 + ((outPayload != null) ? outPayload.Length : 0));
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(responselength)), 0, sendBuf, n, 2);
                n += 2;
                sendBuf[n++] = 0x01;
                sendBuf[n++] = 0x00;
                sendBuf[n++] = (byte)status;
                // PeerPeer replies echo the address the request used; every other mode answers
                // with the base object address, even for objects after the first.
                sendBuf[n++] = (addressMode == AddressMode.PeerPeer) ? AddrMask : BaseObjAddress;
                // The payload length is also stored in one byte here, so it is taken modulo 256.
                sendBuf[n++] = (byte)((outPayload != null) ? outPayload.Length : 0);
                sendBuf[n++] = 0;
                if (outPayload != null && outPayload.Length != 0)
                {
                    Array.Copy(outPayload, 0, sendBuf, n, outPayload.Length);
                    n += outPayload.Length;
                }

                // Each destination object gets its own datagram, sent from sendBuf before the loop
                // moves on and reuses it.
                udpSocket.Send(sendBuf, n, SocketFlags.None);
            }
        }

        /// <summary>
        /// Handles the general actions itself and passes any other action ID to the object's own
        /// DoAction. Returns the reply payload, or null for actions that answer with an empty
        /// success. Payload fields are read from inBytes starting at offset, which is the request's
        /// payload start.
        /// </summary>
        byte[] DoAction(ArcLinkXTObject theObject, Actions.General actionID, byte[] inBytes, int offset, int count)
        {
            byte[] outBytes = null;

            Random rnd = new Random();

            // The reply is the vendor ID, silicon serial number and object count, so the master
            // can address all of this device's objects.
            if (actionID == Actions.General.Recognition)
            {
                /* Reset action */
                mapped = false;
                // Only the mapped flag is cleared here, not the group lists; the Mapped setter is
                // not used.
                outBytes = new byte[5];
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(VendorID)), 0, outBytes, 0, 2);
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(SiliconSerialNumber)), 0, outBytes, 2, 2);
                outBytes[4] = (byte)objects.Count;
                // Random.Next excludes its upper bound, so the reply is delayed by 0 to 34 ms.
                Thread.Sleep(rnd.Next(0, 35));
            }
            else if (actionID == Actions.General.AssignObjAddress)
            {
                // The address assignment applies only when the payload's vendor ID and serial
                // number both match this device; otherwise ReadFailed is returned and nothing
                // changes.
                if (Functions.conv_endian(BitConverter.ToUInt16(inBytes, offset)) != VendorID)
                    throw new ArcLinkError(ErrorCode.ReadFailed, theObject.objAddress, Service.Action, Property.Value, (ushort)actionID);
                if (Functions.conv_endian(BitConverter.ToUInt16(inBytes, offset + 2)) != SiliconSerialNumber)
                    throw new ArcLinkError(ErrorCode.ReadFailed, theObject.objAddress, Service.Action, Property.Value, (ushort)actionID);
                BaseObjAddress = inBytes[offset + 4];
                // Objects get consecutive addresses in list order: a base of 10 with three objects
                // gives 10, 11 and 12.
                for (int i = 0; i < objects.Count; i++)
                {
                    objects[i].objAddress = BaseObjAddress + i;
                }
                mapped = true;
                NumberTimesMapped++;
            }
            else if (actionID == Actions.General.GroupData)
            {
                // Without a subscriber, the payload is not read at all, so a short GroupData
                // payload does not fail.
                if (OnAction2Msg != null)
                {
                    byte Grp = inBytes[offset];
                    byte ObjInst = inBytes[offset + 1];
                    byte GrpMsk = inBytes[offset + 2];
                    byte ALAddr = inBytes[offset + 3];
                    ushort ObjClass = Functions.conv_endian(BitConverter.ToUInt16(inBytes, offset + 4));

                    Action2Msg(Grp, ObjInst, GrpMsk, ALAddr, ObjClass);
                }
            }
            else if (actionID == Actions.General.AssignGroupAddress)
            {
                DebugMessage("Assigning group address " + inBytes[offset]);
                // A group already held is not added twice, so RemoveGroupAddress removes it.
                if (!theObject.myGroups.Contains(inBytes[offset]))
                    theObject.myGroups.Add(inBytes[offset]);
            }
            else if (actionID == Actions.General.RemoveGroupAddress)
            {
                // Removes the one stored copy of the group byte; a group the object does not hold
                // is ignored.
                if (theObject.myGroups.Contains(inBytes[offset]))
                    theObject.myGroups.Remove(inBytes[offset]);
            }
            else if (actionID == Actions.General.AttributeSearch)
            {
                // Payload: a 2-byte starting ALID, a flag byte, then class, type and EE filter
                // bytes and the maximum count of IDs to return.
                ushort startALID = Functions.conv_endian(BitConverter.ToUInt16(inBytes, offset));
                byte flagAssignments = inBytes[offset + 2];
                AttributeClass pClass = (AttributeClass)inBytes[offset + 3];
                PropertyType pType = (PropertyType)inBytes[offset + 4];
                AttributeEE pEE = (AttributeEE)inBytes[offset + 5];
                byte maxALs = inBytes[offset + 6];

                outBytes = new byte[254];
                int found = 0;
                for (int i = 0; i < theObject.attributes.Count; i++)
                {
                    if (theObject.attributes[i].ALID >= startALID)
                    {
                        bool match = true;
                        // Flag bit 0 enables the EE filter, bit 1 the type filter and bit 2 the
                        // class filter; a flag of 0x03 requires matching EE and type and ignores
                        // class. With no bits set, every ALID at or above the start matches.
                        if ((flagAssignments & 0x01) != 0 && theObject.attributes[i].AttrEE != pEE)
                            match = false;
                        if ((flagAssignments & 0x02) != 0 && theObject.attributes[i].AttrType != pType)
                            match = false;
                        if ((flagAssignments & 0x04) != 0 && theObject.attributes[i].AttrClass != pClass)
                            match = false;
                        if (match)
                        {
                            Array.Copy(BitConverter.GetBytes(Functions.conv_endian(theObject.attributes[i].ALID)), 0, outBytes, found * 2, 2);
                            found++;
                            // The list stops at 125 IDs (250 bytes), which keeps within the
                            // 254-byte buffer, or at maxALs IDs.
                            if (found * 2 >= 250 || found >= maxALs)
                                break;
                        }
                    }
                }
                // Trims the buffer to the IDs found, in the attribute list's order; no match gives
                // an empty payload and a success reply with no data.
                Array.Resize(ref outBytes, found * 2);
            }
            else if (actionID == Actions.General.GetControls)
            {
                // Answers with two zero bytes.
                outBytes = new byte[2];
                outBytes[0] = 0;
                outBytes[1] = 0;
            }
            else if (actionID == Actions.General.CreateBlock)
            {
            }
            else if (actionID == Actions.General.GetStateDefaults)
            {
                // Also answers with two zero bytes.
                outBytes = new byte[2];
                outBytes[0] = 0;
                outBytes[1] = 0;
            }
            else if (actionID == Actions.General.Noop)
            {
                /* Do nothing */
            }
            else
            {
                /* Device specific actions */
                outBytes = theObject.DoAction((ushort)actionID, inBytes, offset, count);
            }
            return outBytes;
        }

        /// <summary>
        /// Finds the first attribute with the requested ALID and encodes one property of it as the
        /// reply payload. The attribute is cast to its storage class by AttrType, so an attribute
        /// whose class differs from its type throws and is reported as ReadFailed. The state picks
        /// which stored value the getters return.
        /// </summary>
        byte[] DoReadAttribute(ArcLinkXTObject theObject, ushort alid, Property property, WeldSeqState state)
        {
            ArcLinkXTAttribute attr = null;
            for (int i = 0; i < theObject.attributes.Count; i++)
            {
                if (theObject.attributes[i].ALID == alid)
                {
                    /* Found it */
                    attr = theObject.attributes[i];
                    break;
                }
            }
            if (attr == null)
            {
                // An unknown ALID becomes an AttributeNotFound status in the reply.
                throw new ArcLinkError(ErrorCode.AttributeNotFound, theObject.objAddress, Service.Read, property, alid);
            }

            // Starts as a single zero byte; one-byte properties overwrite it, and any property or
            // type not handled below is answered with that zero byte.
            byte[] outPayload = new byte[] { 0 };
            {
                if (property == Property.Class)
                {
                    outPayload[0] = (byte)attr.AttrClass;
                }
                else if (property == Property.Decimal)
                {
                    outPayload[0] = (byte)attr.AttrDecimal;
                }
                else if (property == Property.EE)
                {
                    outPayload[0] = (byte)attr.AttrEE;
                }
                else if (property == Property.Name)
                {
                    /* Standard attribute */
                    outPayload = new byte[attr.AttrName.Length + 1];
                    // The name is sent as ASCII followed by a terminating zero byte.
                    Array.Copy(Encoding.ASCII.GetBytes(attr.AttrName), outPayload, attr.AttrName.Length);
                    outPayload[attr.AttrName.Length] = 0;
                }
                else if (property == Property.Type)
                {
                    outPayload[0] = (byte)attr.AttrType;
                }
                else if (property == Property.Units)
                {
                    outPayload[0] = (byte)attr.AttrUnits;
                }
                else if (property == Property.LowLimit)
                {
                    // Limits exist only for numeric types; an ASCII attribute answers
                    // PropertyNotApplicable.
                    if (attr.AttrType == PropertyType.Ascii)
                    {
                        throw new ArcLinkError(ErrorCode.PropertyNotApplicable, theObject.objAddress, Service.Read, property, alid);
                    }
                    else if (attr.AttrType == PropertyType.Unsigned1 ||
                        attr.AttrType == PropertyType.Signed1 ||
                        attr.AttrType == PropertyType.Bitmap1 ||
                        attr.AttrType == PropertyType.Enumerated1 ||
                        attr.AttrType == default(PropertyType))
                    {
                        outPayload[0] = ((ByteAttribute)attr).lowLimit;
                    }
                    else if (attr.AttrType == PropertyType.Unsigned2 ||
                        attr.AttrType == PropertyType.Signed2 ||
                        attr.AttrType == PropertyType.Bitmap2 ||
                        attr.AttrType == PropertyType.Enumerated2)
                    {
                        outPayload = new byte[2];
                        // Two- and four-byte integers pass through conv_endian before their bytes
                        // are taken, like every multi-byte field in this class.
                        Array.Copy(BitConverter.GetBytes(Functions.conv_endian(((ShortAttribute)attr).lowLimit)), outPayload, 2);
                    }
                    else if (attr.AttrType == PropertyType.Unsigned4 ||
                        attr.AttrType == PropertyType.Signed4 ||
                        attr.AttrType == PropertyType.Bitmap4 ||
                        attr.AttrType == PropertyType.Enumerated4)
                    {
                        outPayload = new byte[4];
                        Array.Copy(BitConverter.GetBytes(Functions.conv_endian(((LongAttribute)attr).lowLimit)), outPayload, 4);
                    }
                    else if (attr.AttrType == PropertyType.Float)
                    {
                        outPayload = new byte[4];
                        // A float has no integer conv_endian form, so its four bytes are taken
                        // first and then reordered in place.
                        Array.Copy(BitConverter.GetBytes(((FloatAttribute)attr).lowLimit), outPayload, 4);
                        Functions.conv_endian(outPayload, 4);
                    }
                }
                else if (property == Property.HighLimit)
                {
                    if (attr.AttrType == PropertyType.Ascii)
                    {
                        throw new ArcLinkError(ErrorCode.PropertyNotApplicable, theObject.objAddress, Service.Read, property, alid);
                    }
                    else if (attr.AttrType == PropertyType.Unsigned1 ||
                        attr.AttrType == PropertyType.Signed1 ||
                        attr.AttrType == PropertyType.Bitmap1 ||
                        attr.AttrType == PropertyType.Enumerated1 ||
                        attr.AttrType == default(PropertyType))
                    {
                        outPayload[0] = ((ByteAttribute)attr).highLimit;
                    }
                    else if (attr.AttrType == PropertyType.Unsigned2 ||
                        attr.AttrType == PropertyType.Signed2 ||
                        attr.AttrType == PropertyType.Bitmap2 ||
                        attr.AttrType == PropertyType.Enumerated2)
                    {
                        outPayload = new byte[2];
                        Array.Copy(BitConverter.GetBytes(Functions.conv_endian(((ShortAttribute)attr).highLimit)), outPayload, 2);
                    }
                    else if (attr.AttrType == PropertyType.Unsigned4 ||
                        attr.AttrType == PropertyType.Signed4 ||
                        attr.AttrType == PropertyType.Bitmap4 ||
                        attr.AttrType == PropertyType.Enumerated4)
                    {
                        outPayload = new byte[4];
                        Array.Copy(BitConverter.GetBytes(Functions.conv_endian(((LongAttribute)attr).highLimit)), outPayload, 4);
                    }
                    else if (attr.AttrType == PropertyType.Float)
                    {
                        outPayload = new byte[4];
                        Array.Copy(BitConverter.GetBytes(((FloatAttribute)attr).highLimit), outPayload, 4);
                        Functions.conv_endian(outPayload, 4);
                    }
                }
                else if (property == Property.Value)
                {
                    // ASCII values are sent like names: the text followed by a zero byte.
                    if (attr.AttrType == PropertyType.Ascii)
                    {
                        string val = ((AsciiAttribute)attr).GetValue();
                        outPayload = new byte[val.Length + 1];
                        Array.Copy(Encoding.ASCII.GetBytes(val), outPayload, val.Length);
                        outPayload[val.Length] = 0;
                    }
                    else if (attr.AttrType == PropertyType.Unsigned1 ||
                        attr.AttrType == PropertyType.Signed1 ||
                        attr.AttrType == PropertyType.Bitmap1 ||
                        attr.AttrType == PropertyType.Enumerated1 ||
                        attr.AttrType == default(PropertyType))
                    {
                        outPayload[0] = ((ByteAttribute)attr).GetValue(state);
                    }
                    else if (attr.AttrType == PropertyType.Unsigned2 ||
                        attr.AttrType == PropertyType.Signed2 ||
                        attr.AttrType == PropertyType.Bitmap2 ||
                        attr.AttrType == PropertyType.Enumerated2)
                    {
                        outPayload = new byte[2];
                        Array.Copy(BitConverter.GetBytes(Functions.conv_endian(((ShortAttribute)attr).GetValue(state))), outPayload, 2);
                    }
                    else if (attr.AttrType == PropertyType.Unsigned4 ||
                        attr.AttrType == PropertyType.Signed4 ||
                        attr.AttrType == PropertyType.Bitmap4 ||
                        attr.AttrType == PropertyType.Enumerated4)
                    {
                        outPayload = new byte[4];
                        Array.Copy(BitConverter.GetBytes(Functions.conv_endian(((LongAttribute)attr).GetValue(state))), outPayload, 4);
                    }
                    else if (attr.AttrType == PropertyType.Float)
                    {
                        outPayload = new byte[4];
                        Array.Copy(BitConverter.GetBytes(((FloatAttribute)attr).GetValue(state)), outPayload, 4);
                        Functions.conv_endian(outPayload, 4);
                    }
                }
            }

            return outPayload;
        }

        /// <summary>
        /// Finds the attribute by ALID and, for the Value property only, decodes the payload into
        /// it for the given state. Requests for other properties pass without error and change
        /// nothing, and the caller sends a success reply.
        /// </summary>
        void DoWriteAttribute(ArcLinkXTObject theObject, ushort alid, Property property, WeldSeqState state,
            byte[] inBytes, int offset, int count)
        {
            ArcLinkXTAttribute attr = null;
            for (int i = 0; i < theObject.attributes.Count; i++)
            {
                if (theObject.attributes[i].ALID == alid)
                {
                    /* Found it */
                    attr = theObject.attributes[i];
                    break;
                }
            }
            if (attr == null)
            {
                throw new ArcLinkError(ErrorCode.AttributeNotFound, theObject.objAddress, Service.Write, property, alid);
            }

            // These attribute classes refuse writes with AttributeReadOnly, checked before the
            // property.
            if (attr.AttrClass == AttributeClass.NetworkStatus ||
                attr.AttrClass == AttributeClass.Signal ||
                attr.AttrClass == AttributeClass.Status ||
                attr.AttrClass == AttributeClass.VersionInfo)
            {
                throw new ArcLinkError(ErrorCode.AttributeReadOnly, theObject.objAddress, Service.Write, property, alid);
            }
            else if (property == Property.Value)
            {
                if (attr.AttrType == PropertyType.Ascii)
                {
                    // Decodes every byte after the header, then cuts the text at its first zero
                    // byte, so trailing padding after a terminator is dropped.
                    string sz = Encoding.ASCII.GetString(inBytes, offset, count);
                    try
                    {
                        int i = sz.IndexOf('\0');
                        if (i >= 0)
                        {
                            sz = sz.Substring(0, i);
                        }
                    }
                    catch
                    {
                    }

                    ((AsciiAttribute)attr).SetValue(sz);
                }
                else if (attr.AttrType == PropertyType.Unsigned1 ||
                    attr.AttrType == PropertyType.Signed1 ||
                    attr.AttrType == PropertyType.Bitmap1 ||
                    attr.AttrType == PropertyType.Enumerated1 ||
                    attr.AttrType == default(PropertyType))
                {
                    // Numeric writes must carry exactly the type's size after the header; any
                    // other length is RequestSizeInvalid and the stored value stays unchanged.
                    if (count != 1)
                        throw new ArcLinkError(ErrorCode.RequestSizeInvalid, theObject.objAddress, Service.Write, property, alid);
                    ((ByteAttribute)attr).SetValue(inBytes[offset], state);

                    // The value is stored first, so OnLine turns true only after the write
                    // succeeds.
                    if (attr.ALID == 23 && inBytes[offset] == 0x1)
                        online = true;
                }
                else if (attr.AttrType == PropertyType.Unsigned2 ||
                    attr.AttrType == PropertyType.Signed2 ||
                    attr.AttrType == PropertyType.Bitmap2 ||
                    attr.AttrType == PropertyType.Enumerated2)
                {
                    if (count != 2)
                        throw new ArcLinkError(ErrorCode.RequestSizeInvalid, theObject.objAddress, Service.Write, property, alid);
                    ((ShortAttribute)attr).SetValue(Functions.conv_endian(BitConverter.ToUInt16(inBytes, offset)), state);
                }
                else if (attr.AttrType == PropertyType.Unsigned4 ||
                    attr.AttrType == PropertyType.Signed4 ||
                    attr.AttrType == PropertyType.Bitmap4 ||
                    attr.AttrType == PropertyType.Enumerated4)
                {
                    if (count != 4)
                        throw new ArcLinkError(ErrorCode.RequestSizeInvalid, theObject.objAddress, Service.Write, property, alid);
                    ((LongAttribute)attr).SetValue(Functions.conv_endian(BitConverter.ToUInt32(inBytes, offset)), state);
                }
                else if (attr.AttrType == PropertyType.Float)
                {
                    if (count != 4)
                        throw new ArcLinkError(ErrorCode.RequestSizeInvalid, theObject.objAddress, Service.Write, property, alid);
                    // The float's bytes are copied out and reordered before conversion so the
                    // request buffer is left untouched.
                    byte[] floatBytes = new byte[4];
                    Array.Copy(inBytes, offset, floatBytes, 0, 4);
                    Functions.conv_endian(floatBytes, 4);
                    ((FloatAttribute)attr).SetValue(BitConverter.ToSingle(floatBytes, 0), state);
                }
            }
        }

        /// <summary>
        /// Only block 0 is served: five bytes holding the class ID word and the group-assign,
        /// instance-assign and class-type bytes, all read from the object's attributes in the Idle
        /// state. Any other block ID answers BlockIDNotFound.
        /// </summary>
        byte[] DoReadBlock(ArcLinkXTObject theObject, ushort blockId)
        {
            byte[] outPayload = null;
            if (blockId == 0)
            {
                outPayload = new byte[5];
                // The attributes are looked up through FindAttribute and cast to their storage
                // classes; a failure here is turned into a ReadFailed reply by ProcessRequest.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(((ShortAttribute)theObject.FindAttribute(Attributes.General.ClassID)).GetValue(WeldSeqState.Idle))), 0, outPayload, 0, 2);
                outPayload[2] = ((ByteAttribute)theObject.FindAttribute(Attributes.General.GroupAssign)).GetValue(WeldSeqState.Idle);
                outPayload[3] = ((ByteAttribute)theObject.FindAttribute(Attributes.General.InstanceAssign)).GetValue(WeldSeqState.Idle);
                outPayload[4] = ((ByteAttribute)theObject.FindAttribute(Attributes.General.ClassType)).GetValue(WeldSeqState.Idle);
            }
            else
            {
                throw new ArcLinkError(ErrorCode.BlockIDNotFound, theObject.objAddress, Service.BlockRead, Property.Value, blockId);
            }
            return outPayload;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace GARSAREX
{
    /// <summary>
    ///  This class provides methods for configuring and capturing WeldDaq data streams on the PC.
    /// </summary>
    public class WeldDaq
    {
        #region Constructor/Destructor

        public WeldDaq()
        {
            // The callback is created once and reused for every BeginReceive in the receive loop.
            socketCallback = new AsyncCallback(onReadWeldDaqSocket);
        }

        /// <summary>
        /// An exception escaping a finalizer terminates the process, so socket shutdown errors are
        /// swallowed here.
        /// </summary>
        ~WeldDaq()
        {
            if (weldDaqSocket != null)
            {
                try
                {
                    weldDaqSocket.Shutdown(SocketShutdown.Both);
                    weldDaqSocket.Close();
                }
                catch{}

                weldDaqSocket = null;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// This static method determines whether the specified object
        /// is a WireFeeder that supports the General WeldDaq mechanism
        /// rather than the Ethernet.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object to test.</param>
        /// <returns>Whether or not the object supports the
        /// General WeldDaq protocol.</returns>
        public static bool GeneralWeldDaqIsSupported(GARSAREX_Connection cnx, int obj)
        {
            // The probe is attempted only when EmbeddedObjNum reads 0; otherwise the result is
            // false without any action being sent.
            bool bResult = false;
            // The object must be a Wire Feeder in order to determine if
            // it supports the General WeldDaq mechanism.
            if (cnx.ReadByteAttribute(obj, ArcLink.Attributes.General.EmbeddedObjNum) == 0)
            {
                // If the action is recognized then the mechanism is supported.
                try
                {
                    cnx.Action(obj, ArcLink.Actions.General.GetTraceBufferInformation);
                    bResult = true;
                }
                catch (ArcLinkError e)
                {
                    // Only ActionNotFound means the mechanism is missing; any other error
                    // propagates to the caller.
                    if (e.error != ArcLink.ErrorCode.ActionNotFound)
                        throw;
                }
            }
            return bResult;
        }

        /// <summary>
        /// This static method determines whether the specified object
        /// supports the standard Ethernet WeldDaq protocol for streaming
        /// WeldDaq data.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object to test.</param>
        /// <returns>Whether or not the object supports the
        /// Ethernet WeldDaq protocol.</returns>
        public static bool EthernetWeldDaqIsSupported(GARSAREX_Connection cnx, int obj)
        {
            bool bResult = false;
            // The object must have an Ethernet class ID.
            if ((ArcLink.ObjectClass)cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.ClassID) == ArcLink.ObjectClass.Ethernet)
            {
                // If the action is recognized then the mechanism is supported.
                // A Busy error will also indicate that the mechanism is supported,
                // since either another stream is active or we are trying the wrong
                // method for generating a WeldDaq stream.
                try
                {
                    cnx.Action(obj, ArcLink.Actions.Ethernet.GetTraceBufInfo);
                    bResult = true;
                }
                catch (ArcLinkError e)
                {
                    // A Busy reply still proves the action exists, so it counts as supported.
                    if (e.error == ArcLink.ErrorCode.Busy)
                        return true;
                    if (e.error != ArcLink.ErrorCode.ActionNotFound)
                        throw;
                }
            }
            return bResult;
        }

        /// <summary>
        /// This static method retrieves extended information for the
        /// specified WeldDaq channel on the specified object.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object to test.</param>
        /// <param name="channelId">The channel ID whose extended
        /// information is to be retrieved.</param>
        /// <returns>The extended information record for the
        /// specified channel.</returns>
        public static WeldDaqChannel GetWeldDaqChannelInfo(GARSAREX_Connection cnx, int obj, int channelId)
        {
            bool eth = false;
            WeldDaqChannel wdc = null;

            if ((ArcLink.ObjectClass)cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.ClassID) == ArcLink.ObjectClass.Ethernet)
                eth = true;

            if (eth)
            {
                byte[] sndData = new byte[1];
                // The Ethernet form carries the channel ID in one byte, so only IDs 0 to 255 can
                // be addressed; the general form uses a 16-bit word.
                sndData[0] = (byte)channelId;

                wdc = new WeldDaqChannel(
                            cnx.Action(obj, ArcLink.Actions.Ethernet.GetWeldDaqChannelInfo, sndData), true);
            }
            else
            {
                byte[] sndData = new byte[2];
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)channelId)), sndData, 2);

                wdc = new WeldDaqChannel(
                            cnx.Action(obj, ArcLink.Actions.General.GetWeldDaqChannelInfo, sndData), true);
            }

            return wdc;
        }

        /// <summary>
        /// This static method retrieves a list of WeldDaqChannels currently
        /// supported by the specified object.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object to test.</param>
        /// <returns>The list of WeldDaqChannels supported by the 
        /// specified device.</returns>
        public static List<WeldDaqChannel> GetWeldDaqChannels(GARSAREX_Connection cnx, int obj)
        {
            List<WeldDaqChannel> lwd = new List<WeldDaqChannel>();
            byte[] rcvData = null;
            bool eth = false;

            if ((ArcLink.ObjectClass)cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.ClassID) == ArcLink.ObjectClass.Ethernet)
                eth = true;

            // Retrieve number of WeldDaqChannels from object.
            if (!eth)
                rcvData = cnx.Action(obj, ArcLink.Actions.General.GetWeldDaqChannels);
            else
                rcvData = cnx.Action(obj, ArcLink.Actions.Ethernet.GetWeldDaqChannels);

            // An empty reply, or one longer than 2 bytes, yields an empty list. A 1-byte reply is
            // the count itself, and a 2-byte reply is a 16-bit count.
            if (rcvData == null) return lwd;

            // Length must be 1 or 2
            if (rcvData.Length == 0 || rcvData.Length > 2)
                return lwd;

            int numChannels;
            if (rcvData.Length == 1)
                numChannels = rcvData[0];
            else
                numChannels = Functions.conv_endian(BitConverter.ToUInt16(rcvData, 0));

            // Get each of the WeldDaqChannels supported.
            for (int i = 0; i < numChannels; i++)
            {
                // Each channel costs one action round trip, and only channels whose whichStream is
                // 0 are returned.
                if (eth)
                {
                    byte[] sndData = new byte[1];
                    sndData[0] = (byte)i;

                    WeldDaqChannel wdc =
                        new WeldDaqChannel(
                            cnx.Action(obj, ArcLink.Actions.Ethernet.GetWeldDaqChannelInfo, sndData), true);
                    if (wdc.whichStream == 0)
                        lwd.Add(wdc);
                }
                else
                {
                    byte[] sndData = new byte[2];
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)i)), sndData, 2);

                    WeldDaqChannel wdc =
                        new WeldDaqChannel(
                            cnx.Action(obj, ArcLink.Actions.General.GetWeldDaqChannelInfo, sndData), true);
                    if (wdc.whichStream == 0)
                        lwd.Add(wdc);
                }
            }
            return lwd;
        }
        #endregion

        #region Non-Static Methods

        /// <summary>
        /// This method configures an object to stream the WeldDaq
        /// channels associated with the specified channel IDs.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object on which the WeldDaq
        /// configuration is to be applied.</param>
        /// <param name="channels">The WeldDaq objects to be streamed.</param>
        /// <param name="frequency">The rate at which WeldDaq data shall
        /// be streamed (Hz).</param>
        public void SetWeldDaqChannels(GARSAREX_Connection cnx, int obj, 
                                        List<WeldDaqChannel> channels,
                                        uint frequency)
        {
            SetWeldDaqChannels(cnx, obj, channels, frequency, false, false);
        }

        /// <summary>
        /// This method configures an object to stream the WeldDaqs
        /// associated with the specified channel IDs.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object on which the WeldDaq
        /// configuration is to be applied.</param>
        /// <param name="channels">The WeldDaq channels to be streamed.</param>
        /// <param name="frequency">The rate at which WeldDaq data shall
        /// be streamed (Hz).</param>
        /// <param name="internalTrace">Determines whether the object shall
        /// store the WeldDaq in an internal buffer for later retrieval.</param>
        /// <param name="internalWrap">Determines whether the object shall
        /// overwrite the internal buffer once it fills (only valid if
        /// internalTrace is set).</param>
        public void SetWeldDaqChannels(GARSAREX_Connection cnx, int obj, 
                                        List<WeldDaqChannel> channels,
                                        uint frequency,
                                        bool internalTrace, bool internalWrap)
        {
            // Swapped under the lock the decoder holds, so a packet is decoded with one layout.
            lock (this)
            {
                weldDaqInternal = internalTrace;
                selectedWeldDaqChannels = channels;
                // Up to 1000 data points are decoded from each received packet.
                weldDaqData = new double[channels.Count, 1000];
                weldDaqSocketData = new byte[weldDaqSocketDataSize];
                weldDaqTempHeader = new WeldDaqTraceHeader();
            }
            bool eth = false;

            if ((ArcLink.ObjectClass)cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.ClassID) == ArcLink.ObjectClass.Ethernet)
                eth = true;

            if (eth)
            {
                // The Ethernet layout is 8 header bytes plus 2 bytes per channel. For example, 3
                // channels give 14 bytes.
                byte[] actionData = new byte[8 + 2 * channels.Count];
                int offset = 0;

                // Specify rate at which data is to be collected.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(frequency / 10))), 0, actionData, offset, 2);
                offset += 2;

                // Specify pre-weld collection time.  Not used.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)100)), 0, actionData, offset, 2);
                offset += 2;

                // Specify post-weld collection time.  Not used.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)100)), 0, actionData, offset, 2);
                offset += 2;

                // Specify number of channels being collected and
                // whether the data is to be traced internally or not.
                ushort numChannels = (ushort)channels.Count;
                // The trace and wrap flags share the word with the channel count in its top two
                // bits. The count must therefore stay below 0x4000, or it collides with the flags.
                if (internalTrace) numChannels |= 0x8000;
                if (internalWrap) numChannels |= 0x4000;
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(numChannels)), 0, actionData, offset, 2);
                offset += 2;

                // Specify in which order and of which size the data
                // is to be included in the data packets.
                for (int i = 0; i < channels.Count; i++)
                {
                    // Each channel is packed into one 16-bit word, with the resolution in the top
                    // 6 bits and the channel ID in the low 10 bits. For example, resolution 16 and
                    // channel 5 give 0x4005. IDs must fit in 10 bits and resolutions in 6 bits, or
                    // the two fields overlap.
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)((ushort)(channels[i].resCurrent << 10) | (ushort)channels[i].channelId))), 0, actionData, offset, 2);
                    offset += 2;
                }

                cnx.Action(obj, ArcLink.Actions.Ethernet.SetWeldDaqChannels, actionData);
            }
            else
            {
                // The general layout is 4 header bytes plus 4 bytes per channel, since resolution
                // and channel ID each take a full 16-bit word. For example, 3 channels give 16
                // bytes.
                byte[] actionData = new byte[4 + 4 * channels.Count];
                int offset = 0;

                // Specify rate at which data is to be collected.
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)(frequency / 10))), 0, actionData, offset, 2);
                offset += 2;

                // Specify number of channels being collected and
                // whether the data is to be traced internally or not.
                ushort numChannels = (ushort)channels.Count;
                if (internalTrace) numChannels |= 0x8000;
                if (internalWrap) numChannels |= 0x4000;
                Array.Copy(BitConverter.GetBytes(Functions.conv_endian(numChannels)), 0, actionData, offset, 2);
                offset += 2;

                // Specify in which order and of which size the data
                // is to be included in the data packets.
                for (int i = 0; i < channels.Count; i++)
                {
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)channels[i].resCurrent)), 0, actionData, offset, 2);
                    offset += 2;
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)channels[i].channelId)), 0, actionData, offset, 2);
                    offset += 2;
                }

                cnx.Action(obj, ArcLink.Actions.General.SetWeldDaqChannels, actionData);
            }

            // A connection that is not serial must be a GARSAREX_IpConnection, or this cast throws
            // before any socket work is done. A local socket is opened only when data is streamed
            // to the PC over a real IP link; serial and virtual-port streams are handled by the
            // connection itself in StartWeldDaq.
            if (!internalTrace && !cnx.IsSerial && !((GARSAREX_IpConnection)cnx).IsVirtualPort)
            {
                try
                {
                    // Any earlier socket is closed first, so only one receive loop is running at a
                    // time.
                    if (weldDaqSocket != null)
                    {
                        weldDaqSocket.Shutdown(SocketShutdown.Both);
                        weldDaqSocket.Close();
                        weldDaqSocket = null;
                    }

                    // Open a socket on the PC.
                    weldDaqSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                    // Find an unused UDP port within a range of ports.
                    int port;
                    // Ports WeldDaqPort through WeldDaqPort + 9 are tried in order, and the first
                    // that binds is kept.
                    for (port = WeldDaqPort; port < WeldDaqPort + 10; port++)
                    {
                        IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, port);
                        try
                        {
                            // If successful, bind the socket to that port and
                            // quit looking for a port.
                            weldDaqSocket.Bind(ipLocal);
                            break;
                        }
                        catch{}
                    }
                    // This port is what StartWeldDaq sends to the object as the stream
                    // destination. SetWeldDaqChannels must therefore run before StartWeldDaq.
                    weldDaqPort = port;

                    // Connect the socket to the object's source port.
                    IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(cnx.Address), WeldDaqSrcPort);
                    // Connecting a UDP socket makes it accept datagrams only from the object's
                    // address and WeldDaqSrcPort.
                    weldDaqSocket.Connect(ipep);

                    // Start receiving asynchronously so that it can be aborted
                    // when the program is stopped
                    weldDaqSocket.BeginReceive(weldDaqSocketData, 0, weldDaqSocketDataSize,
                                    SocketFlags.None, socketCallback, weldDaqSocket);
                }
                catch {}
            }
        }

        /// <summary>
        /// This method configures an object to trigger streaming or
        /// tracing of WeldDaq data based on weld events.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object on which the WeldDaq
        /// trigger configuration is to be applied.</param>
        /// <param name="triggers">A list of the WeldDaq triggers to be applied.</param>
        /// <param name="andOr">Whether to require all triggers in the list to be
        /// true or any one of the triggers to be true in order for the action to occur.</param>
        /// <param name="preRecCount">The number of data points prior to the trigger
        /// firing that are to be traced.</param>
        /// <param name="postRecCount">The number of data points after the trigger
        /// condition until data storage is to be terminated.</param>
        public void SetWeldDaqTriggers(GARSAREX_Connection cnx, int obj,
                                        List<WeldDaqTrigger> triggers,
                                        bool andOr,
                                        int preRecCount,
                                        int postRecCount)
        {
            // A null list sends nothing to the object, whereas an empty list still sends a 68-byte
            // configuration with a trigger count of 0.
            if (triggers == null)
                return;

            // The buffer holds a 20-byte header (five 32-bit words) plus room for exactly four
            // 12-byte triggers, giving 68 bytes. A fifth trigger makes Array.Copy throw. With
            // fewer triggers, the unused slots are sent as zeros.
            byte[] actionData = new byte[20 + 12 * 4];
            int offset = 0;

            // Specify number of triggers.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)triggers.Count)), 0, actionData, offset, 4);
            offset += 4;

            // Specify whether all or any of the triggers must be true.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)(andOr ? 1 : 0))), 0, actionData, offset, 4);
            offset += 4;

            // Specify number of data points to be stored before the
            // trigger occurs.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)preRecCount)), 0, actionData, offset, 4);
            offset += 4;

            // Specify number of data points to be stored after the
            // trigger occurs.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)postRecCount)), 0, actionData, offset, 4);
            offset += 4;

            // Specify time to continue storing data points after the
            // trigger occurs.  Not supported.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)0)), 0, actionData, offset, 4);
            offset += 4;

            // Specify each of the trigger channels, conditions, and
            // trigger values.  Note that the trigger value must be
            // converted from standard engineering units used within
            // the C# environment to the native GARSAREX units of the
            // specified channel.  These units are determined by the
            // specified channel's multiplier, divisor, offset, and
            // decimal places fields.  The conversion follows the formula:
            //      rawValue = (trigVal * 10^channel->decimalPlaces * channel->divisor / channel->multiplier - channel->offset)
            if (triggers.Count > 0)
            {
                for (int i = 0; i < triggers.Count; i++)
                {
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian(triggers[i].channel.channelId)), 0, actionData, offset, 4);
                    offset += 4;

                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)triggers[i].condition)), 0, actionData, offset, 4);
                    offset += 4;

                    // This converts engineering units to raw units and is the inverse of the
                    // decoding formula. With multiplier 2, divisor 1, decimalPlaces 1 and offset
                    // 10, a value of 25 gives 25 * 10 * 1 / 2 - 10 = 115.
                    Array.Copy(BitConverter.GetBytes(Functions.conv_endian((uint)((triggers[i].value
                        * Functions.powersOfTen[triggers[i].channel.decimalPlaces]
                        * triggers[i].channel.divisor
                        / (double)triggers[i].channel.multiplier)
                        - (double)triggers[i].channel.offset))), 0, actionData, offset, 4);
                    offset += 4;
                }
            }

            bool eth = false;
            if ((ArcLink.ObjectClass)cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.ClassID) == ArcLink.ObjectClass.Ethernet)
                eth = true;

            if (eth)
                cnx.Action(obj, ArcLink.Actions.Ethernet.SetWeldDaqTriggers, actionData);
            else
                cnx.Action(obj, ArcLink.Actions.General.SetTraceTriggers, actionData);
        }

        /// <summary>
        /// Starts the transmission of WeldDaq data with the configuration
        /// specified in a previous call of SetWeldDaqChannels.  Transmission
        /// can be terminated by specifying enable as false.  This method assumes
        /// you are not using a StreamManager connection.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object on which to start or stop the
        /// WeldDaq manager.</param>
        /// <param name="enable">Start/stop the WeldDaq manager</param>
        public void StartWeldDaq(GARSAREX_Connection cnx, int obj, bool enable)
        {
            StartWeldDaq(cnx, obj, enable, 3, 0);
        }

        /// <summary>
        /// Starts the transmission of WeldDaq data with the configuration
        /// specified in a previous call of SetWeldDaqChannels.  Transmission
        /// can be terminated by specifying enable as false.  This method assumes
        /// you are not using a StreamManager connection.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object on which to start or stop the
        /// WeldDaq manager.</param>
        /// <param name="enable">Start/stop the WeldDaq manager</param>
        /// <param name="dataId">The DataID representing the format of WeldDaq.</param>
        /// <param name="targetObj">The object to which the data is to be streamed when
        /// the stream is requested through the server.</param>
        public void StartWeldDaq(GARSAREX_Connection cnx, int obj, bool enable, int dataId, int targetObj)
        {
            // For a serial stream to the PC, the connection carries the data and calls
            // DispatchWeldDaqData directly. No UDP socket or class ID read is involved.
            if (cnx.IsSerial && !weldDaqInternal)
            {
                if (enable)
                    cnx.StartWeldDaqStream(obj, dataId, DispatchWeldDaqData);
                else
                    cnx.StopWeldDaqStream();
                return;
            }

            // A virtual port is treated as a TCP connection that delivers the stream itself, so
            // this cast requires the connection to be a GARSAREX_TcpConnection.
            if (cnx is GARSAREX_IpConnection && !weldDaqInternal && ((GARSAREX_IpConnection)cnx).IsVirtualPort)
            {
                if (enable)
                    ((GARSAREX_TcpConnection)cnx).StartWeldDaqStream(obj, dataId, DispatchWeldDaqData);
                else
                    ((GARSAREX_TcpConnection)cnx).StopWeldDaqStream();
                return;
            }

            // The payload is 4 bytes of IP address, 6 bytes of MAC address, a 2-byte port, an
            // enable byte and a data ID byte: 14 bytes in all.
            byte[] actionData = new byte[14];
            int offset;
            bool eth = false;

            if ((ArcLink.ObjectClass)cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.ClassID) == ArcLink.ObjectClass.Ethernet)
                eth = true;

            // General objects take the same 14-byte layout but ignore the address fields, which
            // are left zero. Only the enable and data ID bytes at offsets 12 and 13 are set.
            if (!eth)
            {
                offset = 0;
                offset += 4; // IP
                offset += 6; // MAC
                offset += 2; // Port
                actionData[offset++] = (byte)(enable ? 1 : 0);
                actionData[offset++] = (byte)dataId;
                cnx.Action(obj, ArcLink.Actions.General.StartWeldDaq, actionData);
                return;
            }

            // When stopping, the local socket is closed first, which ends the receive loop. The
            // stop request is still sent to the object below.
            if (!enable)
            {
                if (weldDaqSocket != null)
                {
                    weldDaqSocket.Shutdown(SocketShutdown.Both);
                    weldDaqSocket.Close();
                    weldDaqSocket = null;
                }
            }

            // Need an active network adapter to proceed
            NetworkAdapter na;
            // The adapter matching the connection's local endpoint is chosen, so the object is
            // given an address on the same network it is reached through.
            if (cnx is GARSAREX_IpConnection)
                na = Functions.GetActiveNetworkAdapter(((GARSAREX_IpConnection)cnx).LocalEndPointAddress);
            else
                na = Functions.GetActiveNetworkAdapter();
            
            // Without an active adapter, nothing is sent to the object, not even a stop request.
            if (na == null)
                return;
            
            offset = 0;
            Array.Copy(IPAddress.Parse(na.adapterIP).GetAddressBytes(), 0, actionData, offset, 4);
            offset += 4;
            Array.Copy(na.adapterMAC, 0, actionData, offset, 6);
            offset += 6;
            // This is the port bound in the last SetWeldDaqChannels call, and it stays 0 if no
            // socket was ever opened.
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)weldDaqPort)), 0, actionData, offset, 2);
            offset += 2;
            actionData[offset++] = (byte)(enable ? 1 : 0);
            actionData[offset++] = (byte)dataId;

            // Only an ArcLinkError leads to the server fallback below; any other exception
            // propagates.
            try
            {
                // Tell the object to start streaming
                cnx.Action(obj, ArcLink.Actions.Ethernet.StartWeldDaq, actionData);
                return;
            }
            catch (ArcLinkError)
            {
                // Fall back to requesting the stream through the server.
            }

            // The server request carries the port, enable byte, data ID, a 16-bit 10, the target
            // object, a zero byte and a 16-bit zero, for 10 bytes in all.
            actionData = new byte[10];
            offset = 0;

            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)weldDaqPort)), 0, actionData, offset, 2);
            offset += 2;
            actionData[offset++] = (byte)(enable ? 1 : 0);
            actionData[offset++] = (byte)dataId;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)10)), 0, actionData, offset, 2);
            offset += 2;
            actionData[offset++] = (byte)targetObj;
            actionData[offset++] = 0;
            Array.Copy(BitConverter.GetBytes(Functions.conv_endian((ushort)0)), 0, actionData, offset, 2);
            offset += 2;

            try
            {
                cnx.ServerTransaction(actionData, ServerCommands.CreateUDP);
            }
            catch
            {
                // Server failures are ignored only for data ID 3, the value the short overload of
                // StartWeldDaq uses.
                if (dataId != 3) throw;
            }
        }
        #endregion

        #region WeldDaq Events
        /// <summary>
        /// The data array is indexed [channel, point], and channels are in the order given to
        /// SetWeldDaqChannels.
        /// </summary>
        public delegate void ReceiveWeldDaqData(double[,] data, int numDataPoints, uint sequence);

        // Delegate through which raw WeldDaq packets are handed over for decoding.
        public delegate void WeldDaqDataDelegate(byte[] rawData, int dataLength);

        /// <summary>
        /// This event is triggered each time a WeldDaq data packet
        /// is received on the PC if the streaming is to the PC rather
        /// than to the internal buffer within the object.  If the
        /// object is tracing data internally, the data can be retrieved
        /// by reading ReadInternalDaqBuffer and this event will not occur.
        /// </summary>
        public event WeldDaq.ReceiveWeldDaqData OnReceiveWeldDaqData;
        #endregion

        #region Local Variables

        // Specifies the port to which the data is to be transmitted
        // if the Ethernet mechanism is used for each streaming.
        private const int WeldDaqPort = 4320;

        // Specifies the source port used to read WeldDaq data
        // from the specified object.
        private const int WeldDaqSrcPort = 4321;

        /// <summary>
        /// This is the local UDP port the socket is bound to, and it is 0 until SetWeldDaqChannels
        /// opens a socket.
        /// </summary>
        private int weldDaqPort;

        // Temporary state only used to receive data.
        private WeldDaqTraceHeader weldDaqTempHeader;

        // Local list of WeldDaqChannels to be used when
        // receiving and interpreting data.
        private List<WeldDaqChannel> selectedWeldDaqChannels;

        // Decoded values of the most recently received data packet.
        private double[,] weldDaqData;

        // Data buffer and socket used for receiving streamed data.
        private byte[] weldDaqSocketData;
        private Socket weldDaqSocket;
        private AsyncCallback socketCallback;

        // Maximum size of socket data buffers
        private const int weldDaqSocketDataSize = 8192;

        // Delegate for each time an actual packet of data is available
        // to be processed and stored for presentation at a later time.
        public delegate void ReceiveRawDaqData(byte[] data, int offset, int numBytes, uint sequence, bool suspect);

        /// <summary>
        /// This event is triggered each time a WeldDaq data packet
        /// is received on the PC if the streaming is to the PC rather
        /// than to the internal buffer within the object.  If the
        /// object is tracing data internally, the data can be retrieved
        /// by reading ReadInternalDaqBuffer and this event will not occur.
        /// </summary>
        public event WeldDaq.ReceiveRawDaqData OnReceiveRawDaqData;

        // Specifies whether the data being received is coming from
        // the internal trace mechanism.
        private bool weldDaqInternal;

        // Common tables for decoding WeldDaq data.
        private static byte[] bitMaskR = { 0x01, 0x03, 0x07, 0x0f, 0x1f, 0x3f, 0x7f, 0xff };
        /// <summary>
        /// bitMask[n] selects bit n of a byte, and longBitMaskR[k] has the low k + 1 bits set.
        /// </summary>
        private static byte[] bitMaskL = { 0x80, 0xc0, 0xe0, 0xf0, 0xf8, 0xfc, 0xfe, 0xff };
        private static byte[] bitMask = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
        private static UInt32[] longBitMaskR = { 0x00000001,
                                                    0x00000003,
                                                    0x00000007,
                                                    0x0000000f,
                                                    0x0000001f,
                                                    0x0000003f,
                                                    0x0000007f,
                                                    0x000000ff,
                                                    0x000001ff,
                                                    0x000003ff,
                                                    0x000007ff,
                                                    0x00000fff,
                                                    0x00001fff,
                                                    0x00003fff,
                                                    0x00007fff,
                                                    0x0000ffff,
                                                    0x0001ffff,
                                                    0x0003ffff,
                                                    0x0007ffff,
                                                    0x000fffff,
                                                    0x001fffff,
                                                    0x003fffff,
                                                    0x007fffff,
                                                    0x00ffffff,
                                                    0x01ffffff,
                                                    0x03ffffff,
                                                    0x07ffffff,
                                                    0x0fffffff,
                                                    0x1fffffff,
                                                    0x3fffffff,
                                                    0x7fffffff,
                                                    0xffffffff};
        #endregion

        #region Socket/Thread Implementation

        /// <summary>
        /// Whenever new data is available on the read socket, this function is invoked.
        /// </summary>
        /// <param name="ar">Incoming data.</param>
        private void onReadWeldDaqSocket(IAsyncResult ar)
        {
            lock (this)
            {
                try
                {
                    // After the socket is closed by SetWeldDaqChannels, StartWeldDaq or the
                    // finalizer, EndReceive throws. The outer catch then ends the receive loop
                    // without issuing another receive.
                    Socket s = (Socket)ar.AsyncState;

                    // Get the number of bytes that were read.
                    int bytesRead = s.EndReceive(ar);

                    // Store the data.
                    if (bytesRead > 0)
                    {
                        // A throwing subscriber or decoder loses this packet only: the next
                        // receive is still issued below.
                        try
                        {
                            DispatchWeldDaqData(weldDaqSocketData, bytesRead);
                        }
                        catch { }
                    }

                    // Read until the socket is closed.
                    s.BeginReceive(weldDaqSocketData, 0, weldDaqSocketDataSize,
                                    SocketFlags.None, socketCallback, s);
                }
                catch { }
            }
        }
        #endregion

        #region WeldDaq Decoding

        /// <summary>
        /// This method decodes the contents of the raw data stream into
        /// real-world values for the WeldDaqChannels configured previously
        /// in SetWeldDaqChannels.
        /// </summary>
        /// <param name="rawData">The raw data to be interpreted.</param>
        /// <param name="dataLength">The length of the data.</param>
        private void DispatchWeldDaqData(byte[] rawData, int dataLength)
        {
            lock (this)
            {
                weldDaqTempHeader.SetBytes(rawData);
                int offset = weldDaqTempHeader.byteLength;

                // The received length is clamped to the buffer, so no read goes past rawData.
                if (dataLength > rawData.Length)
                    dataLength = rawData.Length;
                // If the header claims to be longer than the data received, the packet is dropped
                // without raising either event.
                if (offset < 0 || offset > dataLength)
                    return;

                // The packet layout must match the configured channels.
                int channelCount = weldDaqTempHeader.numChannels;
                // The packet is decoded only if its layout fits the configured channels. The
                // header may list no more channels than were configured, and channels are matched
                // by position. Each channel's resolution must be between 0 and 32 bits and no
                // wider than the resMax of the configured channel in the same slot. If any check
                // fails, OnReceiveWeldDaqData is skipped for this packet, but OnReceiveRawDaqData
                // still fires.
                bool layoutMatches = selectedWeldDaqChannels != null
                    && weldDaqData != null
                    && channelCount <= selectedWeldDaqChannels.Count
                    && channelCount <= weldDaqData.GetLength(0);
                int pointBits = 0;
                for (int c = 0; layoutMatches && c < channelCount; c++)
                {
                    int res = weldDaqTempHeader.chanRes[c];
                    if (res < 0 || res > 32 || res > (int)selectedWeldDaqChannels[c].resMax)
                        layoutMatches = false;
                    else
                        pointBits += res;
                }
                // Each data point is padded to a whole number of bytes. For example, resolutions
                // of 12, 12 and 10 bits give 34 bits, which rounds up to 5 bytes per point.
                int pointBytes = (pointBits + 7) / 8;

                if (OnReceiveWeldDaqData != null && layoutMatches)
                {

                    int channel;
                    int resolution;
                    int bitOffset = 7;
                    int  ii, shift, v;
                    int index = 0;
                    int maxPoints = weldDaqData.GetLength(1);
                    // Decoding stops at the end of the data, before a trailing partial point, or
                    // after 1000 points (the second dimension allocated in SetWeldDaqChannels),
                    // whichever comes first. Points beyond that limit in the same packet are not
                    // decoded.
                    while (offset < dataLength && offset + pointBytes <= dataLength && index < maxPoints)
                    {
                        for (channel = 0; channel < weldDaqTempHeader.numChannels; channel++)
                        {
                            resolution = weldDaqTempHeader.chanRes[channel];
                            ii = 0;
                            v = 0;

                            while (ii < resolution)
                            {
                                // Bits are taken most significant first, from bit 7 of each byte
                                // downwards. The value is assembled most significant bit first as
                                // well, so a field may straddle a byte boundary.
                                shift = (rawData[offset] & bitMask[bitOffset]) >> bitOffset;
                                bitOffset--;
                                if (bitOffset < 0)
                                {
                                    bitOffset = 7;
                                    offset++;
                                }

                                ii++;

                                v |= shift << (resolution - ii);
                            }

                            WeldDaqChannel wdc = selectedWeldDaqChannels[channel];
                            // The sample is shifted left so a reduced-resolution value lines up
                            // with the channel's full width. For example, with resMax 16 and a
                            // 12-bit sample, raw 0x800 becomes 0x8000.
                            shift = (int)(wdc.resMax - weldDaqTempHeader.chanRes[channel]);

                            // Preserve signed representation.
                            v <<= shift;

                            double dv;
                            // The width-specific cast makes the top bit of the resMax-wide value
                            // the sign bit. For example, Signed2 with no shift turns 0x8000 into
                            // -32768, while an unsigned channel keeps 32768.
                            if (wdc.arcLinkType == ArcLink.PropertyType.Signed1)
                            {
                                if (shift != 0)
                                {
                                    sbyte v1 = (sbyte)v;
                                    if (v1 < 0)
                                        v1 = (sbyte)(v1 + longBitMaskR[shift - 1]);

                                    dv = v1;
                                }
                                else
                                    dv = (sbyte)v;
                            }
                            else if (wdc.arcLinkType == ArcLink.PropertyType.Signed2)
                            {
                                if (shift != 0)
                                {
                                    Int16 v2 = (Int16)v;
                                    if (v2 < 0)
                                        v2 = (Int16)(v2 + longBitMaskR[shift - 1]);

                                    dv = v2;
                                }
                                else
                                    dv = (Int16)v;
                            }
                            else if (wdc.arcLinkType == ArcLink.PropertyType.Signed4)
                            {
                                if (shift != 0)
                                {
                                    int v4 = v;
                                    if (v4 < 0)
                                        v4 += (Int16)longBitMaskR[shift - 1];

                                    dv = v4;
                                }
                                else
                                    dv = v;
                            }
                            else
                                dv = (uint)v;

                            // Apply the multiplier/offset/etc to the data.
                            dv = (dv + wdc.offset) * wdc.multiplier / wdc.divisor / Functions.powersOfTen[wdc.decimalPlaces];
                            // This is the inverse of the trigger encoding in SetWeldDaqTriggers.
                            // With offset 10, multiplier 2, divisor 1 and decimalPlaces 1, raw 115
                            // gives (115 + 10) * 2 / 1 / 10 = 25.
                            weldDaqData[channel, index] = dv;
                        }

                        // Every point starts on a fresh byte, so any bits left over in the current
                        // byte after the last channel are skipped.
                        if (bitOffset != 7)
                        {
                            bitOffset = 7;
                            offset++;
                        }
                        index++;
                    }
                    // The same weldDaqData array is passed on every packet and overwritten by the
                    // next one. Subscribers must copy any values they keep, and only the first
                    // numDataPoints columns belong to this packet; numDataPoints can be 0.
                    OnReceiveWeldDaqData(weldDaqData, index, weldDaqTempHeader.sequence);
                }
                // This fires whenever the header offset fits, even if the decoded layout did not
                // match. The offset and length passed cover only the bytes after the header.
                if (OnReceiveRawDaqData != null)
                    OnReceiveRawDaqData(rawData, weldDaqTempHeader.byteLength, dataLength - weldDaqTempHeader.byteLength, weldDaqTempHeader.sequence, weldDaqTempHeader.isSuspect);
            }
        }
        #endregion

        #region Local Trace Support

        /// <summary>
        /// This method retrieves the data contained within the object's
        /// internal memory buffer.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object from which the data is to be read.</param>
        /// <returns>The traced data.</returns>
        public static double[,] ReadInternalDaqBuffer(GARSAREX_Connection cnx, int obj)
        {
            return ReadInternalDaqBuffer(cnx, obj, null);
        }

        /// <summary>
        /// This method retrieves the data contained within the object's
        /// internal memory buffer.
        /// </summary>
        /// <param name="cnx">The connection.</param>
        /// <param name="obj">The object from which the data is to be read.</param>
        /// <param name="traceChannels">The traced channels.</param>
        /// <returns>The traced data.</returns>
        public static double[,] ReadInternalDaqBuffer(GARSAREX_Connection cnx, int obj, System.Collections.Generic.List<WeldDaqChannel> traceChannels)
        {
            double[,] buffer = null;
            bool eth = false;

            if ((ArcLink.ObjectClass)cnx.ReadShortAttribute(obj, ArcLink.Attributes.General.ClassID) == ArcLink.ObjectClass.Ethernet)
                eth = true;

            byte[] retVal = null;
            if (eth)
                retVal = cnx.Action(obj, ArcLink.Actions.Ethernet.GetTraceBufInfo);
            else
                retVal = cnx.Action(obj, ArcLink.Actions.General.GetTraceBufferInformation);


            if (retVal == null) return buffer;
            // The reply must be at least 20 bytes, or BitConverter throws. The fields read are at
            // offsets 0, 8, 12 and 16; the 4 bytes at offset 4 are not read.
            UInt32 bufferPtr = Functions.conv_endian(BitConverter.ToUInt32(retVal, 0));
            UInt32 size = Functions.conv_endian(BitConverter.ToUInt32(retVal, 8));
            UInt32 dwActualStartPtr = Functions.conv_endian(BitConverter.ToUInt32(retVal, 12));
            UInt32 headerOffset = Functions.conv_endian(BitConverter.ToUInt32(retVal, 16));

            // An empty trace buffer returns null instead of an array.
            if (size == 0) return buffer;
            byte[] tempBuffer = new byte[size];

            UInt32 len;
            UInt32 offset = headerOffset;
            WeldDaqTraceHeader header = new WeldDaqTraceHeader();
            // The trace header occupies the first headerOffset bytes at bufferPtr, and the samples
            // follow it.
            header.SetBytes(cnx.ReadMemory(obj, bufferPtr, offset));
            List<WeldDaqChannel> traceChanList = new List<WeldDaqChannel>();
            // Channel details come from the object, but the header's resolution and frequency
            // override them. If traceChannels is given, it is appended to rather than cleared.
            for (int i = 0; i < header.numChannels; i++)
            {
                traceChanList.Add(GetWeldDaqChannelInfo(cnx, obj, header.chanId[i]));
                traceChanList[i].resCurrent = header.chanRes[i];
                traceChanList[i].frequency = header.frequency;
                if (traceChannels != null) traceChannels.Add(traceChanList[i]);
            }

            // Point size is rounded up to whole bytes, as in the streaming decoder. For example,
            // 12 + 12 + 10 bits gives 5 bytes.
            UInt32 pointBytes = 0;
            for (int i = 0; i < header.numChannels; i++)
            {
                pointBytes += header.chanRes[i];
            }
            if ((pointBytes % 8) != 0)
            {
                pointBytes /= 8;
                pointBytes++;
            }
            else
            {
                pointBytes /= 8;
            }

            UInt32 totalToCopy = size;
            // The buffer is circular: bytes from dwActualStartPtr onwards are copied first, and
            // the bytes between startRead and dwActualStartPtr are appended after them, so points
            // come out oldest first.
            UInt32 startRead = bufferPtr + headerOffset;
            UInt32 firstPartSize = dwActualStartPtr - startRead;
            if ((firstPartSize > 0) && (pointBytes > 0))
            {
                firstPartSize += totalToCopy % pointBytes;
            }
            len = totalToCopy - firstPartSize;

            if (len > 0)
            {
                Array.Copy(cnx.ReadMemory(obj, startRead + firstPartSize, len), 0, tempBuffer, 0, len);
            }

            UInt32 secondPartSize = dwActualStartPtr - (bufferPtr + headerOffset);
            if (secondPartSize > 0)
            {
                Array.Copy(cnx.ReadMemory(obj, startRead, secondPartSize), 0, tempBuffer, len, secondPartSize);
            }

            UInt32 totalCopiedLen = len + secondPartSize;

            // Trailing bytes that do not complete a point are dropped. For example, 103 bytes with
            // 5-byte points leaves 100 bytes, which is 20 points.
            if (pointBytes != 0)
            {
                // Partial byte entries are ignored
                UInt32 mod=totalCopiedLen % pointBytes;
                if (mod != 0)
                    totalCopiedLen -= mod;
            }

            UInt32 numPoints = 0;
            if (pointBytes > 0)
                numPoints = totalCopiedLen / pointBytes;

            buffer = new double[header.numChannels, (int)numPoints + 1];
            int sourceOffset = 0;
            int bitOffset = 7;
            int channel;
            int resolution;
            UInt32 v;
            int ii, shift;
            int index = 0;

            // Decoding follows the streaming decoder bit for bit, but it reads from the assembled
            // tempBuffer and has no 1000-point cap.
            while (sourceOffset < totalCopiedLen)
            {
                for (channel = 0; channel < header.numChannels; channel++)
                {
                    resolution = header.chanRes[channel];
                    ii = 0;
                    v = 0;

                    while (ii < resolution)
                    {
                        shift = (tempBuffer[sourceOffset] & bitMask[bitOffset]) >> bitOffset;
                        bitOffset--;
                        if (bitOffset < 0)
                        {
                            bitOffset = 7;
                            sourceOffset++;
                        }

                        ii++;

                        v |= (uint)(shift << (resolution - ii));
                    }

                    WeldDaqChannel wdc = traceChanList[channel];
                    shift = (int)(wdc.resMax - header.chanRes[channel]);

                    // Preserve signed representation.
                    v <<= shift;

                    double dv;
                    if (wdc.arcLinkType == ArcLink.PropertyType.Signed1)
                    {
                        if (shift != 0)
                        {
                            sbyte v1 = (sbyte)v;
                            if (v1 < 0)
                                v1 = (sbyte)(v1 + longBitMaskR[shift - 1]);

                            dv = v1;
                        }
                        else
                            dv = (sbyte)v;
                    }
                    else if (wdc.arcLinkType == ArcLink.PropertyType.Signed2)
                    {
                        if (shift != 0)
                        {
                            Int16 v2 = (Int16)v;
                            if (v2 < 0)
                                v2 = (Int16)(v2 + longBitMaskR[shift - 1]);

                            dv = v2;
                        }
                        else
                            dv = (Int16)v;
                    }
                    else if (wdc.arcLinkType == ArcLink.PropertyType.Signed4)
                    {
                        if (shift != 0)
                        {
                            int v4 = (int)v;
                            if (v4 < 0)
                                v4 += (Int16)longBitMaskR[shift - 1];

                            dv = v4;
                        }
                        else
                            dv = (int)v;
                    }
                    else
                        dv = v;

                    // Apply the multiplier/offset/etc to the data.
                    dv = (dv + wdc.offset) * wdc.multiplier / wdc.divisor / Functions.powersOfTen[wdc.decimalPlaces];
                    buffer[channel, index] = dv;
                }
                if (bitOffset != 7)
                {
                    bitOffset = 7;
                    sourceOffset++;
                }
                index++;
            }

            return buffer;
        }
        #endregion
    }
}

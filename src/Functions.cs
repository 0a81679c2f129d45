using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace GARSAREX
{
    /// <summary>
    /// Collection of miscellaneous helper functions
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Where the searches, blink, relay and alternate IP requests are sent (UDP 4320 or
        /// 60007). Point it at 127.0.0.1 to keep them on this machine.
        /// </summary>
        public static IPAddress BroadcastAddress = IPAddress.Broadcast;

        /// <summary>
        /// Precomputed values of powers of two as floating point numbers.
        /// This is used with bitmap data.
        /// </summary>
        private double[] powersOfTwo = new double[] {
            (double)((ulong)1),          (double)((ulong)2),
            (double)((ulong)4),          (double)((ulong)8),
            (double)((ulong)16),         (double)((ulong)32),
            (double)((ulong)64),         (double)((ulong)128),
            (double)((ulong)256),        (double)((ulong)512),
            (double)((ulong)1024),       (double)((ulong)2048),
            (double)((ulong)4096),       (double)((ulong)8192),
            (double)((ulong)16384),      (double)((ulong)32768),
            (double)((ulong)65536),      (double)((ulong)131072),
            (double)((ulong)262144),     (double)((ulong)524288),
            (double)((ulong)1048576),    (double)((ulong)2097152),
            (double)((ulong)4194304),    (double)((ulong)8388608),
            (double)((ulong)16777216),   (double)((ulong)33554432),
            (double)((ulong)67108864),   (double)((ulong)134217728),
            (double)((ulong)268435456),  (double)((ulong)536870912),
            (double)((ulong)1073741824), (double)((ulong)2147483648),
            (double)((ulong)4294967296),
		};

        public static double[] powersOfTen = new double[] 
        {   1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000, 10000000000 };

        /// <summary>
        /// For when you're calling ToString on numbers and you want to do different rounding positions.
        /// </summary>
        public static string[] fixedDecimalFormat = new string[] { "F0", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8", "F9", "F10" };

        #region Check for zlib.dll for 32bit processes or zlib_x64.dll for 64bit ones
        /// <summary>
        /// Compress the data into the dest byte array from the src byte array
        /// </summary>
        /// <param name="dest">Destination byte array</param>
        /// <param name="destLen">Destination byte count</param>
        /// <param name="src">Source byte array</param>
        /// <param name="srcLen">Source byte count</param>
        /// <returns>Error code</returns>
        [DllImport("zlib.dll", EntryPoint = "compress", CallingConvention = CallingConvention.Cdecl)]
        private static extern ZLibError compress(byte[] dest, ref int destLen, byte[] src, int srcLen);

        /// <summary>
        /// Uncompress the data into the dest byte array from the src byte array
        /// </summary>
        /// <param name="dest">Destination byte array</param>
        /// <param name="destLen">Destination byte count</param>
        /// <param name="src">Source byte array</param>
        /// <param name="srcLen">Source byte count</param>
        /// <returns>Error code</returns>
        [DllImport("zlib.dll", EntryPoint = "uncompress", CallingConvention = CallingConvention.Cdecl)]
        private static extern ZLibError uncompress(byte[] dest, ref int destLen, byte[] src, int srcLen);

        /// <summary>
        /// Compress the data into the dest byte array from the src byte array on 64 bit systems
        /// </summary>
        /// <param name="dest">Destination byte array</param>
        /// <param name="destLen">Destination byte count</param>
        /// <param name="src">Source byte array</param>
        /// <param name="srcLen">Source byte count</param>
        /// <returns>Error code</returns>
        [DllImport("zlib_x64.dll", EntryPoint = "compress", CallingConvention = CallingConvention.Cdecl)]
        private static extern ZLibError compress64(byte[] dest, ref int destLen, byte[] src, int srcLen);

        /// <summary>
        /// Uncompress the data into the dest byte array from the src byte array on 64 bit systems
        /// </summary>
        /// <param name="dest">Destination byte array</param>
        /// <param name="destLen">Destination byte count</param>
        /// <param name="src">Source byte array</param>
        /// <param name="srcLen">Source byte count</param>
        /// <returns>Error code</returns>
        [DllImport("zlib_x64.dll", EntryPoint = "uncompress", CallingConvention = CallingConvention.Cdecl)]
        private static extern ZLibError uncompress64(byte[] dest, ref int destLen, byte[] src, int srcLen);
        #endregion

        /// <summary>
        /// Convert a uint32 bit pattern to its numeric value 
        /// </summary>
        /// <param name="bitMaskValue">The bit pattern (e.g. 0xDEADBEEF)</param>
        /// <param name="bitUnsetDefault">The value to populate the array with for bit numbers not set. (default = 65535)</param>
        /// <returns>The array of numbers for each set bit (e.g. 0xDEADBEEF returns { 0, 1, 2, 3, 5, 6, 7, 9, 11, 13, 14, 15, 16, 17, 19, 20, 22, 23, 24, 25, 27, 28, 29, 30, 31 })</returns>
        public static ushort[] conv_bitmask(uint bitMaskValue, ushort bitUnsetDefault = 0xFFFF)
        {
            ushort[] output = new ushort[32];
            if (bitMaskValue != 0)
            {
                for (int i = 0; i < 32; i++)
                {
                    // Bit i of the output holds the number i when that bit is set. Otherwise it
                    // holds bitUnsetDefault, so the array always has 32 entries with positions
                    // kept.
                    int bitNumber = conv_bitmask_to_bitnumber(bitMaskValue, (short)i);
                    if (bitNumber > -1)
                    {
                        output[i] = (ushort)bitNumber;
                    }
                    else
                    {
                        output[i] = bitUnsetDefault;
                    }
                }
            }
            else
            {
                for (int i = 0; i < 32; i++)
                {
                    output[i] = bitUnsetDefault;
                }
            }
            return output;
        }

        /// <summary>
        /// Convert a uint32 bit pattern to its numeric value 
        /// </summary>
        /// <param name="bitMaskValue">The bit pattern (e.g. 0xDEADBEEF)</param>
        /// <returns>The array of numbers for each set bit (e.g. 0xDEADBEEF returns { 0, 1, 2, 3, 5, 6, 7, 9, 11, 13, 14, 15, 16, 17, 19, 20, 22, 23, 24, 25, 27, 28, 29, 30, 31 })</returns>
        public static List<ushort> conv_bitmask(uint bitMaskValue)
        {
            // Unlike the array overload, this returns only the set bit numbers in ascending order.
            // A zero mask gives an empty list.
            List<ushort> output = new List<ushort>(32);
            if (bitMaskValue != 0)
            {
                for (int i = 0; i < 32; i++)
                {
                    int bitNumber = conv_bitmask_to_bitnumber(bitMaskValue, (short)i);
                    if (bitNumber > -1)
                    {
                        output.Add((ushort)bitNumber);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Convert a bit number to its bit mask value (e.g. 3 -> 8)
        /// </summary>
        /// <param name="inputValue">The value containing the bit mask (e.g. 0xDEADBEEF)</param>
        /// <param name="bitToTest">The bit number (which would be equal to two to the power of bitToTest)</param>
        /// <returns>The bit number if successful, -1 otherwise</returns>
        public static short conv_bitmask_to_bitnumber(uint inputValue, short bitToTest)
        {
            short bitNumber = -1;

            // bitToTest is taken modulo 32 by the shift, so 32 tests bit 0 again. A negative value
            // also wraps.
            uint testBit = 0x01u << bitToTest;
            ulong andBit = inputValue & testBit;

            // andBit is either zero, which falls to default and returns -1, or exactly one power
            // of two. The switch maps that power of two back to its index.
            switch (andBit)
            {
                case 0x00000001:
                    bitNumber = 0;
                    break;
                case 0x00000002:
                    bitNumber = 1;
                    break;
                case 0x00000004:
                    bitNumber = 2;
                    break;
                case 0x00000008:
                    bitNumber = 3;
                    break;
                case 0x00000010:
                    bitNumber = 4;
                    break;
                case 0x00000020:
                    bitNumber = 5;
                    break;
                case 0x00000040:
                    bitNumber = 6;
                    break;
                case 0x00000080:
                    bitNumber = 7;
                    break;
                case 0x00000100:
                    bitNumber = 8;
                    break;
                case 0x00000200:
                    bitNumber = 9;
                    break;
                case 0x00000400:
                    bitNumber = 10;
                    break;
                case 0x00000800:
                    bitNumber = 11;
                    break;
                case 0x00001000:
                    bitNumber = 12;
                    break;
                case 0x00002000:
                    bitNumber = 13;
                    break;
                case 0x00004000:
                    bitNumber = 14;
                    break;
                case 0x00008000:
                    bitNumber = 15;
                    break;
                case 0x00010000:
                    bitNumber = 16;
                    break;
                case 0x00020000:
                    bitNumber = 17;
                    break;
                case 0x00040000:
                    bitNumber = 18;
                    break;
                case 0x00080000:
                    bitNumber = 19;
                    break;
                case 0x00100000:
                    bitNumber = 20;
                    break;
                case 0x00200000:
                    bitNumber = 21;
                    break;
                case 0x00400000:
                    bitNumber = 22;
                    break;
                case 0x00800000:
                    bitNumber = 23;
                    break;
                case 0x01000000:
                    bitNumber = 24;
                    break;
                case 0x02000000:
                    bitNumber = 25;
                    break;
                case 0x04000000:
                    bitNumber = 26;
                    break;
                case 0x08000000:
                    bitNumber = 27;
                    break;
                case 0x10000000:
                    bitNumber = 28;
                    break;
                case 0x20000000:
                    bitNumber = 29;
                    break;
                case 0x40000000:
                    bitNumber = 30;
                    break;
                case 0x80000000:
                    bitNumber = 31;
                    break;
                default:
                    bitNumber = -1;
                    break;
            }

            return bitNumber;
        }


        /// <summary>
        /// Convert an unsigned short to or from Big-Endian
        /// </summary>
        /// <param name="val">The value</param>
        /// <returns>The converted short</returns>
        public static ushort conv_endian(ushort val)
        {
            if (!BitConverter.IsLittleEndian)
                return val;

            // The high and low bytes are swapped, e.g. 0x1234 -> 0x3412. On a big-endian host the
            // value is already in network order and is returned as is.
            return (ushort)((((ushort)((val << 8) & 0x0000FF00)) | (ushort)((val >> 8) & 0x000000FF)));
        }

        /// <summary>
        /// Convert an unsigned int to or from Big-Endian
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <returns>The converted int</returns>
        public static uint conv_endian(uint val)
        {
            if (!BitConverter.IsLittleEndian)
                return val;

            // Reverses the four bytes, e.g. 0x11223344 -> 0x44332211. Because the masked parts do
            // not overlap, + gives the same result as |.
            return (((val & 0x000000FF) << 24) +
                    ((val & 0x0000FF00) << 8) +
                    ((val & 0x00FF0000) >> 8) +
                    ((val & 0xFF000000) >> 24));
        }

        /// <summary>
        /// Convert a signed int to or from Big-Endian
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <returns>The converted int</returns>
        public static int conv_endian(int val)
        {
            if (!BitConverter.IsLittleEndian)
                return val;

            byte[] reverse = BitConverter.GetBytes(val);
            Array.Reverse(reverse);
            return BitConverter.ToInt32(reverse, 0);
        }

        /// <summary>
        /// Convert a float to or from Big-Endian
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <returns>The converted float</returns>
        public static float conv_endian(float val)
        {
            if (!BitConverter.IsLittleEndian)
                return val;

            byte[] reverse = BitConverter.GetBytes(val);
            // The swap happens on the raw IEEE bytes, so the bit pattern is not changed by any
            // numeric conversion.
            conv_endian(reverse, 4);
            return BitConverter.ToSingle(reverse, 0);
        }

        /// <summary>
        /// Convert a number of bytes to or from Big-Endian
        /// </summary>
        /// <param name="bytes">A byte array of data</param>
        /// <param name="numBytes">The number of bytes to convert</param>
        public static void conv_endian(byte[] bytes, int numBytes)
        {
            // Only lengths 2 and 4 are swapped. Any other numBytes, or a big-endian host, leaves
            // the array unchanged. The swap works on the first numBytes entries only.
            if (BitConverter.IsLittleEndian && numBytes == 2)
            {
                byte swap = bytes[1];
                bytes[1] = bytes[0];
                bytes[0] = swap;
            }
            else if (BitConverter.IsLittleEndian && numBytes == 4)
            {
                byte swap = bytes[3];
                bytes[3] = bytes[0];
                bytes[0] = swap;
                swap = bytes[2];
                bytes[2] = bytes[1];
                bytes[1] = swap;
            }
        }

        /// <summary>
        /// Convert a long to or from Big-Endian
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <returns>The converted long</returns>
        public static long conv_endian(long val)
        {
            // Only the low 32 bits are byte-reversed and the upper 32 bits are dropped. Unlike the
            // other overloads, this has no check for host byte order.
            return (((val & 0x000000FF) << 24) +
                     ((val & 0x0000FF00) << 8) +
                     ((val & 0x00FF0000) >> 8) +
                     ((val & 0xFF000000) >> 24));
        }

        /// <summary>
        /// Calculates a checksum for use with updating the APOC
        /// </summary>
        public static void ComputeChecksum(ref uint checksum, byte[] rq)
        {
            for (int i = 0; i < rq.Length; i++)
            {
                // The sum wraps modulo 2^32 without an error, since uint arithmetic is unchecked
                // by default. Callers can chain several buffers into one running checksum.
                checksum += rq[i];
            }
        }

        /// <summary>
        /// Returns a string of dashes and all upper-case hex pairs that represent
        /// the string of bytes.
        /// </summary>
        /// <param name="mac">The MAC address to convert, probably from GetAddressBytes()</param>
        /// <returns>Something like "23-22-86-11-41-32"</returns>
        public static string MacToString(byte[] mac)
        {
            string outstr = "";
            // Exactly the first 6 bytes are read. A shorter array throws IndexOutOfRangeException.
            for (int i = 0; i < 6; i++)
            {
                if (i > 0)
                {
                    outstr += "-";
                }
                outstr += mac[i].ToString("X2");
            }
            return outstr;
        }

        /// <summary>
        /// Use ArcLink protocol to communicate a new IP address for the device.
        /// This action will cause the device to change its IP address.
        /// </summary>
        /// <param name="macAddress">The mac address of the device to change,
        /// which may be found from QueryUnits</param>
        /// <param name="altIP">The new IP address for the device</param>
        public static void SendAltIPRequest(byte[] macAddress, IPAddress altIP)
        {
            const uint ipChangeMagic = 0x1234567C;

            Socket socket = new Socket(
                    AddressFamily.InterNetwork,
                    SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.EnableBroadcast = true;

                // A free local port is searched for from 1234 up to 2000. If none binds, the
                // method returns without sending and without reporting failure.
                int port = 1234;

                while (true)
                {
                    try
                    {
                        IPEndPoint anyIpEndPoint =
                                new IPEndPoint(IPAddress.Any, port);

                        socket.Bind(anyIpEndPoint);

                        break;
                    }
                    catch (Exception)
                    {
                        port++;

                        if (port > 2000)
                        {
                            return;
                        }
                    }
                }

                // Packet layout: bytes 0-3 hold the big-endian magic value, 4-9 are zero, 10-15
                // hold the target MAC and 16-19 hold the new IPv4 address. macAddress must have at
                // least 6 bytes and altIP must be IPv4.
                byte[] ipChangeData = new byte[20];
                Array.Copy(BitConverter.GetBytes(conv_endian(ipChangeMagic)),
                        0, ipChangeData, 0, 4);
                for (int i = 0; i < 6; i++)
                {
                    ipChangeData[i + 4] = 0;
                }
                Array.Copy(macAddress, 0, ipChangeData, 10, 6);
                Array.Copy(altIP.GetAddressBytes(), 0, ipChangeData, 16, 4);

                // The packet goes to the limited broadcast address, so it can reach a device whose
                // current IP is on a different subnet. Only the MAC selects the target.
                IPEndPoint ipEndPoint = new IPEndPoint(
                        BroadcastAddress, 4320);

                socket.SendTo(ipChangeData, ipEndPoint);
            }
            finally
            {
                try
                {
                    // Only TCP sockets are shut down; Shutdown throws on a connectionless UDP socket.
                    if (socket.ProtocolType == ProtocolType.Tcp)
                        socket.Shutdown(SocketShutdown.Both);
                }
                finally
                {
                    socket.Close();
                }
            }
        }

        /// <summary>
        /// Converts the time from an event timestamp to a DateTime
        /// </summary>
        /// <param name="timestamp">The timestamp to convert</param>
        /// <returns>The converted DateTime</returns>
        public static DateTime GetEventDateStamp(UInt32 timestamp)
        {
            int year, month, day, hour, min, sec;
            UInt64 secondsElapsed = 0;
            UInt32 jd = timestamp;

            // compute hour, min & sec first
            UInt32 nDays = jd / 86400;
            // secondsElapsed holds the seconds past midnight, between 0 and 86399. For example,
            // 90061 gives 1 day with 3661 seconds left, which is 01:01:01.
            secondsElapsed = jd - nDays * 86400;
            hour = (int)(secondsElapsed / 3600);
            secondsElapsed -= (UInt32)(hour * 3600);
            min = (int)(secondsElapsed / 60);
            sec = (int)(secondsElapsed - ((UInt32)min * 60));
            // Whole years since 2001 are estimated by dividing the day number, counted from one
            // (1 January 2001 is day 1), by about 365.251 days per year. nDays * 1000 can overflow
            // UInt32 once nDays passes about 4.29 million, but a UInt32 timestamp gives at most
            // about 49710 days.
            jd = (nDays + 1) * 1000 / 365251;
            year = 2001 + (int)jd;
            // jd becomes the day of the year, counted from one, plus 30. The year length of
            // 365.25 days only matches the calendar between 1901 and 2099, where every fourth year
            // is a leap year.
            jd = nDays + 1 - jd * 36525 / 100 + 30;
            // From day-of-year offset 90 onward the date is past February. In a common year 2 is
            // added and in a leap year 1 is added, so that the 30.57-days-per-month division below
            // lands on the correct month.
            if (jd >= 90)
            {
                if ((year & 0x00000003) != 0)
                    jd += 2;
                else if (jd != 90)
                {
                    jd += 1;
                }
            }
            // Months come out numbered from 1. For example, jd = 31 gives month 1 and day 31 - 30
            // = 1, which is 1 January.
            month = (int)(jd * 100 / 3057);
            day = (int)jd - month * 3057 / 100;

            try
            {
                return new DateTime(year, month, day, hour, min, sec);
            }
            catch
            {
                // An impossible computed date, such as day 0, becomes DateTime(0) and is not
                // thrown.
                return new DateTime(0);
            }
        }

        /// <summary>
        /// Converts a timestamp to days, hours, minutes, and seconds
        /// </summary>
        /// <param name="timestamp">The value to convert</param>
        /// <returns>The converted string</returns>
        public static string GetLengthOfTime(UInt32 timestamp)
        {
            string clockText = "";
            string calendarText = "";

            UInt32 seconds = timestamp;
            // The "00" formatting and parsing back to UInt16 give the same number as the modulo
            // result. Each part is still below 100 except yearPart.
            UInt16 secPart = Convert.ToUInt16((seconds % 60).ToString("00"));
            clockText = secPart.ToString() + " " + Localizer.GetLocalizedUIString("Units_Seconds");
            seconds = seconds / 60;
            UInt16 minPart = Convert.ToUInt16((seconds % 60).ToString("00"));
            clockText = minPart.ToString() + " " + Localizer.GetLocalizedUIString("Units_Minutes") + ", " + clockText;
            seconds = seconds / 60;
            UInt16 hourPart = Convert.ToUInt16((seconds % 24).ToString("00"));
            clockText = hourPart.ToString() + " " + Localizer.GetLocalizedUIString("Units_Hours") + ", " + clockText;
            seconds = seconds / 24;
            // Months are taken as 30 days and years as 12 such months, so this is an approximate
            // span and not a calendar difference. For example, 2678400 s (31 days) shows as "1
            // Months, 1 Days, ...".
            UInt16 dayPart = Convert.ToUInt16((seconds % 30).ToString("00"));
            if (dayPart > 0)
            {
                calendarText = dayPart.ToString() + " " + Localizer.GetLocalizedUIString("Units_Days") + ", ";
            }
            seconds = seconds / 30;
            UInt16 monthPart = Convert.ToUInt16((seconds % 12).ToString("00"));
            if (monthPart > 0)
            {
                calendarText = monthPart.ToString() + " " + Localizer.GetLocalizedUIString("Units_Months") + ", " + calendarText;
            }
            seconds = seconds / 12;
            // The largest UInt32 input gives about 138 years, so the conversion to UInt16 cannot
            // overflow.
            UInt16 yearPart = Convert.ToUInt16((seconds).ToString("00"));
            if (yearPart > 0)
            {
                calendarText = yearPart.ToString() + " " + Localizer.GetLocalizedUIString("Units_Years") + ", " + calendarText;
            }

            string fullTime = "";

            // Hours, minutes and seconds always appear, even when zero. Day, month and year parts
            // appear only when they are non-zero.
            if (string.IsNullOrEmpty(calendarText))
            {
                fullTime = clockText;
            }
            else
            {
                fullTime = calendarText + " " + clockText;
            }

            return fullTime;
        }

        #region NETWORK/INTERFACE

        /// <summary>
        /// List of the local system's network adapters that we know how to describe.
        /// </summary>
        /// <returns>List of network adapters</returns>
        public static List<NetworkAdapter> GetNetworkAdapters()
        {
            List<NetworkAdapter> adapters = new List<NetworkAdapter>();

            GetAdapterFromNetworkInterface(ref adapters);

            return adapters;
        }


        /// <summary>
        /// Locate information about IPv4 network adapters on the system
        /// </summary>
        /// <param name="adapters">The List reference where these adapters info is to be Added.</param>
        public static void GetAdapterFromNetworkInterface(ref List<NetworkAdapter> adapters)
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // If the system reports no network available, no adapter is added, even when
            // interfaces are up.
            bool adapterAvailable = NetworkInterface.GetIsNetworkAvailable();

            foreach (NetworkInterface adapter in networkInterfaces)
            {
                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    && adapter.OperationalStatus == OperationalStatus.Up && adapterAvailable)
                {
                    NetworkAdapter netAdapter = new NetworkAdapter();
                    netAdapter.adapterDescription = adapter.Description;
                    netAdapter.name = adapter.Name;
                    netAdapter.interfaceType = adapter.NetworkInterfaceType;
                    // The MAC length depends on the interface. Some interfaces may give fewer than
                    // 6 bytes, which MacToString would reject.
                    netAdapter.adapterMAC = adapter.GetPhysicalAddress().GetAddressBytes();

                    IPAddress address = null;
                    IPAddress mask = null;
                    if (adapter.GetIPProperties().UnicastAddresses.Count > 0)
                    {
                        foreach (UnicastIPAddressInformation cur in adapter.GetIPProperties().UnicastAddresses)
                        {
                            if (cur.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                address = cur.Address;
                                mask = cur.IPv4Mask;
                                break;
                            }
                        }
                    }

                    if (address != null)
                        netAdapter.adapterIP = address.ToString();

                    if (mask != null)
                        netAdapter.adapterSubnet = mask.ToString();

                    IPAddress gatewayAddress = null;
                    // The gateway search runs only when the adapter has at least one unicast
                    // address.
                    if (adapter.GetIPProperties().UnicastAddresses.Count > 0)
                    {
                        foreach (GatewayIPAddressInformation cur in adapter.GetIPProperties().GatewayAddresses)
                        {
                            if (cur.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                gatewayAddress = cur.Address;
                                break;
                            }
                        }
                    }

                    if (gatewayAddress != null)
                        netAdapter.adapterGateway = gatewayAddress.ToString();

                    adapters.Add(netAdapter);
                }
            }
        }

        /// <summary>
        /// Get the IP address of a network adapter for this device
        /// (i.e. the first non zeroed-out IP address we can find)
        /// </summary>
        /// <returns>An IP address</returns>
        public static NetworkAdapter GetActiveNetworkAdapter()
        {
            // list all the network adapters
            List<NetworkAdapter> adapterList = new List<NetworkAdapter>();

            GetAdapterFromNetworkInterface(ref adapterList);

            // loop through all the network adapters
            // and get the IP address of the active network adapter.
            for (int i = 0; i < adapterList.Count; i++)
            {
                // The first adapter with an IPv4 address is preferred. If none has one, the first
                // adapter is returned, or a default one filled with zeroes when the list is empty,
                // so the result is never null.
                if (adapterList[i].adapterIP != "0.0.0.0")
                {
                    return adapterList[i];
                }
            }

            // if no network adapters were found,
            // create one explicitly and return it
            if (adapterList.Count > 0)
            {
                return adapterList[0];
            }
            else
            {
                return new NetworkAdapter();
            }
        }

        /// <summary>
        /// Get the IP adapter for a specific device
        /// </summary>
        /// <param name="ipAddress">IP address for a device</param>
        /// <returns>Object containing some useful details</returns>
        public static NetworkAdapter GetActiveNetworkAdapter(string ipAddress)
        {
            // list all the network adapters
            List<NetworkAdapter> adapterList = new List<NetworkAdapter>();

            GetAdapterFromNetworkInterface(ref adapterList);


            // loop through all the network adapters
            // and get the IP address of the active network adapter.
            for (int i = 0; i < adapterList.Count; i++)
            {
                // An exact string match against the adapter's IPv4 text is needed. Unlike the
                // parameterless overload, this returns null when nothing matches.
                if (adapterList[i].adapterIP == ipAddress)
                {
                    return adapterList[i];
                }
            }

            // no adapter has this IP address
            return null;
        }


        #endregion NETWORK/INTERFACE

        /// <summary>
        /// Compresses data from src array into dest array
        /// </summary>
        /// <param name="dest">Destination byte array</param>
        /// <param name="destLen">Destination byte count</param>
        /// <param name="src">Source byte array</param>
        /// <param name="srcLen">Source byte count</param>
        /// <returns>Error code</returns>
        [Obsolete("Use Compression.Compress which doesn't require zlib.dll", false)]
        public static ZLibError Compress(byte[] dest, ref int destLen, byte[] src, int srcLen)
        {
            ZLibError result = ZLibError.DataError;
            // The pointer size of the running process, 8 bytes for 64-bit, decides which zlib DLL
            // is loaded, since a process can only load a native library built for its own bitness.
            if (Marshal.SizeOf(IntPtr.Zero) == 8)
            {
                result = compress64(dest, ref destLen, src, srcLen);
            }
            else
            {
                result = compress(dest, ref destLen, src, srcLen);
            }
            return result;
        }

        /// <summary>
        /// Decompresses data from src array into dest array
        /// </summary>
        /// <param name="dest">Destination byte array</param>
        /// <param name="destLen">Destination byte count</param>
        /// <param name="src">Source byte array</param>
        /// <param name="srcLen">Source byte count</param>
        /// <returns>Error code</returns>
        [Obsolete("Use Compression.Decompress which doesn't require zlib.dll", false)]
        public static ZLibError Uncompress(byte[] dest, ref int destLen, byte[] src, int srcLen)
        {
            ZLibError result = ZLibError.DataError;
            if (Marshal.SizeOf(IntPtr.Zero) == 8)
            {
                result = uncompress64(dest, ref destLen, src, srcLen);
            }
            else
            {
                result = uncompress(dest, ref destLen, src, srcLen);
            }
            return result;
        }

        /// <summary>
        /// Ensures a number is between one value and another
        /// </summary>
        /// <param name="num">Number to bound</param>
        /// <param name="min">Minimum allowable value</param>
        /// <param name="max">Maximum allowable value</param>
        public static void MakeSureWithin(ref double num, double min, double max)
        {
            if (num < min)
            {
                num = min;
            }
            if (num > max)
            {
                num = max;
            }
        }

        /// <summary>Indicates that a value has not been set for the <see cref="ClearLogTimeDefault"/> field.</summary>
        /// <remarks>
        ///     <para>In theory, the logs could be cleared on this day, which happens to be the release date of CV GUI for this firmware.</para>
        /// </remarks>
        public static readonly uint ClearLogTimeDefault = 1210122240;

        public static DateTime LogClearDateToDateTime(uint logClearDate)
        {
            // Packed layout: 7 bits of years since 1980, 4 bits month, 5 bits day, 5 bits hour, 6
            // bits minute and 5 bits of seconds / 2. Invalid fields throw
            // ArgumentOutOfRangeException.
            return new DateTime((int)((logClearDate & 0xFE000000) >> 25) + 1980,
                    (int)((logClearDate & 0x01E00000) >> 21),
                    (int)((logClearDate & 0x001F0000) >> 16),
                    (int)((logClearDate & 0x0000F800) >> 11),
                    (int)((logClearDate & 0x000007E0) >> 5),
                    (int)(logClearDate & 0x0000001F) * 2);
        }

        public static uint DateTimeToLogClearDate(DateTime d)
        {
            // This is the inverse of LogClearDateToDateTime. Years before 1980 or after 2107 do
            // not fit in 7 bits and corrupt the month field.
            return (0x00000000u) | ((uint)(d.Year - 1980) << 25) | ((uint)d.Month << 21) |
                      ((uint)d.Day << 16) | ((uint)d.Hour << 11) | ((uint)d.Minute << 5) | ((uint)d.Second / 2);
        }

        public static bool HasClassType(byte value, ArcLink.ClassTypeOffset offset)
        {
            return HasClassType(value, (int)offset);
        }

        public static bool HasClassType(byte value, int offset)
        {
            // Tests a single bit. offset is the bit position, from 0 for the least significant
            // bit.
            return ((value >> offset) & 0x01) == 1;
        }

        // From the documentation part 3 we have a series of tables of how to convert values
        // Note: all data seems to come back as big-endian groups of bytes so conv_endian(System.BitConverter.ToUInt16(eventData, 0)).ToString() seemed to be safer than (eventCode, .... )
        // Table 51: Diagnostics/status codes
        // Table 54: Event Code
        // Table 55: Event Log Data
        // Table 56: Faulted/Unavailable Event Codes
        // Table 57: Communication Event Codes
        // Table 58: Unsupported Event Codes
        // Table 59: ArcLink Event Codes
        // Table 60: Event ArcLink error code
        // Table 61: System Event Code
        // Table 62: Address Event Codes
        // Table 52: Additional Error Conditions
        // Table 53: Additional Error Conditions
        public static string ParseEventData(int eventCode, byte[] eventData)
        {
            string data = "";

            switch (eventCode)
            {
                case 0x36:  // PersonalityParamsFromIndex
                    // Every case reads fixed offsets within the first 4 bytes, so eventData must
                    // hold at least 4 bytes. 16-bit fields are big-endian.
                    data = data + "Instance: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    break;
                case 0x31:  // PowerManagement
                case 0x37:  // AmpOutput
                case 0x38:  // VoltOutput
                case 0x41:  // PSAmpOutput
                case 0x42:  // PSVoltOutput
                case 0x44: // RemoteArcStartAmp
                case 0x46: // RemoteArcStartVolt
                case 0x48: // RemoteWeldAmp
                case 0x49: // RemoteWeldVolt
                case 0x53: // HotWireStartAmp
                case 0x54: // HotWireStartVolt
                    // Amperage and voltage are signed 16-bit values with fixed scales. For
                    // example, 2048 raw / 20.48 = 100 A and 1024 raw / 102.4 = 10 V.
                    data = data + "Amperage: " + ((Int16)conv_endian(BitConverter.ToUInt16(eventData, 0)) / 20.48).ToString("0.##");
                    data = data + ", Voltage: " + ((Int16)conv_endian(BitConverter.ToUInt16(eventData, 2)) / 102.4).ToString("0.##");
                    break;
                case 0x32:  // ForecastState
                case 0x33:  // ForecastRange
                case 0x34:  // ForecastVolt
                case 0x35:  // ForecastMode
                case 0x43:  // PSForecast
                case 0x47:  // RemoteForecast
                    // Each field is unsigned and stored in tenths. For example, raw 125 shows as
                    // 12.5.
                    data = data + "Cap A: " + ((conv_endian(BitConverter.ToUInt16(eventData, 0))) / 10.0).ToString("0.##");
                    data = data + ", Cap B: " + ((conv_endian(BitConverter.ToUInt16(eventData, 2))) / 10.0).ToString("0.##");
                    break;
                case 0x12: // PSEObjStart
                case 0x16: // PSEObjFinish
                case 0x85: // HWSEObjStart
                case 0x89: // HWSEObjFinish
                    data = data + "ID: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", Error: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
                case 0x11: // Universal Event Report
                    data = data + "Class: " + eventData[0].ToString();
                    data = data + ", Index: " + eventData[1].ToString();
                    data = data + ", Error: " + eventData[2].ToString();
                    data = data + ", ID: " + eventData[3].ToString();
                    break;
                case 0x118: // AL_TX0_RX0
                case 0x119: // AL_TX1_RX1
                    data = data + "TX0: " + eventData[0].ToString("X2");
                    data = data + ", TX1: " + eventData[1].ToString("X2");
                    data = data + ", RX0: " + eventData[2].ToString("X2");
                    data = data + ", RX1: " + eventData[3].ToString("X2");
                    break;
                case 0x27:  // ErrRemoteNodeInternal
                case 0x121: // Error Req Internal
                case 0x122: // Error Req Protocol
                case 0x128: // Rsp Err Internal
                case 0x129: // Rsp Err Protocol
                case 0x175: // User Directed Error
                case 0x307: // ErrorReport
                    data = data + "Error: " + eventData[0].ToString();
                    data = data + ", Dest addr: " + eventData[1].ToString();
                    data = data + ", ID: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
                case 0x125:
                case 0x126:
                case 0x127:
                    if (eventData[0] == 0x01)
                        data += "Error in request data";
                    else
                        data += "Error in response data";
                    data = data + ", Error: " + eventData[1].ToString();
                    data = data + ", ID: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
                case 0x123: // ErrUnkREQCode
                case 0x144: // SystemException
                    data = data + "Error: " + eventData[0].ToString();
                    break;
                case 0x115: // GetObjParmStart
                case 0x116: // GetObjParmFinish
                case 0x173: // Group Event
                case 0x174: // Unsupported Address
                    data = data + "Object class: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", ID: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
                case 0x23: // Error Occurred
                    data = data + "ID: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", Obj addr: " + eventData[2].ToString();
                    data = data + ", Error: " + ((ArcLink.ErrorCode)(eventData[3])).ToString();
                    break;
                case 0x24: // Process UI
                    data = data + "Mode: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", Property: " + eventData[2].ToString();
                    data = data + ", Error: " + ((ArcLink.ErrorCode)(eventData[3])).ToString();
                    break;
                case 0x25: // Firmware Signature
                case 0x134: // Hot Wire ON
                case 0x136: // Hot Wire OFF
                case 0x137:
                case 0x141:
                case 0x177:
                case 0x182: // Weld State Changed
                case 0x183: // Obj Message Response End
                    data = data + "ID: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    break;
                case 0x21: // Warning Occurred
                    data = data + "Cause: Object " + eventData[1].ToString();
                    switch (eventData[0])
                    {
                        case 0x00:
                            data += " did nothing";
                            break;
                        case 0x01:
                            data += " became not ready";
                            break;
                        case 0x02:
                            data += " became faulted";
                            break;
                        case 0x04:
                            data += " had incorrect baud rate";
                            break;
                        default:
                            data = data + " did something undefined (" + eventData[0].ToString() + ")";
                            break;
                    }
                    data = data + ", Prev state: " + ((ArcLink.WeldSeqState)(eventData[2])).ToString();
                    data = data + ", Exit condition: " + ((ArcLink.WeldSeqExitCondition)(eventData[3])).ToString();
                    break;
                case 0x45: // VoltageInputMax
                    data = data + "Line voltage: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", On-time: " + eventData[2].ToString();
                    data = data + ", Max on-time: " + eventData[3].ToString();
                    break;
                case 0x22: // Fault Occurred
                    data = data + "Object: " + eventData[0].ToString();
                    data = data + ", Error: " + ((ArcLink.ErrorCode)(eventData[1])).ToString();
                    data = data + ", Stack status: " + eventData[2].ToString();
                    data = data + ", Prev state: " + ((ArcLink.WeldSeqState)(eventData[3])).ToString();
                    break;
                case 0x62: // Power Thermal Confirmed
                    data = data + "Object: " + eventData[0].ToString();
                    data = data + ", Error: " + ((ArcLink.ErrorCode)(eventData[1])).ToString();
                    break;
                case 0x29:  // RemoteSlowLoopCycleTime
                case 0x52: // External Loop Time
                    data = data + "Loop time detected: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", Loop time limit: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
                case 0x81: // MDriveAvgAmps
                case 0x82: // MDriveHWSIntAmp
                case 0x83: // MDriveHWSEXTAmp
                case 0x84: // MDriveHWSLowSpeed
                case 0x86: // MotorAmp
                    data = data + "Avg motor amperage: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", Actual WFS: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
                case 0x91: // SetHeadChange
                    data = data + "ID: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", Error: " + ((ArcLink.ErrorCode)eventData[2]).ToString();
                    break;
                case 0x133:
                    data = data + "ArcLink response: " + eventData[0].ToString();
                    data = data + ", Address: " + eventData[1].ToString();
                    data = data + ", ID: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
                case 0x131: // LookUpTable Read
                    data = data + "UI read: " + eventData[0].ToString();
                    data = data + ", Structure format: " + eventData[1].ToString();
                    data = data + ", UI mem format: " + eventData[2].ToString();
                    break;
                case 0x132: // LookUpTable Write
                    data = data + "UI write: " + eventData[0].ToString();
                    break;
                case 0x87: // MTR/AL Response
                case 0x441: // Error Addressing ID
                case 0x442: // Error Invalid Port
                case 0x443: // Error Output State
                case 0x444: // Error Process UI ID
                    data = data + "Obj class: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    break;
                case 0x88: // MTR/AL Cmd Timeout
                    data = data + "Group trigger ID: " + conv_endian(BitConverter.ToUInt16(eventData, 0)).ToString();
                    data = data + ", Obj addr: " + eventData[2].ToString();
                    data = data + ", Error: " + ((ArcLink.ErrorCode)(eventData[3])).ToString();
                    break;
                case 0x169: // Warn Save Settings IP
                case 0x171: // Fault Save Settings IP
                    // Only the last two octets of the IP address are stored, so the first two are
                    // shown as x.x.
                    data = data + "IP address: x.x." + eventData[0].ToString() + "." + eventData[1].ToString();
                    data = data + ", Port: " + conv_endian(BitConverter.ToUInt16(eventData, 2)).ToString();
                    break;
            }
            // An event code without a case returns an empty string.
            return data;
        }
    }
}

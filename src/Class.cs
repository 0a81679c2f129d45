/*
 * Converts device records between byte arrays and typed fields. It covers a 92-byte channel
 * description, a variable-length trace header, and a protocol message: a 10-byte header followed
 * by a request, a response or a raw payload. Parsing reads fields at fixed offsets and passes
 * multi-byte values through Functions.conv_endian, while the ToBytes methods reverse BitConverter
 * output for those same fields. AltcpMessage parses the header first and uses its flags to pick
 * which body class reads the bytes that follow. Its ToBytes concatenates the header bytes with the
 * chosen body's bytes.
 */
using System;
using System.IO;
using System.Runtime;
using System.Security.Cryptography;
using System.Text;

namespace GARSAREX
{
    /// <summary>
    /// Holds one acquisition channel read from a 92-byte record: a 32-byte ASCII name followed by
    /// fifteen 4-byte words. Its limits are converted to engineering values as they are read.
    /// </summary>
    public class WeldDaqChannel
    {
        /// <summary>
        /// Per-word conversion, chosen once in the constructor so that each field read below
        /// applies the same byte-order choice.
        /// </summary>
        private delegate uint convertDelegate(uint a);

        public string name;
        public uint frequency;
        public uint channelId;
        public uint multiplier;
        public uint divisor;
        public uint offset;
        public uint resMax;
        public uint resMin;
        public uint resCurrent;
        public WeldDaqChannelType channelType;
        public uint decimalPlaces;
        public ArcLink.Units units;
        public ArcLink.PropertyType arcLinkType;
        public double highLimit;
        public double lowLimit;
        public int whichStream;

        /// <summary>
        /// These flags sit in the type word above the 12 bits kept as channelType (mask 0x0FFF), so
        /// they never overlap the type number.
        /// </summary>
        private const ushort WELD_TRACE_WORTHY_BIT = 0x8000;
        private const ushort EXTRA_CHAN_WORTHY_BIT = 0x4000;
        private const ushort DEFAULT_OPTIONAL_BIT = 0x2000;

        // bits defining additional properties
        public bool weldTraceWorthy;
        public bool extraChannelWorthy;
        public bool optionalDefault;

        /// <summary>
        /// 92 = 32 name bytes + 15 words × 4 bytes, which is exactly what the constructor consumes
        /// and GetBytes produces.
        /// </summary>
        static public int byteLength { get { return 92; } }

        /// <summary>
        /// inBytes must hold at least 92 bytes starting at index 0, or BitConverter throws. When
        /// convertEndian is true, every word goes through Functions.conv_endian; otherwise it is
        /// used as read.
        /// </summary>
        public WeldDaqChannel(byte[] inBytes, Boolean convertEndian)
        {
            convertDelegate c;

            if (convertEndian)
            {
                c = new convertDelegate(Functions.conv_endian);
            }
            else
            {
                // Identity conversion, so the parsing code below stays the same in both cases.
                c =
                    delegate (uint a)
                    {
                        return a;
                    };
            }

            int i = 0;
            // The name field is fixed at 32 bytes and cut at the first NUL; with no NUL present,
            // all 32 characters are kept.
            name = System.Text.Encoding.ASCII.GetString(inBytes, i, 32);
            i += 32;
            int j = name.IndexOf((char)0);
            if (j >= 0)
            {
                name = name.Substring(0, j);
            }
            frequency = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            channelId = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            multiplier = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            divisor = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            offset = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            resMax = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            resMin = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            resCurrent = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            uint tempChanType = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            // The type word splits into the type number and three flags; for example, 0xA005 gives
            // channelType 5, weldTraceWorthy true, extraChannelWorthy false and optionalDefault
            // true.
            channelType = (WeldDaqChannelType)(tempChanType & 0x0FFF);
            weldTraceWorthy = ((tempChanType & WELD_TRACE_WORTHY_BIT) != 0);
            extraChannelWorthy = ((tempChanType & EXTRA_CHAN_WORTHY_BIT) != 0);
            optionalDefault = ((tempChanType & DEFAULT_OPTIONAL_BIT) != 0);
            decimalPlaces = c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            // Clamping keeps the later Functions.powersOfTen lookup at index 10 or below, whatever
            // the record contains.
            if (decimalPlaces > 10)
            {
                decimalPlaces = 10;
            }
            units = (ArcLink.Units)c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
            arcLinkType = (ArcLink.PropertyType)c(BitConverter.ToUInt32(inBytes, i));
            i += 4;

            // Limits always occupy 32-bit words, and arcLinkType decides how many low bits carry
            // the sign. A word of 0x000000FF becomes -1 under Signed1 and stays 255 in the
            // unsigned branch.
            if (arcLinkType == ArcLink.PropertyType.Signed1)
            {
                highLimit = (SByte)c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
                lowLimit = (SByte)c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
            }
            else if (arcLinkType == ArcLink.PropertyType.Signed2)
            {
                highLimit = (Int16)c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
                lowLimit = (Int16)c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
            }
            else if(arcLinkType == ArcLink.PropertyType.Signed4)
            {
                highLimit = (Int32)c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
                lowLimit = (Int32)c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
            }
            else
            {
                highLimit = c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
                lowLimit = c(BitConverter.ToUInt32(inBytes, i));
                i += 4;
            }

            // Raw limits are scaled as raw × multiplier ÷ divisor + offset, then divided by
            // Functions.powersOfTen[decimalPlaces]. With raw 500, multiplier 2, divisor 4 and
            // offset 10, the value is 260 before that last division. The math runs in double, so a
            // zero divisor yields infinity or NaN rather than an exception.
            highLimit *= multiplier;
            highLimit /= divisor;
            highLimit += offset;
            highLimit /= Functions.powersOfTen[decimalPlaces];

            lowLimit *= multiplier;
            lowLimit /= divisor;
            lowLimit += offset;
            lowLimit /= Functions.powersOfTen[decimalPlaces];

            // whichStream is the fifteenth word and ends at byte 92; i is not used after it.
            whichStream = (int)c(BitConverter.ToUInt32(inBytes, i));
            i += 4;
        }

        /// <summary>
        /// Writes the same layout and order the constructor reads, but uses BitConverter's native
        /// byte order with no conv_endian step. channelType is written as stored, so the three flag
        /// bits split off in the constructor are not put back. The limits are written as their
        /// scaled doubles truncated to uint, not as the raw words read.
        /// </summary>
        public byte[] GetBytes() {

            byte[] retVal;

            retVal = new byte[byteLength];
            int i = 0;
            // Only name.Length bytes are copied, so a shorter name leaves zeros in the rest of the
            // 32-byte area, which the constructor treats as the terminator.
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(name), 0, retVal, i, name.Length);
            i += 32;
            Array.Copy(System.BitConverter.GetBytes(frequency), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(channelId), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(multiplier), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(divisor), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(offset), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(resMax), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(resMin), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(resCurrent), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes((uint)channelType), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes(decimalPlaces), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes((uint)units), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes((uint)arcLinkType), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes((uint)highLimit), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes((uint)lowLimit), 0, retVal, i, 4);
            i += 4;
            Array.Copy(System.BitConverter.GetBytes((uint)whichStream), 0, retVal, i, 4);
            i += 4;
            return retVal;
        }

        /// <summary>
        /// Leaves every field at its default so a caller can fill the channel in by hand.
        /// </summary>
        public WeldDaqChannel() { }
        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Parses a trace header of 8 fixed bytes plus 2 bytes per channel. Every value goes through
    /// Functions.conv_endian, with no choice as in WeldDaqChannel.
    /// </summary>
    struct WeldDaqTraceHeader
    {
        public ushort numChannels;
        public uint frequency;
        public uint sequence;
        public ushort[] chanId;
        public ushort[] chanRes;
        public int byteLength;
        public bool isSuspect;

        public void SetBytes(byte[] inBytes)
        {
            // Reset first, so byteLength stays 0 if reading throws before the end.
            byteLength = 0;
            numChannels = Functions.conv_endian(System.BitConverter.ToUInt16(inBytes, 0));
            // The top bit of the count marks the trace as suspect and is cleared before the count
            // is used; 0x8003 gives 3 channels with isSuspect true.
            if ((numChannels & 0x8000) != 0)
            {
                numChannels &= 0x7FFF;
                isSuspect = true;
            }
            else
            {
                isSuspect = false;
            }
            // The 16-bit field counts in tens, so a converted value of 100 becomes a frequency of
            // 1000.
            frequency = Functions.conv_endian(System.BitConverter.ToUInt16(inBytes, 2));
            frequency *= 10;
            sequence = Functions.conv_endian(System.BitConverter.ToUInt32(inBytes, 4));
            chanId = new ushort[numChannels];
            chanRes = new ushort[numChannels];
            for (int i = 0; i < numChannels; i++)
            {
                // Each channel word packs a 6-bit resolution above a 10-bit id; 0x0C05 gives
                // chanRes 3 and chanId 5.
                ushort tempChanNum = Functions.conv_endian(System.BitConverter.ToUInt16(inBytes, 8 + i * 2));
                chanRes[i] = (ushort) ((tempChanNum & 0xfc00) >> 10);
                chanId[i] = (ushort) (tempChanNum & 0x3ff);
            }
            // Bytes consumed by this header; 3 channels give 8 + 6 = 14.
            byteLength = 8 + numChannels * 2;
        }
    }

    /// <summary>
    /// Pairs a channel with a condition code and a threshold value; it holds data only.
    /// </summary>
    public class WeldDaqTrigger
    {
        public WeldDaqChannel channel;
        public int condition;
        public double value;
    }

    /// <summary>
    /// The fixed 10-byte header that starts every message: flags, sequence, last_error and
    /// data_length. Fields go through conv_endian on read and are byte-reversed on write.
    /// </summary>
    public class AltcpHeader
    {
        public ushort flags;
        public ushort sequence;
        public uint last_error;
        public ushort data_length;

        /// <summary>
        /// The low bits mark message kinds, while the top three bits (kFlagMask, 0xE000) carry an
        /// error code read by GetErrorType.
        /// </summary>
        public const ushort kFlagResponse = 1 << 0;
        public const ushort kFlagArclink = 1 << 1;
        public const ushort kFlagGroup = 1 << 2;
        public const ushort kFlagSession = 1 << 3;
        public const ushort kServerError = 1 << 15;
        /// <summary>
        /// Equals 0xA000, so shifting it right by 13 gives 5, and kServerError gives 4; these
        /// shifted values are the ErrorType members.
        /// </summary>
        public const ushort kArclinkError = 1 << 15 | 1 << 13;
        public const ushort kFlagMask = 7 << 13;

        /// <summary>
        /// 10 = 2 (flags) + 2 (sequence) + 4 (last_error) + 2 (data_length).
        /// </summary>
        public static readonly int bytes_size = 10;

        /// <summary>
        /// Enum used to determine if the error came from the server or the arclink controller.
        /// </summary>
        public enum ErrorType : int
        {
            /// <summary>
            /// No error was detected.
            /// </summary>
            kNoError    = 0,

            /// <summary>
            /// ALTCP_SERVER_ERROR
            /// </summary>
            kServerError          = (AltcpHeader.kServerError >> 13),

            /// <summary>
            /// ALTCP_ARCLINK_ERROR
            /// </summary>
            kArclinkError         = (AltcpHeader.kArclinkError >> 13)
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AltcpHeader()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bytes">bytes received from the server</param>
        public AltcpHeader(byte[] bytes)
        {
            // Fewer than 10 bytes makes BinaryReader throw EndOfStreamException. Disposing the
            // reader also closes the stream.
            using (MemoryStream memstream = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(memstream))
                {
                    this.flags          = Functions.conv_endian(reader.ReadUInt16());
                    this.sequence       = Functions.conv_endian(reader.ReadUInt16());
                    this.last_error     = Functions.conv_endian(reader.ReadUInt32());
                    this.data_length    = Functions.conv_endian(reader.ReadUInt16());
                }
            }
        }

        public override string ToString()
        {
            return string.Format("flags: {0}\n", this.flags)
                 + string.Format("sequence: {0}\n", this.sequence)
                 + string.Format("last_error: {0}\n", this.last_error)
                 + string.Format("data_length: {0}\n", this.data_length);
        }

        /// <summary>
        /// Determine if the incoming packet is a response or request.
        /// </summary>
        /// <returns>true if it's a response. false if it's a request</returns>
        public bool IsResponse()
        {
            return ((this.flags & kFlagResponse) != 0);
        }

        /// <summary>
        /// Determine if the arclink flag is set
        /// </summary>
        /// <returns>true if it's an arclink message</returns>
        public bool IsArclink()
        {
            return ((this.flags & kFlagArclink) != 0);
        }

        /// <summary>
        /// Determine where the error came from.
        /// </summary>
        /// <returns>The error type taken from the top three bits of flags.</returns>
        public ErrorType GetErrorType()
        {
            // Shifts the top three bits down; flags 0xA003 give 5 (kArclinkError). Values with no
            // named member, such as 6, still cast without error.
            return (ErrorType)((this.flags & kFlagMask) >> 13);
        }

        /// <summary>
        /// Check to see if the arclink error bit is set in flags.
        /// </summary>
        public bool IsArclinkError()
        {
            // Tests the two bits of 0xA000 together, so the result is true when either one is set.
            return ((this.flags & kArclinkError) != 0);
        }

        /// <summary>
        /// Convert the header from a struct of types to the head coming acros the network.
        /// </summary>
        /// <returns>header representation as a byte array.</returns>
        public byte[] ToBytes()
        {
            byte[] retval = new byte[bytes_size];
            using (System.IO.MemoryStream memstream = new System.IO.MemoryStream(retval))
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(memstream))
                {
                    // BitConverter emits the machine's byte order and BinaryWriter writes arrays
                    // unchanged; reversing on a little-endian machine puts the most significant
                    // byte first.
                    byte[] tempFlags = BitConverter.GetBytes(this.flags);
                    Array.Reverse(tempFlags);
                    writer.Write(tempFlags);

                    byte[] tempSequence = BitConverter.GetBytes(this.sequence);
                    Array.Reverse(tempSequence);
                    writer.Write(tempSequence);

                    byte[] tempLastError = BitConverter.GetBytes(this.last_error);
                    Array.Reverse(tempLastError);
                    writer.Write(tempLastError);

                    byte[] tempDataLength = BitConverter.GetBytes(this.data_length);
                    Array.Reverse(tempDataLength);
                    writer.Write(tempDataLength);
                }
            }

            return retval;
        }
    }

    /// <summary>
    /// A 4-byte record header made of single bytes, so no byte-order handling is needed; rsSize
    /// gives the length of the data that follows it in AltcpRsRecord.
    /// </summary>
    public class AltcpRsRecordHeader
    {
        public byte status;
        public byte objAddr;
        public byte rsSize;
        public byte reserved;

        public static readonly int bytes_size = 4;

        public AltcpRsRecordHeader()
        {

        }

        /// <summary>
        /// offset lets a caller parse inside a larger buffer. Disposing the reader also closes
        /// memstream.
        /// </summary>
        public AltcpRsRecordHeader(byte[] bytes, int offset=0)
        {
            MemoryStream memstream = new MemoryStream(bytes);
            memstream.Seek(offset, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(memstream))
            {
                this.status     = reader.ReadByte();
                this.objAddr    = reader.ReadByte();
                this.rsSize     = reader.ReadByte();
                this.reserved   = reader.ReadByte();
            }
        }

        /// <summary>
        /// Convert the header from a struct of types to the head coming acros the network.
        /// </summary>
        /// <returns>header representation as a byte array.</returns>
        public byte[] ToBytes()
        {
            // Writes the four bytes in the same order the constructor reads them.
            byte[] retval = new byte[bytes_size];
            using (System.IO.MemoryStream memstream = new System.IO.MemoryStream(retval))
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(memstream))
                {
                    writer.Write(this.status);
                    writer.Write(this.objAddr);
                    writer.Write(this.rsSize);
                    writer.Write(this.reserved);
                }
            }

            return retval;
        }

        public override string ToString()
        {
            return string.Format("status: {0}\n", this.status)
                 + string.Format("objAddr: {0}\n", this.objAddr)
                 + string.Format("rsSize: {0}\n", this.rsSize)
                 + string.Format("reserved: {0}\n", this.reserved);
        }
    }

    /// <summary>
    /// Class representing the Arclink RsRecord struct
    /// </summary>
    public class AltcpRsRecord
    {
        /// <summary>
        /// A record header followed by exactly header.rsSize bytes of data when parsed.
        /// </summary>
        public AltcpRsRecordHeader  header;
        public byte[]               data;

        /// <summary>
        /// Counts only the 4 header bytes; ToBytes sizes its output as the header plus data.Length.
        /// </summary>
        public static readonly int bytes_size = 4;

        public AltcpRsRecord()
        {
            this.header = new AltcpRsRecordHeader();
            this.data = new byte[0];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AltcpRsRecord(byte[] bytes, int offset=0)
        {
            MemoryStream memstream = new MemoryStream(bytes);
            memstream.Seek(offset, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(memstream))
            {
                // Reads the header in place, in the same field order as AltcpRsRecordHeader, so
                // the reader is already positioned at the data.
                this.header = new AltcpRsRecordHeader()
                {
                    status      = reader.ReadByte(),
                    objAddr     = reader.ReadByte(),
                    rsSize      = reader.ReadByte(),
                    reserved    = reader.ReadByte()
                };

                // ReadBytes returns fewer bytes if the buffer ends early; for example, rsSize 6
                // with 4 bytes left gives a 4-byte data array with no exception.
                this.data = reader.ReadBytes(this.header.rsSize);
            }
        }

        /// <summary>
        /// Convert the instance to a flat byte[] representation of the data instance.
        /// </summary>
        public byte[] ToBytes()
        {
            // header.rsSize is written as stored and is not updated from data.Length, so callers
            // must keep the two in step themselves.
            byte[] retval = new byte[AltcpRsRecordHeader.bytes_size + this.data.Length];
            using (System.IO.MemoryStream memstream = new System.IO.MemoryStream(retval))
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(memstream))
                {
                    writer.Write(this.header.ToBytes());
                    writer.Write(this.data);
                }
            }

            return retval;
        }
    }

    /// <summary>
    /// Representation of the RfRecord struct.
    /// </summary>
    public class AltcpRequestHeader
    {
        /// <summary>
        /// An 18-byte request header: timeout at bytes 0–1 and id at bytes 8–9 are 16-bit and
        /// byte-order converted, and the other 14 fields are single bytes.
        /// </summary>
        public ushort timeout;
        public byte flags;
        public byte retries;
        public byte message_counter;
        public byte address_mode;
        public byte connection_id;
        public byte max_object_responses;
        public ushort id;
        public byte state;
        public byte property;
        public byte source_addr;
        public byte dest_addr;
        public byte service;
        public byte max_rs_size;
        public byte payload_size;
        public byte reserved;

        public static readonly int bytes_size = 18;

        public AltcpRequestHeader()
        {

        }

        /// <summary>
        /// Reads fields in wire order starting at offset; payload_size here determines how many
        /// payload bytes AltcpRequest reads next.
        /// </summary>
        public AltcpRequestHeader(byte[] bytes, int offset=0)
        {
            MemoryStream memstream = new MemoryStream(bytes);
            memstream.Seek(offset, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(memstream))
            {
                this.timeout                = Functions.conv_endian(reader.ReadUInt16());
                this.flags                  = reader.ReadByte();
                this.retries                = reader.ReadByte();
                this.message_counter        = reader.ReadByte();
                this.address_mode           = reader.ReadByte();
                this.connection_id          = reader.ReadByte();
                this.max_object_responses   = reader.ReadByte();
                this.id                     = Functions.conv_endian(reader.ReadUInt16());
                this.state                  = reader.ReadByte();
                this.property               = reader.ReadByte();
                this.source_addr            = reader.ReadByte();
                this.dest_addr              = reader.ReadByte();
                this.service                = reader.ReadByte();
                this.max_rs_size            = reader.ReadByte();
                this.payload_size           = reader.ReadByte();
                this.reserved               = reader.ReadByte();
            }
        }
        
        /// <summary>
        /// Convert the header from a struct of types to the head coming acros the network.
        /// </summary>
        /// <returns>header representation as a byte array.</returns>
        public byte[] ToBytes()
        {
            byte[] retval = new byte[bytes_size];
            using (MemoryStream memstream = new MemoryStream(retval))
            {
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    // Only the two 16-bit fields are reversed, matching the conv_endian calls in
                    // the constructor; single bytes need no reordering.
                    byte[] temptimeout = BitConverter.GetBytes(this.timeout);
                    Array.Reverse(temptimeout);
                    writer.Write(temptimeout);
                    writer.Write(this.flags);
                    writer.Write(this.retries);
                    writer.Write(this.message_counter);
                    writer.Write(this.address_mode);
                    writer.Write(this.connection_id);
                    writer.Write(this.max_object_responses);
                    byte[] tempid = BitConverter.GetBytes(this.id);
                    Array.Reverse(tempid);
                    writer.Write(tempid);
                    writer.Write(this.state);
                    writer.Write(this.property);
                    writer.Write(this.source_addr);
                    writer.Write(this.dest_addr);
                    writer.Write(this.service);
                    writer.Write(this.max_rs_size);
                    writer.Write(this.payload_size);
                    writer.Write(this.reserved);
                }
            }

            return retval;
        }
    }

    /// <summary>
    /// Client request class.
    /// </summary>
    public class AltcpRequest
    {
        /// <summary>
        /// A request header followed by a payload whose length is taken from header.payload_size on
        /// parse, at most 255 bytes.
        /// </summary>
        public AltcpRequestHeader   header;
        public byte[]               payload;

        public AltcpRequest()
        {
            this.header     = new AltcpRequestHeader();
            this.payload    = new byte[0];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AltcpRequest(byte[] bytes, int offset=0)
        {
            // The payload begins directly after the 18 header bytes.
            this.header = new AltcpRequestHeader(bytes, offset);
            offset += AltcpRequestHeader.bytes_size;

            MemoryStream memstream = new MemoryStream(bytes);
            memstream.Seek(offset, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(memstream))
            {
                // A buffer shorter than payload_size yields a shorter payload rather than an
                // exception.
                this.payload = reader.ReadBytes(this.header.payload_size);
            }
        }

        public byte[] ToBytes()
        {
            // A null payload is treated as empty, giving 18 bytes. payload_size in the header is
            // not recomputed from payload.Length.
            byte[] retval = new byte[AltcpRequestHeader.bytes_size + (this.payload?.Length ?? 0)];
            using (MemoryStream memstream = new MemoryStream(retval))
            {
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    writer.Write(this.header.ToBytes());

                    if (this.payload != null)
                    {
                        writer.Write(this.payload);
                    }
                }
            }

            return retval;
        }

    }

    public class AltcpResponseHeader
    {
        /// <summary>
        /// Both fields can only be set by the byte constructor; a default-constructed header has a
        /// count of 0.
        /// </summary>
        private byte object_count;
        private byte reserved;

        public static readonly int bytes_size = 2;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public AltcpResponseHeader()
        {

        }

        public AltcpResponseHeader(byte[] bytes, int offset=0)
        {
            MemoryStream memstream = new MemoryStream(bytes);
            memstream.Seek(offset, SeekOrigin.Begin);
            using (BinaryReader reader = new BinaryReader(memstream))
            {
                this.object_count   = reader.ReadByte();
                this.reserved       = reader.ReadByte();
            }
        }

        /// <summary>
        /// The stored object_count is written, but the reserved byte is always written as 0,
        /// whatever was read.
        /// </summary>
        public byte[] ToBytes()
        {
            byte[] retval = new byte[bytes_size];
            using (MemoryStream memstream = new MemoryStream(retval))
            {
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    writer.Write(this.object_count);
                    writer.Write((byte)0);
                }
            }

            return retval;
        }

        public override string ToString()
        {
            return string.Format("object_count: {0}\nreserved: {1}\n", this.object_count, this.reserved);
        }
    }

    /// <summary>
    /// A 2-byte response header followed by a single record.
    /// </summary>
    public class AltcpResponse
    {
        public AltcpResponseHeader  header;
        public AltcpRsRecord        response_rec;

        public AltcpResponse()
        {
            this.header = new AltcpResponseHeader();
            this.response_rec = new AltcpRsRecord();
        }

        /// <summary>
        /// The record starts right after the 2 header bytes. Only one record is read, whatever
        /// object_count says.
        /// </summary>
        public AltcpResponse(byte[] bytes, int offset=0)
        {
            this.header = new AltcpResponseHeader(bytes, offset);
            offset += AltcpResponseHeader.bytes_size;
            this.response_rec = new AltcpRsRecord(bytes, offset);
        }

        public byte[] ToBytes()
        {
            byte[] rsRecord = this.response_rec.ToBytes();
            byte[] retval = new byte[AltcpResponseHeader.bytes_size + rsRecord.Length];
            using (MemoryStream memstream = new MemoryStream(retval))
            {
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    // Writes an object count of 1 and reserved 0 instead of the stored header,
                    // matching the single response_rec held.
                    writer.Write((byte)1);
                    writer.Write((byte)0);
                    writer.Write(rsRecord);
                }
            }

            return retval;
        }
    }

    /// <summary>
    /// Representation of the ALTCP protocol
    /// </summary>
    public class AltcpMessage
    {
        /// <summary>
        /// A message parsed from bytes fills exactly one of response, request or unknown_payload,
        /// and the others stay null. The default constructor fills response and request and leaves
        /// unknown_payload null.
        /// </summary>
        public AltcpHeader      header;
        public AltcpResponse    response;
        public AltcpRequest     request;
        public byte[]           unknown_payload;

        public AltcpMessage()
        {
            this.header     = new AltcpHeader();
            this.response   = new AltcpResponse();
            this.request    = new AltcpRequest();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AltcpMessage(byte[] bytes)
        {
            // The header decides the body: with the arclink flag set, the response flag picks
            // response or request, both starting at byte 10.
            this.header = new AltcpHeader(bytes);

            if (this.header.IsArclink())
            {
                if (this.header.IsResponse())
                {
                    this.response = new AltcpResponse(bytes, AltcpHeader.bytes_size);
                }
                else // is a request
                {
                    this.request = new AltcpRequest(bytes, AltcpHeader.bytes_size);
                }
            }
            else // The else shouldn't exist, but this part of the API isn't know. It just gets thrown in as a byte array
            {
                // data_length counts the bytes after the 10-byte header. A value longer than the
                // bytes actually received is rejected before the copy.
                int payloadLength = this.header.data_length;
                if (payloadLength > bytes.Length - AltcpHeader.bytes_size)
                {
                    throw new InvalidDataException("data_length does not match the size of the received message.");
                }
                // For example, data_length 6 in a 20-byte buffer copies bytes 10–15, while
                // data_length 12 exceeds the 10 bytes available and throws.
                this.unknown_payload = new byte[payloadLength];
                Array.Copy(bytes, AltcpHeader.bytes_size, this.unknown_payload, 0, payloadLength);
            }
        }

        /// <summary>
        /// Convert the object to it's equivalent byte rep that is sent across the network.
        /// </summary>
        public byte[] ToBytes()
        {
            // For a message parsed from bytes, the header's response flag must still match the
            // part that was filled, because the other part is null and would fail here.
            // data_length is written as stored and is not recomputed from the body.
            byte[] header = this.header.ToBytes();
            // A raw (non-arclink) payload is written as it was read. Otherwise the body is picked
            // by the response flag, and the request branch is used for every non-response.
            byte[] body = this.unknown_payload ?? (this.header.IsResponse()
                ? this.response.ToBytes()
                : this.request.ToBytes());

            // The output is exactly the 10 header bytes plus the body, with nothing between or
            // after them.
            byte[] retval = new byte[header.Length + body.Length];
            using (MemoryStream memstream = new MemoryStream(retval))
            {
                using (BinaryWriter writer = new BinaryWriter(memstream))
                {
                    writer.Write(header);
                    writer.Write(body);
                }
            }

            return retval;
        }
    }
}

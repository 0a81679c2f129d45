using System;
using System.IO;

namespace GARSAREX
{
    /// <summary>
    /// Event log entry.
    /// </summary>
    public class EventLogEntry
    {
        /// <summary>
        /// Length in bytes of event log item.
        /// </summary>
        public const int SizeInBytes = 10;
        /// <summary>
        /// Gets the event data.
        /// </summary>
        public byte[] Data { get; private set; }
        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        public System.UInt32 TimeStamp { get; private set; }
        /// <summary>
        /// Gets the event code.
        /// </summary>
        public int Code { get; private set; }
        /// <summary>
        /// Gets the address of the object where the log entry originated.
        /// </summary>
        public int objAddr { get; private set; }

        /// <summary>
        /// Initializes a new instance from a byte array of event log records.
        /// </summary>
        /// <param name="eventData">byte array of one ore more event log records.</param>
        /// <param name="startIndex">index of desired record in the byte array.</param>
        public EventLogEntry(Byte[] eventData, int startIndex)
        {
            this.Code = Functions.conv_endian(BitConverter.ToUInt16(eventData, startIndex));
            this.TimeStamp = Functions.conv_endian(BitConverter.ToUInt32(eventData, startIndex + 2));
            this.Data = new byte[4];
            // Record layout is a 2-byte code, a 4-byte timestamp and 4 data bytes, so SizeInBytes
            // is 10. objAddr is left at 0 by this constructor.
            Array.Copy(eventData, startIndex + 6, this.Data, 0, 4);
        }

        /// <summary>
        /// Initializes a new instance from a BinaryReader
        /// </summary>
        public EventLogEntry(BinaryReader reader)
        {
            // Stream records carry a leading address byte, 11 bytes in all. Code and timestamp
            // here are read with BinaryReader's little-endian order and not passed through
            // conv_endian.
            this.objAddr = reader.ReadByte();
            this.Code = reader.ReadUInt16();
            this.TimeStamp = reader.ReadUInt32();
            this.Data = reader.ReadBytes(4);
        }
    }

    /// <summary>
    /// Event fatal log entry.
    /// </summary>
    public class FatalLogEntry
    {
        /// <summary>
        /// Length in bytes of fatal log item.
        /// </summary>
        public const int SizeInBytes = 512;
        /// <summary>
        /// Gets the fatal data.
        /// </summary>
        public byte[] Data { get; private set; }
        /// <summary>
        /// Gets the fatal code contained in the first two bytes of the fatal data.
        /// </summary>
        public int Code { get; private set; }
        /// <summary>
        /// Gets the time stamp contained in the roll-count from the last four bytes
        /// of the fatal data.
        /// </summary>
        public System.UInt32 TimeStamp { get; private set; }
        /// <summary>
        /// Gets the address of the object where the log entry originated.
        /// </summary>
        public int objAddr { get; private set; }

        /// <summary>
        /// Initializes a new instance from a byte array of fatal log records.
        /// </summary>
        /// <param name="fatalData">byte array of one ore more event log records.</param>
        /// <param name="startIndex">index of desired record in the byte array.</param>
        public FatalLogEntry(Byte[] fatalData, int startIndex)
        {
            this.Code = Functions.conv_endian(BitConverter.ToUInt16(fatalData, startIndex + 2));
            this.Data = new byte[FatalLogEntry.SizeInBytes];
            // startIndex must leave 512 bytes in fatalData, otherwise Array.Copy throws. The code
            // is taken from bytes 2–3, and the timestamp from the last four bytes at offset 508.
            Array.Copy(fatalData, startIndex, this.Data, 0, FatalLogEntry.SizeInBytes);
            this.TimeStamp = Functions.conv_endian(BitConverter.ToUInt32(this.Data, 508));
        }

        /// <summary>
        /// Initializes a new instance from a BinaryReader.
        /// </summary>
        public FatalLogEntry(BinaryReader reader)
        {
            this.objAddr = reader.ReadByte();
            // If fewer than 512 bytes remain, ReadBytes returns a shorter array and the timestamp
            // read at 508 throws.
            this.Data = reader.ReadBytes(FatalLogEntry.SizeInBytes);
            this.Code = Functions.conv_endian(BitConverter.ToUInt16(this.Data, 2));
            this.TimeStamp = Functions.conv_endian(BitConverter.ToUInt32(this.Data, 508));
        }
    }
}

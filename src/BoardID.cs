/*
 * Reads a board identification block from device memory through a GARSAREX_Connection into public
 * fields. Read walks the block with one running address, so each field's position depends on the
 * sizes of all the fields before it. The three 64-byte ASCII text fields are cut at their first
 * NUL, and the MAC is copied into the array the constructor allocates. A trailing run of 4-byte
 * values fills calibParamList in one of two layouts, chosen by the first value read after the MAC.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GARSAREX
{
    public class BoardID
    {
        public ushort vendorID;
        public string vendorName;
        public ushort serialCRC;
        public string serialNum;
        public string hardwareRev;
        /// <summary>
        /// Default start address used by the two-argument Read overload; the other overload reads
        /// the same layout from any address it is given.
        /// </summary>
        public const UInt32 boardIDLocation = 0x402;
        public byte[] macAddress;
        /// <summary>
        /// Holds zero or more calibration records. Read clears it first, so after each call it
        /// reflects only the latest read, which may be partial if reading stopped at an unexpected
        /// value.
        /// </summary>
        public List<CalibrationParameters> calibParamList;

        /// <summary>
        /// One calibration record, filled by Read from consecutive 4-byte values in the declared
        /// field order. The single-record layout has no stored frequency value.
        /// </summary>
        public struct CalibrationParameters
        {
            public uint trim_VF_adjust;
            public uint trim_VF_high;
            public uint trim_VF_low;
            public uint trim_IF_adjust;
            public uint trim_IF_high;
            public uint trim_IF_low;
            public uint trim_PF_adjust;
            public uint slopeCapacitance;
            public uint zeroOffsetV;
            public uint frequency;
        };

        public BoardID()
        {
            // Read copies into this array rather than replacing it, so the array must exist with
            // room for 6 bytes before the first Read.
            macAddress = new byte[6];
            calibParamList = new List<CalibrationParameters>();
        }

        public void Read(GARSAREX_Connection cnx, Int32 obj)
        {
            Read(cnx, obj, boardIDLocation);
        }

        public void Read(GARSAREX_Connection cnx, Int32 obj, UInt32 address)
        {
            // Every read below advances this pointer by the field size. Measured from the start,
            // vendorID is at +0, vendorName at +2, serialCRC at +66, serialNum at +68, hardwareRev
            // at +132, the MAC at +196 and the first calibration value at +202.
            UInt32 locationPointer = address;
            // A second Read refreshes the records instead of adding them again.
            calibParamList.Clear();

            vendorID = cnx.ReadMemoryWord(obj, locationPointer);
            locationPointer += 2;
            vendorName = System.Text.Encoding.ASCII.GetString(cnx.ReadMemory(obj, locationPointer, 64));
            locationPointer += 64;
            // ASCII decoding keeps the NUL padding, so the text is cut at the first NUL; a name
            // with no NUL keeps all 64 characters. The same trimming is applied to serialNum and
            // hardwareRev.
            Int32 nullIndex = vendorName.IndexOf('\0');
            if (nullIndex >= 0)
            {
                vendorName = vendorName.Substring(0, nullIndex);
            }

            serialCRC = cnx.ReadMemoryWord(obj, locationPointer);
            locationPointer += 2;
            serialNum = System.Text.Encoding.ASCII.GetString(cnx.ReadMemory(obj, locationPointer, 64));
            locationPointer += 64;
            nullIndex = serialNum.IndexOf('\0');
            if (nullIndex >= 0)
            {
                serialNum = serialNum.Substring(0, nullIndex);
            }

            hardwareRev = System.Text.Encoding.ASCII.GetString(cnx.ReadMemory(obj, locationPointer, 64));
            locationPointer += 64;
            nullIndex = hardwareRev.IndexOf('\0');
            if (nullIndex >= 0)
            {
                hardwareRev = hardwareRev.Substring(0, nullIndex);
            }

            Array.Copy(cnx.ReadMemory(obj, locationPointer, 6), macAddress, 6);
            locationPointer += 6;

            // read calibration Parameters
            UInt32 lastCCB = cnx.ReadMemoryLong(obj, locationPointer);
            locationPointer += 4;

            // check for multiple preset calibration parameters
            if (lastCCB == 1001)
            {
                // Each record here is a 4-byte value that must equal 9, then ten 4-byte values in
                // struct order, then the next 4-byte value. The loop continues only while that
                // last value equals 1001, so each record takes 48 bytes after the first 1001.
                while (lastCCB == 1001)
                {
                    UInt32 frequency = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    // This value is only checked, never stored; cp.frequency comes from the last
                    // of the ten values. Any value other than 9 ends Read at once and keeps the
                    // records already added.
                    if (frequency != 9)
                    {
                        return;
                    }

                    CalibrationParameters cp = new CalibrationParameters();
                    cp.trim_VF_adjust = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_VF_high = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_VF_low = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_IF_adjust = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_IF_high = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_IF_low = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_PF_adjust = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.slopeCapacitance = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.zeroOffsetV = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.frequency = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;

                    calibParamList.Add(cp);

                    // read next CCB
                    lastCCB = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                }
            }
            else
            {
                // In this layout the value already read becomes the first trim value, and eight
                // more follow, 36 bytes in all. An all-ones value leaves calibParamList empty.
                if (lastCCB != UInt32.MaxValue) // check to see if there is any calibration data
                {
                    CalibrationParameters cp = new CalibrationParameters();
                    cp.trim_VF_adjust = lastCCB;
                    cp.trim_VF_high = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_VF_low = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_IF_adjust = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_IF_high = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_IF_low = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.trim_PF_adjust = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.slopeCapacitance = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    cp.zeroOffsetV = cnx.ReadMemoryLong(obj, locationPointer);
                    locationPointer += 4;
                    // This layout carries no frequency value, so the record is given the fixed
                    // 120000.
                    cp.frequency = 120000;

                    calibParamList.Add(cp);
                }
            }
        }
    }
}

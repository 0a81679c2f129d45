/*
 * Parses the extended weld-mode record, an 85-byte layout. It adds a 4-byte category mask after
 * the mode descriptor, has no file ID, and appends a fourth 17-byte ASCII field for the wire-type
 * text. Strings are cut at their first NUL in the same way as in WeldProcedureData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GARSAREX.ArcLink;

namespace GARSAREX
{
	public class WeldProcedureDataExtended : WeldProcedureDataCommon
	{
		public string			wireTypeDescr;
		public ulong			categoryMask;
		public List<ushort>		categoryID;

		/// <summary>
		/// Starts with empty values rather than nulls; the conversion from WeldProcedureData then
		/// overwrites all three of these fields.
		/// </summary>
		public WeldProcedureDataExtended()
		{
			bytePtr			= 0;
			categoryMask	= 0;
			categoryID		= new List<ushort>();
			wireTypeDescr	= "";			
		}

		public WeldProcedureDataExtended(ushort modeNumber, byte[] inBytes)
		{
			this.modeNumber		=	modeNumber;

			bytePtr	=	0;
			modeDescriptor	=	(ModeDescriptor) Functions.conv_endian(BitConverter.ToUInt32(inBytes, bytePtr));
			bytePtr			+=	4;
			// Only 32 bits are read, so here the ulong field never holds more than a uint.
			// categoryID is built from that same value by conv_bitmask.
			categoryMask	=	Functions.conv_endian(BitConverter.ToUInt32(inBytes, bytePtr));
			bytePtr			+=	4;
			categoryID		=	Functions.conv_bitmask((uint) categoryMask);

			processType	=	Functions.conv_endian(BitConverter.ToUInt16(inBytes, bytePtr));
			bytePtr			+=	2;
			workpointLowLim	=	(short) Functions.conv_endian(BitConverter.ToUInt16(inBytes, bytePtr));
			bytePtr			+=	2;
			workpointHighLim	=	(short) Functions.conv_endian(BitConverter.ToUInt16(inBytes, bytePtr));
			bytePtr			+=	2;
			wireType		=	(WireType) inBytes[bytePtr++];
			wireSize		=	(WireSize) inBytes[bytePtr++];
			gasType			=	(GasType) inBytes[bytePtr++];

			// read out the ASCII strings ...
			processName		=	System.Text.Encoding.ASCII.GetString(inBytes, bytePtr, 17);
			bytePtr			+=	17;

			int	index	=	processName.IndexOf('\0');
			if( index >= 0 )
				processName	=	processName.Substring(0, index);

			processDescr	=	System.Text.Encoding.ASCII.GetString(inBytes, bytePtr, 17);
			bytePtr			+=	17;
			index			=	processDescr.IndexOf('\0');
			if( index >= 0 )
				processDescr	=	processDescr.Substring(0, index);

			gasDescr		=	System.Text.Encoding.ASCII.GetString(inBytes, bytePtr, 17);
			bytePtr			+=	17;
			index			=	gasDescr.IndexOf('\0');
			if( index >= 0 )
				gasDescr		=	gasDescr.Substring(0, index);

			wireTypeDescr		=	System.Text.Encoding.ASCII.GetString(inBytes, bytePtr, 17);
			bytePtr			+=	17;
			index			=	wireTypeDescr.IndexOf('\0');
			if( index >= 0 )
				wireTypeDescr		=	wireTypeDescr.Substring(0, index);
		}
	}
}

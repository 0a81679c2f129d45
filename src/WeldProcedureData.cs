/*
 * Holds a weld-mode description read from a fixed 66-byte record and converts it to and from the
 * extended form. The byte constructor reads, in order, a 4-byte mode descriptor, the process type,
 * the signed low and high workpoint limits, the file ID, and single bytes for wire type, wire size
 * and gas type. It then reads three 17-byte ASCII fields, each cut at its first NUL. The explicit
 * conversions copy the common fields. fileID has no counterpart in the extended form and becomes
 * 0xffff, while the extended form's category fields start empty and its wire-type text comes from
 * Localizer.
 */
using System;
using GARSAREX.ArcLink;

namespace GARSAREX
{
	public class WeldProcedureData : WeldProcedureDataCommon
	{
		/// <summary>
		/// Exists only in this layout; the value 0xffff marks an object converted from the extended
		/// form.
		/// </summary>
		public ushort			fileID;

		public WeldProcedureData()
		{
			bytePtr	=	0;
		}

		public WeldProcedureData(ushort modeNumber, byte[] inBytes)
		{
			this.modeNumber		=	modeNumber;

			bytePtr	=	0;
			modeDescriptor	=	(ModeDescriptor) Functions.conv_endian(BitConverter.ToUInt32(inBytes, bytePtr));
			bytePtr			+=	4;
			processType	=	Functions.conv_endian(BitConverter.ToUInt16(inBytes, bytePtr));
			bytePtr			+=	2;
			// Reinterpreted as signed, so 0xFFF6 reads as -10; the high limit is read the same
			// way.
			workpointLowLim	=	(short) Functions.conv_endian(BitConverter.ToUInt16(inBytes, bytePtr));
			bytePtr			+=	2;
			workpointHighLim	=	(short) Functions.conv_endian(BitConverter.ToUInt16(inBytes, bytePtr));
			bytePtr			+=	2;
			fileID			=	Functions.conv_endian(BitConverter.ToUInt16(inBytes, bytePtr));
			bytePtr			+=	2;
			wireType		=	(WireType) inBytes[bytePtr++];
			wireSize		=	(WireSize) inBytes[bytePtr++];
			gasType			=	(GasType) inBytes[bytePtr++];

			// read out the ASCII strings ...
			processName		=	System.Text.Encoding.ASCII.GetString(inBytes, bytePtr, 17);
			bytePtr			+=	17;

			// A field with no NUL keeps all 17 characters; otherwise the text ends just before the
			// first NUL, which drops any padding after it.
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
		}

		public static explicit operator WeldProcedureData(WeldProcedureDataExtended wpde)
		{
			WeldProcedureData	wpd	=	new WeldProcedureData();
			
			wpd.modeDescriptor	=	wpde.modeDescriptor;
			wpd.modeNumber		=	wpde.modeNumber;
			wpd.processDescr	=	wpde.processDescr;
			wpd.processName		=	wpde.processName;
			wpd.processType		=	wpde.processType;
			wpd.wireSize		=	wpde.wireSize;
			wpd.wireType		=	wpde.wireType;
			wpd.workpointHighLim	=	wpde.workpointHighLim;
			wpd.workpointLowLim	=	wpde.workpointLowLim;
			wpd.gasDescr		=	wpde.gasDescr;
			wpd.gasType			=	wpde.gasType;
			wpd.fileID			=	0xffff;

			return wpd;
		}

		public static explicit operator WeldProcedureDataExtended(WeldProcedureData wpd)
		{
			WeldProcedureDataExtended	wpde	=	new WeldProcedureDataExtended();
			
			wpde.modeDescriptor	=	wpd.modeDescriptor;
			wpde.modeNumber		=	wpd.modeNumber;
			wpde.processDescr	=	wpd.processDescr;
			wpde.processName	=	wpd.processName;
			wpde.processType	=	wpd.processType;
			wpde.wireSize		=	wpd.wireSize;
			wpde.wireType		=	wpd.wireType;
			wpde.workpointHighLim	=	wpd.workpointHighLim;
			wpde.workpointLowLim	=	wpd.workpointLowLim;
			wpde.gasDescr		=	wpd.gasDescr;
			wpde.gasType		=	wpd.gasType;

			// for derived data
			wpde.categoryMask	=	0;
			// A fresh empty list, so the converted object never carries a null category list.
			wpde.categoryID		=	new System.Collections.Generic.List<ushort>();
			wpde.wireTypeDescr	=	Localizer.GetLocalizedEnumString(wpd.wireType);

			return wpde;
		}
	}
}

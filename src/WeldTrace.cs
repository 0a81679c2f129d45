/*
 * Reads and writes the weld-trace settings of one object through a GARSAREX_Connection, and reads
 * the recorded trace out of device memory. Extra-channel selection, state-change mode, breakpoint
 * state and single-shot count map onto TraceConfig attributes. The extra channels are read or
 * written only when TraceTimeBase is nonzero. ReadWeldTrace reads the channel selection, the start
 * address and the byte size, pulls the whole block with one ReadMemory call, and decodes each
 * 16-byte WeldTraceRecord into one column of a 7-row array. WeldTraceExtraChannels.Channels maps
 * each extra-channel code to its name, short name and scaling kind.
 */
using System;
using System.Collections.Generic;
using GARSAREX.ArcLink;
using static GARSAREX.ArcLink.Attributes;

namespace GARSAREX
{
	/// <summary>
	/// The purpose  of this class is to provide the necessary structures  to
	/// extract the weld trace information.
	/// </summary>
	public class WeldTrace
	{
		/// <summary>
		/// Every accessor issues its own attribute read or write on this connection; nothing read
		/// here is cached.
		/// </summary>
		private GARSAREX_Connection cnx;
		private int obj;

		public WeldTrace(GARSAREX_Connection cnx, int obj)
		{
			this.cnx = cnx;
			this.obj = obj;
		}
		#region Property accessors

		/// <summary>
		/// The initial indices for Extra Channel 1 and Extra Channel 2 in
		/// the trace. The exact indices are 0 and 1 respectively but the
		/// upper range of values is determined by the firmware version
		/// and its implementation.
		/// </summary>
		public void GetExtraChannels(ref int extraChan1, ref int extraChan2)
		{
			// A zero time base leaves the defaults 0 and 1 and skips reading TraceConfig7.
			ushort	timebase = cnx.ReadShortAttribute(obj, WeldController.TraceTimeBase);
			extraChan1 = 0;
			extraChan2 = 1;
			if (0 < timebase)
			{
				ushort tmp = cnx.ReadShortAttribute(obj, WeldController.TraceConfig7);
				// The high byte selects channel 1 and the low byte channel 2, so 0x0305 gives 3
				// and 5. A code past the table is clamped to the last entry, so 64 becomes 28 with
				// the 29 listed channels.
				extraChan1 = (tmp >> 8) & 0xff;
				extraChan2 = (tmp     ) & 0xff;
				if (WeldTraceExtraChannels.Channels.Count <= extraChan1)
					extraChan1 = WeldTraceExtraChannels.Channels.Count - 1;
				if (WeldTraceExtraChannels.Channels.Count <= extraChan2)
					extraChan2 = WeldTraceExtraChannels.Channels.Count - 1;
			}
		}
		public void SetExtraChannels(int extraChan1, int extraChan2)
		{
			// Writes nothing when the time base is zero, which matches GetExtraChannels ignoring
			// TraceConfig7 in that case.
			if (0 == cnx.ReadShortAttribute(obj, WeldController.TraceTimeBase))
				return;

			// Packs the values the way GetExtraChannels unpacks them, so 3 and 5 give 0x0305.
			ushort tmp = (ushort)(extraChan1 << 8 | extraChan2);
			cnx.WriteShortAttribute(obj, WeldController.TraceConfig7, tmp);
		}

		public bool StateChangeOnly
		{
			get 
			{
				// The encoding is inverted: 0 in TraceConfig1 means state-change-only. The setter
				// writes 0 for true and 1 for false.
				return cnx.ReadShortAttribute(obj, WeldController.TraceConfig1) == 0;
			}
			set 
			{
				ushort tmp =(ushort) (value ? 0 : 1);
				cnx.WriteShortAttribute(obj, WeldController.TraceConfig1, tmp);
			}
		}

		public int BreakpointState
		{
			get
			{
				return cnx.ReadShortAttribute(obj, WeldController.TraceConfig5);
			}
			set
			{
				// The ushort cast wraps negative values, so -1 is written as 65535 and reads back
				// as 65535.
				ushort	tmp = (ushort) value;
				cnx.WriteShortAttribute(obj, WeldController.TraceConfig5, tmp);
			}
		}

		public int SingleShotCount
		{
			get
			{
				return cnx.ReadShortAttribute(obj, WeldController.TraceConfig6);
			}
			set
			{
				// The ushort cast wraps negative values here too.
				ushort	tmp = (ushort) value;
				cnx.WriteShortAttribute(obj, WeldController.TraceConfig6, tmp);
			}
		}
		#endregion

		public double[,] ReadWeldTrace()
		{
			return ReadWeldTrace(null);
		}

		/// <summary>
		/// Returns null when the trace holds no whole record. When traceChannels is given, seven
		/// descriptors are appended to it, one per row. The last two of them may then be renamed
		/// from a header record found in the trace.
		/// </summary>
		public double[,] ReadWeldTrace(List<WeldDaqChannel> traceChannels)
		{
			double[,] traceData = null;

			int chan1 = 0;
			int chan2 = 1;
			GetExtraChannels(ref chan1, ref chan2);

			// get the start and size of the trace data ...
			uint start = cnx.ReadLongAttribute(obj, WeldController.TraceStartAddr);
			// The size counts whole records, so a TraceSize of 1600 bytes gives 100 records; a
			// remainder under 16 bytes is never read.
			int size = (int)(cnx.ReadLongAttribute(obj, WeldController.TraceSize) / WeldTraceRecord.byteCount);
			
			// check for the no trace data condition ...
			if ( size == 0 )
				return null;
							
			// calculate the number of bytes to read out ...
			uint byteCount = (uint) (size * WeldTraceRecord.byteCount);

			// set up the weld trace configuration parameters ..
			if (null != traceChannels)
			{
				// These are appended after any entries the caller already had. The header scan
				// below renames the last two list entries, so it relies on these seven being added
				// last.
				WeldDaqChannel daq = new WeldDaqChannel();
				daq.name = "Time (ms)";
				daq.frequency = 10000;
				traceChannels.Add(daq);

				daq = new WeldDaqChannel();
				daq.name = "Volts";
				daq.frequency = 10000;
				traceChannels.Add(daq);

				daq = new WeldDaqChannel();
				daq.name = "Amps";
				daq.frequency = 10000;
				traceChannels.Add(daq);

				daq = new WeldDaqChannel();
				daq.name = "GSF";
				daq.frequency = 10000;
				traceChannels.Add(daq);

				daq = new WeldDaqChannel();
				daq.name = "State";
				daq.frequency = 10000;
				traceChannels.Add(daq);

				daq = new WeldDaqChannel();
				daq.name = "Custom 1";
				daq.frequency = 10000;
				daq.channelId = (uint)chan1;
				traceChannels.Add(daq);

				daq = new WeldDaqChannel();
				daq.name = "Custom 2";
				daq.frequency = 10000;
				daq.channelId = (uint)chan2;
				traceChannels.Add(daq);
			}

			// we have the necessary limits therefore we calculate
			// the size of the read size
			traceData = new double[7, size];

			// read out the trace data ...
			byte[] outBytes = cnx.ReadMemory(obj, start, byteCount);
			
			// position the output arrays pointer to the beginning of the 
			// copy area and extract the data ...
			for (int i = 0; i < size; i++)
			{
				// Record i starts at byte i*16. The rows follow the record's field order, which is
				// also the order of the appended descriptors.
				WeldTraceRecord wtr = new WeldTraceRecord(outBytes, i * WeldTraceRecord.byteCount);

				traceData[0, i] = wtr.time;
				traceData[1, i] = wtr.volts;
				traceData[2, i] = wtr.amps;
				traceData[3, i] = wtr.gsf;
				traceData[4, i] = wtr.state;
				traceData[5, i] = wtr.spare1;
				traceData[6, i] = wtr.spare2;
			}

			// check if there might be missing extra channel headers ...
			// there will be if the typically 10 header records are not there.
			// (extra spare channels are stored as long as there is room.)
			// count from 0 because of the counting flaw in Native Abstract DAQ
			if (size > 10 && null != traceChannels)
			{// check for missing headers ...
				// Only the first 10 records are searched, and only the first header record found
				// is used.
				for (int i = 0; i < 10; i++)
				{
					if (700 == (int)traceData[4, i])	// check for a header record
					{
						// The spare values of a header record are channel codes. A code outside
						// the table leaves the name as Custom 1 or Custom 2.
						if ((int)traceData[5, i] < WeldTraceExtraChannels.Channels.Count)
						{
							traceChannels[traceChannels.Count - 2].name = WeldTraceExtraChannels.Channels[(int)traceData[5, i]].Name;
						}
						if ((int)traceData[6, i] < WeldTraceExtraChannels.Channels.Count)
						{
							traceChannels[traceChannels.Count - 1].name = WeldTraceExtraChannels.Channels[(int)traceData[6, i]].Name;
						}
						
						break;
					}
				}
			}
			return traceData;
		}

		// internal trace structures ...
		public class WeldTraceRecord
		{
			/// <summary>
			/// Used both to turn TraceSize into a record count and to step through the memory
			/// block. It therefore has to match the field layout below, which reads exactly 16
			/// bytes.
			/// </summary>
			public static int byteCount = 16;
			
			public double		time;
			public double		volts;
			public double		amps;
			public double		gsf;
			public ushort		state;
			public ushort		spare1;
			public ushort		spare2;

			public WeldTraceRecord(byte[] inBytes, int offset)
			{
				int ptr		=	offset;
				
				// match the structure of snap_data ...
				time	=	Functions.conv_endian(BitConverter.ToUInt32(inBytes, ptr)) / 10.0;
				ptr		=	ptr + 4;
				// Signed scaling, so a raw 1024 gives 10.0 volts and 0xFC00 (-1024) gives -10.0.
				volts	=	((double) ((short) Functions.conv_endian(BitConverter.ToUInt16(inBytes, ptr)))) / 102.40;
				ptr		=	ptr + 2;
				// A raw 2048 gives 100.0 amps.
				amps	=	((double) ((short) Functions.conv_endian(BitConverter.ToUInt16(inBytes, ptr)))) / 20.48;
				ptr		=	ptr + 2;
				// Dividing by 32768 keeps the result from -1.0 up to just under 1.0, so a raw
				// 16384 gives 0.5.
				gsf		=	((short) Functions.conv_endian(BitConverter.ToUInt16(inBytes, ptr))) / 32768.0;
				ptr		=	ptr + 2;
				state	=	Functions.conv_endian(BitConverter.ToUInt16(inBytes, ptr));
				ptr		=	ptr + 2;
				spare1	=	Functions.conv_endian(BitConverter.ToUInt16(inBytes, ptr));
				ptr		=	ptr + 2;
				spare2	=	Functions.conv_endian(BitConverter.ToUInt16(inBytes, ptr));
				ptr		=	ptr + 2;
			}
		}

		public class WeldTraceExtraChannels
		{
			public WeldTraceExtraChannels()
			{
			}

			/// <summary>
			/// Within WeldTrace, a scaling kind is only stored with each channel and returned by
			/// ExtraChannel; no code in this class applies it to trace values.
			/// </summary>
			public enum ScaleType
			{
				None = 0,
				Signed,
				Volts,
				Amps,
				Power,
				Gsf,
				DspWP,
				DspVP
			}

			public struct ExtraChannel
			{
				private readonly string name;
				private readonly string shortName;
				private readonly ScaleType scaleType;

				public ExtraChannel(string name, string shortName, ScaleType scaleType)
				{
					this.name = name;
					this.shortName = shortName;
					this.scaleType = scaleType;
				}

				public string Name
				{
					get { return name; }
				}

				public string ShortName
				{
					get { return shortName; }
				}

				public ScaleType ScaleType
				{
					get { return scaleType; }
				}
			}

			/// <summary>
			/// An entry's index in this list is the channel code read from TraceConfig7 and from
			/// header records, so the entries must keep this order. The 29 entries give codes 0 to
			/// 28.
			/// </summary>
			public static readonly List<ExtraChannel> Channels = new List<ExtraChannel>(new ExtraChannel[] {
				new ExtraChannel("Outer Loop Target Voltage", "V_Desired",  ScaleType.Volts),
				new ExtraChannel("Outer Loop Actual Voltage", "V_Actual",   ScaleType.Volts),
				new ExtraChannel("Outer Loop Error Term",     "OLC_Error",  ScaleType.Volts),
				new ExtraChannel("Outer Loop Actual Signed Voltage", "±V_Actual", ScaleType.DspVP),
				new ExtraChannel("Miscellaneous Outputs",     "MiscOut",    ScaleType.None),
				new ExtraChannel("Short counter",             "Shorts",     ScaleType.Signed),
				new ExtraChannel("Watts",                     "Watts",      ScaleType.Power),
				new ExtraChannel("RMS Voltage",               "V_RMS",      ScaleType.Volts),
				new ExtraChannel("RMS Current",               "I_RMS",      ScaleType.Amps),
				new ExtraChannel("Average (Meter) Voltage",   "V_Avg",      ScaleType.Volts),
				new ExtraChannel("Average (Meter) Current",   "I_Avg",      ScaleType.Amps),
				new ExtraChannel("Workpoint",                 "Workpoint",  ScaleType.DspWP),
				new ExtraChannel("Trim",                      "Trim",       ScaleType.Gsf),
				new ExtraChannel("Wave Control 1",            "Wave1",      ScaleType.Gsf),
				new ExtraChannel("Wave Control 2",            "Wave2",      ScaleType.Gsf),
				new ExtraChannel("Wave Control 3",            "Wave3",      ScaleType.Gsf),
				new ExtraChannel("Wave Control 4",            "Wave4",      ScaleType.Gsf),
				new ExtraChannel("Avg. Positive Current",     "+I_Avg",     ScaleType.Amps),
				new ExtraChannel("Avg. Negative Current",     "-I_Avg",     ScaleType.Amps),
				new ExtraChannel("Avg. Positive Voltage",     "+V_Avg",     ScaleType.Volts),
				new ExtraChannel("Avg. Negative Voltage",     "-V_Avg",     ScaleType.Volts),
				new ExtraChannel("Arc Status",                "ArcStatus",  ScaleType.Signed),
				new ExtraChannel("Event Counter",             "EvtCtr",     ScaleType.Signed),
				new ExtraChannel("Active Outer Loop",         "ActiveOLC",  ScaleType.Signed),
				new ExtraChannel("DSP Command",               "DSP_Cmd",    ScaleType.None),
				new ExtraChannel("Weld Sequencer State",      "WS_State",   ScaleType.Signed),
				new ExtraChannel("Timer1",                    "T1(100µs)",  ScaleType.Signed),
				new ExtraChannel("Timer2",                    "T2(100µs)",  ScaleType.Signed),
				new ExtraChannel("Timer3",                    "T3(1µs)",    ScaleType.Signed)
			});
		} // WeldTraceExtraChannels
	} // WeldTrace
}

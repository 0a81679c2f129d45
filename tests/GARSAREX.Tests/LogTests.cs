/*
 * Tests reading and clearing module logs and decoding identity data, traces and file headers. The
 * first three tests and the trace test place prepared bytes in a StandIn machine's memory or event
 * log and check what the connection-side readers decode from them. The last test works only on
 * disk, writing weld set and file headers to a temporary folder and reading them back. Longs, Text
 * and the BE16/BE32 helpers from PowerSourceServer build the big-endian byte layouts the readers
 * expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GARSAREX.FileOps;
using PowerSource;
using Xunit;
using static PowerSource.PowerSourceServer;

namespace GARSAREX.Tests
{
    /// <summary>
    /// Holds no per-test state, so it needs no Dispose.
    /// </summary>
    public class LogTests
    {
        /// <summary>Big-endian bytes of the given 32-bit words.</summary>
        private static byte[] Longs(params uint[] v) => v.SelectMany(BE32).ToArray();

        /// <summary>
        /// Writes the ASCII text into a zero-filled field of fixed width; text longer than width
        /// makes CopyTo throw.
        /// </summary>
        private static byte[] Text(string s, int width)
        {
            byte[] b = new byte[width];
            Encoding.ASCII.GetBytes(s).CopyTo(b, 0);
            return b;
        }

        /// <summary>
        /// Builds a trace attribute with class 4 and a generated name, used to place settings on
        /// the weld controller.
        /// </summary>
        private static MachineAttribute Attr(int id, int type, double value) =>
            new MachineAttribute { Id = id, Name = "Trace" + id, Type = type, Class = 4, Value = value };

        [Fact]
        public void ReadsDecodesAndClearsTheEventLog()
        {
            Machine machine = StandIn.DefaultMachine();
            // The timestamp is 32 days plus 3661 seconds, which is 1 hour, 1 minute and 1 second.
            machine.Find(1).EventLog.Add(new EventRecord { Code = 0x37, TimeStamp = 32 * 86400 + 3661, Data = "08000400" });
            machine.Find(1).EventLog.Add(new EventRecord { Code = 0x11, TimeStamp = 3661, Data = "01020304" });
            using (StandIn standIn = new StandIn(machine))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                List<EventLogEntry> log = cnx.ReadEventLog(1);
                Assert.Equal(new[] { 0x37, 0x11 }, log.Select(e => e.Code));
                Assert.Equal("Amperage: 100, Voltage: 10", Functions.ParseEventData(log[0].Code, log[0].Data));
                Assert.Equal("Class: 1, Index: 2, Error: 3, ID: 4", Functions.ParseEventData(log[1].Code, log[1].Data));
                // Time stamps count seconds from 1 January 2001: day 32 is 2 February.
                Assert.Equal(new DateTime(2001, 2, 2, 1, 1, 1), Functions.GetEventDateStamp(log[0].TimeStamp));
                Assert.Equal(new DateTime(2001, 1, 1, 1, 1, 1), Functions.GetEventDateStamp(log[1].TimeStamp));
                // 3661 seconds breaks down into 1 hour, 1 minute and 1 second.
                Assert.Equal("1 Hours, 1 Minutes, 1 Seconds", Functions.GetLengthOfTime(log[1].TimeStamp));
                DateTime cleared = new DateTime(2024, 5, 17, 13, 45, 45);
                // Converting to the log clear format and back is expected to come out one second
                // early.
                Assert.Equal(cleared.AddSeconds(-1), Functions.LogClearDateToDateTime(Functions.DateTimeToLogClearDate(cleared)));

                cnx.ClearEventLog(1);
                // After ClearEventLog, reading the log again yields no entries.
                Assert.Empty(cnx.ReadEventLog(1));
                cnx.Disconnect();
            }
        }

        /// <summary>Gives the object a flash directory with a three-record fatal log at 0x6000 holding
        /// 512-byte records: the code in bytes 2-3, the timestamp in the last four.</summary>
        public static void AddFatalLog(MachineObject o, params int[] codes)
        {
            // The section is 0x600 bytes, three records of 512.
            o.FlashDirectory = new List<FlashSection> { new FlashSection { Type = (int)ArcLink.FirmwareFileType.FatalLog, Address = 0x6000, Size = 0x600 } };
            // Each record is BE32(code) for 4 bytes, then 504 copies of the code's low byte, then
            // BE32(code * 1000): 4 + 504 + 4 = 512 bytes.
            o.Memory.Add(new MemoryBlock { Address = 0x6000, Bytes = codes.SelectMany(c => BE32((uint)c).Concat(Enumerable.Repeat((byte)c, 504)).Concat(BE32((uint)c * 1000))).ToArray() });
        }

        [Fact]
        public void ReadsAndClearsTheFatalLog()
        {
            Machine machine = StandIn.DefaultMachine();
            // A longer restart pause than FirmwareTests uses, so the waits done while clearing are
            // actually exercised.
            machine.RestartPause = 500;
            foreach (int n in new[] { 1, 2 })
            {
                AddFatalLog(machine.Find(n), 0x101, 0x202);
                // Already bootstrapped, so clearing does not wait for the module to enter bootstrap;
                // object 2 is a PFC in true bootstrap.
                machine.Find(n).Attributes.Add(new MachineAttribute { Id = 24, Name = "Bootstrap", Type = 0, Class = 4, Value = n == 1 ? 1 : 0 });
            }
            // Only object 2 gets TrueBootstrap, which the second ClearFatalLog call names and
            // which must read false afterwards.
            machine.Find(2).Attributes.Add(new MachineAttribute { Id = 0x7822, Name = "TrueBootstrap", Type = 0, Class = 4, Value = 1 });
            using (StandIn standIn = new StandIn(machine))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                List<FatalLogEntry> fatals = cnx.ReadFatalLogFull(1);
                Assert.Equal(new[] { 0x101, 0x202 }, fatals.Select(f => f.Code));
                // The timestamp of code 0x202 is 0x202 * 1000 = 514 * 1000 = 514000.
                Assert.Equal(514000u, fatals[1].TimeStamp);
                // Data byte 100 falls inside the repeated filler, the low byte of 0x202, which is
                // 0x02.
                Assert.Equal(0x02, fatals[1].Data[100]);
                Assert.Equal(new ushort[] { 0x101, 0x202 }, cnx.ReadFatalLogLight(1));

                cnx.ClearFatalLog(1);
                // Read under the server's lock straight after ClearFatalLog returns, so object 1
                // must already be back.
                lock (standIn.Server.Sync) Assert.NotNull(machine.Find(1)); // waited for the module to answer again
                // The false argument means the call does not wait; the test itself polls below for
                // up to 2 seconds until object 2 returns.
                cnx.ClearFatalLog(2, ArcLink.Attributes.PFC.TrueBootstrap, false);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => { lock (standIn.Server.Sync) return machine.Find(2) != null; }, 2000));
                foreach (int n in new[] { 1, 2 })
                {
                    Assert.Empty(cnx.ReadFatalLogLight(n));
                    Assert.False(cnx.IsModuleBootstrapped(n));
                }
                Assert.False(cnx.ReadBooleanAttribute(2, ArcLink.Attributes.PFC.TrueBootstrap));
                cnx.Disconnect();
            }
        }

        [Fact]
        public void ReadsTheBoardIdentityAndCalibration()
        {
            // Identity layout in order: BE16 vendor id, 64-byte vendor name, BE16 serial CRC,
            // 64-byte serial, 64-byte hardware revision, 6-byte MAC, then twelve big-endian 32-bit
            // calibration words.
            byte[] block = BE16(1).Concat(Text("Stand-in Vendor", 64))
                .Concat(BE16(0x1234)).Concat(Text("U1234567890", 64)).Concat(Text("G3000-2", 64))
                .Concat(new byte[] { 0x00, 0x0B, 0x32, 0x01, 0x02, 0x03 })
                .Concat(Longs(1001, 9, 11, 12, 13, 21, 22, 23, 31, 40, 50, 60000)).ToArray();
            Machine machine = StandIn.DefaultMachine();
            machine.Find(1).Memory.Add(new MemoryBlock { Address = BoardID.boardIDLocation, Bytes = block });
            using (StandIn standIn = new StandIn(machine))
            {
                BoardID id = new BoardID();
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                id.Read(cnx, 1);
                // Reading twice must not duplicate the calibration list, which Assert.Single below
                // checks.
                id.Read(cnx, 1); // a refresh keeps one set of calibration records
                Assert.Equal((1, "Stand-in Vendor", 0x1234, "U1234567890", "G3000-2"), (id.vendorID, id.vendorName, id.serialCRC, id.serialNum, id.hardwareRev));
                Assert.Equal(new byte[] { 0x00, 0x0B, 0x32, 0x01, 0x02, 0x03 }, id.macAddress);
                BoardID.CalibrationParameters cp = Assert.Single(id.calibParamList);
                // From the twelve words, the reader is expected to place 11 in trim_VF_adjust, 50
                // in zeroOffsetV and 60000 in frequency.
                Assert.Equal((11u, 50u, 60000u), (cp.trim_VF_adjust, cp.zeroOffsetV, cp.frequency));
            }
        }

        [Fact]
        public void ReadsTheWeldTraceAndItsSettings()
        {
            // Twelve 16-byte records: time x 10, volts x 102.4, amps x 20.48, gsf x 32768, state,
            // two extra channels; the first is a header record (state 700) naming channels 5 and 3.
            List<byte> records = new List<byte>();
            // Each record is BE32 time followed by six BE16 values: volts, amps, gsf, state and
            // the two extra channels, 4 + 12 = 16 bytes.
            for (int i = 0; i < 12; i++)
                records.AddRange(BE32((uint)(i * 10)).Concat(new[] { 1024, 2048, 16384, i == 0 ? 700 : 4, i == 0 ? 5 : i, i == 0 ? 3 : 100 + i }.SelectMany(BE16)));
            Machine machine = StandIn.DefaultMachine();
            MachineObject wc = machine.Find(1);
            wc.Memory.Add(new MemoryBlock { Address = 0x8000, Bytes = records.ToArray() });
            // 0x7801 is set to 12 * 16 + 8 = 200.
            wc.Attributes.AddRange(new[] { Attr(0x7800, 12, 0x8000), Attr(0x7801, 12, 12 * 16 + 8), Attr(0x7803, 11, 1),
                Attr(0x7804, 11, 1), Attr(0x7808, 11, 0), Attr(0x7809, 11, 0), Attr(0x780A, 11, 0x0001) });
            using (StandIn standIn = new StandIn(machine))
            {
                WeldTrace trace = new WeldTrace(standIn.Tcp(), 1);
                // StateChangeOnly starts false on this machine; the settings written afterwards
                // must read back unchanged.
                Assert.False(trace.StateChangeOnly);
                trace.StateChangeOnly = true;
                trace.BreakpointState = 7;
                trace.SingleShotCount = 3;
                Assert.Equal((true, 7, 3), (trace.StateChangeOnly, trace.BreakpointState, trace.SingleShotCount));
                // Asks for channels 5 and 40; the second is expected to read back as the last
                // index of the extra channel table.
                trace.SetExtraChannels(5, 40);
                int c1 = 0, c2 = 0;
                trace.GetExtraChannels(ref c1, ref c2);
                Assert.Equal((5, WeldTrace.WeldTraceExtraChannels.Channels.Count - 1), (c1, c2));

                double[,] data = trace.ReadWeldTrace();
                // One column per record, including the header record.
                Assert.Equal(12, data.GetLength(1));
                // Column 5 is scaled as 50 / 10 = 5 ms, 1024 / 102.4 = 10 V, 2048 / 20.48 = 100 A,
                // 16384 / 32768 = 0.5 gsf, state 4, then raw extras 5 and 105.
                Assert.Equal(new[] { 5, 10, 100, 0.5, 4, 5, 105 }, Enumerable.Range(0, 7).Select(ch => data[ch, 5]));

                List<WeldDaqChannel> channels = new List<WeldDaqChannel>();
                // This overload fills channel descriptions, taking the extra channel names from
                // the header record's ids 5 and 3.
                trace.ReadWeldTrace(channels);
                Assert.Equal(new[] { "Time (ms)", "Volts", "Amps", "GSF", "State", "Short counter", "Outer Loop Actual Signed Voltage" },
                    channels.Select(c => c.name));
                Assert.Equal(5u, channels[5].channelId);
            }
        }

        [Fact]
        public void WritesAndReadsWeldSetAndFileHeaders()
        {
            // A unique folder per run, deleted recursively in finally even if an assertion fails.
            string dir = Path.Combine(Path.GetTempPath(), "garsarex-headers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                WeldSetHeader ws = new WeldSetHeader { headerVersion = 2, size = 4096, checksum = 0xA1B2C3D4, name = "Pipe set", date = "2024-05-17", time = "13:45" };
                string wsFile = Path.Combine(dir, "set.bin");
                // GetBytes serializes the header; ReadFromFile below parses the same bytes back.
                File.WriteAllBytes(wsFile, ws.GetBytes());
                WeldSetHeader back = new WeldSetHeader();
                back.ReadFromFile(wsFile);
                Assert.Equal(("LE", (ushort)2, 4096u, 0xA1B2C3D4u, FileType.WeldSetFormat11, "Pipe set", "2024-05-17", "13:45"),
                    (back.magic, back.headerVersion, back.size, back.checksum, back.type, back.name, back.date, back.time));
                // Erase is expected to clear size, name and date while keeping the magic and type.
                back.SetBytes(back.Erase());
                Assert.Equal(("LE", 0u, FileType.WeldSetFormat11, "", ""), (back.magic, back.size, back.type, back.name, back.date));

                FileHeader fh = (FileHeader)ws;
                // Seen as a FileHeader, the weld set name reads back through version.
                Assert.Equal("Pipe set", fh.version);
                Assert.True(FileFunctions.IsZalberixFile(wsFile));
                Assert.Equal(FileType.WeldSetFormat11, FileFunctions.GetFileType(wsFile));

                fh.type = (FileType)0x65000000;
                string snapFile = Path.Combine(dir, "manager.bin");
                File.WriteAllBytes(snapFile, fh.GetBytes());
                FileHeader read = new FileHeader();
                read.ReadFromFile(snapFile);
                Assert.Equal((FileType.WeldManager, "Pipe set", 4096u), (read.type, read.version, read.size));
                Assert.Equal("Pipe set", ((WeldSetHeader)read).name);

                // A weld set file in the older "(C" layout: size and checksum at 56 and 60.
                File.WriteAllBytes(snapFile, Encoding.ASCII.GetBytes("(C").Concat(new byte[54]).Concat(Longs(512, 77)).ToArray());
                // A file with the "(C" magic is not recognized by IsZalberixFile, yet FileHeader
                // still reads its magic, size and checksum.
                Assert.False(FileFunctions.IsZalberixFile(snapFile));
                read.ReadFromFile(snapFile);
                Assert.Equal(("(C", 512u, 77u), (read.magic, read.size, read.checksum));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GARSAREX.ArcLink;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    /// <summary>One snapshot saved from the stand-in (its EEPROM dump costs the library's fixed 4 s pause).</summary>
    public sealed class SavedSnapShot : IDisposable
    {
        /// <summary>
        /// A GUID-named temp directory keeps each run's files apart; Dispose deletes it
        /// recursively.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "garsarex-snapshot-" + Guid.NewGuid().ToString("N"));
        public readonly string File;
        public readonly List<double> Progress = new List<double>();
        /// <summary>
        /// 64 bytes whose entries are i*3 (0, 3, …, 189); ReadsBackTheEepromDump compares the dump
        /// with this exact array.
        /// </summary>
        public readonly byte[] Eeprom = Enumerable.Range(0, 0x40).Select(i => (byte)(i * 3)).ToArray();
        public readonly SnapShot SnapShot = new SnapShot();

        public SavedSnapShot()
        {
            Directory.CreateDirectory(Dir);
            File = Path.Combine(Dir, "machine.wss");
            Machine machine = StandIn.DefaultMachine();
            MachineObject wc = machine.Find(1);
            wc.EventLog.Add(new EventRecord { Code = 0x37, TimeStamp = 86400, Data = "08000400" });
            LogTests.AddFatalLog(wc, 0x101);
            // The EEPROM section at 0x9000 is sized to the array, and the memory block on the next
            // line supplies its bytes at the same address.
            wc.FlashDirectory.Add(new FlashSection { Type = (int)FirmwareFileType.EEPROM, Address = 0x9000, Size = (uint)Eeprom.Length, Name = "EEPROM" });
            wc.Memory.Add(new MemoryBlock { Address = 0x9000, Bytes = Eeprom });
            using (StandIn standIn = new StandIn(machine))
                SnapShot.SaveSnapShot(standIn.Tcp(), File, "U1234567890", p => { Progress.Add(p); return true; });
        }

        public void Dispose() => Directory.Delete(Dir, true);
    }

    public class SnapShotTests : IClassFixture<SavedSnapShot>
    {
        private readonly SavedSnapShot saved;

        public SnapShotTests(SavedSnapShot saved) { this.saved = saved; }

        [Fact]
        public void SavesACompressedSnapShotWithProgress()
        {
            // A saved snapshot begins with "WSS2"; the hand-built uncompressed file below begins
            // with "WSS1".
            Assert.Equal("WSS2", Encoding.ASCII.GetString(System.IO.File.ReadAllBytes(saved.File), 0, 4));
            Assert.False(saved.SnapShot.isPartialSnapshot);
            Assert.StartsWith("Reading", saved.SnapShot.StatusText);
            Assert.Contains(100, saved.Progress);
        }

        [Fact]
        public void ReadsBackAttributesAndLogs()
        {
            SnapShotReader reader = new SnapShotReader(saved.File);
            Assert.Equal(13, reader.attributes.Count);
            Assert.Equal("K3000-1", reader.attributes.Single(a => a.obj == 0 && a.alid == 2).valueString);
            SnapShotAttributeContainer workpoint = reader.attributes.Single(a => a.obj == 1 && a.alid == 517);
            Assert.Equal(("Workpoint", AttributeClass.CommandSMem, (ushort)7000, (ushort)500), (workpoint.name, workpoint.attrClass, workpoint.hilimShort, workpoint.lolimShort));
            // Indices 0, 4 and 9 of the attribute's value array are spot-checked.
            Assert.Equal(new ushort[] { 2500, 3000, 1800 }, new[] { workpoint.valueShort[0], workpoint.valueShort[4], workpoint.valueShort[9] });
            EventLogEntry e = Assert.Single(reader.eventLogs);
            Assert.Equal((1, 0x37, 86400u), (e.objAddr, e.Code, e.TimeStamp));
            FatalLogEntry f = Assert.Single(reader.fatalLogs);
            Assert.Equal((1, 0x101), (f.objAddr, f.Code));
        }

        [Fact]
        public void ReadsBackTheEepromDump()
        {
            SnapShotEepromContainer dump = Assert.Single(new SnapShotReader(saved.File).eepromDumps);
            // The dump is tagged with object class 1 and object address 1, the weld controller
            // that carries the flash section.
            Assert.Equal((1, 1), ((int)dump.obj0Class, dump.objAddr));
            Assert.Equal(saved.Eeprom, dump.data);
        }

        [Fact]
        public void ReadsBackTheSerialNumber()
        {
            SnapShotVersionInfoContainer info = new SnapShotReader(saved.File).versionInfo;
            // The string passed to SaveSnapShot is stored as the comment.
            Assert.Equal(("3.1.0.0", "none", "U1234567890"), (info.programVersion, info.userName, info.comment));
        }

        [Fact]
        public void CompressesAndDecompressesWithinLargerBuffers()
        {
            // Only the first 3 of src's 5 bytes are compressed, and both output buffers are larger
            // than needed, so the lengths come back through the ref arguments.
            byte[] src = { 1, 2, 3, 9, 9 }, packed = new byte[64], unpacked = new byte[16];
            int packedLen = 0, unpackedLen = 0;
            Compression.Compress(packed, ref packedLen, src, 3);
            Compression.Decompress(unpacked, ref unpackedLen, packed, packedLen);
            // Take(unpackedLen) ignores the unused zeros at the end of the buffer.
            Assert.Equal(new byte[] { 1, 2, 3 }, unpacked.Take(unpackedLen));
        }

        [Fact]
        public void KeepsAServerErrorOfAnAttribute()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_UdpConnection cnx = new GARSAREX_UdpConnection("127.0.0.1", standIn.Server.Port);
                cnx.Connect();
                // After the port is released, the device refuses reads, and Populate stores the
                // refusal instead of throwing.
                cnx.ReleasePort();
                SnapShotAttributeContainer attr = new SnapShotAttributeContainer();
                attr.Populate(cnx, 1, 513);
                Assert.Equal((4, (uint)ServerError.NoPortCaptured), (attr.errType, attr.errNum));
                cnx.Disconnect();
            }
        }

        [Fact]
        public void ReadsAnUncompressedSnapShot()
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(Encoding.ASCII.GetBytes("WSS1"));
            // Each record starts with its tag byte, and the records follow the "WSS1" header with
            // no compression.
            ms.WriteByte(SnapShot.REC_ATTRIBUTE);
            SnapShotAttributeContainer attr = new SnapShotAttributeContainer { obj = 1, alid = 513, name = "WeldMode", attrType = PropertyType.Unsigned2, hilimShort = 300 };
            attr.valueShort[0] = 5;
            attr.AppendToStream(ms);
            ms.WriteByte(SnapShot.REC_EVENT_LOG);
            ms.WriteByte(2);
            ms.Write(BitConverter.GetBytes((ushort)0x11));
            ms.Write(BitConverter.GetBytes(3661u));
            ms.Write(new byte[] { 1, 2, 3, 4 });
            ms.WriteByte(SnapShot.REC_VERSIONINFO);
            // The version-info record is 532 bytes, with the program version at offset 0, the
            // comment at offset 276, and zeros elsewhere.
            byte[] info = new byte[532];
            Encoding.ASCII.GetBytes("3.0").CopyTo(info, 0);
            Encoding.ASCII.GetBytes("U42").CopyTo(info, 276);
            ms.Write(info);
            string file = Path.Combine(saved.Dir, "plain.wss");
            System.IO.File.WriteAllBytes(file, ms.ToArray());

            SnapShotReader reader = new SnapShotReader(file);
            SnapShotAttributeContainer a = Assert.Single(reader.attributes);
            Assert.Equal(("WeldMode", (ushort)5, (ushort)300), (a.name, a.valueShort[0], a.hilimShort));
            EventLogEntry e = Assert.Single(reader.eventLogs);
            Assert.Equal((2, 0x11, 3661u), (e.objAddr, e.Code, e.TimeStamp));
            // Data bytes 1 to 4 are reported as class, index, error and ID.
            Assert.Equal("Class: 1, Index: 2, Error: 3, ID: 4", Functions.ParseEventData(e.Code, e.Data));
            Assert.Equal(("3.0", "U42"), (reader.versionInfo.programVersion, reader.versionInfo.comment));
        }
    }
}

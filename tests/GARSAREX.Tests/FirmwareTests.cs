/*
 * Exercises the firmware side of the TCP connection against an in-process StandIn server built
 * from a Machine description: hardware identification, bootstrap entry and exit, resets, file
 * transfer into module memory, flash directory lookups and Mode 0 uploads. Each test builds a
 * Machine (usually through FirmwareMachine or Mode0Machine), hands it to a StandIn, opens a
 * connection with Tcp() and checks the results by reading memory or attributes back over the same
 * connection. Temporary files written by TempFile are recorded in a per-instance list and deleted
 * in Dispose. xUnit creates a fresh instance for each test, so that list never spans tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GARSAREX.ArcLink;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    /// <summary>
    /// Implements IDisposable so that xUnit calls Dispose after each test and removes that test's
    /// temporary files.
    /// </summary>
    public class FirmwareTests : IDisposable
    {
        /// <summary>
        /// Paths of every file written by TempFile in the current test, kept so Dispose can delete
        /// them.
        /// </summary>
        private readonly List<string> files = new List<string>();

        /// <summary>
        /// Deletes every recorded temporary file; it runs once per test because xUnit disposes each
        /// test-class instance.
        /// </summary>
        public void Dispose() => files.ForEach(File.Delete);

        /// <summary>The default machine with Reset and Bootstrap on each object and a flash directory on 0 and 1.</summary>
        private static Machine FirmwareMachine()
        {
            // Starts from the shared default machine and adds firmware-specific attributes and
            // directories on top of it.
            Machine m = StandIn.DefaultMachine();
            m.RestartPause = 50;
            foreach (MachineObject o in m.Objects)
            {
                // Attribute 22 gives every object a writable Reset flag, which
                // ResetSystemReturnsWhenTheObjectsAnswerAgain reads back on object 0.
                o.Attributes.Add(new MachineAttribute { Id = 22, Name = "Reset", Type = 0, Class = 2, High = 1 });
                // Attribute 24 is the Bootstrap flag; tests that need a module to start in
                // bootstrap set Find(24).Value to 1 on the machine before starting the StandIn.
                o.Attributes.Add(new MachineAttribute { Id = 24, Name = "Bootstrap", Type = 0, Class = 2, High = 1 });
            }
            // Object 0 is the only object whose directory holds a WeldSetUser section;
            // IdentifiesTheHardware expects it to report G4800 while in bootstrap, whereas objects
            // 1 and 2 report L11088.
            m.Find(0).FlashDirectory = new List<FlashSection> { Section(FirmwareFileType.WeldSet, 0x200000, 0x1000), Section(FirmwareFileType.WeldSetUser, 0x210000, 0x800) };
            // Eleven Param sections (two banks), then Main.
            m.Find(1).FlashDirectory = Enumerable.Range(0, 11).Select(i => Section(FirmwareFileType.Param, 0x8000u + (uint)i * 0x100, 0x100, i)).ToList();
            // Main is appended after the eleven Param sections, so it is record 11 of 12 and sits
            // at 0x20000 with size 0x4000, as ReadsTheFirmwareDirectory checks.
            m.Find(1).FlashDirectory.Add(Section(FirmwareFileType.Main, 0x20000, 0x4000));
            return m;
        }

        /// <summary>
        /// Builds one directory record whose name is the enum name followed by n, so Param section
        /// 10 is named "Param10" and Main is named "Main0".
        /// </summary>
        private static FlashSection Section(FirmwareFileType type, uint address, uint size, int n = 0) =>
            new FlashSection { Type = (int)type, Address = address, Size = size, Name = type.ToString() + n };

        /// <summary>
        /// Adds an attribute to object obj; id may be an enum member or an int because
        /// Convert.ToInt32 accepts both, and High is uint.MaxValue so any value fits the range.
        /// </summary>
        private static MachineAttribute Add(Machine m, int obj, object id, int type, double value, string text = "")
        {
            MachineAttribute a = new MachineAttribute { Id = Convert.ToInt32(id), Type = type, Class = 2, Value = value, Text = text, High = uint.MaxValue };
            m.Find(obj).Attributes.Add(a);
            return a;
        }

        private string TempFile(byte[] contents, string extension = ".bin")
        {
            // A random file name in the temp folder keeps tests that run in parallel from writing
            // over each other's files.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllBytes(path, contents);
            // Recorded before returning so the file is deleted even if the test fails later.
            files.Add(path);
            return path;
        }

        /// <summary>
        /// Deterministic test pattern: byte i is (i * 13 + seed) truncated to 8 bits, so with seed
        /// 1 byte 20 is 261 &amp; 0xFF = 5; different seeds make each image distinct.
        /// </summary>
        private static byte[] Bytes(int count, int seed) => Enumerable.Range(0, count).Select(i => (byte)(i * 13 + seed)).ToArray();

        [Fact]
        public void IdentifiesTheHardware()
        {
            Machine m = FirmwareMachine();
            // Objects 1 and 2 receive different identifying attributes so that GetCalibrationType
            // tells them apart: 1 reads as G4800 and 2 as G8951, while object 0 has neither
            // attribute and gives Unknown.
            Add(m, 1, Attributes.WeldController.TrimmerIFeedHigh, 10, 3);
            Add(m, 2, Attributes.General.HardwareRev, 14, 0, "G8951-2");
            // Only object 2 gets WeldDevVersion, and HasWeldDevVersionSupport is expected to be
            // true for it and false for object 1.
            Add(m, 2, Attributes.WeldController.WeldDevVersion, 12, 1201);
            // Object 3 carries EmbeddedObject = 1, and GetModuleID is expected to resolve it to
            // module 2.
            m.Objects.Add(new MachineObject { Number = 3, ClassId = 2, SiliconSerial = 0x1004, EmbeddedObject = 1 });
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.Equal(PowerWaveArchitecture.G4800, cnx.GetArchitecture(1));
                Assert.Equal(PowerWaveArchitecture.G4800, cnx.GetArchitecturewhileInBootstrap(0));
                Assert.True(cnx.HasWeldDevVersionSupport(2));
                Assert.False(cnx.HasWeldDevVersionSupport(1));
                Assert.Equal(CalibrationType.G4800, cnx.GetCalibrationType(1));
                Assert.Equal(CalibrationType.G8951, cnx.GetCalibrationType(2));
                Assert.Equal(CalibrationType.Unknown, cnx.GetCalibrationType(0));
                Assert.Equal(2, GARSAREX_Connection.GetModuleID(cnx, 3));
            }
        }

        [Fact]
        public void ArchitectureInBootstrapIsL11088WithoutAWeldSetUserSection()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Object 1 has a directory, but that directory holds only Param and Main sections.
                Assert.Equal(PowerWaveArchitecture.L11088, cnx.GetArchitecturewhileInBootstrap(1)); // directory without it
                Assert.Equal(PowerWaveArchitecture.L11088, cnx.GetArchitecturewhileInBootstrap(2)); // no directory
            }
        }

        [Fact]
        public void BootstrapsInAndOutFindingTheModuleBySerial()
        {
            Machine m = FirmwareMachine();
            m.Find(2).BootNumber = 7;
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Passed by ref because ModuleBootstrap replaces the object number with the one
                // the module answers under in bootstrap (BootNumber 7), and swaps it back to 2 on
                // the way out.
                int obj = 2;
                Assert.False(cnx.IsModuleBootstrapped(obj));
                cnx.ModuleBootstrap(ref obj, true, msDelay: 0);
                Assert.Equal(7, obj);
                Assert.True(cnx.IsModuleBootstrapped(obj));
                // While in bootstrap, the object reports the BootSlave class instead of its normal
                // class.
                Assert.Equal((ushort)ObjectClass.BootSlave, cnx.ReadShortAttribute(obj, Attributes.General.ClassID));
                cnx.ModuleBootstrap(ref obj, false);
                Assert.Equal(2, obj);
                Assert.False(cnx.IsModuleBootstrapped(obj));
            }
        }

        [Fact]
        public void PfcLeavesTrueBootstrap()
        {
            Machine m = FirmwareMachine();
            // A PFC object in true bootstrap, to be brought out through the PFC-specific bootstrap
            // call.
            m.Objects.Add(new MachineObject { Number = 3, ClassId = (int)ObjectClass.PFC, SiliconSerial = 0x1004 });
            Add(m, 3, Attributes.PFC.TrueBootstrap, 0, 1);
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                int obj = 3;
                cnx.ModuleBootstrapPFC(ref obj, false);
                Assert.False(cnx.ReadBooleanAttribute(obj, Attributes.PFC.TrueBootstrap));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task BootstrapBurstReachesTheObjectsNotExcluded()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // A burst with no exclusion list puts all three objects into bootstrap at once.
                Assert.True(cnx.SendBootstrapBurst(true));
                Assert.Equal(new[] { true, true, true }, new[] { 0, 1, 2 }.Select(cnx.IsModuleBootstrapped));
                // Object 2 is excluded from the exit burst, so it must stay bootstrapped while 0
                // and 1 leave.
                Assert.True(await cnx.SendBootstrapBurstAsync(false, new List<int> { 2 }));
                Assert.Equal(new[] { false, false, true }, new[] { 0, 1, 2 }.Select(cnx.IsModuleBootstrapped));
            }
        }

        [Fact]
        public void ResetSystemReturnsWhenTheObjectsAnswerAgain()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Expected to block until the objects answer again, so that SearchObjects
                // immediately afterwards finds all three.
                cnx.ResetSystem(1);
                Assert.True(cnx.ReadBooleanAttribute(0, Attributes.General.Reset));
                Assert.Equal(new[] { 0, 1, 2 }, cnx.SearchObjects());
            }
        }

        [Fact]
        public void WaitForProgrammingReturnsOnceTheModuleIsOutOfBootstrap()
        {
            Machine m = FirmwareMachine();
            // Object 1 starts in bootstrap so the test only needs to clear the flag.
            m.Find(1).Find(24).Value = 1;
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // WaitForProgramming identifies the module by silicon serial number, so the serial
                // is read first, while the module still answers as object 1.
                ushort ssn = cnx.ReadShortAttribute(1, Attributes.General.SiliconSerialNum);
                cnx.WriteBooleanAttribute(1, Attributes.General.Bootstrap, false);
                cnx.WaitForProgramming(ssn);
                Assert.False(cnx.IsModuleBootstrapped(1));
            }
        }

        [Fact]
        public void SendsBinaryAndHexFilesIntoMemory()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // 601 bytes does not divide into whole blocks, so the last partial block is
                // exercised; reading back exactly 601 bytes checks that the padding does not
                // corrupt the image.
                byte[] image = Bytes(601, 1); // odd: the last block goes out padded to whole words
                string bin = TempFile(image);
                // Hex records: upper address 0x0003, then 4 bytes at 0x0010 (0x30010).
                string hex = TempFile(System.Text.Encoding.ASCII.GetBytes(":020000040003F7\r\n:04001000DEADBEEFB4\r\n:00000001FF\r\n"), ".hex");
                List<double> progress = new List<double>();
                // Returning true from the handler lets the transfer continue; the test only
                // collects the percentages.
                cnx.OnSendFileProgress += p => { progress.Add(p); return true; };
                cnx.SendFile(1, bin, 0x10000u, false);
                Assert.Equal(image, cnx.ReadMemory(1, 0x10000, 601));
                // The final progress report must be exactly 100 once the whole file has gone out.
                Assert.Equal(100, progress.Last());
                // The hex file carries its own addresses, so the bytes land at 0x30010 rather than
                // at the base passed in.
                cnx.SendFile(1, hex, 0x30000u, false);
                Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, cnx.ReadMemory(1, 0x30010, 4));
                // The token variant returns true when the whole file is sent, and it also targets
                // object 2, not only object 1.
                Assert.True(cnx.SendFileWithToken(CancellationToken.None, 2, bin, 0x5000, -1, false));
                Assert.Equal(image, cnx.ReadMemory(2, 0x5000, 601));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task SendFileExReportsThroughSendingDataEx()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] image = Bytes(300, 2);
                string bin = TempFile(image);
                // The awaited overload is expected to leave SendingDataEx at 3 once the transfer
                // finishes.
                await cnx.SendFileEx(CancellationToken.None, 1, bin, 0x6000, -1, false, 0);
                Assert.Equal(3, cnx.SendingDataEx);
                Assert.Equal(image, cnx.ReadMemory(1, 0x6000, 300));
                // Reset so that the next call's progress can be observed starting from 0.
                cnx.SendingDataEx = 0;
                // Not awaited; the test polls SendingDataEx for up to 10 seconds and then checks
                // it has reached 3 and that the data arrived.
                cnx.SendFileEx(CancellationToken.None, 2, bin, 0x6000u, false, 0);
                Assert.True(SpinWait.SpinUntil(() => cnx.SendingDataEx >= 2, 10000));
                Assert.Equal(3, cnx.SendingDataEx);
                Assert.Equal(image, cnx.ReadMemory(2, 0x6000, 300));
            }
        }

        [Fact]
        public void SendFileWithTokenStopsWhenCancelled()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] image = Bytes(601, 3);
                string bin = TempFile(image);
                CancellationTokenSource cts = new CancellationTokenSource();
                // Cancels from inside the first progress callback, so exactly one block has been
                // written by then.
                cnx.OnSendFileProgress += p => { cts.Cancel(); return true; }; // after the first block
                // A cancelled send returns false instead of throwing.
                Assert.False(cnx.SendFileWithToken(cts.Token, 1, bin, 0x7000, -1, false));
                // The first block, 252 bytes, must be in memory; the remaining 349 of the 601
                // bytes must still read as 0xFF, so nothing after the cancel was written.
                Assert.Equal(image.Take(252), cnx.ReadMemory(1, 0x7000, 252));
                Assert.All(cnx.ReadMemory(1, 0x7000 + 252, 349), b => Assert.Equal(0xFF, b));
            }
        }

        [Fact]
        public void SendFileByTypeGoesToTheSectionAddress()
        {
            Machine m = FirmwareMachine();
            m.Find(1).Find(24).Value = 1; // already bootstrapped: no entry delay
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] image = Bytes(100, 5);
                string bin = TempFile(image);
                // The Main section of object 1 is at 0x20000 in FirmwareMachine's directory, which
                // is where the image is expected to land; the module is also expected to be out of
                // bootstrap afterwards.
                cnx.SendFile(1, bin, FirmwareFileType.Main); // through SendFile(obj, fileName, address)
                Assert.False(cnx.IsModuleBootstrapped(1));
                Assert.Equal(image, cnx.ReadMemory(1, 0x20000, 100));
            }
        }

        [Fact]
        public void FlashFileSendBufferSendsToTheDirectorySections()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] main = Bytes(400, 6), param = Bytes(64, 7), again = Bytes(400, 8);
                // A buffer bound to object 1: files are queued with AddFile and all go out in the
                // single SendFiles call.
                GARSAREX_Connection.FlashFileSendBuffer buffer = new GARSAREX_Connection.FlashFileSendBuffer(cnx, 1);
                buffer.AddFile(FirmwareFileType.Main, new MemoryStream(main));
                // Instance 2 of Param resolves to 0x8000 + 2 * 0x100 = 0x8200, the address read
                // back below.
                buffer.AddFile(FirmwareFileType.Param, 2, new MemoryStream(param));
                Assert.True(buffer.SendFiles(false));
                Assert.Equal(main, cnx.ReadMemory(1, 0x20000, 400));
                Assert.Equal(param, cnx.ReadMemory(1, 0x8200, 64));

                // Saving the flash attributes puts the module in bootstrap; it leaves it after the send.
                buffer = new GARSAREX_Connection.FlashFileSendBuffer(cnx, 1) { SaveFlashSavedAttributes = true };
                buffer.AddFile(FirmwareFileType.Main, new MemoryStream(again));
                Assert.True(buffer.SaveAttributesAndSendFiles());
                Assert.False(cnx.IsModuleBootstrapped(1));
                Assert.Equal(again, cnx.ReadMemory(1, 0x20000, 400));
                // Saving the flash attributes is expected to leave entry 513 of object 1's
                // FlashAttributes at 5 on the machine side.
                Assert.Equal(5, standIn.Machine.Find(1).FlashAttributes[513]);
            }
        }

        [Fact]
        public void ReadsTheFirmwareDirectory()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                GARSAREX_Connection.FirmwareFlashFileDirectory dir = new GARSAREX_Connection.FirmwareFlashFileDirectory();
                dir.Init(cnx, 1);
                // Eleven Param records plus Main gives 12.
                Assert.Equal(12, dir.NumberOfRecords);
                Assert.Equal("Param10", dir.FileList[10].Name);
                Assert.Equal(11, cnx.GetFirmwareFileInstances(1, FirmwareFileType.Param).Count);
                uint address = 0, size = 0;
                cnx.GetFirmwareAddress(1, FirmwareFileType.Main, ref address, ref size);
                Assert.Equal((0x20000u, 0x4000u), (address, size));
                // The instance overload picks Param section 3: 0x8000 + 3 * 0x100 = 0x8300, size
                // 0x100.
                cnx.GetFirmwareAddress(1, FirmwareFileType.Param, 3, ref address, ref size);
                Assert.Equal((0x8300u, 0x100u), (address, size));
            }
        }

        [Fact]
        public void DefaultAddressesFillInForMissingTypes()
        {
            Machine m = FirmwareMachine();
            // Object 1's hardware revision, together with its directory lacking WeldSet, makes
            // GetFirmwareAddress fall back to the defaults expected below.
            Add(m, 1, Attributes.General.HardwareRev, 14, 0, "X1");
            Add(m, 2, Attributes.General.HardwareRev, 14, 0, "G4800-B");
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                uint address = 0, size = 0;
                cnx.GetFirmwareAddress(1, FirmwareFileType.WeldSet, ref address, ref size); // not in its directory
                Assert.Equal((0x080000u, 0x020000u), (address, size));
                // Asks for the default address and size directly, for object 2, whose revision
                // text differs from object 1's.
                cnx.GetDefaultAddressAndSize(2, FirmwareFileType.Main, ref address, ref size);
                Assert.Equal((0x180000u, 0x200000u), (address, size));
            }
        }

        [Fact]
        public void WeldSetSelectionKeepsTheSetsInTheDirectory()
        {
            using (StandIn standIn = new StandIn(FirmwareMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Three offered weld sets; only the entries the test expects to match sets in the
                // directory should survive.
                List<AttributeEnumeration> options = new List<AttributeEnumeration>
                    { new AttributeEnumeration(0, "WeldSet"), new AttributeEnumeration(1, "WeldSet2"), new AttributeEnumeration(2, "User") };
                int init = 0, lo = 0, hi = 2;
                // Adjusts the list in place through ref; the test checks only the names left
                // afterwards, expecting "WeldSet2" to be dropped.
                cnx.WeldSetSelectionAdjust(ref options, ref init, ref lo, ref hi);
                Assert.Equal(new[] { "WeldSet", "User" }, options.Select(o => o.EnumString));
            }
        }

        /// <summary>Mode 0 goes to 0x48000 of the sequencer; group 0 reads programmed; the weld mode is cross-referenced to 0x0301.</summary>
        private static Machine Mode0Machine()
        {
            // Builds on FirmwareMachine, so the Reset and Bootstrap attributes and the flash
            // directories are present too.
            Machine m = FirmwareMachine();
            Add(m, 1, Attributes.WeldController.Mode0RamStart, 12, 0x48000);
            Add(m, 0, 534, 10, 0xFF); // group 0 programmed
            // Sequencer attribute 0x0301 starts at 5, so the later reads of 0 show that SendMode0
            // wrote it.
            Add(m, 0, 0x0301, 11, 5);
            // Maps sequencer id 0x0301 to the weld controller's WeldMode, which is how writing the
            // mode reaches the sequencer attribute.
            m.CrossRefs.Add(new CrossRef { SeqId = 0x0301, AttributeId = (int)Attributes.WeldController.WeldMode, ObjClass = (int)ObjectClass.WeldCont });
            return m;
        }

        [Fact]
        public void SendMode0WithoutWeldDevFlashesTheSequencerAndWritesTheMode()
        {
            using (StandIn standIn = new StandIn(Mode0Machine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] image = Bytes(200, 9);
                string file = TempFile(image);
                // Object 1 has no WeldDevVersion here, so the file is flashed as given to the
                // Mode0RamStart address on object 0.
                cnx.SendMode0(0, 1, file);
                Assert.Equal(image, cnx.ReadMemory(0, 0x48000, 200));
                Assert.Equal(0, cnx.ReadShortAttribute(0, 0x0301));
            }
        }

        [Fact]
        public void SendMode0ThroughWeldDevFlashesTheConvertedModeAndChecksItsVersion()
        {
            Machine m = Mode0Machine();
            // With WeldDevVersion and an FGenMode0Address present, the XML path is taken instead
            // of a raw copy.
            Add(m, 1, Attributes.WeldController.WeldDevVersion, 12, 1203);
            Add(m, 1, Attributes.WeldController.FGenMode0Address, 12, 0x50000);
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] mode = System.Text.Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?><weldmode version=\"3\" name=\"CableTest\"/>");
                cnx.SendMode0(0, 1, TempFile(mode, ".xml"));
                // The XML text is expected to arrive byte for byte at 0x48000 on object 0.
                Assert.Equal(mode, cnx.ReadMemory(0, 0x48000, (uint)mode.Length));
                Assert.Equal(0, cnx.ReadShortAttribute(0, 0x0301));

                string other = TempFile(System.Text.Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?><weldmode version=\"4\"/>"), ".xml");
                // A mode file with version 4 is rejected after the first file set version 3; the
                // message is built from the localized format with 4 and then 3.
                ApplicationException e = Assert.Throws<ApplicationException>(() => cnx.SendMode0(0, 1, other));
                Assert.Equal(string.Format(Localizer.GetLocalizedUIString("Error_WeldModeVersion"), 4, 3), e.Message);
            }
        }
    }
}

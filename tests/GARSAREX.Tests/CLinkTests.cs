using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARSAREX.cLink;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    public class CLinkTests
    {
        private static MachineAttribute Short(int id, double value) => new MachineAttribute { Id = id, Name = "A" + id, Type = 11, Value = value };

        /// <summary>The default machine with two cLink devices behind the weld controller (object 1).</summary>
        private static Machine ProxyMachine()
        {
            Machine m = StandIn.DefaultMachine();
            m.Find(1).CLinkDevices = new List<CLinkDevice>
            {
                new CLinkDevice { Number = 2, Type = 2, Serial = 0x12345678, Name = "Switchboard A", Attributes = { Short(0, 3), Short(5, 0), Short(17, 4) } },
                new CLinkDevice { Number = 4, Type = 1, Serial = 77, Name = "PFC", Attributes = { Short(0, 1), Short(5, 0) } },
            };
            return m;
        }

        [Fact]
        public void ProxyListsDevicesAndReadsAndWritesTheirAttributes()
        {
            using (StandIn standIn = new StandIn(ProxyMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                List<cLinkDevice> devs = cLinkProxy.GetDevices(cnx, 1);
                Assert.Equal(new[] { (2, 2, 0x12345678u, "Switchboard A"), (4, 1, 77u, "PFC") },
                    devs.Select(d => ((int)d.deviceNumber, (int)d.deviceType, d.serialNum, d.name)));
                Assert.Equal(3, cLinkProxy.ReadAttribute(cnx, 1, 2, cLinkAttributes.General.BoardRevision));
                cLinkProxy.WriteAttribute(cnx, 1, 2, cLinkAttributes.Switchboard.WeldMode, 9);
                Assert.Equal(9, cLinkProxy.ReadAttribute(cnx, 1, 2, cLinkAttributes.Switchboard.WeldMode));
                // An object without cLink devices gives an empty list.
                Assert.Empty(cLinkProxy.GetDevices(cnx, 2));
            }
        }

        [Fact]
        public void ProxySendsAFileThroughBootstrap()
        {
            using (StandIn standIn = new StandIn(ProxyMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                string file = Path.GetTempFileName();
                try
                {
                    byte[] data = Enumerable.Range(0, 150).Select(i => (byte)(i * 7)).ToArray();
                    File.WriteAllBytes(file, data);
                    List<double> progress = new List<double>();
                    cLinkProxy.SendFile(cnx, 1, 2, file, 0x4000, p => { progress.Add(p); return true; });

                    CLinkDevice dev = standIn.Machine.Find(1).CLinkDevices[0];
                    Assert.Equal(data, dev.ReadMemory(0x4000, 150));
                    Assert.Equal(0, cLinkProxy.ReadAttribute(cnx, 1, 2, cLinkAttributes.General.Bootstrap));
                    Assert.NotEmpty(progress);
                }
                finally { File.Delete(file); }
            }
        }

        [Fact]
        public void ProxyReportsAFileOpenTheDeviceRefuses()
        {
            Machine m = ProxyMachine();
            m.Find(1).CLinkDevices[0].CodeAreas = new Dictionary<string, List<uint>> { ["1"] = new List<uint> { 0x4000, 0x100 } };
            using (StandIn standIn = new StandIn(m))
            {
                // Opening 0x200 bytes (a size, no data) at 0x4000 runs past the device's only code area.
                Assert.Equal(ArcLink.ErrorCode.WriteFailed, Assert.Throws<ArcLinkError>(() =>
                    cLinkProxy.SendFile(standIn.Tcp(), 1, 2, new MemoryStream(), 0x4000, 0x200, null)).error);
            }
        }

        [Fact]
        public void ModuleAsObjectZero()
        {
            Machine m = StandIn.DefaultMachine();
            MachineObject module = m.Find(0);
            module.Attributes.AddRange(new[] { Short(0x200, 7), Short(0x205, 0), Short(0x211, 0) });
            module.CodeAreas = new Dictionary<string, List<uint>> { ["2"] = new List<uint> { 0x8000, 0x1000 } };
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.Equal(7, cLinkDirect.ReadAttribute(cnx, cLinkAttributes.General.BoardRevision));
                cLinkDirect.WriteAttribute(cnx, cLinkAttributes.Switchboard.WeldMode, 12);
                Assert.Equal(12, cLinkDirect.ReadAttribute(cnx, cLinkAttributes.Switchboard.WeldMode));
                Assert.Equal(new[] { "Bootstrap", "ArcDetectThrA", "WeldMode", "" },
                    new[] { (5, 2), (17, 0), (17, 2), (17, 1) }.Select(x => cLinkDirect.ReadAttributeName(x.Item1, x.Item2)));

                cLinkDirect.GetCodeAddress(cnx, cLinkFileType.MainCode, out uint address, out uint length);
                Assert.Equal((0x8000u, 0x1000u), (address, length));
                cLinkDirect.WriteMemory(cnx, cLinkDirect.Mode0Location_v2, 0xBEEF);
                cLinkDirect.WriteMemory(cnx, cLinkDirect.Mode0Location_v2 + 1, 0x1234);
                Assert.Equal(new byte[] { 0xBE, 0xEF, 0x12, 0x34 }, cLinkDirect.ReadMemory(cnx, cLinkDirect.Mode0Location_v2, 4));
                Assert.Equal(8, cLinkDirect.ReadMemory(cnx, cLinkDirect.Mode0Location_v2, 20).Length);

                string file = Path.GetTempFileName();
                try
                {
                    File.WriteAllText(file, "<?xml version=\"1.0\"?><weldmode version=\"2001\" name=\"x\"/>");
                    Assert.Equal(2001, cLinkDirect.GetWeldModeVersion(file));
                    File.WriteAllText(file, "binary mode data");
                    Assert.Equal(1, cLinkDirect.GetWeldModeVersion(file));
                    cLinkDirect.SendFile(cnx, file, 0x6000);
                    Assert.Equal("binary mode data", System.Text.Encoding.ASCII.GetString(cnx.ReadMemory(0, 0x6000, 16)));
                    Assert.Equal(0, cLinkDirect.ReadAttribute(cnx, cLinkAttributes.General.Bootstrap));
                }
                finally { File.Delete(file); }
            }
        }

        [Fact]
        public void ModuleTakesMode0FromTheWeldDevConverter()
        {
            Machine m = StandIn.DefaultMachine();
            MachineObject module = m.Find(0);
            module.Attributes.Add(Short(0x211, 9));
            module.CodeAreas = new Dictionary<string, List<uint>>();
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                foreach ((int version, uint cf) in new[] { (2001, cLinkDirect.Mode0Location_v1), (2, cLinkDirect.Mode0Location_v2) })
                {
                    string file = Path.GetTempFileName();
                    try
                    {
                        byte[] mode = System.Text.Encoding.ASCII.GetBytes($"<?xml version=\"1.0\"?><weldmode version=\"{version}\"/>".PadRight(64));
                        File.WriteAllBytes(file, mode);
                        cLinkDirect.WriteAttribute(cnx, cLinkAttributes.Switchboard.WeldMode, 9);
                        cLinkDirect.SendMode0(cnx, file);
                        // Each 16-bit word of the image (read little-endian) is one memory word, held big-endian.
                        byte[] words = mode.Select((b, i) => mode[i ^ 1]).ToArray();
                        Assert.Equal(words, module.ReadMemory(cf * 2, 64));
                        if (version == 2001)
                            Assert.Equal(words, module.ReadMemory(cLinkDirect.Mode0FGenLocation_v1 * 2, 64));
                        Assert.Equal(0, cLinkDirect.ReadAttribute(cnx, cLinkAttributes.Switchboard.WeldMode));
                    }
                    finally { File.Delete(file); }
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using GARSAREX.ArcLink;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void TcpConnectsAndRunsThePortCommands()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.True(cnx.Connected);
                cnx.Noop(0);
                Assert.Equal(new[] { "EN1" }, cnx.GetPortList());
                cnx.SetRemoteWatchdogTimeout(5);
                cnx.ReleasePort();
                cnx.AcquirePort("EN1");
                cnx.Disconnect();
                Assert.False(cnx.Connected);
            }
        }

        [Fact]
        public void UdpConnectsReadsAndReportsServerErrors()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_UdpConnection cnx = new GARSAREX_UdpConnection("127.0.0.1", standIn.Server.Port);
                cnx.Connect();
                Assert.True(cnx.Connected);
                Assert.Equal("K3000-1", cnx.ReadStringAttribute(0, Attributes.General.ModuleModelNumber));
                cnx.Noop(1);
                // A server error reply reaches the caller as ServerException.
                ServerException e = Assert.Throws<ServerException>(() => cnx.AcquirePort("EN7"));
                Assert.Equal(ServerError.PortDoesNotExist, e.error);
                // So does a server error that answers an ArcLink request.
                cnx.ReleasePort();
                Assert.Equal(ServerError.NoPortCaptured, Assert.Throws<ServerException>(() => cnx.Noop(1)).error);
                cnx.Disconnect();
            }
        }

        [Fact]
        public void ReadsTypedScaledAndPropertyValues()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.Equal(5, cnx.ReadShortAttribute(1, 513));
                Assert.Equal(1.5f, cnx.ReadFloatAttribute(1, 529));
                Assert.Equal("250", cnx.ReadAttribute(1, 517));
                Assert.Equal("-0.25", cnx.ReadAttribute(1, 518));
                Assert.Equal("50", cnx.ReadAttributeLowLimit(1, 517));
                Assert.Equal("700", cnx.ReadAttributeHighLimit(1, 517));
                Assert.Equal("Workpoint", cnx.ReadAttributeName(1, 517));
                Assert.Equal(PropertyType.Unsigned2, cnx.ReadAttributeType(1, 517));
                Assert.Equal(AttributeClass.CommandSMem, cnx.ReadAttributeClass(1, 517));
                Assert.Equal(Units.Volts, cnx.ReadAttributeUnits(1, 517));
                Assert.Equal(1, cnx.ReadAttributeDecimal(1, 517));
                Assert.Equal(AttributeEE.Saved, cnx.ReadAttributeEE(1, 517));
                Assert.Equal("300", cnx.ReadAttribute(1, 517, WeldSeqState.Start));
                Assert.Equal("MIG", cnx.ReadAttributeEnumeration(1, 528));
                Assert.Equal(new[] { "Stick", "MIG", "TIG" }, cnx.ReadAttributeEnumerationValues(1, 528).Select(e => e.ToString()));
                Assert.True(cnx.AttributeExists(1, 517));
                Assert.False(cnx.AttributeExists(1, 999));
                Assert.Equal(0x1001, cnx.ReadShortAttribute(0, Attributes.General.SiliconSerialNum));
            }
        }

        [Fact]
        public void WritesAreReadBack()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                cnx.WriteShortAttribute(1, 513, 7);
                Assert.Equal(7, cnx.ReadShortAttribute(1, 513));
                cnx.WriteAttribute(1, 517, "312.5");
                Assert.Equal(3125, cnx.ReadShortAttribute(1, 517));
                cnx.WriteAttribute(1, 517, "290", WeldSeqState.Crater);
                Assert.Equal("290", cnx.ReadAttribute(1, 517, WeldSeqState.Crater));
                cnx.WriteFloatAttribute(1, 529, 2.25f);
                Assert.Equal(2.25f, cnx.ReadFloatAttribute(1, 529));
                cnx.WriteAttributeHighLimit(1, 517, "650");
                cnx.WriteAttributeLowLimit(1, 517, "60");
                Assert.Equal("650", cnx.ReadAttributeHighLimit(1, 517));
                Assert.Equal("60", cnx.ReadAttributeLowLimit(1, 517));
            }
        }

        [Fact]
        public void WritesAStringInAMultiByteEncoding()
        {
            Machine m = StandIn.DefaultMachine();
            m.Find(1).Attributes.Add(new MachineAttribute { Id = 600, Name = "Label", Type = 14, Class = 4, Text = "" });
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                cnx.WriteStringAttribute(1, 600, "Grüße", WeldSeqState.Idle, Property.Value, System.Text.Encoding.UTF8);
                Assert.Equal("Grüße", cnx.ReadStringAttribute(1, 600, WeldSeqState.Idle, Property.Value, System.Text.Encoding.UTF8));
            }
        }

        [Fact]
        public void DeviceErrorsReachTheCaller()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.Equal(ErrorCode.AttributeNotFound, Assert.Throws<ArcLinkError>(() => cnx.ReadShortAttribute(1, 999)).error);
                Assert.Equal(ErrorCode.AttributeReadOnly, Assert.Throws<ArcLinkError>(() => cnx.WriteShortAttribute(1, 514, 1)).error);
                Assert.Equal(ErrorCode.ActionNotFound, Assert.Throws<ArcLinkError>(() => cnx.Action(1, 99, null)).error);
            }
        }

        [Fact]
        public void SearchesObjectsAndAttributes()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.Equal(new[] { 0, 1, 2 }, cnx.SearchObjects());
                Assert.Equal(new[] { 1 }, cnx.SearchObjects(0, ObjectClass.WeldCont));
                Assert.Equal(2, cnx.SearchForObject(ObjectClass.WireDrive));
                Assert.Equal(new[] { 2, 3, 513, 514, 517, 518, 528, 529 }, cnx.SearchAttributes(1));
                Assert.Equal(new[] { 513, 517, 518 }, cnx.SearchAttributes(1, (int)AttributeClass.CommandSMem, -1, -1));
                Assert.Equal(new[] { 513, 517 }, cnx.SearchAttributes(1, -1, (int)PropertyType.Unsigned2, 1));
            }
        }

        [Fact]
        public void MessagesSerializeBackToTheirBytes()
        {
            // A non-ArcLink message keeps its raw payload; a new response has an empty record.
            byte[] raw = { 0, 1, 0, 7, 0, 0, 0, 0, 0, 3, 9, 8, 7 };
            Assert.Equal(raw, new AltcpMessage(raw).ToBytes());
            AltcpMessage m = new AltcpMessage();
            m.header.flags = AltcpHeader.kFlagResponse;
            Assert.Equal(16, m.ToBytes().Length);
        }

        [Fact]
        public void SearchAttributesWithNoMatchIsEmpty()
        {
            using (StandIn standIn = new StandIn())
                Assert.Empty(standIn.Tcp().SearchAttributes(1, (int)AttributeClass.Debug, -1, -1));
        }

        [Fact]
        public void RetrieveMappedObjectsFollowsObjectNumbers()
        {
            Machine m = StandIn.DefaultMachine();
            m.Objects[2].Number = 5; // numbers 0, 1, 5
            using (StandIn standIn = new StandIn(m))
            {
                int[] classes = new int[8], instances = null, count = { 0 };
                long[] ids = new long[8];
                int n = 0;
                Assert.True(standIn.Tcp().RetrieveMappedObjects(ref classes, ref instances, ref ids, ref n));
                Assert.Equal(new[] { 0, 1, 5 }, instances);
                Assert.Equal(new[] { 0, 1, 2 }, classes.Take(n));
                Assert.Equal(new long[] { 0x1001, 0x1002, 0x1003 }, ids.Take(n));
            }
        }

        [Fact]
        public void ReadsAndWritesMemory()
        {
            using (StandIn standIn = new StandIn())
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                byte[] image = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
                standIn.Machine.Find(1).WriteMemory(0x2000, image);
                List<double> progress = new List<double>();
                cnx.OnReadMemoryProgress += p => { progress.Add(p); return true; };
                Assert.Equal(image, cnx.ReadMemory(1, 0x2000, 600));
                Assert.NotEmpty(progress);
                Assert.Equal(0x0B, cnx.ReadMemoryByte(1, 0x100B));
                Assert.Equal(0x0405, cnx.ReadMemoryWord(1, 0x1004));
                cnx.WriteMemoryLong(1, 0x3000, 0xCAFEBABE);
                cnx.WriteMemoryShort(1, 0x3004, 0x1234);
                cnx.WriteMemoryByte(1, 0x3006, 0x56);
                Assert.Equal(0xCAFEBABE, cnx.ReadMemoryLong(1, 0x3000));
                Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, cnx.ReadMemory(1, 0x3004, 3));
            }
        }

        [Fact]
        public void GatewayPortIsChosenByItsLabel()
        {
            Machine m = StandIn.DefaultMachine();
            m.Ports = new List<string> { "EN1", "EN2" };
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = new GARSAREX_TcpConnection("127.0.0.1", standIn.Server.Port);
                List<string> offered = null;
                cnx.SelectPort = choices => { offered = choices; return choices[1]; };
                cnx.Connect();
                Assert.Equal(new[] { "EN1-K3000-1", "EN2-K3000-1" }, offered);
                Assert.Equal("EN2", cnx.ComPortName);
                Assert.True(cnx.Connected);
            }
        }
    }
}

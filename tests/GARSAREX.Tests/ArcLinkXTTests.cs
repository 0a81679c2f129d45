using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GARSAREX.ArcLink;
using GARSAREX.ArcLinkXT;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    /// <summary>
    /// The library as an ArcLinkXT node, mapped and addressed by the stand-in's peer. The peer
    /// port (4323) is fixed, so every test of it lives in this class.
    /// </summary>
    public class ArcLinkXTTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();
        private readonly ArcLinkXTMapper node = new ArcLinkXTMapper();
        private readonly ArcLinkXTObject obj;
        private readonly ArcLinkXTPeer peer;

        public ArcLinkXTTests()
        {
            // Binding to port 0 lets the system pick an unused UDP port; the socket closes at the
            // end of the using block, which frees that port for the node to bind.
            using (Socket free = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                free.Bind(new IPEndPoint(IPAddress.Any, 0));
                node.ArcLinkXTPort = ((IPEndPoint)free.LocalEndPoint).Port;
            }
            obj = new ArcLinkXTObject(node) { objClass = ObjectClass.WireDrive };
            // The arguments run id, type, name, value, low, high, units, decimals, EE, class, as
            // the reads of 601 confirm: value 250, high 700, low 50, decimals 1. Trim's high limit
            // of 10 is what makes the write of 11 fail.
            obj.attributes.Add(new ByteAttribute(600, PropertyType.Unsigned1, "Trim", 3, 1, 10, Units.None, 0, AttributeEE.Saved, AttributeClass.Command));
            obj.attributes.Add(new ShortAttribute(601, PropertyType.Unsigned2, "Wire Speed", 250, 50, 700, Units.Other, 1, AttributeEE.Saved, AttributeClass.CommandSMem));
            obj.attributes.Add(new LongAttribute(602, PropertyType.Unsigned4, "Arc Time", 70000, 0, 1000000, Units.Seconds, 0, AttributeEE.NotSaved, AttributeClass.Command));
            obj.attributes.Add(new FloatAttribute(603, PropertyType.Float, "Gain", 1.5f, 0, 10, Units.None, 2, AttributeEE.Saved, AttributeClass.Command));
            obj.attributes.Add(new AsciiAttribute(604, "Wire", "Steel", Units.None, 0, AttributeEE.Saved, AttributeClass.Command));
            node.objects.Add(obj);
            // The peer listens on the node's port; MapTo only names the peer's address, and the
            // node stays unmapped until a test calls peer.Map.
            peer = standIn.Server.ArcLinkXT(node.ArcLinkXTPort);
            node.MapTo(IPAddress.Loopback);
        }

        public void Dispose()
        {
            node.Unmap();
            peer.Dispose();
            standIn.Dispose();
        }

        /// <summary>
        /// Enum arguments are cast to int for the peer; the defaults send a Value read or write in
        /// the Idle state, peer-to-peer, from source 0.
        /// </summary>
        private byte[] Send(int address, Service service, int id, byte[] payload = null, Property property = Property.Value, WeldSeqState state = WeldSeqState.Idle, AddressMode mode = AddressMode.PeerPeer, int source = 0)
            => peer.Send(address, (int)service, id, payload, (int)property, (int)state, (int)mode, source);

        private static byte[] BE16(int v) => PowerSourceServer.BE16(v);

        [Fact]
        public void RecognitionAndAssignmentMapTheNode()
        {
            Assert.False(node.Mapped);
            // Map returns the base address b; the node numbers its objects from it, so the test
            // object added in the constructor gets b + 1.
            int b = peer.Map();
            Assert.True(node.Mapped);
            Assert.Equal(1, node.NumberTimesMapped);
            Assert.Equal(new[] { b, b + 1 }, node.objects.Select(o => o.objAddress));
            // The second object's attribute 27 is expected to hold the base address as one byte.
            Assert.Equal(new byte[] { (byte)b }, Send(b + 1, Service.Read, 27));
            Assert.False(node.OnLine);
            // Writing 1 to attribute 23 of the first object brings the node online.
            Send(b, Service.Write, 23, new byte[] { 1 });
            Assert.True(node.OnLine);
            node.Unmap();
            Assert.False(node.Mapped);
            // An unmapped node no longer answers, so the timeout is shortened to make the expected
            // TimeoutException arrive quickly.
            peer.Timeout = 100;
            Assert.Throws<TimeoutException>(() => Send(b, Service.Read, 0));
        }

        [Fact]
        public void ServesReadsAndWritesOfEveryProperty()
        {
            int a = peer.Map() + 1;
            // Two-byte attributes come back big-endian: 250 is { 0, 250 }.
            Assert.Equal(BE16(250), Send(a, Service.Read, 601));
            Assert.Equal(new byte[] { (byte)AttributeClass.CommandSMem }, Send(a, Service.Read, 601, property: Property.Class));
            Assert.Equal(new byte[] { (byte)AttributeEE.Saved }, Send(a, Service.Read, 601, property: Property.EE));
            Assert.Equal(new byte[] { (byte)PropertyType.Unsigned2 }, Send(a, Service.Read, 601, property: Property.Type));
            Assert.Equal(new byte[] { (byte)Units.Other }, Send(a, Service.Read, 601, property: Property.Units));
            Assert.Equal(BE16(700), Send(a, Service.Read, 601, property: Property.HighLimit));
            Assert.Equal(BE16(50), Send(a, Service.Read, 601, property: Property.LowLimit));
            Assert.Equal(new byte[] { 1 }, Send(a, Service.Read, 601, property: Property.Decimal));
            Assert.Equal(Encoding.ASCII.GetBytes("Wire Speed\0"), Send(a, Service.Read, 601, property: Property.Name));
            Assert.Equal(new byte[] { 3 }, Send(a, Service.Read, 600));
            Assert.Equal(PowerSourceServer.BE32(70000), Send(a, Service.Read, 602));
            // Reverse turns BitConverter's little-endian float bytes (on a little-endian host)
            // into the big-endian order the node answers with.
            Assert.Equal(BitConverter.GetBytes(1.5f).Reverse(), Send(a, Service.Read, 603));
            Assert.Equal(Encoding.ASCII.GetBytes("Steel\0"), Send(a, Service.Read, 604));
            Assert.Equal(PropertyType.Ascii, (PropertyType)Send(a, Service.Read, 604, property: Property.Type)[0]);

            Send(a, Service.Write, 600, new byte[] { 7 });
            Send(a, Service.Write, 601, BE16(300));
            Send(a, Service.Write, 602, PowerSourceServer.BE32(90000));
            Send(a, Service.Write, 603, BitConverter.GetBytes(2.25f).Reverse().ToArray());
            Send(a, Service.Write, 604, Encoding.ASCII.GetBytes("Copper\0"));
            Assert.Equal(7, ((ByteAttribute)obj.attributes.Single(x => x.ALID == 600)).GetValue());
            Assert.Equal(300, ((ShortAttribute)obj.attributes.Single(x => x.ALID == 601)).GetValue());
            Assert.Equal(90000u, ((LongAttribute)obj.attributes.Single(x => x.ALID == 602)).GetValue());
            Assert.Equal(2.25f, ((FloatAttribute)obj.attributes.Single(x => x.ALID == 603)).GetValue());
            Assert.Equal("Copper", ((AsciiAttribute)obj.attributes.Single(x => x.ALID == 604)).GetValue());

            // 11 is above Trim's high limit of 10, so the value stays 7 from the write above.
            Assert.Equal((int)ErrorCode.AttributeHighLimit, Assert.Throws<DeviceError>(() => Send(a, Service.Write, 600, new byte[] { 11 })).Code);
            // Attribute 0 is read-only, so the write is refused whatever value it carries.
            Assert.Equal((int)ErrorCode.AttributeReadOnly, Assert.Throws<DeviceError>(() => Send(a, Service.Write, 0, BE16(2))).Code);
            Assert.Equal((int)ErrorCode.AttributeNotFound, Assert.Throws<DeviceError>(() => Send(a, Service.Read, 999)).Code);
        }

        [Fact]
        public void WriteInAStateIsReadBackInThatState()
        {
            int a = peer.Map() + 1;
            // A write in the Start state is kept apart from the Idle value: Start reads back 300
            // while the default Idle read still gives 250.
            Send(a, Service.Write, 601, BE16(300), state: WeldSeqState.Start);
            Assert.Equal(BE16(300), Send(a, Service.Read, 601, state: WeldSeqState.Start));
            Assert.Equal(BE16(250), Send(a, Service.Read, 601));
            // These attributes are added after mapping, and the node still serves separate Start
            // and Idle values for them.
            obj.attributes.Add(new LongAttribute(605, PropertyType.Unsigned4, "Burnback", 70000, 0, 1000000, Units.Seconds, 0, AttributeEE.NotSaved, AttributeClass.CommandSMem));
            obj.attributes.Add(new FloatAttribute(606, PropertyType.Float, "Slope", 1.5f, 0, 10, Units.None, 2, AttributeEE.Saved, AttributeClass.CommandSMem));
            Send(a, Service.Write, 605, PowerSourceServer.BE32(5000), state: WeldSeqState.Start);
            Assert.Equal(PowerSourceServer.BE32(5000), Send(a, Service.Read, 605, state: WeldSeqState.Start));
            Assert.Equal(PowerSourceServer.BE32(70000), Send(a, Service.Read, 605));
            Send(a, Service.Write, 606, BitConverter.GetBytes(2.25f).Reverse().ToArray(), state: WeldSeqState.Start);
            Assert.Equal(BitConverter.GetBytes(2.25f).Reverse(), Send(a, Service.Read, 606, state: WeldSeqState.Start));
            Assert.Equal(BitConverter.GetBytes(1.5f).Reverse(), Send(a, Service.Read, 606));
        }

        [Fact]
        public void ServesSearchBlockReadAndGroups()
        {
            int a = peer.Map() + 1;
            // AttributeSearch: [start u16][flags 4 = class][class][type][EE][max]
            Assert.Equal(new byte[] { 2, 88, 2, 90, 2, 91, 2, 92 }, Send(a, Service.Action, 8, new byte[] { 2, 88, 4, (byte)AttributeClass.Command, 0, 0, 10 }));
            Assert.Equal(BE16((int)ObjectClass.WireDrive).Concat(new byte[] { 1, 0, 1 }), Send(a, Service.BlockRead, 0));

            // After group address 9 is assigned, a PeerPeers read sent to 9 reaches the object;
            // once it is removed, the same read times out.
            Send(a, Service.Action, (int)Actions.General.AssignGroupAddress, new byte[] { 9 });
            Assert.Equal(new byte[] { 3 }, Send(9, Service.Read, 600, mode: AddressMode.PeerPeers));
            Send(a, Service.Action, (int)Actions.General.RemoveGroupAddress, new byte[] { 9 });
            peer.Timeout = 100;
            Assert.Throws<TimeoutException>(() => Send(9, Service.Read, 600, mode: AddressMode.PeerPeers));
        }

        [Fact]
        public void RunsTheObjectsOwnActions()
        {
            int a = peer.Map() + 1;
            // The handler answers action 0x300 with its payload reversed and returns null for any
            // other id, which the node reports as ActionNotFound for 0x301.
            obj.OnAction += (id, bytes, offset, count) => id == 0x300 ? bytes.Skip(offset).Take(count).Reverse().ToArray() : null;
            Assert.Equal(new byte[] { 3, 2, 1 }, Send(a, Service.Action, 0x300, new byte[] { 1, 2, 3 }));
            // The test action answers like a memory read: [count u16][count bytes from the seed].
            byte[] test = Send(a, Service.Action, 27, BE16(4).Concat(PowerSourceServer.BE32(0x12)).Concat(PowerSourceServer.BE32(0x08675309)).ToArray());
            // The reply opens with the count 4 as two bytes, followed by four bytes.
            Assert.Equal(new byte[] { 0, 4, 2, 3, 4, 5 }, test);
            Assert.Equal((int)ErrorCode.ActionNotFound, Assert.Throws<DeviceError>(() => Send(a, Service.Action, 0x301)).Code);
        }

        [Fact]
        public void HibernateAttributeAndBootstrap()
        {
            // The hibernate attribute is added before mapping; it reads 1 until the write of 0.
            obj.AddHibernateAttribute();
            int a = peer.Map() + 1;
            Assert.Equal(new byte[] { 1 }, Send(a, Service.Read, 0x7A70));
            Send(a, Service.Write, 0x7A70, new byte[] { 0 });
            Assert.Equal(new byte[] { 0 }, Send(a, Service.Read, 0x7A70));

            // Bootstrap drops the mapping and every object reports class 65534 until it leaves it.
            Send(a, Service.Write, 24, new byte[] { 1 });
            // Entering bootstrap through attribute 24 unmaps the node, and the class attribute
            // then reads 65534.
            Assert.True(node.Bootstrap);
            Assert.False(node.Mapped);
            Assert.Equal(BE16(65534), Send(a, Service.Read, 4));
            // Mapping again gives the same base address and counts as the node's second mapping.
            Assert.Equal(a - 1, peer.Map());
            Assert.Equal(2, node.NumberTimesMapped);
            Send(a, Service.Write, 24, new byte[] { 0 });
            Assert.Equal(BE16((int)ObjectClass.WireDrive), Send(a, Service.Read, 4));
        }

        [Fact]
        public void RaisesEventsForTheMessagesTheyName()
        {
            int a = peer.Map() + 1;
            List<string> seen = new List<string>();
            // Each handler records its arguments as text, so the final assertion checks both the
            // order and the decoded values.
            node.OnAction2Msg += (grp, inst, msk, addr, cls) => seen.Add($"group {grp} {inst} {msk} {addr} {cls}");
            node.OnHiSpeedFBMsg += (o, fb1, fb2) => seen.Add($"feedback {o} {fb1} {fb2}");
            node.OnArcStatusMsg += status => seen.Add($"arc {status}");
            node.OnAttributeChangeMsg += (o, alid, len, data) => seen.Add($"change {o} {alid} {len} {data}");

            // The bytes 3, 1, 8, 5 become group, instance, mask and address, and the last two, {
            // 0, 2 }, give class 2.
            Send(a, Service.Action, (int)Actions.General.GroupData, new byte[] { 3, 1, 8, 5, 0, 2 });
            // The payload holds the two feedback values 1200 and 345; source 1 becomes the object
            // number in the event.
            Send(a, Service.BlockUnconfEvent, 0x0208, BE16(1200).Concat(BE16(345)).ToArray(), source: 1);
            // 0x8001 reaches the handler as the status 32769.
            Send(a, Service.UnconfEvent, 0x0202, BE16(0x8001), source: 1);
            // The payload reaches the handler as attribute 517 with length 2 and value 2600; the
            // middle two bytes do not appear in the recorded text.
            Send(a, Service.Event, 0, BE16(517).Concat(BE16(0)).Concat(BE16(2600)).ToArray(), source: 1);
            Assert.Equal(new[] { "group 3 1 8 5 2", "feedback 1 1200 345", "arc 32769", "change 1 517 2 2600" }, seen);
        }

        [Fact]
        public void NodeReadsWritesAndCallsThePowerSourceThroughCnx()
        {
            // Before the peer maps the node, calls through cnx fail with ConnectionNotEstablished
            // instead of reaching the power source.
            Assert.Equal(ServerError.ConnectionNotEstablished, Assert.Throws<ServerException>(() => obj.cnx.Noop(1)).error);
            peer.Map();
            Assert.Equal("K3000-1", obj.cnx.ReadStringAttribute(0, Attributes.General.ModuleModelNumber));
            // The value of attribute 517 on object 1 comes back as the text "250".
            Assert.Equal("250", obj.cnx.ReadAttribute(1, 517));
            obj.cnx.WriteShortAttribute(1, 513, 7);
            Assert.Equal(7, standIn.Machine.Find(1).Find(513).Value);
            obj.cnx.Noop(1);
            // An action number the power source does not serve surfaces as ArcLinkError with
            // ActionNotFound.
            Assert.Equal(ErrorCode.ActionNotFound, Assert.Throws<ArcLinkError>(() => obj.cnx.Action(1, 99, null)).error);
        }

        [Fact]
        public void NodeHearsAgainAfterItsRequestFoundNoPeer()
        {
            int a = peer.Map() + 1;
            peer.Dispose();
            // With the peer gone, the request goes unanswered, so a short timeout keeps the
            // expected TimedOut failure fast.
            obj.cnx.Timeout = 200;
            // No peer on its port: the request is refused, and the node's receive sees a reset.
            Assert.Equal(ServerError.TimedOut, Assert.Throws<ServerException>(() => obj.cnx.Noop(1)).error);
            // A new peer on the same port still reaches the node, showing its receive kept running
            // after the refused request.
            using (ArcLinkXTPeer back = standIn.Server.ArcLinkXT(node.ArcLinkXTPort))
                Assert.Equal(new byte[] { 3 }, back.Send(a, (int)Service.Read, 600));
        }

        [Fact]
        public void AttributeSearchReturnsAtMostTheMaximum()
        {
            int a = peer.Map() + 1;
            // With no filter flags and a maximum of 2, only the first two ids from 600 come back:
            // 600 and 601.
            Assert.Equal(new byte[] { 2, 88, 2, 89 }, Send(a, Service.Action, 8, new byte[] { 2, 88, 0, 0, 0, 0, 2 }));
        }
    }
}

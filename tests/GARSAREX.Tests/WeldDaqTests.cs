using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no two tests here try to hold
    /// the port at once.
    /// </summary>
    [Collection("UDP 4320")] // the discovery stand-in binds the same port
    public class WeldDaqTests
    {
        /// <summary>
        /// The sequencer (object 0) traces the weld output; an Ethernet object 3 streams a ramp
        /// (scaled by 5/2, offset 4, one decimal) and a given waveform (signed, two decimals).
        /// </summary>
        private static Machine DaqMachine()
        {
            // Object 0's channel list replaces the default one, and each channel's list position
            // is the id it reads back with, so Weld Mode State is channel 2.
            Machine m = StandIn.DefaultMachine();
            m.Find(0).DaqChannels = new List<DaqChannel>
            {
                new DaqChannel { Name = "Raw Voltage", Signal = "Voltage", ArcLinkType = 8, Decimals = 3 },
                new DaqChannel { Name = "Raw Current", Signal = "Current", Decimals = 1 },
                new DaqChannel { Name = "Weld Mode State", Signal = "State", ArcLinkType = 10, ResMax = 8, ResCurrent = 8 },
                new DaqChannel { Name = "Wire Speed", Multiplier = 5, Divisor = 2, Decimals = 1 },
            };
            // Thirty bytes of trace hold ten points of three bytes each, one 16-bit and one 8-bit
            // value: the ten points ReadsTheInternalBufferBack expects.
            m.Find(0).TraceSize = 30;
            // Arc Voltage's samples read back with two decimals as 15, -2.5 and 30, the waveform
            // Received.Check cycles through.
            m.Objects.Add(new MachineObject
            {
                Number = 3, ClassId = 8, SiliconSerial = 4100,
                DaqChannels =
                {
                    new DaqChannel { Name = "Arc Current", Multiplier = 5, Divisor = 2, Decimals = 1, Offset = 4, High = 4000 },
                    new DaqChannel { Name = "Arc Voltage", ArcLinkType = 8, Decimals = 2, Samples = { 1500, -250, 3000 } },
                },
            });
            return m;
        }

        [Fact]
        public void ListsDescribesAndSetsChannelsAndTriggers()
        {
            using (StandIn standIn = new StandIn(DaqMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Only the sequencer takes the general DAQ calls and only object 3 takes the
                // Ethernet ones, so each support check fails on the other object.
                Assert.True(WeldDaq.GeneralWeldDaqIsSupported(cnx, 0));
                Assert.False(WeldDaq.GeneralWeldDaqIsSupported(cnx, 1));
                Assert.True(WeldDaq.EthernetWeldDaqIsSupported(cnx, 3));
                Assert.False(WeldDaq.EthernetWeldDaqIsSupported(cnx, 0));

                Assert.Equal(new[] { "Raw Voltage", "Raw Current", "Weld Mode State", "Wire Speed" },
                    WeldDaq.GetWeldDaqChannels(cnx, 0).Select(c => c.name));
                WeldDaqChannel state = WeldDaq.GetWeldDaqChannelInfo(cnx, 0, 2);
                // The model's ArcLinkType 10 reads back as PropertyType.Unsigned1, and ResMax 8
                // comes back unchanged.
                Assert.Equal((2u, 8u, ArcLink.PropertyType.Unsigned1), (state.channelId, state.resMax, state.arcLinkType));
                List<WeldDaqChannel> channels = WeldDaq.GetWeldDaqChannels(cnx, 3);
                WeldDaqChannel current = WeldDaq.GetWeldDaqChannelInfo(cnx, 3, 0);
                // No Frequency was set on the model, so 10000 is the reported default; the limits
                // are the scaled forms of High 4000 and Low 0.
                Assert.Equal(("Arc Current", 10000u, 1000.4, 0.4), (current.name, current.frequency, current.highLimit, current.lowLimit));
                Assert.Equal("Arc Voltage", channels[1].name);

                // Ethernet object: rate, and each channel's id and resolution.
                WeldDaq daq = new WeldDaq();
                // Only the first channel's resolution is changed; the second keeps 16, as the
                // recorded setup shows.
                channels[0].resCurrent = 12;
                daq.SetWeldDaqChannels(cnx, 3, channels, 5000);
                DaqSetup setup = standIn.Machine.Find(3).Daq;
                Assert.Equal(5000, setup.Frequency);
                // The setup is stored as (channel id, resolution) pairs in the order the list was
                // passed.
                Assert.Equal(new[] { (0, 12), (1, 16) }, setup.Channels);
                // A trigger value goes out in the channel's raw units: 250 A is (996 + 4) * 5 / 2 / 10.
                daq.SetWeldDaqTriggers(cnx, 3, new List<WeldDaqTrigger> { new WeldDaqTrigger { channel = current, condition = 2, value = 250 } }, true, 10, 20);
                // Passing true for all triggers is recorded as 1, next to the pre- and
                // post-trigger counts of 10 and 20.
                Assert.Equal((1u, 10u, 20u), (setup.AllTriggers, setup.PreCount, setup.PostCount));
                Assert.Equal(new[] { (0u, 2u, 996u) }, setup.Triggers);

                // General object: the internal-trace and wrap flags.
                daq.SetWeldDaqChannels(cnx, 0, new List<WeldDaqChannel> { state }, 10000, true, true);
                setup = standIn.Machine.Find(0).Daq;
                // The two trailing flags of SetWeldDaqChannels land in the setup's Internal and
                // Wrap fields.
                Assert.Equal((10000, true, true), (setup.Frequency, setup.Internal, setup.Wrap));
                Assert.Equal(new[] { (2, 8) }, setup.Channels);
                daq.StartWeldDaq(cnx, 3, false); // closes the PC's UDP port that SetWeldDaqChannels opened
            }
        }

        /// <summary>Collects what the two events hand over: both channels per point, and the raw data size per packet.</summary>
        private sealed class Received
        {
            /// <summary>
            /// Each Points entry holds sample i of channel 0 and channel 1, so both channels must
            /// have the same count per callback.
            /// </summary>
            public readonly List<(double Current, double Voltage)> Points = new List<(double, double)>();
            public readonly List<(uint Sequence, int Offset, int Bytes)> Raw = new List<(uint, int, int)>();

            public Received(WeldDaq daq)
            {
                // The events fire on receive threads, so every list access, including Check's,
                // takes the same lock.
                daq.OnReceiveWeldDaqData += (data, n, sequence) => { lock (this) for (int i = 0; i < n; i++) Points.Add((data[0, i], data[1, i])); };
                daq.OnReceiveRawDaqData += (data, offset, bytes, sequence, suspect) => { lock (this) Raw.Add((sequence, offset, bytes)); };
            }

            /// <summary>All packets came, with the ramp and waveform scaled as the channel records say.</summary>
            public void Check()
            {
                // Waits up to five seconds for as many raw packets as the server sends, then
                // compares under the lock.
                Assert.True(SpinWait.SpinUntil(() => { lock (this) return Raw.Count == PowerSourceServer.DaqPackets; }, 5000));
                lock (this)
                {
                    double[] voltage = { 15, -2.5, 30 };
                    // Point k carries current (k + 4) * 5 / 2 / 10, so k = 0 gives 1.0 and k = 99
                    // gives 25.75, and voltage index k % 3.
                    Assert.Equal(Enumerable.Range(0, 100).Select(k => ((k + 4) * 5.0 / 2 / 10, voltage[k % 3])), Points);
                    // After the 12-byte header, 25 points of two 16-bit values.
                    Assert.Equal(new[] { (0u, 12, 100), (1u, 12, 100), (2u, 12, 100), (3u, 12, 100) }, Raw);
                }
            }
        }

        [Fact]
        public void StreamsOverTheConnectionsOwnSocket()
        {
            using (StandIn standIn = new StandIn(DaqMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // With IsVirtualPort set, this test expects the data to come back over the TCP
                // connection itself rather than a separate UDP port.
                cnx.IsVirtualPort = true;
                WeldDaq daq = new WeldDaq();
                daq.SetWeldDaqChannels(cnx, 3, WeldDaq.GetWeldDaqChannels(cnx, 3), 10000);
                Received received = new Received(daq);
                daq.StartWeldDaq(cnx, 3, true);
                received.Check();
                // The stream is stopped before the model is changed and a second run starts.
                daq.StartWeldDaq(cnx, 3, false);
                // An empty frame (size 0) before each packet is passed over.
                standIn.Machine.Find(3).DaqEmptyFrames = true;
                // A fresh collector counts from zero; the earlier one stays subscribed but is no
                // longer checked.
                received = new Received(daq);
                daq.StartWeldDaq(cnx, 3, true);
                received.Check();
                daq.StartWeldDaq(cnx, 3, false);
                // A plain attribute read after both runs shows the connection still answers
                // ordinary requests once streaming stops.
                Assert.Equal("K3000-1", cnx.ReadStringAttribute(0, ArcLink.Attributes.General.ModuleModelNumber));
            }
        }

        [Fact]
        public void ReadsTheInternalBufferBack()
        {
            using (StandIn standIn = new StandIn(DaqMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                List<WeldDaqChannel> channels = WeldDaq.GetWeldDaqChannels(cnx, 0);
                WeldDaq daq = new WeldDaq();
                // The channels go in reversed (3, then 2) with the internal trace on and wrap off,
                // so the buffer's order follows this list, not the ids.
                daq.SetWeldDaqChannels(cnx, 0, new List<WeldDaqChannel> { channels[3], channels[2] }, 10000, true, false);
                daq.StartWeldDaq(cnx, 0, true);
                daq.StartWeldDaq(cnx, 0, false);
                List<WeldDaqChannel> traced = new List<WeldDaqChannel>();
                // ReadInternalDaqBuffer fills traced with the channel records in buffer order and
                // returns one row per channel.
                double[,] buffer = WeldDaq.ReadInternalDaqBuffer(cnx, 0, traced);
                Assert.Equal(new[] { ("Wire Speed", 10000u), ("Weld Mode State", 10000u) }, traced.Select(c => (c.name, c.frequency)));
                // 30 bytes of 3-byte points: the ramp, and the idle output state.
                Assert.Equal(Enumerable.Range(0, 10).Select(k => (k * 5.0 / 2 / 10, 0.0)), Enumerable.Range(0, 10).Select(k => (buffer[0, k], buffer[1, k])));
            }
        }

        [Fact]
        public void InductanceTestFindsTheLoadsResistanceAndInductance()
        {
            Machine m = DaqMachine();
            // The load's resistance and inductance are what DoTest must measure back.
            m.LoadResistance = 0.01;
            m.LoadInductance = 20e-6;
            // DoTest needs a weld mode with the InductanceTest descriptor to run in.
            m.WeldModes.Add(new WeldMode { Number = 200, Descriptor = (uint)ArcLink.ModeDescriptor.InductanceTest, ProcessName = "Inductance" });
            MachineObject wc = m.Find(1);
            wc.Inductance = new InductanceParams();
            // These three controller attributes are changed by the test and must hold their prior
            // values afterwards, as checked below.
            wc.Attributes.Add(new MachineAttribute { Id = 512, Name = "OutputCommand", Type = 0, High = 1 });
            wc.Attributes.Add(new MachineAttribute { Id = 0x7818, Name = "AutoSenseLeadEnable", Type = 0, High = 1, Value = 1 });
            wc.Attributes.Add(new MachineAttribute { Id = 0x7819, Name = "VoltageMatrixManualSel", Type = 10, Value = 2 });
            // A 750-byte trace gives the test enough points to build several windows.
            m.Find(0).TraceSize = 750;
            string log = Path.GetTempFileName();
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                InductanceTest test = new InductanceTest();
                // Each table row holds a window's current (column 0) and its inductance in
                // microhenries (column 1).
                double[,] table = test.DoTest(cnx, log);
                Assert.Equal(0.01, test.Resistance, 6);
                Assert.InRange(test.Inductance, 19.8e-6, 20.2e-6);
                // Current falling window by window, each giving about 20 uH.
                Assert.True(table.GetLength(0) > 5);
                for (int i = 0; i < table.GetLength(0); i++)
                {
                    Assert.InRange(table[i, 1], 19.5, 20.5);
                    if (i > 0) Assert.True(table[i, 0] < table[i - 1, 0]);
                }
                // The first window starts from the highest current, between 250 and 270.1.
                Assert.InRange(table[0, 0], 250, 270.1);
                // The machine is set back as it was.
                Assert.Equal((5.0, 1.0, 2.0), (wc.Find(513).Value, wc.Find(0x7818).Value, wc.Find(0x7819).Value));

                // The controller listed after the Ethernet object, and a pulse (1 ms at 5 kHz: 5
                // samples) shorter than the idle before it: the resistance is still the pulse's.
                wc.Number = 4;
                wc.Inductance.PulseMs = 1;
                m.Find(0).DaqChannels[0].Frequency = 5000;
                test.DoTest(cnx, log);
                Assert.Equal(0.01, test.Resistance, 6);
            }
            File.Delete(log);
        }

        /// <summary>
        /// setns moves only the calling thread into the namespace named by the file descriptor.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int setns(int fd, int nstype);

        private static void Ip(string args)
        {
            // Uses /usr/sbin/ip when it exists and otherwise looks ip up on the PATH; stderr is
            // captured for the error message.
            ProcessStartInfo info = new ProcessStartInfo(File.Exists("/usr/sbin/ip") ? "/usr/sbin/ip" : "ip", args) { RedirectStandardError = true };
            using (Process p = Process.Start(info))
            {
                // Stderr is read to its end before waiting, so a full pipe cannot block the child
                // while this thread waits on it.
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException("ip " + args + ": " + error);
            }
        }

        /// <summary>Runs start on a thread that has joined the network namespace, so the sockets it opens live there.</summary>
        private static T InNamespace<T>(string ns, Func<T> start)
        {
            T result = default(T);
            Exception error = null;
            // A separate thread is used because setns switches only that thread, leaving the test
            // thread in the host namespace.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The handle is closed once setns returns; the thread stays in the namespace.
                    using (SafeFileHandle h = File.OpenHandle("/var/run/netns/" + ns))
                        if (setns((int)h.DangerousGetHandle(), 0x40000000 /* CLONE_NEWNET */) != 0) throw new Win32Exception();
                    result = start();
                }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            // An error from the thread, including a failed setns, is thrown again on the calling
            // thread.
            if (error != null) throw error;
            return result;
        }

        /// <summary>
        /// StartWeldDaq names the adapter that holds the connection's local address, which loopback
        /// never is: the stand-in runs in a network namespace of its own, behind a veth pair.
        /// </summary>
        [Fact]
        public void StreamsOverUdpToThePcsAdapter()
        {
            int pid = Environment.ProcessId;
            // Names carry the process id so parallel runs don't clash; the modulus keeps the
            // interface names within Linux's 15-character limit.
            string ns = "garsarex-daq-" + pid, host = "gdaq" + pid % 1000000, peer = "gdaqp" + pid % 1000000;
            // A /30 holds exactly the two addresses .1 and .2; the third octet runs from 1 to 250.
            string hostIp = "10.254." + (pid % 250 + 1) + ".1", nsIp = "10.254." + (pid % 250 + 1) + ".2";
            // The namespace is created first so the finally block can always delete it.
            Ip("netns add " + ns);
            try
            {
                Ip("link add " + host + " type veth peer name " + peer);
                Ip("link set " + peer + " netns " + ns);
                Ip("addr add " + hostIp + "/30 dev " + host);
                Ip("link set " + host + " up");
                Ip("-n " + ns + " addr add " + nsIp + "/30 dev " + peer);
                Ip("-n " + ns + " link set " + peer + " up");
                // Waits up to five seconds until the host end of the pair reports up before any
                // traffic is sent.
                Assert.True(SpinWait.SpinUntil(() => File.ReadAllText("/sys/class/net/" + host + "/operstate").Trim() == "up", 5000));
                Machine machine = DaqMachine();
                // The library receives from the device's port 4321, so the stand-in takes it there.
                using (PowerSourceServer server = InNamespace(ns, () => new PowerSourceServer(machine).Start(IPAddress.Parse(nsIp), 4321)))
                {
                    GARSAREX_TcpConnection cnx = new GARSAREX_TcpConnection(nsIp, 4321);
                    cnx.Connect();
                    WeldDaq daq = new WeldDaq();
                    List<WeldDaqChannel> channels = WeldDaq.GetWeldDaqChannels(cnx, 3);
                    daq.SetWeldDaqChannels(cnx, 3, channels, 10000);
                    Received received = new Received(daq);
                    daq.StartWeldDaq(cnx, 3, true);
                    received.Check();
                    daq.StartWeldDaq(cnx, 3, false);

                    // An object that streams only through the server: the stream is asked for with CreateUDP.
                    machine.Find(3).DaqByServer = true;
                    daq.SetWeldDaqChannels(cnx, 3, channels, 10000);
                    received = new Received(daq);
                    daq.StartWeldDaq(cnx, 3, true, 3, 3);
                    received.Check();
                    daq.StartWeldDaq(cnx, 3, false, 3, 3);
                    cnx.Disconnect();
                }
            }
            finally
            {
                // Deleting one end of a veth pair removes both; a failure here is ignored so the
                // namespace is still deleted.
                try { Ip("link del " + host); } catch (InvalidOperationException) { }
                Ip("netns del " + ns);
            }
        }
    }
}

// Part of the stand-in for the welding power source: weld data acquisition (DAQ) channels, their
// samples streamed to the PC or traced into the memory image, and the output pulse of the
// inductance test.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PowerSource
{
    /// <summary>One DAQ channel of an object (its number is its place in the list).</summary>
    public class DaqChannel
    {
        public string Name { get; set; } = "";
        public int Frequency { get; set; } = 10000;
        public int Multiplier { get; set; } = 1;
        public int Divisor { get; set; } = 1;
        public int Offset { get; set; }
        public int ResMax { get; set; } = 16;
        public int ResMin { get; set; } = 1;
        public int ResCurrent { get; set; } = 16;
        public int ChannelType { get; set; }
        public int Decimals { get; set; }
        public int Units { get; set; }
        public int ArcLinkType { get; set; } = 11;
        public int High { get; set; } = 65535;
        public int Low { get; set; }
        public int Stream { get; set; }
        /// <summary>A given waveform (raw values, repeated); with none the channel is a ramp 0, 1, 2...</summary>
        public List<double> Samples { get; set; } = new List<double>();
        /// <summary>"Voltage", "Current" or "State": the channel measures the weld output instead.</summary>
        public string Signal { get; set; }
    }

    /// <summary>What SetWeldDaqChannels, SetWeldDaqTriggers and StartWeldDaq set on an object.</summary>
    public class DaqSetup
    {
        public int Frequency;
        public List<(int Id, int Res)> Channels = new List<(int, int)>();
        public bool Internal, Wrap, Tracing;
        /// <summary>The weld controller whose output pulsed while tracing, or null.</summary>
        public MachineObject Pulse;
        public int TraceBytes, HeaderBytes;
        public uint AllTriggers, PreCount, PostCount;
        public List<(uint Channel, uint Condition, uint Value)> Triggers = new List<(uint, uint, uint)>();
    }

    /// <summary>The inductance-test parameters of a weld controller (currents in A, times in ms).</summary>
    public class InductanceParams
    {
        public double PulseLevel { get; set; } = 300;
        public int PulseMs { get; set; } = 4;
        public int OffMs { get; set; } = 8;
        public double IStart { get; set; } = 270;
        public double IEnd { get; set; } = 150;
        public int RCheckStart { get; set; } = 50;
        public int RCheckEnd { get; set; } = 90;
        /// <summary>The output's voltage drop (V) against current (A), as the library interpolates it.</summary>
        public List<double> Amperage { get; set; } = new List<double> { 1, 50, 100, 200, 300 };
        public List<double> Voltage { get; set; } = new List<double> { 0, 0, 0, 0, 0 };
    }

    public partial class Machine
    {
        /// <summary>The load on the output studs: ohms and henries.</summary>
        public double LoadResistance { get; set; } = 0.01;
        public double LoadInductance { get; set; } = 20e-6;
    }

    public partial class MachineObject
    {
        public List<DaqChannel> DaqChannels { get; set; } = new List<DaqChannel>();
        /// <summary>The internal trace buffer in the memory image, and its size in bytes.</summary>
        public uint TraceAddress { get; set; } = 0x40000;
        public int TraceSize { get; set; } = 1000;
        /// <summary>The Ethernet object streams only when the server is asked (CreateUDP).</summary>
        public bool DaqByServer { get; set; }
        /// <summary>Over the connection's own socket, an empty frame (size 0) goes before each packet.</summary>
        public bool DaqEmptyFrames { get; set; }
        public InductanceParams Inductance { get; set; }
        public DaqSetup Daq;
    }

    public partial class PowerSourceServer
    {
        /// <summary>Packets a stream start sends, and points in each.</summary>
        public const int DaqPackets = 4, DaqPoints = 25;
        /// <summary>Idle samples a trace holds before the output pulse.</summary>
        public const int PulsePre = 10;

        private void RegisterWeldDaq()
        {
            foreach (bool eth in new[] { false, true })
            {
                void Add(int general, int ethernet, Func<Request, byte[]> f)
                {
                    Func<Request, byte[]> g = req => req.Object.DaqChannels.Count > 0 ? f(req) : throw new DeviceError(ActionNotFound);
                    if (eth) ClassActions[(8, ethernet)] = g; else GeneralActions[general] = g;
                }
                Add(47, 518, req => BE16(req.Object.DaqChannels.Count));
                Add(48, 519, req => ChannelRecord(req.Object, eth ? req.Payload[0] : U16(req.Payload, 0)));
                Add(49, 520, req => { SetChannels(req.Object, req.Payload, eth); return null; });
                Add(55, 521, req => TraceInfo(req.Object));
                Add(56, 522, req => { SetTriggers(req.Object, req.Payload); return null; });
                Add(58, 525, req => { StartDaq(req, eth); return null; });
            }
            // CreateUDP: [port u16][enable][data id][10 u16][target object][0][0 u16]
            ServerCommands[14] = (payload, client) =>
            {
                MachineObject o = Machine.Find(payload[6]) ?? throw new ServerFault(FunctionNotImplemented);
                if (payload[2] == 1) SendDatagrams(o, new IPEndPoint(client.Remote.Address, U16(payload, 0)));
                return new byte[0];
            };
            WriteEffects[512] = (req, a) => // OutputCommand of a weld controller: in an inductance-test mode the output pulses
            {
                int mode = (int)(req.Object.Find(513)?.Value ?? -1);
                if (req.Object.ClassId != 1 || a.Value == 0 || !Machine.WeldModes.Any(m => m.Number == mode && (m.Descriptor & 0x00200000) != 0)) return;
                foreach (MachineObject o in Machine.Objects.Where(o => o.Daq != null && o.Daq.Tracing))
                    o.Daq.Pulse = req.Object;
            };
            ClassActions[(1, 527)] = req => // GetInductanceTestParams: [0 u16] then words, tables at 18 and 38
            {
                InductanceParams p = req.Object.Inductance ?? throw new DeviceError(ActionNotFound);
                byte[] r = new byte[38 + 2 * p.Voltage.Count];
                int[] words = { (int)Math.Round(p.PulseLevel * 20.48), p.PulseMs, p.OffMs, (int)Math.Round(p.IStart * 20.48),
                    (int)Math.Round(p.IEnd * 20.48), p.RCheckStart, p.RCheckEnd, p.Amperage.Count };
                for (int i = 0; i < words.Length; i++) BE16(words[i]).CopyTo(r, 2 + 2 * i);
                for (int i = 0; i < p.Amperage.Count; i++) BE16((int)Math.Round(p.Amperage[i] * 20.48)).CopyTo(r, 18 + 2 * i);
                for (int i = 0; i < p.Voltage.Count; i++) BE16((int)Math.Round(p.Voltage[i] * 102.4)).CopyTo(r, 38 + 2 * i);
                return r;
            };
        }

        private byte[] ChannelRecord(MachineObject o, int id)
        {
            if (id >= o.DaqChannels.Count) throw new DeviceError(AttributeLimitError);
            DaqChannel c = o.DaqChannels[id];
            byte[] r = new byte[92];
            System.Text.Encoding.ASCII.GetBytes(c.Name).CopyTo(r, 0);
            int[] fields = { c.Frequency, id, c.Multiplier, c.Divisor, c.Offset, c.ResMax, c.ResMin, c.ResCurrent, c.ChannelType,
                c.Decimals, c.Units, c.ArcLinkType, c.High, c.Low, c.Stream };
            for (int i = 0; i < fields.Length; i++) BE32((uint)fields[i]).CopyTo(r, 32 + 4 * i);
            return r;
        }

        /// <summary>General: [rate/10][count][res u16, id u16]...; Ethernet: [rate/10][pre][post][count][res &lt;&lt; 10 | id]...</summary>
        private void SetChannels(MachineObject o, byte[] p, bool eth)
        {
            int at = eth ? 6 : 2, flags = U16(p, at);
            DaqSetup d = o.Daq = new DaqSetup { Frequency = U16(p, 0) * 10, Internal = (flags & 0x8000) != 0, Wrap = (flags & 0x4000) != 0 };
            for (int i = 0; i < (flags & 0x3FFF); i++)
                d.Channels.Add(eth ? (U16(p, at + 2 + 2 * i) & 0x3FF, U16(p, at + 2 + 2 * i) >> 10) : (U16(p, at + 4 + 4 * i), U16(p, at + 2 + 4 * i)));
        }

        /// <summary>[count u32][all u32][pre u32][post u32][0 u32] then [channel u32][condition u32][raw value u32] each.</summary>
        private void SetTriggers(MachineObject o, byte[] p)
        {
            DaqSetup d = o.Daq ?? (o.Daq = new DaqSetup());
            d.AllTriggers = U32(p, 4); d.PreCount = U32(p, 8); d.PostCount = U32(p, 12);
            d.Triggers = Enumerable.Range(0, (int)U32(p, 0)).Select(i => (U32(p, 20 + 12 * i), U32(p, 24 + 12 * i), U32(p, 28 + 12 * i))).ToList();
        }

        /// <summary>[ip 4][mac 6][port u16][enable][data id]: trace internally, frame on this socket (ip 0) or send datagrams.</summary>
        private void StartDaq(Request req, bool eth)
        {
            MachineObject o = req.Object;
            DaqSetup d = o.Daq;
            bool enable = req.Payload[12] == 1;
            if (d == null && enable) throw new DeviceError(AttributeLimitError);
            if (d == null) return;
            if (d.Internal)
            {
                if (enable) { d.Tracing = true; d.Pulse = null; d.TraceBytes = 0; }
                else if (d.Tracing) { d.Tracing = false; WriteTrace(o); }
                return;
            }
            if (!enable) return;
            if (eth && o.DaqByServer) throw new DeviceError(ActionNotFound);
            IPAddress ip = new IPAddress(req.Payload.Take(4).ToArray());
            if (!ip.Equals(IPAddress.Any))
            {
                SendDatagrams(o, new IPEndPoint(ip, U16(req.Payload, 10)));
                return;
            }
            // Over the connection's own socket: the frames follow the reply.
            List<byte> frames = new List<byte>();
            for (int n = 0; n < DaqPackets; n++)
            {
                byte[] packet = Packet(o, n);
                if (o.DaqEmptyFrames) frames.AddRange(new byte[] { 0xF0, 0xF0, 0, 0, 0, 0 }); // sync, size 0, checksum 0
                frames.AddRange(new byte[] { 0xF0, 0xF0 }.Concat(BE16(packet.Length)).Concat(packet).Concat(BE16(packet.Sum(b => b))));
            }
            Client client = req.Client;
            new Thread(() => { Thread.Sleep(50); try { client.Send(frames.ToArray()); } catch { } }) { IsBackground = true }.Start();
        }

        private void SendDatagrams(MachineObject o, IPEndPoint to)
        {
            if (o.Daq == null) throw new ServerFault(FunctionNotImplemented);
            for (int n = 0; n < DaqPackets; n++) udp.SendTo(Packet(o, n), to);
        }

        /// <summary>[count u16][rate/10 u16][sequence u32][res &lt;&lt; 10 | id u16]...</summary>
        private static byte[] Header(DaqSetup d, int sequence) =>
            BE16(d.Channels.Count).Concat(BE16(d.Frequency / 10)).Concat(BE32((uint)sequence))
                .Concat(d.Channels.SelectMany(c => BE16(c.Res << 10 | c.Id))).ToArray();

        private byte[] Packet(MachineObject o, int sequence) =>
            Header(o.Daq, sequence).Concat(Points(o, sequence * DaqPoints, DaqPoints)).ToArray();

        /// <summary>Samples first..first+count-1, each channel at its resolution, most significant bit first, a point a whole number of bytes.</summary>
        private byte[] Points(MachineObject o, int first, int count)
        {
            List<byte> r = new List<byte>();
            double[][] pulse = o.Daq.Pulse == null ? null : PulseTrace(o.Daq.Pulse, o.Daq.Frequency, first + count);
            for (int k = first; k < first + count; k++)
            {
                int bit = 0;
                foreach ((int id, int res) in o.Daq.Channels)
                {
                    DaqChannel c = o.DaqChannels[id];
                    double raw = k;
                    if (c.Signal != null)
                        raw = pulse == null ? 0 : Math.Round(pulse[c.Signal == "State" ? 0 : c.Signal == "Current" ? 1 : 2][k] * Math.Pow(10, c.Decimals) * c.Divisor / c.Multiplier - c.Offset);
                    else if (c.Samples.Count > 0)
                        raw = c.Samples[k % c.Samples.Count];
                    long v = (long)raw >> (c.ResMax - res);
                    for (int b = res - 1; b >= 0; b--, bit++)
                    {
                        if (bit % 8 == 0) r.Add(0);
                        if ((v >> b & 1) != 0) r[r.Count - 1] |= (byte)(0x80 >> bit % 8);
                    }
                }
            }
            return r.ToArray();
        }

        /// <summary>The trace into the memory image: header, then the points that fill the buffer.</summary>
        private void WriteTrace(MachineObject o)
        {
            DaqSetup d = o.Daq;
            byte[] header = Header(d, 0);
            int pointBytes = (d.Channels.Sum(c => c.Res) + 7) / 8;
            byte[] data = Points(o, 0, o.TraceSize / pointBytes);
            o.WriteMemory(o.TraceAddress, header);
            o.WriteMemory(o.TraceAddress + (uint)header.Length, data);
            d.HeaderBytes = header.Length;
            d.TraceBytes = data.Length;
        }

        /// <summary>[buffer u32][end u32][bytes traced u32][oldest data u32][header bytes u32]</summary>
        private static byte[] TraceInfo(MachineObject o)
        {
            int traced = o.Daq?.TraceBytes ?? 0, header = o.Daq?.HeaderBytes ?? 0;
            return new[] { o.TraceAddress, o.TraceAddress + (uint)(header + o.TraceSize), (uint)traced, o.TraceAddress + (uint)header, (uint)header }
                .SelectMany(BE32).ToArray();
        }

        /// <summary>
        /// The output of a weld controller pulsed in its inductance-test mode, per sample: state,
        /// current and voltage. Idle, then state 2 at the pulse level, then state 3 while the load
        /// current decays through the load's R and the output's voltage drop (L di/dt = -(R i + Vd)).
        /// </summary>
        private double[][] PulseTrace(MachineObject wc, int frequency, int count)
        {
            InductanceParams p = wc.Inductance ?? new InductanceParams();
            double r = Machine.LoadResistance, l = Machine.LoadInductance, dt = 1.0 / frequency, i = p.PulseLevel;
            double[][] t = { new double[count], new double[count], new double[count] };
            int on = PulsePre + p.PulseMs * frequency / 1000, off = on + p.OffMs * frequency / 1000;
            Func<double, double> didt = x => -(r * x + Drop(p, x)) / l;
            for (int k = PulsePre; k < Math.Min(off, count); k++)
            {
                if (k >= on)
                    for (int s = 0; s < 100; s++) i = Math.Max(0, i + dt / 100 * didt(i + dt / 200 * didt(i))); // the output cannot reverse it
                t[0][k] = k < on ? 2 : 3;
                t[1][k] = i;
                t[2][k] = k < on ? r * i : i > 0 ? -Drop(p, i) : 0;
            }
            return t;
        }

        private static double Drop(InductanceParams p, double i)
        {
            int n = 1;
            while (n < p.Amperage.Count - 1 && i > p.Amperage[n]) n++;
            return p.Voltage[n - 1] + (p.Voltage[n] - p.Voltage[n - 1]) * (i - p.Amperage[n - 1]) / (p.Amperage[n] - p.Amperage[n - 1]);
        }
    }
}

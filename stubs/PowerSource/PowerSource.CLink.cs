// Part of the stand-in for the welding power source: cLink devices behind an object (action 51)
// and a cLink module's own actions on object 0.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PowerSource
{
    public partial class MachineObject
    {
        /// <summary>The cLink devices this object serves through the CLink action (51).</summary>
        public List<CLinkDevice> CLinkDevices { get; set; }
        /// <summary>A cLink module's code areas: file type -> [address, length].</summary>
        public Dictionary<string, List<uint>> CodeAreas { get; set; }
    }

    /// <summary>A cLink device: Number, Attributes (attribute 5 is Bootstrap), Memory and CodeAreas (where a download may go) as for an object.</summary>
    public class CLinkDevice : MachineObject
    {
        public int Type { get; set; }
        public uint Serial { get; set; }
        public string Name { get; set; } = "";
        /// <summary>Where the next bytes of an open download go.</summary>
        [System.Text.Json.Serialization.JsonIgnore] public uint? DownloadAt;
    }

    public partial class PowerSourceServer
    {
        public const int ProxyObjectUnavailable = 15, WriteFailed = 34;
        private const int CLinkBootstrap = 5;

        private void RegisterCLink()
        {
            // [command][device][payload length][type][payload] -> [command][device][length][type][data]
            GeneralActions[51] = req =>
            {
                List<CLinkDevice> devs = req.Object.CLinkDevices ?? throw new DeviceError(ActionNotFound);
                byte[] p = req.Payload;
                if (p[0] == 0) // GetDeviceInfo: 30 bytes a device
                    return new byte[] { 0, (byte)devs.Count, 0, 0 }.Concat(devs.SelectMany(d =>
                        new[] { (byte)d.Number, (byte)d.Type }.Concat(BE32(d.Serial)).Concat(Encoding.ASCII.GetBytes(d.Name.PadRight(24, '\0')).Take(24)))).ToArray();
                CLinkDevice dev = devs.FirstOrDefault(d => d.Number == p[1]) ?? throw new DeviceError(ProxyObjectUnavailable);
                byte[] reply = { p[0], p[1], 0, 2 };
                switch (p[0])
                {
                    case 1: // ReadAttribute
                        reply[2] = 2;
                        return reply.Concat(BE16((int)CLinkAttribute(dev, U16(p, 4)).Value)).ToArray();
                    case 2: // WriteAttribute
                        CLinkAttribute(dev, U16(p, 4)).Value = U16(p, 6);
                        return reply;
                    case 3: // FileOpen [address u32][size u16], in bootstrap only, and within a code area if the device lists any
                        if (CLinkAttribute(dev, CLinkBootstrap).Value == 0) throw new DeviceError(WriteFailed);
                        if (dev.CodeAreas != null && !dev.CodeAreas.Values.Any(a => U32(p, 4) >= a[0] && U32(p, 4) + U16(p, 8) <= a[0] + a[1])) throw new DeviceError(WriteFailed);
                        dev.DownloadAt = U32(p, 4);
                        return reply;
                    case 4: // FileData
                        if (dev.DownloadAt == null) throw new DeviceError(WriteFailed);
                        dev.WriteMemory(dev.DownloadAt.Value, p.Skip(4).Take(p[2]).ToArray());
                        dev.DownloadAt += p[2];
                        return reply;
                    case 5: // FileClose
                        dev.DownloadAt = null;
                        return reply;
                }
                throw new DeviceError(InvalidSelection);
            };
            // The module's memory counts 16-bit words (SendMode0 steps one address a word).
            GeneralActions[0x100] = req => // GetCodeAddress [file type] -> address, length (little-endian, as the library reads them)
            {
                List<uint> area = Module(req).TryGetValue(req.Payload[0].ToString(), out var a) ? a : throw new DeviceError(InvalidSelection);
                return BitConverter.GetBytes(area[0]).Concat(BitConverter.GetBytes(area[1])).ToArray();
            };
            GeneralActions[0x101] = req => { Module(req); return req.Object.ReadMemory(U32(req.Payload, 0) * 2, req.Payload[4]); }; // ReadMemory [address u32][count]
            GeneralActions[0x102] = req => { Module(req); req.Object.WriteMemory(U32(req.Payload, 0) * 2, req.Payload.Skip(4).Take(2).ToArray()); return null; }; // WriteMemory [address u32][word]
            // CommitMode0 (object 0's class): [CF length in bytes u32] -> [CF byte sum u32] from 0x9800; with no
            // length -> [CF byte sum u32][FGen byte sum u32] of the 1024 words from 0x9400 and from 0xBC00.
            ClassActions[(WeldSeqClass, 0x203)] = req =>
            {
                Module(req);
                uint Sum(uint word, uint bytes) => (uint)req.Object.ReadMemory(word * 2, (int)bytes).Sum(b => b);
                return req.Payload.Length >= 4 ? BE32(Sum(0x9800, U32(req.Payload, 0))) : BE32(Sum(0x9400, 2048)).Concat(BE32(Sum(0xBC00, 2048))).ToArray();
            };
        }

        private static Dictionary<string, List<uint>> Module(Request req) => req.Object.CodeAreas ?? throw new DeviceError(ActionNotFound);

        private static MachineAttribute CLinkAttribute(CLinkDevice dev, int id) => dev.Find(id) ?? throw new DeviceError(AttributeNotFound);
    }
}

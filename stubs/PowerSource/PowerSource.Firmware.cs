// Part of the stand-in for the power source: reset and bootstrap, firmware files written into the
// memory image, the flash directory and the saving of flash attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PowerSource
{
    /// <summary>One section of an object's flash directory, as GetFlashAddress reports it.</summary>
    public class FlashSection
    {
        public int Type { get; set; }
        public uint Address { get; set; }
        public uint Size { get; set; }
        public string Name { get; set; } = "";
    }

    public partial class Machine
    {
        /// <summary>How long (ms) a reset or a bootstrap change keeps the objects off the link.</summary>
        public int RestartPause { get; set; } = 100;
    }

    public partial class MachineObject
    {
        /// <summary>The flash directory; an object without one answers GetFlashAddress with ActionNotFound.</summary>
        public List<FlashSection> FlashDirectory { get; set; }
        /// <summary>The class while not bootstrapped (taken from ClassId at the first restart when not given).</summary>
        public int? RunClassId { get; set; }
        /// <summary>The class while bootstrapped: 0xFFFF (BootMaster) for object 0, else 0xFFFE (BootSlave).</summary>
        public int? BootClassId { get; set; }
        /// <summary>The object number while not bootstrapped (taken from Number at the first restart when not given).</summary>
        public int? RunNumber { get; set; }
        /// <summary>The object number while bootstrapped (the run number when not given).</summary>
        public int? BootNumber { get; set; }
        /// <summary>The saved (EE) attribute values at the last SaveFlashAttributesToFlashMemory.</summary>
        public Dictionary<int, double> FlashAttributes { get; set; } = new Dictionary<int, double>();

        // The file being written: next address of binary data, upper address of hex records.
        internal bool FileIsOpen;
        internal uint FileNext, HexBase;

        public bool Bootstrapped => (Find(24)?.Value ?? 0) != 0 || (Find(0x7822 /* PFC TrueBootstrap */)?.Value ?? 0) != 0;
    }

    public partial class PowerSourceServer
    {
        public const int FileOpenOpen = 129, FileOpenPassword = 130, FileOpenFormat = 128;

        /// <summary>
        /// Takes the objects off the link for Machine.RestartPause ms, as a restarting device does;
        /// they come back with the class of their bootstrap state. Called with Sync held.
        /// </summary>
        public void Restart(List<MachineObject> objects)
        {
            Machine.Objects.RemoveAll(objects.Contains);
            Task.Delay(Machine.RestartPause).ContinueWith(_ =>
            {
                lock (Sync)
                    foreach (MachineObject o in objects)
                    {
                        o.RunClassId ??= o.ClassId;
                        o.RunNumber ??= o.Number;
                        o.Number = o.Bootstrapped ? o.BootNumber ?? o.RunNumber.Value : o.RunNumber.Value;
                        o.ClassId = o.Bootstrapped ? o.BootClassId ?? (o.RunNumber == 0 ? 0xFFFF : 0xFFFE) : o.RunClassId.Value;
                        o.FileIsOpen = false;
                        Machine.Objects.Add(o);
                    }
            });
        }

        private void RegisterFirmware()
        {
            WriteEffects[22] = (req, a) => Restart(req.Object.Number == 0 ? Machine.Objects.ToList() : new List<MachineObject> { req.Object }); // Reset: object 0 resets the system
            WriteEffects[24] = (req, a) => Restart(new List<MachineObject> { req.Object }); // Bootstrap
            WriteEffects[0x7822] = WriteEffects[24]; // PFC TrueBootstrap

            GeneralActions[24] = req => // FileOpen: [0][1][flags][0][address u32][size u32][password u32]; erases the range, as flash does
            {
                MachineObject o = req.Object;
                if (U32(req.Payload, 12) != 0x08675309) throw new DeviceError(FileOpenPassword);
                if (o.FileIsOpen) throw new DeviceError(FileOpenOpen);
                o.FileIsOpen = true;
                o.FileNext = U32(req.Payload, 4);
                o.HexBase = 0;
                o.WriteMemory(o.FileNext, Enumerable.Repeat((byte)0xFF, (int)U32(req.Payload, 8)).ToArray());
                return null;
            };
            GeneralActions[25] = req => // FileData: raw bytes at the next address, or one Intel hex record
            {
                MachineObject o = req.Object;
                if (!o.FileIsOpen) throw new DeviceError(FileOpenFormat);
                if (req.Payload.Length > 0 && req.Payload[0] == ':')
                    WriteHexRecord(o, Encoding.ASCII.GetString(req.Payload).TrimEnd('\0', '\r', '\n'));
                else
                {
                    if (req.Payload.Length % 2 != 0) throw new DeviceError(FileOpenFormat); // flash takes whole 16-bit words
                    o.WriteMemory(o.FileNext, req.Payload);
                    o.FileNext += (uint)req.Payload.Length;
                }
                return null;
            };
            GeneralActions[26] = req => { req.Object.FileIsOpen = false; return null; }; // FileClose
            GeneralActions[44] = req => // GetFlashAddress: [bank] -> [count u16] count x (type u16, address, size, name[15])
            {
                List<FlashSection> dir = req.Object.FlashDirectory ?? throw new DeviceError(ActionNotFound);
                List<FlashSection> bank = dir.Skip(req.Payload[0] * 10).Take(10).ToList();
                List<byte> r = new List<byte>(BE16(bank.Count));
                foreach (FlashSection s in bank)
                {
                    r.AddRange(BE16(s.Type));
                    r.AddRange(BE32(s.Address));
                    r.AddRange(BE32(s.Size));
                    byte[] name = new byte[15];
                    Encoding.ASCII.GetBytes(s.Name, 0, Math.Min(14, s.Name.Length), name, 0);
                    r.AddRange(name);
                }
                return r.ToArray();
            };
            GeneralActions[54] = req => // SaveFlashAttributesToFlashMemory: [leave bootstrap afterwards]
            {
                MachineObject o = req.Object;
                o.FlashAttributes = o.Attributes.Where(a => a.EE != 0).ToDictionary(a => a.Id, a => a.Value);
                MachineAttribute boot = o.Find(24) ?? throw new DeviceError(ActionNotFound);
                boot.Value = req.Payload[0] == 0 ? 1 : 0;
                Restart(new List<MachineObject> { o });
                return null;
            };
        }

        /// <summary>Writes one Intel hex record: data (00) at the upper address plus its offset, end (01), upper address (02, 04).</summary>
        private static void WriteHexRecord(MachineObject o, string line)
        {
            byte[] rec = Convert.FromHexString(line.Substring(1));
            if (rec.Length < 5 || rec.Length != rec[0] + 5 || rec.Aggregate(0, (s, b) => s + b) % 256 != 0)
                throw new DeviceError(FileOpenFormat);
            uint offset = U16(rec, 1);
            switch (rec[3])
            {
                case 0: o.WriteMemory(o.HexBase + offset, rec.Skip(4).Take(rec[0]).ToArray()); break;
                case 2: o.HexBase = (uint)U16(rec, 4) << 4; break;
                case 4: o.HexBase = (uint)U16(rec, 4) << 16; break;
            }
        }
    }
}

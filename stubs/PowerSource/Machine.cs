// Stand-in for the welding power source: the machine it serves, read from a JSON data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace PowerSource
{
    /// <summary>The whole machine: ports, session id and its objects.</summary>
    public partial class Machine
    {
        public List<string> Ports { get; set; } = new List<string> { "EN1" };
        public int SessionId { get; set; } = 1;
        public List<MachineObject> Objects { get; set; } = new List<MachineObject>();

        public MachineObject Find(int number) => Objects.FirstOrDefault(o => o.Number == number);

        public static Machine Load(string path) =>
            JsonSerializer.Deserialize<Machine>(File.ReadAllText(path), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
    }

    /// <summary>One ArcLink object with its attributes and memory image.</summary>
    public partial class MachineObject
    {
        public int Number { get; set; }
        public int ClassId { get; set; }
        public int VendorId { get; set; } = 1;
        public int SiliconSerial { get; set; }
        public int EmbeddedObject { get; set; }
        public List<MachineAttribute> Attributes { get; set; } = new List<MachineAttribute>();
        /// <summary>Blocks of the memory image; bytes not given read as 0xFF.</summary>
        public List<MemoryBlock> Memory { get; set; } = new List<MemoryBlock>();

        public MachineAttribute Find(int id) => Attributes.FirstOrDefault(a => a.Id == id);

        private Dictionary<uint, byte> image;
        private Dictionary<uint, byte> Image
        {
            get
            {
                if (image == null)
                {
                    image = new Dictionary<uint, byte>();
                    foreach (MemoryBlock b in Memory)
                        for (int i = 0; i < b.Bytes.Length; i++) image[b.Address + (uint)i] = b.Bytes[i];
                }
                return image;
            }
        }

        public byte[] ReadMemory(uint address, int count)
        {
            byte[] r = new byte[count];
            for (int i = 0; i < count; i++) r[i] = Image.TryGetValue(address + (uint)i, out byte v) ? v : (byte)0xFF;
            return r;
        }

        public void WriteMemory(uint address, byte[] data)
        {
            for (int i = 0; i < data.Length; i++) Image[address + (uint)i] = data[i];
        }
    }

    public class MemoryBlock
    {
        public uint Address { get; set; }
        /// <summary>The bytes as hex text in the data file.</summary>
        public string Hex { get => Convert.ToHexString(Bytes); set => Bytes = Convert.FromHexString(value); }
        [System.Text.Json.Serialization.JsonIgnore]
        public byte[] Bytes { get; set; } = new byte[0];
    }

    /// <summary>
    /// One attribute. Type is the ArcLink type byte (0 Boolean ... 13 Float, 14 Ascii); numbers
    /// are kept raw (unscaled) in Value, Low and High; Text holds an Ascii value.
    /// </summary>
    public partial class MachineAttribute
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int Type { get; set; } = 11;
        public int Class { get; set; } = 2;
        public int Units { get; set; }
        public int Decimals { get; set; }
        public int EE { get; set; }
        public bool ReadOnly { get; set; }
        public double Value { get; set; }
        public string Text { get; set; } = "";
        public double Low { get; set; }
        public double High { get; set; } = 65535;
        /// <summary>Per-state values (key: WeldSeqState number), for the per-state classes.</summary>
        public Dictionary<string, double> States { get; set; } = new Dictionary<string, double>();
        /// <summary>Enumeration texts by index.</summary>
        public List<string> Enums { get; set; } = new List<string>();

        public int Width => Type switch { 0 or 1 or 4 or 7 or 10 => 1, 2 or 5 or 8 or 11 => 2, _ => 4 };

        public double StateValue(int state) =>
            state != 0 && States.TryGetValue(state.ToString(), out double v) ? v : Value;

        /// <summary>A number as the big-endian bytes of this attribute's width.</summary>
        public byte[] Encode(double v)
        {
            byte[] b;
            if (Type == 13) b = BitConverter.GetBytes((float)v);
            else if (Width == 1) b = new[] { unchecked((byte)(long)v) };
            else if (Width == 2) b = BitConverter.GetBytes(unchecked((ushort)(long)v));
            else b = BitConverter.GetBytes(unchecked((uint)(long)v));
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }

        public double Decode(byte[] data, int offset)
        {
            byte[] b = new byte[Width];
            Array.Copy(data, offset, b, 0, Math.Min(Width, data.Length - offset));
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            if (Type == 13) return BitConverter.ToSingle(b, 0);
            switch (Width)
            {
                case 1: return Type >= 7 && Type <= 9 ? (sbyte)b[0] : b[0];
                case 2: return Type >= 7 && Type <= 9 ? BitConverter.ToInt16(b, 0) : BitConverter.ToUInt16(b, 0);
                default: return Type >= 7 && Type <= 9 ? BitConverter.ToInt32(b, 0) : BitConverter.ToUInt32(b, 0);
            }
        }
    }
}

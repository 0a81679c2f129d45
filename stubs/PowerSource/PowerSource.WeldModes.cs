// Stand-in for the welding power source: the weld table (weld modes with their procedure data,
// trims, system-interface items, auto data and gas mixes), weld-mode categories, cross
// references and the sequencer's per-state fan-out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PowerSource
{
    public partial class Machine
    {
        /// <summary>The weld controller's weld table, in any order.</summary>
        public List<WeldMode> WeldModes { get; set; } = new List<WeldMode>();
        /// <summary>Gas mix names by index (WeldMode.GasMixes holds these indexes).</summary>
        public List<string> GasMixes { get; set; } = new List<string>();
        public List<WeldCategory> WeldCategories { get; set; } = new List<WeldCategory>();
        /// <summary>Sequencer attributes that stand for an attribute of another object.</summary>
        public List<CrossRef> CrossRefs { get; set; } = new List<CrossRef>();

        /// <summary>The weld mode; an unknown one is answered with InvalidSelection.</summary>
        public WeldMode Mode(int number) =>
            WeldModes.FirstOrDefault(m => m.Number == number) ?? throw new DeviceError(PowerSourceServer.InvalidSelection);
    }

    /// <summary>One weld mode of the weld table. Texts are at most 16 characters.</summary>
    public partial class WeldMode
    {
        public int Number { get; set; }
        public uint Descriptor { get; set; }
        /// <summary>Bit n set: the mode is in category n.</summary>
        public uint CategoryMask { get; set; }
        public int ProcessType { get; set; }
        public int WorkpointLow { get; set; }
        public int WorkpointHigh { get; set; }
        public int FileId { get; set; }
        public int WireType { get; set; }
        public int WireSize { get; set; }
        public int GasType { get; set; }
        public string ProcessName { get; set; } = "";
        public string ProcessDescr { get; set; } = "";
        public string GasDescr { get; set; } = "";
        public string WireTypeDescr { get; set; } = "";
        /// <summary>Indexes into Machine.GasMixes the mode is welded with.</summary>
        public List<int> GasMixes { get; set; } = new List<int>();
        public List<Trim> Trims { get; set; } = new List<Trim>();
        public SystemInterface SystemInterface { get; set; } = new SystemInterface();
        public List<AutoDataEntry> AutoData { get; set; } = new List<AutoDataEntry>();

        public Trim Trim(int id) => Trims.FirstOrDefault(t => t.Id == id);
    }

    /// <summary>A trim of a weld mode: scaled = unscaled * Factor + Offset; limits are scaled.</summary>
    public partial class Trim
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int Low { get; set; }
        public int High { get; set; }
        public int Units { get; set; }
        public int Decimals { get; set; }
        public double Factor { get; set; } = 1;
        public double Offset { get; set; }
    }

    public partial class SystemInterface
    {
        public int MinFreq { get; set; }
        public int NomFreq { get; set; }
        public int MaxFreq { get; set; }
        public int MinBal { get; set; }
        public int NomBal { get; set; }
        public int MaxBal { get; set; }
        public int DcOffsets { get; set; }
    }

    /// <summary>An auto-suggestion item: attribute of an object class, in a sequence state.</summary>
    public partial class AutoDataEntry
    {
        public int AttributeId { get; set; }
        public int ObjClass { get; set; }
        public int State { get; set; }
        public int Group { get; set; }
        public int Flags { get; set; }
    }

    /// <summary>A weld-mode category, its name by three-letter language (the first is the default).</summary>
    public partial class WeldCategory
    {
        public int Id { get; set; }
        public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>Sequencer attribute SeqId stands for attribute AttributeId of (class, group, instance, schedule).</summary>
    public partial class CrossRef
    {
        public int SeqId { get; set; }
        public int AttributeId { get; set; }
        public int ObjClass { get; set; }
        public int Group { get; set; }
        public int Instance { get; set; }
        public int Schedule { get; set; }
    }

    public partial class PowerSourceServer
    {
        public const int InvalidSelection = 36;
        public const int WeldSeqClass = 0, WeldContClass = 1;

        private static byte[] Text17(string s)
        {
            byte[] b = new byte[17];
            Encoding.ASCII.GetBytes(s).Take(16).ToArray().CopyTo(b, 0);
            return b;
        }

        private static byte[] Bytes(params object[] parts)
        {
            List<byte> r = new List<byte>();
            foreach (object p in parts)
                r.AddRange(p as byte[] ?? new[] { Convert.ToByte(p) });
            return r.ToArray();
        }

        /// <summary>SearchWeldTable: [desc u32][care u32][start u16][max][process][0 0 0][resolution]; resolution 1 filters on the process.</summary>
        public byte[] SearchWeldTable(Request req)
        {
            byte[] p = req.Payload;
            uint desc = U32(p, 0), care = U32(p, 4);
            return ModesFrom(U16(p, 8), p[10], m => (m.Descriptor & care) == (desc & care) && (p[15] != 1 || m.ProcessType == p[11]));
        }

        /// <summary>FlexibleWeldModeSearch: [start u16][max] then filters, each a type byte and its value.</summary>
        public byte[] FlexibleWeldModeSearch(Request req)
        {
            byte[] p = req.Payload;
            List<Func<WeldMode, bool>> filters = new List<Func<WeldMode, bool>>();
            for (int i = 3; i < p.Length;)
            {
                int type = p[i++];
                switch (type)
                {
                    case 0: // MODE_DESCR: value u32, care u32
                        uint desc = U32(p, i), care = U32(p, i + 4);
                        filters.Add(m => (m.Descriptor & care) == (desc & care));
                        i += 8;
                        break;
                    case 6: // GAS_MIX u16
                        int mix = U16(p, i);
                        filters.Add(m => m.GasMixes.Contains(mix));
                        i += 2;
                        break;
                    default:
                        int v = p[i++];
                        switch (type)
                        {
                            case 1: filters.Add(m => m.ProcessType == v); break;
                            case 2: filters.Add(m => m.WireType == v); break;
                            case 3: filters.Add(m => m.WireSize == v); break;
                            case 4: filters.Add(m => m.GasType == v); break;
                            case 5: filters.Add(m => (m.CategoryMask >> v & 1) != 0); break;
                            default: throw new DeviceError(InvalidSelection);
                        }
                        break;
                }
            }
            return ModesFrom(U16(p, 0), p[2], m => filters.All(f => f(m)));
        }

        /// <summary>The numbers of the matching modes from start upward, at most max, as u16s.</summary>
        private byte[] ModesFrom(int start, int max, Func<WeldMode, bool> match) =>
            Machine.WeldModes.Where(m => m.Number >= start && match(m)).OrderBy(m => m.Number)
                .Take(Math.Min(max, 127)).SelectMany(m => BE16(m.Number)).ToArray();

        private WeldMode RequestedMode(Request req, int offset = 0) => Machine.Mode(U16(req.Payload, offset));

        private byte[] TrimScaling(Request req, bool scale)
        {
            WeldMode mode = RequestedMode(req, 2);
            Trim t = mode.Trim(U16(req.Payload, 0));
            if (t == null) return new byte[] { AttributeNotFound, 0, 0 };
            int v = scale ? (int)Math.Round((ushort)U16(req.Payload, 6) * t.Factor + t.Offset)
                : (int)Math.Round(((short)U16(req.Payload, 6) - t.Offset) / t.Factor);
            return Bytes(0, BE16(v));
        }

        /// <summary>The weld controller's weld-table actions.</summary>
        private void RegisterWeldModes()
        {
            ClassActions[(WeldContClass, 512)] = SearchWeldTable;
            ClassActions[(WeldContClass, 513)] = req => // ReadProcedureData
            {
                WeldMode m = RequestedMode(req);
                return Bytes(BE32(m.Descriptor), BE16(m.ProcessType), BE16(m.WorkpointLow), BE16(m.WorkpointHigh), BE16(m.FileId),
                    m.WireType, m.WireSize, m.GasType, Text17(m.ProcessName), Text17(m.ProcessDescr), Text17(m.GasDescr));
            };
            ClassActions[(WeldContClass, 550)] = req => // ReadProcedureDataExtended
            {
                WeldMode m = RequestedMode(req);
                return Bytes(BE32(m.Descriptor), BE32(m.CategoryMask), BE16(m.ProcessType), BE16(m.WorkpointLow), BE16(m.WorkpointHigh),
                    m.WireType, m.WireSize, m.GasType, Text17(m.ProcessName), Text17(m.ProcessDescr), Text17(m.GasDescr), Text17(m.WireTypeDescr));
            };
            ClassActions[(WeldContClass, 515)] = req => // ReadTrimInfo: [alid][mode]
            {
                Trim t = RequestedMode(req, 2).Trim(U16(req.Payload, 0)) ?? throw new DeviceError(AttributeNotFound);
                return Bytes(BE16(t.High), BE16(t.Low), t.Units, t.Decimals, Text17(t.Name));
            };
            ClassActions[(WeldContClass, 516)] = req => TrimScaling(req, true); // GetTrimScaled
            ClassActions[(WeldContClass, 517)] = req => TrimScaling(req, false); // GetTrimUnscaled
            ClassActions[(WeldContClass, 522)] = req => null; // SendMode0ToFGen: accepted (the stand-in has no function generator to load)
            ClassActions[(WeldContClass, 535)] = req => // ReadSysIntItems: [mode]
            {
                SystemInterface s = RequestedMode(req).SystemInterface;
                return Bytes(BE16(s.MinFreq), BE16(s.NomFreq), BE16(s.MaxFreq), BE16(s.MinBal), BE16(s.NomBal), BE16(s.MaxBal), s.DcOffsets);
            };
            ClassActions[(WeldContClass, 541)] = req => // GetCategoryName: [category][language x3][return default]
            {
                WeldCategory c = Machine.WeldCategories.FirstOrDefault(x => x.Id == req.Payload[0]) ?? throw new DeviceError(InvalidSelection);
                string language = Encoding.ASCII.GetString(req.Payload, 1, 3);
                if (c.Names.TryGetValue(language, out string name)) return Encoding.ASCII.GetBytes(name);
                if (req.Payload[4] == 0 || c.Names.Count == 0) throw new DeviceError(InvalidSelection);
                return Encoding.ASCII.GetBytes(c.Names.Values.First());
            };
            ClassActions[(WeldContClass, 553)] = req => // AutoData: [mode] -> 7 bytes an entry
                RequestedMode(req).AutoData.SelectMany(a => Bytes(BE16(a.AttributeId), BE16(a.ObjClass), a.State, a.Group, a.Flags)).ToArray();
            ClassActions[(WeldContClass, 560)] = FlexibleWeldModeSearch;
            ClassActions[(WeldContClass, 561)] = req => // GetGasMixIDString: [index]; past the list, an error
            {
                int i = U16(req.Payload, 0);
                if (i >= Machine.GasMixes.Count) throw new DeviceError(InvalidSelection);
                return Ascii(Machine.GasMixes[i]);
            };
        }

        /// <summary>Cross references (any object) and the sequencer's per-state fan-out.</summary>
        private void RegisterCrossRefsAndFanout()
        {
            GeneralActions[9] = req => // CrossReference: [alid][class][group][instance][schedule] -> [sequencer alid]
            {
                byte[] p = req.Payload;
                CrossRef x = Machine.CrossRefs.FirstOrDefault(c => c.AttributeId == U16(p, 0) && c.ObjClass == U16(p, 2)
                    && c.Group == p[4] && c.Instance == p[5] && c.Schedule == p[6]) ?? throw new DeviceError(AttributeNotFound);
                return BE16(x.SeqId);
            };
            GeneralActions[33] = req => // ObjCrossRef: [sequencer alid] -> [alid][class][group][instance][schedule]
            {
                CrossRef x = Machine.CrossRefs.FirstOrDefault(c => c.SeqId == U16(req.Payload, 0)) ?? throw new DeviceError(AttributeNotFound);
                return Bytes(BE16(x.AttributeId), BE16(x.ObjClass), x.Group, x.Instance, x.Schedule);
            };
            ClassActions[(WeldSeqClass, 512)] = req => // WriteSequencerValues: [alid][mask] then a value per state in the mask
            {
                MachineAttribute a = Attribute(req.Object, U16(req.Payload, 0));
                if (!req.Object.Attributes.Contains(a) || a.ReadOnly) throw new DeviceError(AttributeReadOnly);
                int mask = U16(req.Payload, 2), place = 4;
                for (int s = 0; s < 16; s++)
                    if ((mask >> s & 1) != 0)
                    {
                        double v = a.Decode(req.Payload, place);
                        if (s == 0) a.Value = v; else a.States[s.ToString()] = v;
                        place += a.Width;
                    }
                return null;
            };
            ClassActions[(WeldSeqClass, 513)] = req => // ReadSequencerValues: [alid][mask] -> [mask] then a value per state
            {
                MachineAttribute a = Attribute(req.Object, U16(req.Payload, 0));
                int mask = U16(req.Payload, 2);
                return BE16(mask).Concat(Enumerable.Range(0, 16).Where(s => (mask >> s & 1) != 0).SelectMany(s => a.Encode(a.StateValue(s)))).ToArray();
            };
        }
    }
}

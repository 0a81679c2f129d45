// Part of the stand-in for the welding power source: the user interface object's memories
// (names, values, user limits), parameter lists, per-parameter info and display text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PowerSource
{
    public partial class MachineObject
    {
        /// <summary>The user interface data of a user interface object (class 3).</summary>
        public UserInterface UI { get; set; }
    }

    public class UserInterface
    {
        /// <summary>Number of heads; each has as many memories as attribute 30793's high limit.</summary>
        public int Heads { get; set; } = 1;
        /// <summary>The parameters a memory holds, in order, and those of them with user limits.</summary>
        public List<int> Params { get; set; } = new List<int>();
        public List<int> LimitParams { get; set; } = new List<int>();
        public List<ParamInfo> Info { get; set; } = new List<ParamInfo>();
        public List<UIMemory> Memories { get; set; } = new List<UIMemory>();
        /// <summary>UI actions this interface predates: they answer ActionNotFound.</summary>
        public List<int> MissingActions { get; set; } = new List<int>();
        /// <summary>Left, right and long display text, and the lock, as last set.</summary>
        public List<string> Display { get; set; } = new List<string>();
        public bool DisplayLocked { get; set; }

        /// <summary>The lists set by SetEEParams/SetLimitParams, until ClearParamLists.</summary>
        [System.Text.Json.Serialization.JsonIgnore] public List<int> SetParams, SetLimitParams;
        public List<int> CurrentParams => SetParams ?? Params;
        public List<int> CurrentLimitParams => SetLimitParams ?? LimitParams;
    }

    /// <summary>What the interface knows of one parameter; numbers raw (unscaled).</summary>
    public class ParamInfo
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int Low { get; set; }
        public int High { get; set; }
        public bool Relevant { get; set; } = true;
        public bool UseOff { get; set; }
        public int Off { get; set; }
        public int Decimals { get; set; }
        public int Units { get; set; }
    }

    /// <summary>One user (or procedure) memory; values and [low, high] user limits by parameter id.</summary>
    public class UIMemory
    {
        public int Head { get; set; }
        public int Number { get; set; }
        public bool Procedure { get; set; }
        public string Name { get; set; } = "";
        public bool Valid { get; set; } = true;
        public bool UserLimits { get; set; }
        public int Relevance { get; set; }
        public int WorkpointUnits { get; set; }
        public int TrimUnits { get; set; }
        public Dictionary<string, int> Values { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, List<int>> Limits { get; set; } = new Dictionary<string, List<int>>();
    }

    public partial class PowerSourceServer
    {
        public const int ParameterNotFound = 47;
        private const int UserIntClass = 3, MaxMemoryAttribute = 30793;

        private void RegisterUserInterface()
        {
            void Ui(int action, Func<Request, UserInterface, byte[]> f) => ClassActions[(UserIntClass, action)] = req =>
            {
                UserInterface ui = req.Object.UI;
                if (ui == null || ui.MissingActions.Contains(action)) throw new DeviceError(ActionNotFound);
                return f(req, ui);
            };
            Ui(512, (req, ui) => MemoryReply(ui, UiMemory(req, ui, req.Payload[0], req.Payload[1], false))); // ReadUserMemory
            Ui(513, (req, ui) => StoreMemory(ui, UiMemory(req, ui, req.Payload[0], req.Payload[1], false), req.Payload)); // WriteUserMemory
            Ui(514, (req, ui) => MemoryReply(ui, UiMemory(req, ui, req.Payload[0], req.Payload[1], true))); // ReadProcMemory
            Ui(515, (req, ui) => StoreMemory(ui, UiMemory(req, ui, req.Payload[0], req.Payload[1], true), req.Payload)); // WriteProcMemory
            Ui(516, (req, ui) => // ReadUserLimits: [5][0] then low/high pairs of the limited parameters, then the checksum
            {
                UIMemory m = UiMemory(req, ui, req.Payload[0], req.Payload[1], false);
                List<byte> r = new List<byte> { 5, 0 };
                foreach (int id in LimitedParams(ui))
                    foreach (int v in m.Limits.TryGetValue(id.ToString(), out var l) ? l : new List<int> { 0, 0 }) r.AddRange(BE16(v));
                return WithChecksum(r, 0);
            });
            Ui(517, (req, ui) => // WriteUserLimits: [head][memory][5][0] then the pairs
            {
                UIMemory m = UiMemory(req, ui, req.Payload[0], req.Payload[1], false);
                int i = 4;
                foreach (int id in LimitedParams(ui))
                {
                    m.Limits[id.ToString()] = new List<int> { (short)U16(req.Payload, i), (short)U16(req.Payload, i + 2) };
                    i += 4;
                }
                return null;
            });
            Ui(518, (req, ui) => new byte[] { 5 }.Concat(ui.CurrentParams.Select(p => (byte)p)).ToArray()); // GetEEParams
            Ui(519, (req, ui) => new byte[] { 2 }.Concat(ui.CurrentLimitParams.Select(p => (byte)p)).ToArray()); // GetLimitParams
            Ui(525, (req, ui) => { ui.SetParams = req.Payload.Select(b => (int)b).ToList(); return null; }); // SetEEParams
            Ui(526, (req, ui) => { ui.SetLimitParams = req.Payload.Select(b => (int)b).ToList(); return null; }); // SetLimitParams
            Ui(527, (req, ui) => { ui.SetParams = ui.SetLimitParams = null; return null; }); // ClearParamLists
            // Parameter info: GetParamInfoOld [head][mode][param], GetParamInfo and GetParamInfo3 [mode u16][head][param]
            Ui(520, (req, ui) => ParamInfoReply(ui, req.Payload[2]));
            Ui(532, (req, ui) => ParamInfoReply(ui, req.Payload[3]));
            Ui(534, (req, ui) => ParamInfoReply(ui, req.Payload[3]));
            Ui(523, (req, ui) => // ReadMemoryNames: [1] then 17-byte names, head by head
            {
                int max = MaxMemories(req);
                byte[] r = new byte[1 + ui.Heads * max * 17];
                r[0] = 1;
                foreach (UIMemory m in ui.Memories.Where(m => !m.Procedure && m.Head < ui.Heads && m.Number < max))
                    NameBytes(m.Name, 17).CopyTo(r, 1 + (m.Head * max + m.Number) * 17);
                return r;
            });
            Ui(524, (req, ui) => // WriteMemoryNames: the whole buffer as ReadMemoryNames gives it
            {
                int max = MaxMemories(req);
                for (int head = 0; head < ui.Heads; head++)
                    for (int n = 0; n < max; n++)
                        UiMemory(req, ui, head, n, false).Name = Encoding.ASCII.GetString(req.Payload, 1 + (head * max + n) * 17, 17).Split('\0')[0];
                return null;
            });
            Ui(529, (req, ui) => new byte[] { 1 }.Concat(NameBytes(UiMemory(req, ui, req.Payload[1], req.Payload[2], false).Name, 16)).ToArray()); // ReadMemoryName
            Ui(530, (req, ui) => // WriteMemoryName: [1][head][memory][17-byte name]
            {
                UiMemory(req, ui, req.Payload[1], req.Payload[2], false).Name = Encoding.ASCII.GetString(req.Payload, 3, req.Payload.Length - 3).Split('\0')[0];
                return new byte[] { 1 };
            });
            Ui(533, (req, ui) => // SetDisplayText: left at 0, right at 9, long at 18, lock at 35
            {
                string Text(int at, int len) => Encoding.ASCII.GetString(req.Payload, at, len).Split('\0')[0];
                ui.Display = new List<string> { Text(0, 9), Text(9, 9), Text(18, 17) };
                ui.DisplayLocked = req.Payload[35] != 0;
                return null;
            });
        }

        private int MaxMemories(Request req) => (int)Attribute(req.Object, MaxMemoryAttribute).High;

        private UIMemory UiMemory(Request req, UserInterface ui, int head, int number, bool procedure)
        {
            if (head >= ui.Heads || number >= MaxMemories(req)) throw new DeviceError(AttributeLimitError);
            UIMemory m = ui.Memories.FirstOrDefault(x => x.Head == head && x.Number == number && x.Procedure == procedure);
            if (m == null) ui.Memories.Add(m = new UIMemory { Head = head, Number = number, Procedure = procedure });
            return m;
        }

        private static IEnumerable<int> LimitedParams(UserInterface ui) => ui.CurrentParams.Where(ui.CurrentLimitParams.Contains);

        private static byte[] NameBytes(string name, int length)
        {
            byte[] b = new byte[length];
            Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, length), b, 0);
            return b;
        }

        /// <summary>Appends the 16-bit byte sum of the bytes from start on.</summary>
        private static byte[] WithChecksum(List<byte> r, int start)
        {
            int cs = r.Skip(start).Sum(b => b);
            r.AddRange(BE16(cs));
            return r.ToArray();
        }

        /// <summary>[5][0][valid][limits on][relevance][workpoint units][trim units][0], then per parameter [decimals][units][value], then the checksum.</summary>
        private static byte[] MemoryReply(UserInterface ui, UIMemory m)
        {
            List<byte> r = new List<byte> { 5, 0, (byte)(m.Valid ? 1 : 0), (byte)(m.UserLimits ? 1 : 0), (byte)m.Relevance, (byte)m.WorkpointUnits, (byte)m.TrimUnits, 0 };
            foreach (int id in ui.CurrentParams)
            {
                ParamInfo p = ui.Info.FirstOrDefault(x => x.Id == id) ?? new ParamInfo();
                r.Add((byte)p.Decimals);
                r.Add((byte)p.Units);
                r.AddRange(BE16(m.Values.TryGetValue(id.ToString(), out int v) ? v : 0));
            }
            return WithChecksum(r, 2);
        }

        /// <summary>Stores a written memory: [head][memory] then the block as MemoryReply gives it; values at 12 + 4k.</summary>
        private static byte[] StoreMemory(UserInterface ui, UIMemory m, byte[] p)
        {
            m.Valid = p[4] != 0;
            m.UserLimits = p[5] != 0;
            m.Relevance = p[6];
            m.WorkpointUnits = p[7];
            m.TrimUnits = p[8];
            for (int k = 0; k < ui.CurrentParams.Count && k < (p.Length - 12) / 4; k++)
                m.Values[ui.CurrentParams[k].ToString()] = (short)U16(p, 12 + 4 * k);
            return null;
        }

        /// <summary>[17-byte name][0][low][high][relevant][use off][off][decimals][units].</summary>
        private static byte[] ParamInfoReply(UserInterface ui, int id)
        {
            ParamInfo p = ui.Info.FirstOrDefault(x => x.Id == id) ?? throw new DeviceError(ParameterNotFound);
            return NameBytes(p.Name, 18).Concat(BE16(p.Low)).Concat(BE16(p.High))
                .Concat(new[] { (byte)(p.Relevant ? 1 : 0), (byte)(p.UseOff ? 1 : 0) }).Concat(BE16(p.Off))
                .Concat(new[] { (byte)p.Decimals, (byte)p.Units }).ToArray();
        }
    }
}

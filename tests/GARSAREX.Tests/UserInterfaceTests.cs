using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARSAREX.ArcLink;
using GARSAREX.UserInterface;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    internal static class LocalizerSetup
    {
        /// <summary>
        /// Localizer builds its tables on first use without a lock; test classes running in parallel
        /// (any ArcLinkError is localized) could build them at once, so they are built before any test.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => Localizer.InitializeCultureResources();
    }

    public class UserInterfaceTests
    {
        /// <summary>
        /// Object number used both for the added user-interface object and in every UI call.
        /// </summary>
        private const int UI = 3;

        /// <summary>The default machine plus a user interface (object 3) and a trigger-mode enumeration on the sequencer.</summary>
        private static Machine UiMachine(params int[] missingActions)
        {
            Machine m = StandIn.DefaultMachine();
            // Weld modes 5 and 7 appear after 0 in parameter 0's enumeration.
            m.WeldModes.Add(new WeldMode { Number = 5 });
            m.WeldModes.Add(new WeldMode { Number = 7 });
            // Attribute 522's two enum strings become parameter 58's enumerations.
            m.Find(0).Attributes.Add(new MachineAttribute { Id = 522, Name = "TriggerMode", Type = 1, Class = 10, Low = 3, High = 0, Enums = { "2-Step", "4-Step" } });
            // MaxMemory's High of 4 makes ReadMemoryNames return four names.
            m.Objects.Add(new MachineObject
            {
                Number = UI, ClassId = 3, SiliconSerial = 4100,
                Attributes = { new MachineAttribute { Id = 30793, Name = "MaxMemory", Type = 10, Class = 4, High = 4 } },
                UI = new PowerSource.UserInterface
                {
                    Params = { 0, 5, 18, 19, 57, 58, 59 },
                    LimitParams = { 18, 19 },
                    MissingActions = missingActions.ToList(),
                    Info =
                    {
                        new ParamInfo { Id = 0, Name = "Weld Mode", High = 300 },
                        new ParamInfo { Id = 5, Name = "Preflow", High = 250, Decimals = 1 },
                        new ParamInfo { Id = 18, Name = "WFS", Low = 500, High = 7000, Decimals = 1, Units = 15 },
                        new ParamInfo { Id = 19, Name = "Volts", Low = 100, High = 450, Decimals = 1, Units = 6 },
                        new ParamInfo { Id = 57, Name = "Profile", High = 3 },
                        new ParamInfo { Id = 58, Name = "Trigger", High = 1 },
                        new ParamInfo { Id = 59, Name = "Manual", High = 63 },
                    },
                    Memories =
                    {
                        new UIMemory
                        {
                            // Values are stored as raw device integers and read back scaled by
                            // Decimals: WFS 2500 reads as 250.0, its limits 2000–3000 as
                            // 200.0–300.0, its absolute range 500–7000 as 50.0–700.0, and the
                            // Volts limit 180 as 18.0; the procedure memory's 3100 reads as 310.0.
                            Name = "Root pass", UserLimits = true,
                            Values = { ["0"] = 5, ["5"] = 5, ["18"] = 2500, ["19"] = 205, ["57"] = 2, ["58"] = 1, ["59"] = 5 },
                            Limits = { ["18"] = new List<int> { 2000, 3000 }, ["19"] = new List<int> { 180, 230 } },
                        },
                        new UIMemory { Procedure = true, Values = { ["0"] = 5, ["18"] = 3100 } },
                    },
                },
            });
            return m;
        }

        private static MemoryState Read(GARSAREX_Connection cnx, int memory, bool procedure = false)
        {
            MemoryState ms = new MemoryState();
            // Reads the given memory, or its procedure copy, from the user-interface object into a
            // new state.
            ms.ReadFromMachine(cnx, UI, 0, memory, procedure, false);
            return ms;
        }

        /// <summary>
        /// Single throws unless exactly one parameter has the id, so a lost or duplicated parameter
        /// fails the test.
        /// </summary>
        private static MemoryParameter P(MemoryState ms, int id) => ms.parameters.Single(p => p.paramID == id);

        [Fact]
        public void ReadsAndWritesMemoryStatesOnTheMachine()
        {
            using (StandIn standIn = new StandIn(UiMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                MemoryState ms = Read(cnx, 0);
                Assert.True(ms.valid);
                Assert.Equal("Root pass", ms.name);
                Assert.Equal(new byte[] { 0, 5, 18, 19, 57, 58, 59 }, ms.paramIdList);
                Assert.Equal(250.0, P(ms, 18).value);
                Assert.True(P(ms, 18).hasLimits);
                Assert.Equal((200.0, 300.0), (P(ms, 18).lowLimit, P(ms, 18).highLimit));
                Assert.Equal(("WFS", 50.0, 700.0, (Units)15), (P(ms, 18).name, P(ms, 18).absoluteLowLimit, P(ms, 18).absoluteHighLimit, P(ms, 18).units));
                Assert.True(P(ms, 18).allowEdit);
                // Enumerations: the weld modes, 57's numbers, 58 from the sequencer, 59's manual bits (5 = bits 0 and 2).
                Assert.Equal(new[] { 0, 5, 7 }, P(ms, 0).enumerations.Select(e => e.EnumValue));
                Assert.Equal(new[] { "1", "2", "3", "4" }, P(ms, 57).enumerations.Select(e => e.EnumString));
                Assert.Equal(new[] { "2-Step", "4-Step" }, P(ms, 58).enumerations.Select(e => e.EnumString));
                // 64 entries, matching parameter 59's range of 0 to 63.
                Assert.Equal(64, P(ms, 59).enumerations.Count);
                // Following paramIdList's order, index 5 is parameter 58 and index 6 is parameter
                // 59.
                Assert.True(ms.parameters[5].manualEnabled);
                Assert.False(ms.parameters[6].manualEnabled);

                Assert.Equal(310.0, P(Read(cnx, 0, true), 18).value);

                ms.name = "Cap pass";
                P(ms, 18).value = 275.5;
                P(ms, 19).highLimit = 24.5;
                // Writes to memory 1; the next write with true stores the value 180 separately as
                // memory 1's procedure copy.
                ms.WriteToMachine(cnx, UI, 0, 1, false);
                P(ms, 18).value = 180;
                ms.WriteToMachine(cnx, UI, 0, 1, true);
                MemoryState back = Read(cnx, 1);
                Assert.Equal("Cap pass", back.name);
                Assert.Equal(275.5, P(back, 18).value);
                // The low limit of 18.0 comes unchanged from memory 0's 180, while the high limit
                // takes the new 24.5.
                Assert.Equal((18.0, 24.5), (P(back, 19).lowLimit, P(back, 19).highLimit));
                Assert.Equal(180.0, P(Read(cnx, 1, true), 18).value);
            }
        }

        [Fact]
        public void MemoryStateGoesMachineToFileToMachine()
        {
            using (StandIn standIn = new StandIn(UiMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                MemoryState ms = Read(cnx, 0);
                MemoryStream file = new MemoryStream();
                ms.WriteToStream(new BinaryWriter(file), 0, 0, false);
                // The expected length is 9 name bytes + 1 + 250 + 244 + 26 × 7 parameters = 686
                // bytes.
                Assert.Equal("Root pass".Length + 1 + 250 + 244 + 26 * 7, file.Length);

                file.Position = 0;
                // The loaded state is given the original's id lists before it reads the stream.
                MemoryState loaded = new MemoryState { paramIdList = ms.paramIdList, limitIdList = ms.limitIdList };
                loaded.ReadFromStream(new BinaryReader(file), false);
                loaded.WriteToMachine(cnx, UI, 0, 2, false);
                MemoryState back = Read(cnx, 2);

                // The byte image survives both hops, stream to state and state to machine and
                // back.
                Assert.Equal(ms.GetBytes(), loaded.GetBytes());
                Assert.Equal(ms.GetBytes(), back.GetBytes());
                Assert.Equal(ms.name, back.name);
                foreach (MemoryState s in new[] { loaded, back })
                    Assert.Equal(ms.parameters.Select(p => (p.name, p.value, p.lowLimit, p.highLimit, p.absoluteLowLimit, p.absoluteHighLimit, p.isRelevant)),
                        s.parameters.Select(p => (p.name, p.value, p.lowLimit, p.highLimit, p.absoluteLowLimit, p.absoluteHighLimit, p.isRelevant)));
            }
        }

        [Fact]
        public void FallsBackFromGetParamInfo3AndTheSingleNameActions()
        {
            // Withholding these four actions makes the reads below go through the library's
            // fallbacks.
            using (StandIn standIn = new StandIn(UiMachine(529, 530, 532, 534)))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                MemoryState ms = Read(cnx, 0);
                Assert.True(ms.valid);
                Assert.Equal("Root pass", ms.name);
                Assert.Equal(("Volts", 45.0), (P(ms, 19).name, P(ms, 19).absoluteHighLimit));
                // Through the fallback, Volts keeps its name and its 45.0 high limit but is not
                // editable.
                Assert.False(P(ms, 19).allowEdit);
                UIFunctions.WriteMemoryName(cnx, UI, 0, 3, "Tack");
                // Four names, one per memory up to MaxMemory; unused memories read as empty
                // strings.
                Assert.Equal(new[] { "Root pass", "", "", "Tack" }, UIFunctions.ReadMemoryNames(cnx, UI, 0));
                Assert.Equal("Tack", UIFunctions.ReadMemoryName(cnx, UI, 0, 3));
            }
        }

        [Fact]
        public void UserInterfaceCalls()
        {
            using (StandIn standIn = new StandIn(UiMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                PowerSource.UserInterface ui = standIn.Machine.Find(UI).UI;
                // The three strings land in the display lines, and true locks the display.
                UIFunctions.SetDisplayMessage(cnx, UI, "Left", "Right", "Long message", true);
                Assert.Equal(new[] { "Left", "Right", "Long message" }, ui.Display);
                Assert.True(ui.DisplayLocked);

                Assert.Equal("Größe", UIFunctions.MSP4ToAscii(UIFunctions.AsciiToMSP4("Größe")));
                Assert.Equal("Gr\u0018\u0006e", UIFunctions.AsciiToMSP4("Größe"));
                UIFunctions.WriteMemoryName(cnx, UI, 0, 2, "Größe");
                Assert.Equal("Größe", UIFunctions.ReadMemoryName(cnx, UI, 0, 2));
                Assert.Equal(new[] { "Root pass", "", "Größe", "" }, UIFunctions.ReadMemoryNames(cnx, UI, 0));

                // Replaces the UI's parameter list and limit list; the two reads that follow
                // return exactly these lists.
                UIFunctions.WriteParameterList(cnx, UI, new List<byte> { 0, 18 });
                UIFunctions.WriteParameterWithLimitList(cnx, UI, new List<byte> { 18 });
                Assert.Equal(new byte[] { 0, 18 }, UIFunctions.ReadParameterList(cnx, UI));
                Assert.Equal(new byte[] { 18 }, UIFunctions.ReadParameterWithLimitList(cnx, UI));

                List<AttributeEnumeration> manual = UIFunctions.ReadManualEnabledEnumList(cnx, UI);
                Assert.Equal(64, manual.Count);
                // Spot-checks nine of the 64 entries; several of them hold 0xFF.
                Assert.Equal(new[] { 0xFF, 0, 1, 2, 0xFF, 3, 4, 5, 0xFF }, new[] { 0, 5, 6, 7, 15, 23, 31, 32, 63 }.Select(i => manual[i].EnumValue));
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using GARSAREX.ArcLink;
using PowerSource;
using Xunit;

namespace GARSAREX.Tests
{
    public class WeldModeTests
    {
        const int Wc = 1; // the weld controller's object number

        /// <summary>70 stick modes (so a search takes two pages) and three GMAW modes with gas mixes.</summary>
        static Machine WeldMachine()
        {
            Machine m = StandIn.DefaultMachine();
            m.GasMixes.AddRange(new[] { "Ar", "Ar/CO2", "Ar/O2" });
            for (int n = 1; n <= 70; n++)
                m.WeldModes.Add(new WeldMode { Number = n, ProcessType = (int)WeldProcessType.SMAW, ProcessName = "Stick " + n, WorkpointLow = 20, WorkpointHigh = 300 });
            m.WeldModes.Add(new WeldMode
            {
                Number = 100, Descriptor = (uint)(ModeDescriptor.SynergicWFS | ModeDescriptor.WireRequired | ModeDescriptor.GasRequired),
                CategoryMask = 0x6, ProcessType = (int)WeldProcessType.GMAW, WorkpointLow = -1, WorkpointHigh = 700, FileId = 0x1234,
                WireType = (int)WireType.Steel, WireSize = (int)WireSize.size_p045, GasType = (int)(GasType.Argon | GasType.CarbonDioxide),
                ProcessName = "CV", ProcessDescr = "Steel .045", GasDescr = "Ar/CO2", WireTypeDescr = "Mild Steel", GasMixes = { 1 },
                Trims = { new Trim { Id = 0x0210, Name = "Pinch", Low = -10, High = 10, Units = 0, Decimals = 1, Factor = 0.2, Offset = -10 } },
                SystemInterface = new SystemInterface { MinFreq = 20, NomFreq = 120, MaxFreq = 400, MinBal = 35, NomBal = 65, MaxBal = 85, DcOffsets = 2 },
            });
            m.WeldModes.Add(new WeldMode
            {
                Number = 101, Descriptor = (uint)(ModeDescriptor.SynergicWFS | ModeDescriptor.PulseProcedure), CategoryMask = 0x2,
                ProcessType = (int)WeldProcessType.GMAW, WireType = (int)WireType.Stainless, WireSize = (int)WireSize.size_p035,
                GasType = (int)GasType.Argon, ProcessName = "Pulse", GasMixes = { 0 },
            });
            m.WeldModes.Add(new WeldMode { Number = 102, ProcessType = (int)WeldProcessType.GMAW, WireType = (int)WireType.Steel, WireSize = (int)WireSize.size_p035, ProcessName = "CV O2", GasMixes = { 2 } });
            return m;
        }

        static List<ushort> Modes(params int[] n) => n.Select(x => (ushort)x).ToList();

        [Fact]
        public void SearchWeldModesPagesAndFilters()
        {
            using (StandIn standIn = new StandIn(WeldMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.Equal(Enumerable.Range(1, 70).Concat(new[] { 100, 101, 102 }).Select(x => (ushort)x), cnx.SearchWeldModes(Wc));
                Assert.Equal(Modes(100, 101), cnx.SearchWeldModes(Wc, ModeDescriptor.SynergicWFS, ModeDescriptor.SynergicWFS));
                Assert.Equal(Modes(100), cnx.SearchWeldModes(Wc, ModeDescriptor.GasRequired, ModeDescriptor.GasRequired | ModeDescriptor.PulseProcedure));
                Assert.Equal(Modes(100, 101, 102), cnx.SearchWeldModes(Wc, WeldProcessType.GMAW));
                Assert.Equal(70, cnx.SearchWeldModes(Wc, WeldProcessType.SMAW).Count);
            }
        }

        [Fact]
        public void FlexibleSearchFiltersAndNamesGasMixes()
        {
            using (StandIn standIn = new StandIn(WeldMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                Assert.Equal(Modes(100, 101, 102), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, processType: WeldProcessType.GMAW));
                Assert.Equal(Modes(100, 102), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, WeldProcessType.GMAW, wireType: WireType.Steel));
                Assert.Equal(Modes(101, 102), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, wireSize: WireSize.size_p035));
                Assert.Equal(Modes(100), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, WeldProcessType.GMAW, category: 2));
                Assert.Equal(Modes(101), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, modeDesc: (uint)ModeDescriptor.PulseProcedure, modeDescCare: (uint)ModeDescriptor.PulseProcedure));
                Assert.Equal(Modes(101), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, gasType: GasType.Argon));
                Assert.Equal(Modes(100), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, gasMix: 1, processType: WeldProcessType.GMAW));
                Assert.Equal(Modes(102), FlexibleWeldTableSearchRequest.GetGasMixWeldModeInfo(cnx, Wc, 2));
                Assert.Equal("Ar/O₂", FlexibleWeldTableSearchRequest.GetGasMixIDString(cnx, Wc, 2));
                Assert.Equal(new[] { "Ar", "Ar/CO₂", "Ar/O₂" }, FlexibleWeldTableSearchRequest.GetAllGasMixes(cnx, Wc));
                Assert.Equal(new Dictionary<int, string> { [0] = "Ar", [1] = "Ar/CO₂" },
                    FlexibleWeldTableSearchRequest.GetGasMixMap(cnx, Wc, WeldProcessType.GMAW, wireSize: null, wireType: null, category: 1));
                Assert.Equal(new Dictionary<int, string> { [100] = "Ar/CO₂", [101] = "Ar", [102] = "Ar/O₂" }, FlexibleWeldTableSearchRequest.GetModeGasMixMap(cnx, Wc));
            }
        }

        [Fact]
        public void ReadsProcedureData()
        {
            using (StandIn standIn = new StandIn(WeldMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                WeldProcedureData plain = cnx.GetWeldProcedureData(Wc, (ushort)100);
                Assert.Equal((100, (ushort)0x1234, (ushort)WeldProcessType.GMAW, (short)-1, (short)700), (plain.modeNumber, plain.fileID, plain.processType, plain.workpointLowLim, plain.workpointHighLim));
                Assert.Equal((WireType.Steel, WireSize.size_p045, GasType.Argon | GasType.CarbonDioxide), (plain.wireType, plain.wireSize, plain.gasType));
                Assert.Equal(("CV", "Steel .045", "Ar/CO2"), (plain.processName, plain.processDescr, plain.gasDescr));
                Assert.Equal(ModeDescriptor.SynergicWFS | ModeDescriptor.WireRequired | ModeDescriptor.GasRequired, plain.modeDescriptor);

                WeldProcedureDataExtended asExtended = cnx.GetWeldProcedureData(Wc, 100);
                Assert.Equal(("CV", "", 0ul), (asExtended.processName, asExtended.wireTypeDescr, asExtended.categoryMask));

                WeldProcedureDataExtended ext = cnx.GetWeldProcedureDataExtended(Wc, 100);
                Assert.Equal(("CV", "Ar/CO2", "Mild Steel", 6ul), (ext.processName, ext.gasDescr, ext.wireTypeDescr, ext.categoryMask));
                Assert.Equal(new ushort[] { 1, 2 }, ext.categoryID);
                Assert.Equal((short)700, ext.workpointHighLim);

                // The list for all modes: those that have a gas mix, in order.
                Assert.Equal(new[] { "CV", "Pulse", "CV O2" }, cnx.GetWeldProcedureData(Wc).Select(p => p.processName));
                Assert.Equal(new[] { "Stick 3", "Pulse" }, cnx.GetWeldProcedureData(Wc, false, new List<int> { 3, 101 }).Select(p => p.processName));
                Assert.Equal(ErrorCode.InvalidSelection, Assert.Throws<ArcLinkError>(() => cnx.GetWeldProcedureDataExtended(Wc, 99)).error);
            }
        }

        [Fact]
        public void ProcedureListFallsBackToSearchWeldTableForAModeUnderTwoGasMixes()
        {
            Machine m = WeldMachine();
            m.WeldModes.Single(x => x.Number == 101).GasMixes.Add(1);
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                List<ushort> modes = cnx.GetWeldProcedureData(Wc).Select(p => p.modeNumber).ToList();
                Assert.Equal(cnx.SearchWeldModes(Wc), modes);
                Assert.Equal(73, modes.Count);
            }
        }
    }
}

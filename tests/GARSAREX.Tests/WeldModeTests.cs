using System;
using System.Collections.Generic;
using System.Linq;
using GARSAREX.ArcLink;
using PowerSource;
using Xunit;
using WC = GARSAREX.ArcLink.Attributes.WeldController;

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
            // Mode 100 holds every optional field; its CategoryMask 0x40006 has bits 1, 2 and 18
            // set, read back as category ids 1, 2 and 18.
            m.WeldModes.Add(new WeldMode
            {
                Number = 100, Descriptor = (uint)(ModeDescriptor.SynergicWFS | ModeDescriptor.WireRequired | ModeDescriptor.GasRequired),
                CategoryMask = 0x40006, ProcessType = (int)WeldProcessType.GMAW, WorkpointLow = -1, WorkpointHigh = 700, FileId = 0x1234,
                WireType = (int)WireType.Steel, WireSize = (int)WireSize.size_p045, GasType = (int)(GasType.Argon | GasType.CarbonDioxide),
                ProcessName = "CV", ProcessDescr = "Steel .045", GasDescr = "Ar/CO2", WireTypeDescr = "Mild Steel", GasMixes = { 1 },
                Trims = { new Trim { Id = 0x0210, Name = "Pinch", Low = -10, High = 10, Units = 0, Decimals = 1, Factor = 0.2, Offset = -10 } },
                SystemInterface = new SystemInterface { MinFreq = 20, NomFreq = 120, MaxFreq = 400, MinBal = 35, NomBal = 65, MaxBal = 85, DcOffsets = 2 },
            });
            // Mode 101 is the only pulse mode and uses gas mix 0, Ar; its category mask sets only
            // bit 1.
            m.WeldModes.Add(new WeldMode
            {
                Number = 101, Descriptor = (uint)(ModeDescriptor.SynergicWFS | ModeDescriptor.PulseProcedure), CategoryMask = 0x2,
                ProcessType = (int)WeldProcessType.GMAW, WireType = (int)WireType.Stainless, WireSize = (int)WireSize.size_p035,
                GasType = (int)GasType.Argon, ProcessName = "Pulse", GasMixes = { 0 },
            });
            // Mode 102 has no descriptor bits and uses gas mix 2, Ar/O2.
            m.WeldModes.Add(new WeldMode { Number = 102, ProcessType = (int)WeldProcessType.GMAW, WireType = (int)WireType.Steel, WireSize = (int)WireSize.size_p035, ProcessName = "CV O2", GasMixes = { 2 } });
            return m;
        }

        /// <summary>
        /// Turns mode numbers into the ushort list the search calls return, so Assert.Equal
        /// compares like with like.
        /// </summary>
        static List<ushort> Modes(params int[] n) => n.Select(x => (ushort)x).ToList();

        [Fact]
        public void SearchWeldModesPagesAndFilters()
        {
            using (StandIn standIn = new StandIn(WeldMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // With no filter the search returns all 73 modes in number order, across both
                // pages.
                Assert.Equal(Enumerable.Range(1, 70).Concat(new[] { 100, 101, 102 }).Select(x => (ushort)x), cnx.SearchWeldModes(Wc));
                // Descriptor bits in the care mask must equal the value's bits: SynergicWFS set
                // matches 100 and 101.
                Assert.Equal(Modes(100, 101), cnx.SearchWeldModes(Wc, ModeDescriptor.SynergicWFS, ModeDescriptor.SynergicWFS));
                // GasRequired must be set and PulseProcedure clear; only mode 100 meets both.
                Assert.Equal(Modes(100), cnx.SearchWeldModes(Wc, ModeDescriptor.GasRequired, ModeDescriptor.GasRequired | ModeDescriptor.PulseProcedure));
                Assert.Equal(Modes(100, 101, 102), cnx.SearchWeldModes(Wc, WeldProcessType.GMAW));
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
                // A filter that is not given is not applied: wire size alone matches 101 and 102
                // across both wire types.
                Assert.Equal(Modes(101, 102), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, wireSize: WireSize.size_p035));
                // Category n matches when bit n of the mask is set: 0x40006 has bit 2, while 101's
                // 0x2 has only bit 1.
                Assert.Equal(Modes(100), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, WeldProcessType.GMAW, category: 2));
                Assert.Equal(Modes(101), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, modeDesc: (uint)ModeDescriptor.PulseProcedure, modeDescCare: (uint)ModeDescriptor.PulseProcedure));
                Assert.Equal(Modes(100), FlexibleWeldTableSearchRequest.WeldModeSearch(cnx, Wc, gasMix: 1, processType: WeldProcessType.GMAW));
                Assert.Equal(Modes(102), FlexibleWeldTableSearchRequest.GetGasMixWeldModeInfo(cnx, Wc, 2));
                // The model stores "Ar/O2", but the name comes back with a subscript two.
                Assert.Equal("Ar/O₂", FlexibleWeldTableSearchRequest.GetGasMixIDString(cnx, Wc, 2));
                Assert.Equal(new[] { "Ar", "Ar/CO₂", "Ar/O₂" }, FlexibleWeldTableSearchRequest.GetAllGasMixes(cnx, Wc));
                // Category 1 selects modes 100 and 101 (both masks have bit 1), whose mixes are 1
                // and 0.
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
                // The ushort overload returns the plain record with the model's file id, limits,
                // wire, gas and names.
                WeldProcedureData plain = cnx.GetWeldProcedureData(Wc, (ushort)100);
                Assert.Equal((100, (ushort)0x1234, (ushort)WeldProcessType.GMAW, (short)-1, (short)700), (plain.modeNumber, plain.fileID, plain.processType, plain.workpointLowLim, plain.workpointHighLim));
                Assert.Equal((WireType.Steel, WireSize.size_p045, GasType.Argon | GasType.CarbonDioxide), (plain.wireType, plain.wireSize, plain.gasType));
                Assert.Equal(("CV", "Steel .045", "Ar/CO2"), (plain.processName, plain.processDescr, plain.gasDescr));
                Assert.Equal(ModeDescriptor.SynergicWFS | ModeDescriptor.WireRequired | ModeDescriptor.GasRequired, plain.modeDescriptor);

                // The int overload returns the extended type, but its extended fields stay empty:
                // no wire type text and mask 0.
                WeldProcedureDataExtended asExtended = cnx.GetWeldProcedureData(Wc, 100);
                Assert.Equal(("CV", "", 0ul), (asExtended.processName, asExtended.wireTypeDescr, asExtended.categoryMask));

                // GetWeldProcedureDataExtended fills the extended fields from the model.
                WeldProcedureDataExtended ext = cnx.GetWeldProcedureDataExtended(Wc, 100);
                Assert.Equal(("CV", "Ar/CO2", "Mild Steel", 0x40006ul), (ext.processName, ext.gasDescr, ext.wireTypeDescr, ext.categoryMask));
                Assert.Equal(new ushort[] { 1, 2, 18 }, ext.categoryID);

                // The list for all modes: those that have a gas mix, in order.
                Assert.Equal(new[] { "CV", "Pulse", "CV O2" }, cnx.GetWeldProcedureData(Wc).Select(p => p.processName));
                // An explicit mode list returns those modes in order, including stick mode 3,
                // which has no gas mix.
                Assert.Equal(new[] { "Stick 3", "Pulse" }, cnx.GetWeldProcedureData(Wc, false, new List<int> { 3, 101 }).Select(p => p.processName));
            }
        }

        [Fact]
        public void ProcedureListFallsBackToSearchWeldTableForAModeUnderTwoGasMixes()
        {
            Machine m = WeldMachine();
            // Mode 101 now belongs to gas mixes 0 and 1.
            m.WeldModes.Single(x => x.Number == 101).GasMixes.Add(1);
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                List<ushort> modes = cnx.GetWeldProcedureData(Wc).Select(p => p.modeNumber).ToList();
                // The list now matches the plain search exactly, all 73 modes in search order,
                // stick modes included.
                Assert.Equal(cnx.SearchWeldModes(Wc), modes);
                Assert.Equal(73, modes.Count);
            }
        }

        [Fact]
        public void NamesWeldModeCategories()
        {
            Machine m = WeldMachine();
            m.WeldCategories.Add(new WeldCategory { Id = 1, Names = { ["eng"] = "Steel", ["deu"] = "Stahl" } });
            m.WeldCategories.Add(new WeldCategory { Id = 2, Names = { ["eng"] = "Pulse" } });
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Three entries are asked for; only ids 1 and 2 have names, so the first reads
                // "Unknown".
                Assert.Equal(new[] { "Unknown", "Steel", "Pulse" }, cnx.GetWeldModeCategories(Wc, 3, "eng".ToCharArray(), false));
                Assert.Equal("Stahl", cnx.GetWeldModeCategoryName(Wc, (char)1, "deu".ToCharArray(), false));
                // With the last flag true, a language the category lacks falls back to its English
                // name; with false the same call throws.
                Assert.Equal("Pulse", cnx.GetWeldModeCategoryName(Wc, (char)2, "deu".ToCharArray(), true));
                Assert.Throws<ArcLinkError>(() => cnx.GetWeldModeCategoryName(Wc, (char)2, "deu".ToCharArray(), false));
            }
        }

        [Fact]
        public void ScalesTrimsAndReadsTrimAndSystemInterfaceInfo()
        {
            using (StandIn standIn = new StandIn(WeldMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Pinch scales as raw * 0.2 - 10, so 60 gives 2; unscaling inverts it, (-4 + 10) /
                // 0.2 = 30.
                Assert.Equal(2, cnx.GetTrimScaled(Wc, 100, 2500, 0x0210, 60));
                Assert.Equal(30, cnx.GetTrimUnscaled(Wc, 100, 2500, 0x0210, -4));
                // The trim's limits, units, decimals and name come straight from the model's Trim
                // record.
                cnx.GetTrimInfo(Wc, 100, 0x0210, out short max, out short min, out Units units, out int decimals, out string name);
                Assert.Equal((10, -10, Units.None, 1, "Pinch"), (max, min, units, decimals, name));
                cnx.GetSystemInterfaceInfo(Wc, 100, out short maxFreq, out short nomFreq, out short minFreq, out short maxBal, out short nomBal, out short minBal, out byte dc);
                Assert.Equal((400, 120, 20, 85, 65, 35, 2), (maxFreq, nomFreq, minFreq, maxBal, nomBal, minBal, dc));
            }
        }

        [Fact]
        public void TrimUnscaledErrorNamesItsOwnAction()
        {
            using (StandIn standIn = new StandIn(WeldMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Trim 0x0299 does not exist on mode 100, so the error carries AttributeNotFound
                // and the GetTrimUnscaled action id.
                ArcLinkError e = Assert.Throws<ArcLinkError>(() => cnx.GetTrimUnscaled(Wc, 100, 2500, 0x0299, 1));
                Assert.Equal((ErrorCode.AttributeNotFound, (ushort)Actions.WeldController.GetTrimUnscaled), (e.error, e.ALID));
            }
        }

        static Machine AutoDataMachine()
        {
            Machine m = WeldMachine();
            // Each entry ties an auto-suggestion attribute to an object class and a sequence
            // state; the state decides which phase it answers for.
            m.WeldModes.Single(x => x.Number == 100).AutoData.AddRange(new[]
            {
                new AutoDataEntry { AttributeId = (int)WC.PreflowTimer_AutoSuggestionEnabled, ObjClass = (int)ObjectClass.WeldSeq, State = (int)WeldSeqState.Preflow, Group = 1, Flags = 3 },
                new AutoDataEntry { AttributeId = (int)WC.RunInWFS_AutoSuggestionEnabled, ObjClass = (int)ObjectClass.WireDrive, State = (int)WeldSeqState.Strike },
                new AutoDataEntry { AttributeId = (int)WC.StartWFS_AutoSuggestionEnabled, ObjClass = (int)ObjectClass.WeldCont, State = (int)WeldSeqState.Crater },
                new AutoDataEntry { AttributeId = (int)WC.PreflowTimer_AutoSuggestionEnabled, ObjClass = (int)ObjectClass.WeldSeq, State = (int)WeldSeqState.Postflow },
                // Start wants the weld controller's StartWFS item, not the sequencer's.
                new AutoDataEntry { AttributeId = (int)WC.StartWFS_AutoSuggestionEnabled, ObjClass = (int)ObjectClass.WeldSeq, State = (int)WeldSeqState.Start },
            });
            return m;
        }

        [Fact]
        public void ListsAutoData()
        {
            using (StandIn standIn = new StandIn(AutoDataMachine()))
            {
                List<GARSAREX_Connection.AutoData> list = standIn.Tcp().GetAutoDataList(Wc, 100);
                Assert.Equal(5, list.Count);
                // All five entries come back in model order; the first keeps its group 1 and flags
                // 3.
                Assert.Equal(((ushort)0x7C0D, ObjectClass.WeldSeq, (byte)2, (byte)1, (byte)3), (list[0].autoAttribID, list[0].objClass, list[0].state, list[0].autoGroup, list[0].flags));
            }
        }

        [Fact]
        public void AutoDataEnabledStatesAcrossThePhases()
        {
            using (StandIn standIn = new StandIn(AutoDataMachine()))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // Burnback has no entry, and Start's only entry is the sequencer's, so both are
                // false; Postflow is true from its own entry.
                Assert.True(cnx.GetAutoDataEnabledStates(Wc, 100, out bool preflow, out bool runIn, out bool start, out bool crater, out bool burnBack, out bool postFlow));
                Assert.Equal((true, true, false, true, false, true), (preflow, runIn, start, crater, burnBack, postFlow));
                // A mode with no auto data still succeeds, with every phase false.
                Assert.True(cnx.GetAutoDataEnabledStates(Wc, 101, out preflow, out runIn, out start, out crater, out burnBack, out postFlow));
                Assert.False(preflow || runIn || start || crater || burnBack || postFlow);
                // Mode 99 is not in the model, so the call returns false.
                Assert.False(cnx.GetAutoDataEnabledStates(Wc, 99, out preflow, out runIn, out start, out crater, out burnBack, out postFlow));
            }
        }

        [Fact]
        public void FollowsCrossReferencesBothWays()
        {
            Machine m = WeldMachine();
            m.CrossRefs.Add(new CrossRef { SeqId = 0x7010, AttributeId = (int)WC.WeldMode, ObjClass = (int)ObjectClass.WeldCont, Group = 2, Schedule = 3 });
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                // The forward lookup matches attribute, class, group, instance and schedule and
                // returns the stored sequence id.
                Assert.Equal(0x7010, cnx.GetCrossRefAttribute(0, WC.WeldMode, ObjectClass.WeldCont, 2, 0, 3));
                // The reverse lookup takes the sequence id and hands back the fields the reference
                // was stored with.
                cnx.GetCrossRefAttribute(0, 0x7010, out ushort alid, out ObjectClass cls, out byte group, out byte instance, out byte schedule);
                Assert.Equal(((ushort)0x0201, ObjectClass.WeldCont, (byte)2, (byte)0, (byte)3), (alid, cls, group, instance, schedule));
                // Group 1 matches no stored reference, so the lookup throws.
                Assert.Throws<ArcLinkError>(() => cnx.GetCrossRefAttribute(0, WC.WeldMode, ObjectClass.WeldCont, 1, 0, 3));
            }
        }

        [Fact]
        public void FansOutShortAndByteValuesPerState()
        {
            Machine m = WeldMachine();
            // SeqTime starts at 5, which shows up in the idle slot of the read below.
            m.Objects[0].Attributes.Add(new MachineAttribute { Id = 0x7020, Name = "SeqTime", Type = 11, Class = 10, Value = 5 });
            m.Objects[0].Attributes.Add(new MachineAttribute { Id = 0x7021, Name = "SeqFlag", Type = 10, Class = 10 });
            using (StandIn standIn = new StandIn(m))
            {
                GARSAREX_TcpConnection cnx = standIn.Tcp();
                cnx.WriteShortAttributeStateFanout(0, 0x7020, 150, WeldSeqStateMask.Preflow | WeldSeqStateMask.Postflow);
                // The array gives one value per selected state in mask order: 10 for Start, 20 for
                // Crater.
                cnx.WriteShortAttributeStateFanout(0, 0x7020, new ushort[] { 10, 20 }, WeldSeqStateMask.Start | WeldSeqStateMask.Crater);
                short[] shorts = cnx.ReadShortAttributeStateFanout(0, 0x7020, WeldSeqStateMask.Idle | WeldSeqStateMask.Preflow | WeldSeqStateMask.Start | WeldSeqStateMask.Crater | WeldSeqStateMask.Postflow);
                // Sixteen slots indexed by state; requested slots 0, 2, 4, 9 and 11 hold 5, 150,
                // 10, 20 and 150, and the rest read 0.
                Assert.Equal(new short[] { 5, 0, 150, 0, 10, 0, 0, 0, 0, 20, 0, 150, 0, 0, 0, 0 }, shorts);

                cnx.WriteByteAttributeStateFanout(0, 0x7021, 1, WeldSeqStateMask.Weld1 | WeldSeqStateMask.Weld2);
                // The second write replaces only Weld2's value, so Weld1 keeps 1 and Weld2 reads
                // 7.
                cnx.WriteByteAttributeStateFanout(0, 0x7021, new byte[] { 7 }, WeldSeqStateMask.Weld2);
                byte[] bytes = cnx.ReadByteAttributeStateFanout(0, 0x7021, WeldSeqStateMask.Weld1 | WeldSeqStateMask.Weld2 | WeldSeqStateMask.Burnback);
                // Burnback was requested but never written, so its slot reads 0 next to Weld1's 1
                // and Weld2's 7.
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 1, 7, 0, 0, 0, 0, 0, 0, 0, 0 }, bytes);
            }
        }
    }
}

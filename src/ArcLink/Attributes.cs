/*
 * Declares the numeric identifiers for named attributes, one integer-backed enum per object or
 * module kind, together with a marker attribute that is placed on selected enum members. Nothing
 * here runs or holds state: every enum member has an explicit value, so the numbering does not
 * depend on declaration order, and members can be added, moved or removed without shifting any
 * other value. Many numbers recur across enums, sometimes under the same name and sometimes under
 * a different one, and a few recur inside one enum. Whether a member carries the marker is stored
 * in metadata on that member's field and does not follow from its number.
 */
using System;

namespace GARSAREX.ArcLink
{
    /// <summary>
    /// Static holder, so callers reach every table as Attributes.General, Attributes.WireDrive and
    /// so on, and the marker as Attributes.GARSAREXCacheable. It declares no fields or methods of
    /// its own and cannot be instantiated. Because each enum is a separate type, a value from one
    /// table cannot be used where another table is expected without casting through int.
    /// </summary>
    public static class Attributes
    {
        /// <summary>
        /// Attribute for cacheable ArcLink Attributes
        /// </summary>
        public class GARSAREXCacheable : Attribute
        {
            /// <summary>
            /// The parameterless constructor is what lets the marker be written as
            /// [Attributes.GARSAREXCacheable] with no arguments.
            /// </summary>
            public GARSAREXCacheable ( ) { }
        }

        /// <summary>
        /// The values run 0 to 14, 16 to 32, 34, 50 to 55, 61, 510 and 511. Numbers that have no
        /// member, such as 15, 33 or 35 to 49, can still be cast into this type. For example,
        /// (Attributes.General)15 yields a value whose ToString() is "15", and Enum.IsDefined
        /// reports false for it. Test with Enum.IsDefined wherever a raw number must be checked
        /// against the table.
        /// </summary>
        public enum General : int
        {
            /// <summary>
            /// The bracketed marker applies only to the member declared right after it. The marker
            /// class sets no AttributeUsage, so it may target any declaration and may appear at
            /// most once on each. Code can read it through reflection on the enum field. For
            /// example,
            /// typeof(Attributes.General).GetField("VendorID").IsDefined(typeof(Attributes.GARSAREXCacheable),
            /// false) returns true, while the same call for "ClassRevision" returns false. Adding
            /// or removing the bracket changes only that answer, never the member's number.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            VendorID = 0,
            [Attributes.GARSAREXCacheable]
            VendorName = 1,
            [Attributes.GARSAREXCacheable]
            ModuleModelNumber = 2,
            [Attributes.GARSAREXCacheable]
            ModuleModelName = 3,
            [Attributes.GARSAREXCacheable]
            ClassID = 4,
            [Attributes.GARSAREXCacheable]
            ClassName = 5,
            /// <summary>
            /// Unmarked even though both neighbours, ClassName at 5 and ClassType at 7, are marked.
            /// The marker is chosen member by member and cannot be inferred from a numeric range.
            /// </summary>
            ClassRevision = 6,
            [Attributes.GARSAREXCacheable]
            ClassType = 7,
            GroupSwSettings = 8,
            InstanceSwSettings = 9,
            [Attributes.GARSAREXCacheable]
            GroupAssign = 10,
            [Attributes.GARSAREXCacheable]
            InstanceAssign = 11,
            [Attributes.GARSAREXCacheable]
            ArcLinkRevision = 12,
            /// <summary>
            /// ReadyStatus (13) and FaultStatus (14) carry no marker. The next member jumps to 16,
            /// so no member of this enum has the value 15.
            /// </summary>
            ReadyStatus = 13,
            FaultStatus = 14,
            [Attributes.GARSAREXCacheable]
            SiliconSerialNum = 16,
            [Attributes.GARSAREXCacheable]
            NumEmbeddedObjects = 17,
            [Attributes.GARSAREXCacheable]
            EmbeddedObjNum = 18,
            [Attributes.GARSAREXCacheable]
            SoftwareVersion = 19,
            [Attributes.GARSAREXCacheable]
            HardwareRev = 20,
            DiagnosticStatus = 21,
            Reset = 22,
            BusAvailable = 23,
            Bootstrap = 24,
            ObjectIndicator = 25,
            NumTimesMapped = 26,
            [Attributes.GARSAREXCacheable]
            ModuleBaseAddr = 27,
            [Attributes.GARSAREXCacheable]
            NumObjectsMapped = 28,
            ArcLinkHBDisable = 29,
            ArcLinkHBRate = 30,
            SemaphoreOwner = 31,
            [Attributes.GARSAREXCacheable]
            GroupAssignSeed = 32,
            [Attributes.GARSAREXCacheable]
            MappedSuccessful = 34,
            /// <summary>
            /// In this paired group, the count (50), the first item (51) and PairedMapSuccess (55)
            /// are marked. Items 2 to 4 (52 to 54) are not marked.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            PairedItemCount = 50,
            [Attributes.GARSAREXCacheable]
            PairedItem1 = 51,
            PairedItem2 = 52,
            PairedItem3 = 53,
            PairedItem4 = 54,
            [Attributes.GARSAREXCacheable]
            PairedMapSuccess = 55,
            /// <summary>
            /// The value 61 also appears under the same name in WaterCooler, but the two members
            /// belong to different enum types and compare equal only after casting both to int.
            /// </summary>
            ProgramImages = 61,
            /// <summary>
            /// These two members leave the low, densely numbered range. Their values are written in
            /// decimal, unlike the hexadecimal used by most tables below, so compare them with
            /// 0x01FE and 0x01FF when reading hex dumps.
            /// </summary>
            USBSerialConnected = 510,
            USBWeldDaqOutput = 511
        };

        /// <summary>
        /// Restricted to specified values
        /// </summary>
        public enum WaterCooler : int
        {
            /// <summary>
            /// This table writes its numbers in decimal, and none of its members is marked. Some of
            /// its numbers equal hex members of other tables. For example, 30837 is 0x7875 and
            /// 30838 is 0x7876, the same numbers as WeldController.WaterCoolerStatus and
            /// WeldController.WaterCoolerOnTime. FactoryReset (62) also appears in IOWaterCooler.
            /// </summary>
            ProgramImages = 61,
            FactoryReset = 62,
            /// <summary>
            /// The number 513 is named PumnpCommand in IOWaterCooler. Converting between the two
            /// tables has to go through int:
            /// (Attributes.IOWaterCooler)(int)Attributes.WaterCooler.H2OCoolerManualControl yields
            /// IOWaterCooler.PumnpCommand, because only the number is carried across.
            /// </summary>
            H2OCoolerManualControl = 513,
            FaultOnLingerFlowError = 30836,
            WaterCoolerStatus = 30837,
            WaterCoolerOnTime = 30838,
            WaterFlowStartupDelay = 30840,
            WaterFlowErrorDebounceTime = 30841,
            WaterTempErrorDelay = 30843,
            /// <summary>
            /// The temperature readings here are 30855 and 30856, while IOWaterCooler uses 30844
            /// and 30845 for similarly named members. Look up an identifier in the enum for the
            /// module actually being addressed instead of matching names across tables.
            /// </summary>
            WaterTemperatureCelsius = 30855,
            WaterTemperatureFahrenheit = 30856,
            DwellTimeBeforePumpOn = 30896,
            FlowSensorSwitch = 31497,
            SMAWPumpEnable = 31504,
        };

        /// <summary>
        /// Restricted to specified values
        /// </summary>
        public enum IOWaterCooler : int
        {
            /// <summary>
            /// This table is also numbered in decimal and shares several numbers with WaterCooler.
            /// Those shared numbers may carry different names, for example 30838 is
            /// PumnpLingerAfterWeldStop here and WaterCoolerOnTime there. It also defines numbers
            /// that WaterCooler lacks, such as 514, 30839 and the 3088x state block.
            /// </summary>
            FactoryReset = 62,
            PumnpCommand = 513,
            PumpTrigger = 514,
            FaultOnLingerFlowError = 30836,
            PumpStatus = 30837,
            /// <summary>
            /// The value 30838 is the same number as WaterCooler.WaterCoolerOnTime. Equality
            /// between the two tables is numeric only.
            /// </summary>
            PumnpLingerAfterWeldStop = 30838,
            WaterLevelErrorDelay = 30839,
            WaterFlowErrorStartupDelay = 30840,
            WaterFlowErrorDebounceTimeMillisec = 30841,
            WaterTemoErrorDelay = 30843,
            WaterTempCelsius = 30844,
            WaterTempFahrenheit = 30845,
            /// <summary>
            /// The board temperature pair (30846, 30847) sits directly after the water temperature
            /// pair (30844, 30845). Each pair is ordered Celsius first, then Fahrenheit.
            /// </summary>
            BoardTempCelsius = 30846,
            BoardTempFahrenheit = 30847,
            CurrentDelay = 30880,
            CurrentState = 30881,
            PreviousState = 30882,
            FaultMask = 30883,
            DwellTimeBeforePumpOn = 30896,
            /// <summary>
            /// The four hysteresis limits occupy the contiguous numbers 30897 to 30900, ordered
            /// Celsius high, Celsius low, Fahrenheit high, Fahrenheit low.
            /// </summary>
            WaterTempCelsiusLimitHystHi = 30897,
            WaterTempCelsiusLimitHystLo = 30898,
            WaterTempFahrenheitLimitHystHi = 30899,
            WaterTempFahrenheitLimitHystLo = 30900,
            CoolentFlowing = 31497,
            LevelStatus = 31498,
            /// <summary>
            /// The pump-enable members fill every integer from 31504 to 31518 with no gaps, fifteen
            /// members in all. For example, GTAWPumpEnable is 31504 + 2 = 31506.
            /// DisableWaterCoolerFaults follows at 31519. Inserting a new member inside this run
            /// would have to reuse or displace an existing number.
            /// </summary>
            SMAWPumpEnable = 31504,
            SSFCAWPumpEnable = 31505,
            GTAWPumpEnable = 31506,
            GMAWPumpEnable = 31507,
            GOUGEPumpEnable = 31508,
            PAWPumpEnable = 31509,
            SAWPumpEnable = 31510,
            TSENSEPumpEnable = 31511,
            FCAWPumpEnable = 31512,
            GSFCAWPumpEnable = 31513,
            PGTAWPumpEnable = 31514,
            PGMAWPumpEnable = 31515,
            SGMAWPumpEnable = 31516,
            SSAWPumpEnable = 31517,
            PACPumpEnable = 31518,
            DisableWaterCoolerFaults = 31519
        };

        /// <summary>
        /// Values fall into bands: 0x0200 to 0x023D, 0x700F and 0x7050 to 0x7052, then 0x7800 to
        /// 0x7A03. Only TraceAddress and EthernetMAC are marked. CPULoad (0x700F) has the same
        /// number in Module, WireDrive and IOContactorController.
        /// </summary>
        public enum Anybus : int
        {
            ModulePluggedIn = 0x0200,
            ModuleOnline = 0x0201,
            BusType = 0x0202,
            WeldState = 0x0203,
            WeldReadyStatus = 0x0204,
            WeldJobNumber = 0x0205,
            WeldLimitStatusNow = 0x0206,
            WeldLimitStatusforWeld = 0x0207,
            /// <summary>
            /// The high and low adjustment members are adjacent pairs, 0x020A/0x020B and
            /// 0x020C/0x020D. The numbers 0x0208 and 0x0209 have no member here.
            /// </summary>
            WFSUserAdjHigh = 0x020A,
            WFSUserAdjLow = 0x020B,
            VoltsUserAdjHigh = 0x020C,
            VoltsUserAdjLow = 0x020D,
            EEDeviceNetMACID = 0x021C,
            EEDeviceNetBaudRate = 0x021D,
            /// <summary>
            /// The EE-prefixed ProfiBus and ProfiNet members at 0x0226 to 0x023D have counterparts
            /// without the prefix at 0x7913 to 0x7928. Each pair has separate numbers, so reading
            /// one member of a pair does not address the other.
            /// </summary>
            EEProfiBusNodeAddress = 0x0226,
            EEProfiBusFunctionTag = 0x0227,
            EEProfiBusLocationTag = 0x0228,
            EEProfiBusInstallationDate = 0x0229,
            EEProfiBusDescription = 0x022A,
            EEProfiNetIP = 0x0230,
            EEProfiNetSubNet = 0x0231,
            EEProfiNetGateway = 0x0232,
            EEProfiNetDHCP = 0x0233,
            EEProfiNetStationName = 0x0234,
            EEProfiNetDNS1 = 0x0235,
            EEProfiNetDNS2 = 0x0236,
            EEProfiNetHostName = 0x0237,
            EEProfiNetDomainName = 0x0238,
            EEProfiNetFunctionTag = 0x0239,
            EEProfiNetLocationTag = 0x023A,
            EEProfiNetInstallDate = 0x023B,
            EEProfiNetDescription = 0x023C,
            EEProfiNetCommitAttributes = 0x023D,
            CPULoad = 0x700F,
            EEAttributeSaveCounter = 0x7050, //Number of times the attribute storage memory is written to.
            EEAttributePriImgErrorCount = 0x7051, // Count of checksum errors in primary attribute storage memory image”
            EEAttributeSecImgErrorCount = 0x7052, // Count of checksum errors in secondary attribute storage memory image”
            //Restricted to following specified values         
            ActivePassiveType = 0x7800,
            ModuleState = 0x7801,
            Statistics = 0x7802,
            UsingJobwCorrection = 0x7803,
            IOData = 0x7807,
            EnableWireStickCheck = 0x780B,
            EnablePMProfileWrite = 0x780C,
            EnableBurnbackOnFault = 0x780D,
            WireFeedSpeedFeedbackUnits = 0x780E,
            ErrorStatistics = 0x780F,
            MaximumNumberofJobs = 0x7810,
            GatewayAttributeA = 0x7811,
            GatewayAttributeB = 0x7812,
            GatewayAttributeC = 0x7813,
            SetPMProfileFromIO = 0x7814,
            InTeachMode = 0x7815,
            TraceEnable = 0x7840,
            TraceFilter = 0x7841,
            TraceLogging = 0x7842,
            [Attributes.GARSAREXCacheable]
            TraceAddress = 0x7843,
            TraceSize = 0x7844,
            TraceIndex = 0x7845,
            TraceNumRecs = 0x7846,
            /// <summary>
            /// These four ProfiBus members (0x7913 to 0x7916) match the EE-prefixed ones at 0x0227
            /// to 0x022A in name order. FunctionTag pairs with EEProfiBusFunctionTag, and so on.
            /// </summary>
            ProfiBusFunctionTag = 0x7913,
            ProfiBusLocationTag = 0x7914,
            ProfiBusInstallationDate = 0x7915,
            ProfiBusDescription = 0x7916,
            /// <summary>
            /// The ProfiNet members 0x791C to 0x7928 follow the same name order as EEProfiNetIP to
            /// EEProfiNetDescription at 0x0230 to 0x023C. ProfinetEthernetMAC (0x7929) and
            /// EthernetMAC (0x792C) have no EE counterpart. EEProfiNetCommitAttributes (0x023D) has
            /// no counterpart in this block.
            /// </summary>
            ProfiNetIP = 0x791C,
            ProfiNetSubNet = 0x791D,
            ProfiNetGateway = 0x791E,
            ProfiNetDHCP = 0x791F,
            ProfiNetStationName = 0x7920,
            ProfiNetDNS1IP = 0x7921,
            ProfiNetDNS2IP = 0x7922,
            ProfiNetHostName = 0x7923,
            ProfiNetDomainName = 0x7924,
            ProfiNetFunctionTag = 0x7925,
            ProfiNetLocationTag = 0x7926,
            ProfiNetInstallDate = 0x7927,
            ProfiNetDescription = 0x7928,
            ProfinetEthernetMAC = 0x7929,
            [Attributes.GARSAREXCacheable]
            EthernetMAC = 0x792C,
            /// <summary>
            /// IO1 to IO4 are consecutive, so IOn is 0x7A00 + (n - 1). For example, IO3 is 0x7A02.
            /// </summary>
            IO1 = 0x7A00,
            IO2 = 0x7A01,
            IO3 = 0x7A02,
            IO4 = 0x7A03,
        };

        /// <summary>
        /// Low members (0x0200 to 0x0323) and high members (0x7822 and up) are kept in one table.
        /// Only WeldSetFilename and WeldSetChecksum are marked, and WeldController marks the same
        /// two numbers, 0x7822 and 0x782A, under the names WeldSetName and WeldSetChecksum.
        /// </summary>
        public enum ArcObject : int
        {
            /// <summary>
            /// The value 0x0200 is also WeldSequencer.Group1Trigger. WeldMode here is 0x0208,
            /// whereas WeldController.WeldMode is 0x0201 and WeldSequencer.WeldMode is 0x8010, so
            /// the same name maps to three different numbers.
            /// </summary>
            Group1Trigger = 0x0200,
            WeldMode = 0x0208, 
            ArcCurrent = 0x0209,
            ArcVoltage = 0x020A,
            ArcStatus = 0x020C,
            FaultReset = 0x020D,
            Faults = 0x020E,
            FaultsLatch = 0x020F,
            Active = 0x0210,
            Faulted = 0x0211,
            ColdInchWFS = 0x0212,
            ColdInchFwd = 0x0213,
            ColdInchRev = 0x0214,
            ActualWFS = 0x0215,
            RemoteFeeder = 0x0216,
            RemoteControl = 0x0217,
            EnergyFdbkSupported = 0x021C,
            ArcEnergy = 0x021D,
            ArcTime = 0x021E,
            /// <summary>
            /// The timer, workpoint, trim, wave and WFS members are spaced by phase: Strike at
            /// 0x0276 to 0x027D, Starting at 0x0280 to 0x0287, Crater at 0x02B2 to 0x02B9 and so
            /// on. The spacing within each phase is not uniform, so each number must be read from
            /// its own member.
            /// </summary>
            PreflowTimer = 0x026C,
            StrikeFltTimer = 0x0276,
            StrikeWorkpoint = 0x0277,
            StrikeTrim = 0x0278,
            StrikeWave1 = 0x0279,
            StrikeWave2 = 0x027A,
            StrikeWFS = 0x027D,
            StartingTimer = 0x0280,
            StartingTrim = 0x0282,
            StartingWFS = 0x0287,
            UpslopeTimer = 0x028A,
            Workpoint = 0x0295,
            Trim = 0x0296,
            WaveControl1 = 0x0297,
            WaveControl2 = 0x0298,
            WaveControl3 = 0x0299,
            WaveControl4 = 0x029A,
            WireFeedSpeed = 0x029B,
            DownslopeTimer = 0x02A8,
            CraterTimer = 0x02B2,
            CraterWorkpoint = 0x02B3,
            CraterTrim = 0x02B4,
            CraterWave1 = 0x02B5,
            CraterWFS = 0x02B9,
            BurnbackTimer = 0x02BC,
            BurnbackWorkpoint = 0x02BD,
            BurnbackTrim = 0x02BE,
            RestrikeTimer = 0x02C6,
            RestrikeWorkpoint = 0x02C7,
            RestrikeTrim = 0x02C8,
            RestrikeWFS = 0x02CD,
            /// <summary>
            /// The four function outputs are consecutive, giving FuncnOutput = 0x031F + n. For
            /// example, Func3Output is 0x0322.
            /// </summary>
            Func1Output = 0x0320,
            Func2Output = 0x0321,
            Func3Output = 0x0322,
            Func4Output = 0x0323,
            [Attributes.GARSAREXCacheable]
            WeldSetFilename = 0x7822,
            MeterEventFreq = 0x7825,
            [Attributes.GARSAREXCacheable]
            WeldSetChecksum = 0x782A,
            ArcControlPeriod = 0x7830,
            OpenFeederCblVSense = 0x7831,
            /// <summary>
            /// The three slave blocks hold five members each. Slave n uses IP 0x7832 + n, status
            /// 0x7837 + n and fault 0x783C + n. For example, slave 3 gives 0x7835, 0x783A and
            /// 0x783F, which match Slave3IP, Slave3Status and Slave3Fault. FirstObjFaulted
            /// continues at 0x7842.
            /// </summary>
            Slave1IP = 0x7833,
            Slave2IP = 0x7834,
            Slave3IP = 0x7835,
            Slave4IP = 0x7836,
            Slave5IP = 0x7837,
            Slave1Status = 0x7838,
            Slave2Status = 0x7839,
            Slave3Status = 0x783A,
            Slave4Status = 0x783B,
            Slave5Status = 0x783C,
            Slave1Fault = 0x783D,
            Slave2Fault = 0x783E,
            Slave3Fault = 0x783F,
            Slave4Fault = 0x7840,
            Slave5Fault = 0x7841,
            FirstObjFaulted = 0x7842,
            AveragePosV = 0x7843,
            AveragePosI = 0x7844,
            AverageNegV = 0x7845,
            AverageNegI = 0x7846,
            ArcJoules = 0x7847,
            ArcNumber = 0x7848,
            PhaseGenIP = 0x7849,
            ReferencePhase = 0x784A,
            UpSlopeStepTime = 0x7900,
            DownSlopeStepTime = 0x7901,
            WSCommandedWFS = 0x7902,
            /// <summary>
            /// SubArcThreshold (0x7904) matches WireDrive.SubArcThreshold, but SubArcVThresh here
            /// is 0x7908 while WireDrive's is 0x7907. In this table 0x7907 is ArcVoltContPeriod.
            /// Similarly named members do not guarantee equal numbers across tables.
            /// </summary>
            SubArcThreshold = 0x7904,
            SubArcFineAdjust = 0x7905,
            SubArcCourseAdjust = 0x7906,
            ArcVoltContPeriod = 0x7907,
            SubArcVThresh = 0x7908,
            SubArcVFilterTC = 0x7909,
        };

        /// <summary>
        /// Contactor n's state is 0x7FFF + n for n from 1 to 4. For example, Contactor3State is
        /// 0x8002. IOContactorController repeats these four numbers, and
        /// FeedHeadContactorController repeats the first two. The number 0x8021 is
        /// LockoutActionChanges here but ManualContactorSelect in FeedHeadContactorController.
        /// </summary>
        public enum ContactorController : int
        {
            Contactor1State = 0x8000,
            Contactor2State = 0x8001,
            Contactor3State = 0x8002,
            Contactor4State = 0x8003,
            SelectedProcess = 0x8020,
            LockoutActionChanges = 0x8021,
        };
	
        /// <summary>
        /// The table spans 0x0202 to 0x02BE and 0x7800 to 0x7843. TraceAddress, ProductCode and
        /// VendorRev are its only marked members. Several names from ArcObject reappear here with
        /// other numbers, for example FaultReset is 0x7825 here and 0x020D in ArcObject.
        /// </summary>
        public enum DeviceNet : int
        {
            ArcDetectStatus = 0x0202,
            TouchSenseStatus = 0x0203,
            GasControllerFault = 0x0204,
            WireDriveFault = 0x0205,
            PowerSourceFault = 0x0206,
            WaterFault = 0x0207,
            DNFault = 0x0208,
            DNReady = 0x0209,
            DNBadValue = 0x020A,
            ANIn0FanOut = 0x020B,
            ANIn1FanOut = 0x020C,
            ANIn2FanOut = 0x020D,
            /// <summary>
            /// Written as 0x20E, which is the same number as 0x020E. Leading zeros in a hex literal
            /// do not change the value, so this member sits between ANIn2FanOut (0x020D) and
            /// ANOut1Sel (0x020F).
            /// </summary>
            ANOut0Sel = 0x20E,
            ANOut1Sel = 0x020F,
            ANOut2Sel = 0x0210,
            DNFaultErrCode = 0x0218,
            ProcSelectReady = 0x0219,
            ProcSelectTime = 0x021A,
            SchedSelect1 = 0x021B,
            SchedSelect2 = 0x021C,
            SchedSelect3 = 0x021D,
            StateEnable1 = 0x021E,
            StateEnable2 = 0x021F,
            StateTimerEnable1 = 0x0226,
            StateTimerEnable2 = 0x0227,
            /// <summary>
            /// The analog reference members run in threes: AN1 input 0x022E to 0x0230, AN1 output
            /// 0x0231 to 0x0233, AN2 input 0x0234 to 0x0236, AN2 output 0x0237 to 0x0239. For
            /// example, AN2OutRef2 is 0x0237 + 1 = 0x0238.
            /// </summary>
            AN1InRef1 = 0x022E,
            AN1InRef2 = 0x022F,
            AN1InRef3 = 0x0230,
            AN1OutRef1 = 0x0231,
            AN1OutRef2 = 0x0232,
            AN1OutRef3 = 0x0233,
            AN2InRef1 = 0x0234,
            AN2InRef2 = 0x0235,
            AN2InRef3 = 0x0236,
            AN2OutRef1 = 0x0237,
            AN2OutRef2 = 0x0238,
            AN2OutRef3 = 0x0239,
            DNIOTrigger = 0x025E,
            WeldComplete = 0x025F,
            DNBaudRate = 0x0260,
            DNMACID = 0x0261,
            ANIn1Hysteresis = 0x0262,
            ANIn2Hysteresis = 0x0263,
            ANIn3Hysteresis = 0x0264,
            PMFaultBit = 0x0265,
            WeldOutputDisable = 0x0266,
            GasPurgeOn = 0x0267,
            ActiveHead = 0x0268,
            AttrReqBit = 0x0269,
            AttrResBit = 0x026A,
            ColdInchWFS = 0x02BC,
            BlockMeterFreq = 0x02BD,
            MeteringTimeConst = 0x02BE,
            ExplConnState = 0x7800,
            PolledIOConnState = 0x7801,
            BitStrobeIOConnState = 0x7802,
            NullWord = 0x7803,
            NullBoolean = 0x7804,
            PolledIOTimer = 0x7805,
            /// <summary>
            /// Only the trace address is marked. Size, index, record count, start/stop and the
            /// filter and mask members (0x7807 to 0x7810) are not marked.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            TraceAddress = 0x7806,
            TraceSize = 0x7807,
            TraceIndex = 0x7808,
            TraceNumRecs = 0x7809,
            TraceStartStop = 0x780A,
            TraceTxFilter = 0x780B,
            TraceRxFilter = 0x780C,
            /// <summary>
            /// The match and care masks alternate between transmit and receive: Tx match 0x780D, Tx
            /// care 0x780E, Rx match 0x780F, Rx care 0x7810.
            /// </summary>
            TraceTxMatchMask = 0x780D,
            TraceTxCareMask = 0x780E,
            TraceRxMatchMask = 0x780F,
            TraceRxCareMask = 0x7810,
            Wave1Unipolar = 0x7811,
            UseTrimEngUnits = 0x7812,
            AnlgScansBetwUpdates = 0x7813,
            IOScansPerSec = 0x7814,
            IOData = 0x7815,
            UseWPEngUnits = 0x7816,
            CANMsgsLost = 0x7817,
            ParmObjSchdSel = 0x7818,
            ParmObjStateSel = 0x7819,
            PollIOEPR = 0x781A,
            RestoreMemory = 0x781B,
            RequirePollConn = 0x781C,
            PassiveMode = 0x781D,
            [Attributes.GARSAREXCacheable]
            ProductCode = 0x781E,
            [Attributes.GARSAREXCacheable]
            VendorRev = 0x781F,
            UseWaveOuterLim = 0x7820,
            AnalogInMask = 0x7821,
            EventLogging = 0x7823,
            DoAOControls = 0x7824,
            /// <summary>
            /// The four fault members here (0x7825 to 0x7828) are ordered FaultReset, Faulted,
            /// FaultsLatch, Faults. ArcObject orders the same names as FaultReset 0x020D, Faults
            /// 0x020E, FaultsLatch 0x020F, Faulted 0x0211, so the position within a group does not
            /// carry across tables.
            /// </summary>
            FaultReset = 0x7825,
            Faulted = 0x7826,
            FaultsLatch = 0x7827,
            Faults = 0x7828,
            WSCommandedWFS = 0x7829,
            MonitorDNBus = 0x7831,
            DNCANBusErrors = 0x7840,
            DNCANErrors = 0x7841,
            DNCANMsgsRecieved = 0x7842,
            DNCANMsgsSent = 0x7843
        };
        
        /// <summary>
        /// The table combines board-information numbers in the 0x70xx band with contactor numbers
        /// in the 0x80xx band. None of its members is marked, although Module marks some of the
        /// same numbers, such as 0x7001 and 0x7004. The marker belongs to the member declaration in
        /// each table, not to the number.
        /// </summary>
        public enum IOContactorController : int
        {
            BootVersion = 0x7001,
            MainVersion = 0x7002,
            BoardID = 0x7003,
            BoardSerialNumber = 0x7004,
            MainCodeCheckSum = 0x7005,
            BootCodeCheckSum = 0x7006,
            ParamTableCheckSum = 0x7007,
            ParamVersion = 0x7008,
            CPULoad = 0x700F,
            ResetCount = 0x7010,
            PowerUpCount = 0x7011,
            ExitBootstrapCount = 0x7012,
            LostEventCounter = 0x701C,
            Time_TTime = 0x7044,
            ModuleHourCounter = 0x7049,
            /// <summary>
            /// These three counters use 0x7050 to 0x7052, as Anybus does. Module's similarly named
            /// counters sit at 0x704A to 0x704C, so pick the table that matches the target module.
            /// </summary>
            EEAttributeSaveCounter = 0x7050,
            EEAttrPriImgErrorCount = 0x7051,
            EEAttrSecImgErrorCount = 0x7052,
            // End of Anybus Objects
            Contactor1State = 0x8000,
            Contactor2State = 0x8001,
            Contactor3State = 0x8002,
            Contactor4State = 0x8003,
            SelectedProcess = 0x8020,
            LockoutactionChanges = 0x8021,
            /// <summary>
            /// The reset-cause history uses consecutive numbers 0x8030 to 0x8032, newest first by
            /// name. ClearResetLog jumps to 0x803A, and nothing is defined between them.
            /// </summary>
            LastResetCause = 0x8030,
            SeconndLastResetCause = 0x8031,
            ThirdLastResetCause = 0x8032,
            ClearResetLog = 0x803A,
            /// <summary>
            /// TaskLoad has the number 0x8050 here and in IOHighFrequencySwitch and IOSTTSwitch.
            /// </summary>
            TaskLoad = 0x8050,
        };
        
        public enum SenseLead : int
        {
            /// <summary>
            /// Three consecutive numbers, 0x0200 to 0x0202, with nothing marked.
            /// </summary>
            VoltageSenseConnection = 0x0200,
            VoltageSenseLocation = 0x0201,
            NegativePolarity = 0x0202
        };
        
        public enum TractorTravel : int
        {
            /// <summary>
            /// Three consecutive numbers, 0x790A to 0x790C.
            /// </summary>
            UseInternalPWFeeder = 0x790A,
            TractorDirection = 0x790B,
            TractorWheelSize = 0x790C
        };
        
        public enum TigGas : int
        {
            /// <summary>
            /// The number 0x0228 also appears as IOTIGGas.TIGGasPurge and GasController.GasPurge.
            /// </summary>
            TIGGasPurge = 0x0228
        };
        
        /// <summary>
        /// The table has two parallel trace blocks. The AL block uses 0x7023 to 0x702D and the DN
        /// block uses 0x7806 to 0x7810, in the same name order (address, size, index, record count,
        /// start, Tx/Rx filters, Tx match/care, Rx match/care). Only DNTraceAddr is marked, while
        /// ALTraceAddr is not.
        /// </summary>
        public enum TravelCarriage : int
        {
            ActualTravelSpeed = 0x0200,
            DesiredTravelSpeed = 0x0201,
            DNFault = 0x0226,
            ProcSelectAck = 0x0227,
            ProcSelectReady = 0x0228,
            WeldComplete = 0x0229,
            WeldOutputDisable = 0x022A,
            AttributeRqBit = 0x022B,
            AttributeRsBit = 0x022C,
            DNToggleBit = 0x022D,
            DNBaudRate = 0x0258,
            DNMACID = 0x0259,
            ALTraceAddr = 0x7023,
            ALTraceSize = 0x7024,
            ALTraceIndex = 0x7025,
            ALTraceNumRecs = 0x7026,
            ALTraceStart = 0x7027,
            ALTraceTxFilter = 0x7028,
            ALTraceRxFilter = 0x7029,
            /// <summary>
            /// Lowercase hex digits such as 0x702a have the same value as 0x702A, so these four
            /// members continue the run from 0x7029 without a gap.
            /// </summary>
            ALTraceTxMatch = 0x702a,
            ALTraceTxCare = 0x702b,
            ALTraceRxMatch = 0x702c,
            ALTraceRxCare = 0x702d,
            ExplicitConnState = 0x7800,
            PolledIOState = 0x7801,
            BitStrobeIOState = 0x7802,
            NullWord = 0x7803,
            NullBool = 0x7804,
            CANMsgsLost = 0x7805,
            [Attributes.GARSAREXCacheable]
            DNTraceAddr = 0x7806,
            DNTraceSize = 0x7807,
            DNTraceIndex = 0x7808,
            DNTraceNumRecs = 0x7809,
            DNTraceStart = 0x780A,
            DNTraceTxFilter = 0x780B,
            DNTraceRxFilter = 0x780C,
            DNTraceTxMatch = 0x780D,
            DNTraceTxCare = 0x780E,
            DNTraceRxMatch = 0x780F,
            DNTraceRxCare = 0x7810,
            PolledIOTimer = 0x7811,
            AnlgScansBtwUpdates = 0x7812,
            IOScansPerSec = 0x7813,
            IOData = 0x7814,
            PollIOEPR = 0x7815,
            /// <summary>
            /// ProductCode and VendorRev are marked here at 0x7816 and 0x7817, while DeviceNet
            /// marks members with the same names at 0x781E and 0x781F.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            ProductCode = 0x7816,
            [Attributes.GARSAREXCacheable]
            VendorRev = 0x7817,
            EventLogging = 0x7823,
            IOFormat = 0x7824,
            IOBehavior = 0x7825
        };

        /// <summary>
        /// This is the largest table, spanning the 0x02xx, 0x20xx, 0x78xx to 0x7Cxx bands. Its
        /// marked members are the weld-set names, filenames and checksums. Declaration order is not
        /// numeric order everywhere, so sorted listings will differ from the order written here.
        /// </summary>
        public enum WeldController : int
        {
            OutputCommand = 0x0200,
            WeldMode = 0x0201,
            ArcCurrent = 0x0202,
            ArcVoltage = 0x0203,
            ArcCurrentDetected = 0x0204,
            Workpoint = 0x0205,
            Trim = 0x0206,
            WaveControl1 = 0x0207,
            WaveControl2 = 0x0208,
            WaveControl3 = 0x0209,
            WaveControl4 = 0x020A,
            ArcTime = 0x020C,
            /// <summary>
            /// GlobalScaleFactor (0x0213) is followed by Function1Output to Function4Output at
            /// 0x0219 to 0x021C, giving FunctionnOutput = 0x0218 + n. These numbers differ from
            /// ArcObject's Func outputs at 0x0320 to 0x0323.
            /// </summary>
            GlobalScaleFactor = 0x0213,
            Function1Output = 0x0219,
            Function2Output = 0x021A,
            Function3Output = 0x021B,
            Function4Output = 0x021C,
            FunctionAmps = 0x021D,
            WireStickStatus = 0x021F,
            TouchSenseCommand = 0x0221,
            FunctionVolts = 0x0222,
            ArcVoltageDetected = 0x0226,
            ArcStatus = 0x0228,
            NegWeldPolarity = 0x0229,
            ArcRMSVoltage = 0x022A,
            ArcRMSCurrent = 0x022B,
            /// <summary>
            /// The average and RMS members pair voltage before current: RMS voltage 0x022A and
            /// current 0x022B, positive 0x022C and 0x022D, negative 0x022E and 0x022F.
            /// </summary>
            ArcAvgPosVoltage = 0x022C,
            ArcAvgPosCurrent = 0x022D,
            ArcAvgNegVoltage = 0x022E,
            ArcAvgNegCurrent = 0x022F,
            ArcJoules = 0x0230,
            MaximumCurrent = 0x0231,
            EndPulseTime = 0x023A,
            TotalEnergy = 0x023E,
            EnableRemoteSenseLeads = 0x0242,
            ForceNegWeldPolarity = 0x0243,
            WorkpointInAmps = 0x0244,
            TrimInVolts = 0x0245,
            WeldSetSelection = 0x0246,
            MeterBoxVersion = 0x0249,
            FavoritesEnable = 0x024B,
            EnableAutoDrive = 0x024D,
            EnableTouchRetractStarting = 0x024E,
            AutoDriveSAControllersExpected = 0x024F,
            NumberOfAutoDriveControllers = 0x0250,
            EnableRetractRamping = 0x0252,
            EnableAutoDriveRollSelect = 0x0253,
            /// <summary>
            /// The DSP members occupy 0x2000 to 0x2024, a band used by no other table in this
            /// holder class.
            /// </summary>
            DSPControlFreq = 0x2000,
            DSPSetpoint = 0x2019,
            DSPVoltageFeedback = 0x2020,
            DSPCurrentFeedback = 0x2021,
            DSPADCISRTime = 0x2022,
            DSPStatus = 0x2023,
            DSPAvgFETTime = 0x2024,
            CurrentFeedforwardRatio = 0x2092,
            SavedFeedforwardRatio = 0x2093,
            PowerSelectionType = 0x20C3,
            /// <summary>
            /// The trace start address (0x7800) is not marked here, unlike the trace address
            /// members in Anybus, DeviceNet and TravelCarriage. TraceConfig1 to TraceConfig7 are
            /// consecutive at 0x7804 to 0x780A.
            /// </summary>
            TraceStartAddr = 0x7800,
            TraceSize = 0x7801,
            TraceSema = 0x7802,
            TraceTimeBase = 0x7803,
            TraceConfig1 = 0x7804,
            TraceConfig2 = 0x7805,
            TraceConfig3 = 0x7806,
            TraceConfig4 = 0x7807,
            TraceConfig5 = 0x7808,
            TraceConfig6 = 0x7809,
            TraceConfig7 = 0x780A,
            SystemFaults = 0x780B,
            SystemStatus = 0x780C,
            FirstFaultLatch = 0x780D,
            SenseLeadConfig = 0x7817,
            AutoSenseLeadEnable = 0x7818,
            VoltageMatrixManualSel = 0x7819,
            VoltageFeedbackAdj = 0x781A,
            PrimaryCurAdj = 0x781B,
            CurrentFeedbackAdj = 0x781C,
            PrimaryOverCurTrip = 0x781D,
            SlopeCompensation = 0x7821,
            /// <summary>
            /// WeldSetName and WeldSetChecksum are marked. WeldSetSerialNum (0x7823) between them
            /// is not marked.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            WeldSetName = 0x7822,
            WeldSetSerialNum = 0x7823,
            MeterEventPeriod = 0x7825,
            MeterTimeConstant = 0x7826,
            LowPowerDiag = 0x7827,
            CapAVoltage = 0x7828,
            CapBVoltage = 0x7829,
            [Attributes.GARSAREXCacheable]
            WeldSetChecksum = 0x782A,
            Mode0RamStart = 0x782B,
            Mode0RamSize = 0x782C,
            WireStickDisable = 0x7832,
            CurrentFeedbackFactory = 0x7833,
            VoltageFeedbackFactory = 0x7834,
            /// <summary>
            /// The NS-prefixed members at 0x7835 to 0x783A mirror Workpoint, Trim and WaveControl1
            /// to 4 (0x0205 to 0x020A) in the same order. For example, NSWaveControl3 is 0x7839.
            /// </summary>
            NSWorkpoint = 0x7835,
            NSTrim = 0x7836,
            NSWaveControl1 = 0x7837,
            NSWaveControl2 = 0x7838,
            NSWaveControl3 = 0x7839,
            NSWaveControl4 = 0x783A,
            WeldTableStartAddr = 0x783B,
            WeldTableCapacity = 0x783C,
            HSMeterEventFreq = 0x783D,
            ACDCMaster = 0x783E,
            ACDCIOIn = 0x783F,
            ACDCIOOut = 0x7840,
            SenseLeadLossCount = 0x7841,
            HSMeterEvent2Freq = 0x7842,
            /// <summary>
            /// All six weld-set checksum and filename members for set 1, set 2 and the user set are
            /// marked. Their numbers are not evenly spaced: 0x784C and 0x784D for set 1, 0x7855 and
            /// 0x785A for set 2, 0x7856 and 0x785B for the user set.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            WeldSet1Checksum = 0x784C,
            [Attributes.GARSAREXCacheable]
            WeldSet1Filename = 0x784D,
            VRDLimit = 0x784F,
            SelectWeldSet = 0x7854,
            [Attributes.GARSAREXCacheable]
            WeldSet2Checksum = 0x7855,
            [Attributes.GARSAREXCacheable]
            WeldSetUserChecksum = 0x7856,
            [Attributes.GARSAREXCacheable]
            WeldSet2Filename = 0x785A,
            [Attributes.GARSAREXCacheable]
            WeldSetUserFilename = 0x785B,
            WeldDevVersion = 0x786F,
            FGenMode0Address = 0x7870,
            /// <summary>
            /// OutputDisable is declared after 0x7870, but its value 0x7850 puts it before
            /// SelectWeldSet (0x7854) numerically. Enum.GetValues returns members ordered by value,
            /// not by declaration, so it lists this member earlier than it appears here.
            /// </summary>
            OutputDisable = 0x7850,
            /// <summary>
            /// WaterCoolerStatus (0x7875) and WaterCoolerOnTime (0x7876) are the numbers 30837 and
            /// 30838, which the decimal WaterCooler table also uses for its status and on-time
            /// members.
            /// </summary>
            WaterCoolerControl = 0x7874,
            WaterCoolerStatus = 0x7875,
            WaterCoolerOnTime = 0x7876,
            NoSmartFault = 0x7877,
            WaterFlowStartupDelay = 0x7879,
            DwellTimeBeforePumpOn = 0x787D,
            /// <summary>
            /// The supervisory members come in timeout/disable pairs on consecutive numbers:
            /// burnback 0x78A4 and 0x78A5, touch sense 0x78A6 and 0x78A7, arc start 0x78A8 and
            /// 0x78A9.
            /// </summary>
            SupervisoryBurnbackTimeout = 0x78A4,
            SupervisoryBurnbackDisable = 0x78A5,
            SupervisoryTouchSenseTimeout = 0x78A6,
            SupervisoryTouchSenseDisable = 0x78A7,
            SupervisoryArcStartTimeout = 0x78A8,
            SupervisoryArcStartDisable = 0x78A9,
            /// <summary>
            /// The trimmer feeds follow the pattern base, high, low for voltage at 0x7900 to 0x7902
            /// and for current at 0x7904 to 0x7906. The number 0x7903 is left without a member.
            /// </summary>
            TrimmerVFeed = 0x7900,
            TrimmerVFeedHigh = 0x7901,
            TrimmerVFeedLow = 0x7902,
            TrimmerIFeed = 0x7904,
            TrimmerIFeedHigh = 0x7905,
            TrimmerIFeedLow = 0x7906,
            AutoHWSenseLeadSel = 0x7920,
            AutoHWSenseLocation = 0x7921,
            SlopeCapacitance = 0x7922,
            CalcSlopeCapacitance = 0x7923,
            SlopeRampRate = 0x7924,
            PrimaryOcOffset = 0x7925,
            SlopeRampRateV = 0x7926,
            SlopeRampRateOCV = 0x7927,
            SlopeRampRateP = 0x7928,
            PrimaryOcZeroCount = 0x7929,
            SwBrdClosedLoop = 0x792A,
            SwBrdMode = 0x792B,
            SwBrdCalEnable = 0x792C,
            /// <summary>
            /// The switch-board calibration values pair high before low: Vadc 0x792D and 0x792E,
            /// Iadc 0x792F and 0x7930, Idac 0x7931 and 0x7932.
            /// </summary>
            SwBrdVadcHi = 0x792D,
            SwBrdVadcLow = 0x792E,
            SwBrdIadcHi = 0x792F,
            SwBrdIadcLow = 0x7930,
            SwBrdIdacHi = 0x7931,
            SwBrdIdacLow = 0x7932,
            SwBrdAttrID = 0x7933,
            SwBrdAttrVal = 0x7934,
            /// <summary>
            /// The saved potentiometer values occupy 0x7A20 to 0x7A25 and the combined value
            /// 0x7A26. The adjust/factory pairs at 0x7A36 to 0x7A39 exist only for AB1 and AB4.
            /// </summary>
            SBDigitalPotAB1Saved = 0x7A20,
            SBDigitalPotAB2Saved = 0x7A21,
            SBDigitalPotAB3Saved = 0x7A22,
            SBDigitalPotAB4Saved = 0x7A23,
            SBDigitalPotSW1Saved = 0x7A24,
            SBDigitalPotSW2Saved = 0x7A25,
            SBDigitalPotVals = 0x7A26,
            SBDigitalPotAB1Adjust = 0x7A36,
            SBDigitalPotAB1Factory = 0x7A37,
            SBDigitalPotAB4Adjust = 0x7A38,
            SBDigitalPotAB4Factory = 0x7A39,
            CTWDAmperage = 0x7C01,
            NumberOfCategories = 0x7C06,
            SystemTypeSelection = 0x7C0B,
            SenseLeadLossConfig = 0x7C0C,
            PreflowTimer_AutoSuggestionEnabled = 0x7C0D,
            RunInWFS_AutoSuggestionEnabled = 0x7C0E,
            StartWFS_AutoSuggestionEnabled = 0x7C0F
        };
        
        /// <summary>
        /// Group n uses trigger 0x01FF + n, schedule select 0x0203 + n, ready status 0x0215 + n and
        /// bypass timer 0x021D + n, for n from 1 to 4. For example, group 3 gives 0x0202, 0x0206,
        /// 0x0218 and 0x0220, which match Group3Trigger, Group3SchedSelect, Group3ReadyStatus and
        /// Group3BypassTimer.
        /// </summary>
        public enum WeldSequencer : int
        {
            Group1Trigger = 0x0200,
            Group2Trigger = 0x0201,
            Group3Trigger = 0x0202,
            Group4Trigger = 0x0203,
            Group1SchedSelect = 0x0204,
            Group2SchedSelect = 0x0205,
            Group3SchedSelect = 0x0206,
            Group4SchedSelect = 0x0207,
            ExitCondition = 0x0208,
            CurrentState = 0x0209,
            TriggerMode = 0x020A,
            SequenceSelect = 0x020B,
            WeldTimerPreset = 0x020C,
            StateTimerPreset = 0x020D,
            StateTimerEnable = 0x020E,
            StateCounter = 0x020F,
            StateEnable = 0x0210,
            ActiveGroup = 0x0211,
            SeqContObjectStatus = 0x0212,
            CurProgramBlock = 0x0213,
            PrevProgramBlock = 0x0214,
            PrevState = 0x0215,
            Group1ReadyStatus = 0x0216,
            Group2ReadyStatus = 0x0217,
            Group3ReadyStatus = 0x0218,
            Group4ReadyStatus = 0x0219,
            UpSlopeStepTime = 0x021A,
            /// <summary>
            /// The number 0x021D, between DownSlopeStepTime (0x021C) and Group1BypassTimer
            /// (0x021E), has no member in this table.
            /// </summary>
            SeqStop = 0x021B,
            DownSlopeStepTime = 0x021C,
            Group1BypassTimer = 0x021E,
            Group2BypassTimer = 0x021F,
            Group3BypassTimer = 0x0220,
            Group4BypassTimer = 0x0221,	
            //Restricted to following specified values			
            CANMessagesRead = 0x700C,
            CANMessagesLost = 0x700D,
            CANMessagesSent = 0x700E,
            ResetCount = 0x7010,		
            PowerUpCount = 0x7011,		
            ExitBootstrapCount = 0x7012,
            FGENSoftwareNumber = 0x7046,
            ALCanErrors = 0x7062,
            ALCanBusErrors = 0x7063,
            ArmTraceOnStartup = 0x7080,
            TraceFrequency = 0x7081,
            NumberOfChannels = 0x7082,
            ThermoFan = 0x7400,
            InhibitDefUpdate = 0x7800,
            RefreshSchedule = 0x7801,
            /// <summary>
            /// The sleep and hibernation members run 0x7810 to 0x7816, skipping 0x7812.
            /// </summary>
            UISleepTimeout = 0x7810,
            SystemHibernationTimeout = 0x7811,
            SystemHibernationTimerEnable = 0x7813,
            HibernatingStatus = 0x7814,
            HibernationCommand = 0x7815,
            HibernationExitCausedReset = 0x7816,
            /// <summary>
            /// WeldMode here is 0x8010, distinct from WeldController.WeldMode (0x0201) and
            /// ArcObject.WeldMode (0x0208).
            /// </summary>
            WeldMode = 0x8010
        };
        
        /// <summary>
        /// Several members here share a number with another member of this same table. Both names
        /// then denote one value, so a switch cannot list both as separate case labels, and
        /// ToString or Enum.GetName on such a value returns one of the names with no guarantee
        /// which.
        /// </summary>
        public enum WireDrive : int
        {
            MotorCommand = 0x0200,
            SetWFS = 0x0201,
            ActualWFS = 0x0202,
            /// <summary>
            /// PullActualWFS equals ActualWFS (0x0202). Comparing either name with a value read as
            /// 0x0202 succeeds.
            /// </summary>
            PullActualWFS = 0x0202,
            Acceleration = 0x0205,
            SelectedFeedhead = 0x0206,
            ActualMotorCurrent = 0x0208,
            /// <summary>
            /// Three names, ActualMotorCurrent, PullActualMotorCurrent and FrontMotorCurrent, all
            /// equal 0x0208.
            /// </summary>
            PullActualMotorCurrent = 0x0208,
            FrontMotorCurrent = 0x0208,
            ColdInchWFS = 0x020F,
            /// <summary>
            /// ColdInchWFSHead1 equals ColdInchWFS (0x020F). The head 2 counterpart is at 0x021A,
            /// not the next number, so a head index cannot be added to 0x020F.
            /// </summary>
            ColdInchWFSHead1 = 0x020F,
            MotorStatus = 0x0211,
            MotorCurrentLimit = 0x0212,
            MotorCurrentLimitGain = 0x0213,
            MotorVoltageGainAdjust = 0x0214,
            MotorCurrentGainAdjust = 0x0215,
            ActualMotorVoltage = 0x0216,
            InputLineVoltage = 0x0217,
            ColdInchForward = 0x0218,
            ColdInchReverse = 0x0219,
            ColdInchWFSHead2 = 0x021A,
            MotorTotalRuntime = 0x0226,
            PushWFSScaleFactor = 0x0261,
            WFSScaleFactor = 0x0262,
            /// <summary>
            /// PullWFSScaleFactor equals WFSScaleFactor (0x0262). PushWFSScaleFactor is the
            /// separate number 0x0261.
            /// </summary>
            PullWFSScaleFactor = 0x0262,
            PushActualMotorCurrent = 0x0266,
            PushActualWFS = 0x0267,
            /// <summary>
            /// The board information block 0x7001 to 0x7008 follows the same order as Module's
            /// 0x7001 to 0x7008, but these members are not marked here.
            /// </summary>
            BootVersion = 0x7001,
            MainVersion = 0x7002,
            BoardID = 0x7003,
            BoardSerialNumber = 0x7004,
            MainCheckSum = 0x7005,
            BootCheckSum = 0x7006,
            ParamTableCheckSum = 0x7007,
            ParamVersion = 0x7008,
            CANMessagesRead = 0x700C,
            CANMessagesLost = 0x700D,
            CANMessagesSent = 0x700E,
            CPULoad = 0x700F,
            MaxCPULoad = 0x701E,
            Time_TTime = 0x7044,
            ProportionalGain = 0x7800,
            IntegralGain = 0x7801,
            DerivativeGain = 0x7802,
            SpeedTransferFunc = 0x7804,
            ControlLoopMode = 0x7805,
            PWM = 0x7806,
            TachPeriod = 0x7807,
            GearboxType = 0x7808,
            SetPosition = 0x7809,
            ActualPosition = 0x780A,
            SetTorque = 0x780C,
            ActualTorque = 0x780D,
            TouchReflexTimer = 0x780F,
            SystemFaults = 0x7810,
            FirstFaultLatch = 0x7811,
            ColdInchForwardHW = 0x7812,
            ColdInchReverseHW = 0x7813,
            ADFilterPotRead = 0x7814,
            LowSpeedGearRatio = 0x7815,
            HighSpeedGearRatio = 0x7816,
            BaseCurrent = 0x7817,
            StallFactor = 0x7819,
            GunOffset = 0x781A,
            HighCurrentCount = 0x781B,
            HSMeterEventFreq = 0x783D,
            HiResMotorCurrent = 0x783E,
            DisableSchedSelect = 0x783F,
            WDMemSetByTrigger = 0x7840,
            WDProcSetByTrigger = 0x7841,
            TriggerMode = 0x7842,
            DisableModule = 0x7843,
            EnablePMIO = 0x7844,
            UseInternalTrigProcSw = 0x7845,
            InputBitstring = 0x7889,
            ControlLoopSetpoint = 0x788A,
            ControlLoopFeedback = 0x788B,
            ManualSnubberCommand = 0x788C,
            TachDaqAddress = 0x7900,
            PwmDaqAddress = 0x7901,
            TCR1ClockPeriod = 0x7902,
            DaqType = 0x7903,
            SubArcThreshold = 0x7904,
            SubArcFineAdj = 0x7905,
            SubArcCoarseAdj = 0x7906,
            SubArcVThresh = 0x7907,
            FanCommand = 0x7908,
            SubArcVFiltrTC = 0x7909,
            FeederSelection = 0x7920,
            GearSelection = 0x7921,
            MotorNotConnected = 0x7922,
            ForcedByDips = 0x7923,
            /// <summary>
            /// The head 2 consumable members mirror head 1 at an offset of 8. For example,
            /// CurConsumWeightHead2 = 0x7930 + 8 = 0x7938, and WireDriveNameHead2 = 0x7937 + 8 =
            /// 0x793F.
            /// </summary>
            CurConsumWeight = 0x7930,
            InitConsumWeight = 0x7931,
            WarnConsumWeight = 0x7932,
            CurWireDiam = 0x7933,
            UserDefConsDens = 0x7934,
            ConsumDensSel = 0x7935,
            ConsumSerialNumber = 0x7936,
            WireDriveName = 0x7937,
            CurConsumWeightHead2 = 0x7938,
            InitConsumWeightHead2 = 0x7939,
            WarnConsumWeightHead2 = 0x793A,
            CurWireDiamHead2 = 0x793B,
            UserDefConsDensHead2 = 0x793C,
            ConsumDensSelHead2 = 0x793D,
            ConsumSerialNumberHead2 = 0x793E,
            WireDriveNameHead2 = 0x793F,
            /// <summary>
            /// The trigger mode A/B pair (0x7A04 and 0x7A05) is separate from TriggerMode at
            /// 0x7842. The shutdown behaviours (0x7A10 and 0x7A11) and the gun/gouge contactors
            /// (0x7C21 and 0x7C22) form their own pairs.
            /// </summary>
            TriggerModeA = 0x7A04,
            TriggerModeB = 0x7A05,
            Shutdown1Behavior = 0x7A10,
            Shutdown2Behavior = 0x7A11,
            GunContactor = 0x7C21,
            GougeContactor = 0x7C22
        };
        
        /// <summary>
        /// These three numbers also appear in IOHighFrequencySwitch, where 0x0201 is spelled
        /// HiFrequencyCommand. That table adds the members 0x0203 and 0x7801 to 0x7807.
        /// </summary>
        public enum HFSwitch : int
        {
            HiFreqCommand = 0x0201,
            MaxHFOnTime = 0x0204,
            CPUTemperature = 0x7800,
        };
        
        public enum GasController : int
        {
            /// <summary>
            /// GasPurge (0x0228) is the same number as TigGas.TIGGasPurge and IOTIGGas.TIGGasPurge.
            /// </summary>
            GasCommand = 0x0200,	
            GasPurge = 0x0228,
            SolenoidStatus = 0x0229,
            HardwarePurge = 0x7814
        };
	
        /// <summary>
        /// The power-factor table groups status members near 0x7802, faults at 0x7810 and 0x7811,
        /// five consecutive DAQ channels at 0x7901 to 0x7905, and measurements from 0x7910.
        /// RemapCount (0x7070) and RunDaq (0x7B04) stand apart.
        /// </summary>
        public enum PFC : int
        {
            RemapCount = 0x7070,
            ControlStatus = 0x7802,
            DisableControl = 0x7803,
            PrevControlStatus = 0x7804,
            BuckBoostModeA = 0x7805,
            BuckBoostModeB = 0x7806,
            ActivePower = 0x7808,
            ApparentPower = 0x7809,
            PowerFactor = 0x780A,
            SystemFaults = 0x7810,
            FirstFaultLatch = 0x7811,
            LowPowerEnable = 0x7820,
            TrueReset = 0x7821,
            TrueBootstrap = 0x7822,
            /// <summary>
            /// DAQ channel n is 0x7900 + n for n from 1 to 5. For example, DaqChannel4 is 0x7904.
            /// </summary>
            DaqChannel1 = 0x7901,
            DaqChannel2 = 0x7902,
            DaqChannel3 = 0x7903,
            DaqChannel4 = 0x7904,
            DaqChannel5 = 0x7905,
            /// <summary>
            /// The A/B pairs are consecutive: CurrentA 0x7910 and CurrentB 0x7911, TemperatureA
            /// 0x7918 and TemperatureB 0x7919. Odd numbers such as 0x7913 and 0x7915 are undefined
            /// here.
            /// </summary>
            CurrentA = 0x7910,
            CurrentB = 0x7911,
            LineVoltage = 0x7912,
            BusVoltage = 0x7914,
            LineFrequency = 0x7916,
            SinglePhase = 0x7917,
            TemperatureA = 0x7918,
            TemperatureB = 0x7919,
            AmbientTemperature = 0x791A,
            BusVoltageSetpoint = 0x7920,
            RunDaq = 0x7B04
        };
        
        /// <summary>
        /// This table shares 0x0201, 0x0204 and 0x7800 with HFSwitch and adds remote-control
        /// members at 0x7801 to 0x7807. RemotePotConnected is 0x7801 here but 0x7800 in
        /// RemoteController.
        /// </summary>
        public enum IOHighFrequencySwitch : int
        {
            HiFrequencyCommand = 0x0201,
            EnableHiFrequency = 0x0203,
            MaxHFOnTime = 0x0204,
            CPUTemperature = 0x7800,
            RemotePotConnected = 0x7801,
            ScaledRemotePot = 0x7802,
            RemoteTriggerState = 0x7803,
            RemoteRawADC = 0x7804,
            RemoteReadyStatus = 0x7805,
            ArcstartPresent = 0x7806,
            AmptrolPresent = 0x7807,
            TaskLoad = 0x8050
        };
        
        /// <summary>
        /// FanCommand (0x7908) is the same number as WireDrive.FanCommand. The remaining members
        /// sit at 0x7877, 0x7878, 0x78D0 and 0x7C00 to 0x7C03.
        /// </summary>
        public enum IOSTTSwitch : int
        {
            ThernalDelay = 0x7877,
            ShutDownDelay = 0x7878,
            FanStatus = 0x78D0,
            FanCommand = 0x7908,
            TwelveVoltEnableCommand = 0x7C00,
            FanEnable = 0x7C01,
            ThermnalInput = 0x7C02,
            DutyCycle = 0x7C03,
            TaskLoad = 0x8050
        };
        
        public enum IOTIGGas : int
        {
            /// <summary>
            /// InputVoltage (0x7910) has the same number as PFC.CurrentA, so a raw 0x7910 can only
            /// be named once the target table is known.
            /// </summary>
            TIGGasCommand = 0x0200,
            TIGGasPurge = 0x0228,
            InputVoltage = 0x7910
        };
        
        /// <summary>
        /// Phases 1 to 3 are grouped by kind: deltas 0x0201 to 0x0203, frequencies 0x0206 to
        /// 0x0208, positive balances 0x020A to 0x020C. Phases 4 and 5 are grouped by phase as
        /// delta, frequency, balance triplets from 0x0212 and 0x0215. No single formula covers all
        /// five phases: Phase2Freq is 0x0207 but Phase5Freq is 0x0216.
        /// </summary>
        public enum PhaseGenerator : int
        {
            Phase1Delta = 0x0201,
            Phase2Delta = 0x0202,
            Phase3Delta = 0x0203,
            UseMainRefFreq = 0x0204,
            ReferenceFreq = 0x0205,
            Phase1Freq = 0x0206,
            Phase2Freq = 0x0207,
            Phase3Freq = 0x0208,
            /// <summary>
            /// Phase0PosBalance (0x0209) has no matching delta or frequency member for phase 0.
            /// </summary>
            Phase0PosBalance = 0x0209,
            Phase1PosBalance = 0x020A,
            Phase2PosBalance = 0x020B,
            Phase3PosBalance = 0x020C,
            Phase4Delta = 0x0212,
            Phase4Freq = 0x0213,
            Phase4PosBalance = 0x0214,
            Phase5Delta = 0x0215,
            Phase5Freq = 0x0216,
            Phase5PosBalance = 0x0217,
            /// <summary>
            /// The generator-level members run from 0x7001 to 0x7007 with no gaps.
            /// </summary>
            ExternalSysInt = 0x7001,
            ArcNumber = 0x7002,
            NumArcMasters = 0x7003,
            NumSlaves = 0x7004,
            PGResetLink = 0x7005,
            PGStatus = 0x7006,
            PGFanoutTrigger = 0x7007
        };
        
        public enum RemoteController : int
        {
            RemotePotConnected = 0x7800,  	// Internal reference - NOT ACTIVE!!
            RemotePotValue = 0x7801,   	 	// Internal reference - NOT ACTIVE!!
            RemoteTriggerState = 0x7802,  	// Internal reference - NOT ACTIVE!!			
            RemoteGasCommand = 0x7803,		// Internal reference - NOT ACTIVE!!
            /// <summary>
            /// PotFrequency (0x7804) and UseSolenoidInTIG (0x7805) continue the numbering right
            /// after the four members above.
            /// </summary>
            PotFrequency = 0x7804,
            UseSolenoidInTIG = 0x7805
        };

        public enum UserInterface : int
        {
            /// <summary>
            /// SPI panel n uses error 0x7800 + n and ID 0x7808 + n, for n from 0 to 7. For example,
            /// panel 5 gives 0x7805 and 0x780D, which match SPIPanel5Err and SPIPanel5ID.
            /// </summary>
            SPIPanel0Err = 0x7800,
            SPIPanel1Err = 0x7801,
            SPIPanel2Err = 0x7802,
            SPIPanel3Err = 0x7803,
            SPIPanel4Err = 0x7804,
            SPIPanel5Err = 0x7805,
            SPIPanel6Err = 0x7806,
            SPIPanel7Err = 0x7807,
            SPIPanel0ID = 0x7808,
            SPIPanel1ID = 0x7809,
            SPIPanel2ID = 0x780A,
            SPIPanel3ID = 0x780B,
            SPIPanel4ID = 0x780C,
            SPIPanel5ID = 0x780D,
            SPIPanel6ID = 0x780E,
            SPIPanel7ID = 0x780F,
            SPIPanelDisable = 0x7812,
            PushPullStatus = 0x7818,
            PullPotValue = 0x7819,
            SPIDiagEnable = 0x781C,
            AnalogInputConn = 0x781E,
            TriggerState = 0x781F,
            ClearAllMemories = 0x7823,
            SpoolGunOper = 0x7824,
            WFSUnits = 0x7825,
            WeldCycleSegment = 0x782C,
            /// <summary>
            /// The encoder deltas are split: 1 and 2 at 0x7830 and 0x7831, 3 and 4 at 0x7842 and
            /// 0x7843. The encoder number cannot be added to one base.
            /// </summary>
            MechEnc1Delta = 0x7830,
            MechEnc2Delta = 0x7831,
            ColdInchWFS = 0x7833,
            SelectedGroup = 0x7835,
            Group1Schedule = 0x7836,
            Group2Schedule = 0x7837,
            /// <summary>
            /// Schedule n memory is 0x7837 + n for n from 1 to 4. For example, Schedule3Mem is
            /// 0x783A.
            /// </summary>
            Schedule1Mem = 0x7838,
            Schedule2Mem = 0x7839,
            Schedule3Mem = 0x783A,
            Schedule4Mem = 0x783B,
            PrevAcceleration = 0x783C,
            ArcDisplayMode = 0x783D,
            Head1Procedure = 0x783E,
            Head2Procedure = 0x783F,
            MechEnc3Delta = 0x7842,
            MechEnc4Delta = 0x7843,
            MSPLock = 0x7844,
            MemChangeLock = 0x7845,
            Passcode = 0x7846,
            PrefLock = 0x7847,
            RecallUserMem = 0x7849,
            MemSetByTrigger = 0x7850,
            ProcChangeMethod = 0x7851,
            EncoderLock = 0x7852,
            IRLoopTest = 0x7853,
            MasterLock = 0x7854,
            MemButtonDisable = 0x7855,
            IRLock = 0x7856,
            TravelStartOpt = 0x7857,
            TravelEndOpt = 0x7858,
            SystemFaults = 0x7859,
            FirstFaultLatch = 0x785A,
            MemHeaderAddr = 0x785E,
            NonSynSTTValValid = 0x785F,
            DualUIStatus = 0x7864,
            EnableMemProfile = 0x7865,
            ColdInchTouchSense = 0x7866,
            TIGGasControl = 0x7867,
            PushPullPotOpt = 0x7868,
            DisplayPower = 0x786A,
            Group1CraterDel = 0x786B,
            Group2CraterDel = 0x786C,
            PowerOnWeldMode = 0x786D,
            SpoolPushPullSel = 0x786E,
            /// <summary>
            /// The head 1 and head 2 members sit on consecutive numbers in this table
            /// (0x786F/0x7870, 0x783E/0x783F, 0x7C02/0x7C03 and so on), with head 1 first.
            /// </summary>
            TriggerModeHead1 = 0x786F,
            TriggerModeHead2 = 0x7870,
            ArcErrorTime = 0x7871,
            TrimInVoltsSelect = 0x7872,
            RecallProcMemory = 0x7876,
            SoftwareRepositoryInfo = 0x787F,
            Shutdown2Select = 0x7880,
            SetupLED = 0x7885,
            SelectedProcess = 0x78A7,
            WaterCoolerOperation = 0x78A8,
            HomescreenLayout = 0x78A9,
            FeedbackPersistTime = 0x78AA,
            RemotePotPresent = 0x78C1,
            RemotePotValue = 0x78C2,
            RemoteTriggerPresent = 0x78C3,
            /// <summary>
            /// The trigger and feedhead activation members run 0x7910 to 0x7915 without gaps.
            /// </summary>
            SMAWTrigger = 0x7910,
            GTAWTrigger = 0x7911,
            LeftFeedheadTrigger = 0x7912,
            RightFeedheadTrigger = 0x7913,
            ActivateLeftFeedhead = 0x7914,
            ActivateRightFeedhead = 0x7915,
            IOBoardRequired = 0x791B,
            ColdInchPurgeStatus = 0x791F,
            GasFlowRateHead1 = 0x7C02,
            GasFlowRateHead2 = 0x7C03,
            GasFlowUnits = 0x7C04,
            GasTypeHead1 = 0x7C05,
            GasTypeHead2 = 0x7C06,
            GunOffsetHead1 = 0x7C0A,
            GunOffsetHead2 = 0x7C0B,
            StallFactorHead1 = 0x7C0F,
            StallFactorHead2 = 0x7C10,
            WeldSeqQuickTrigger = 0x7C11,
            WeldSeqGunSwitch = 0x7C12,
            OperatorIDPresent = 0x7C1B
        };

        /// <summary>
        /// The marked members here are the acquisition and training addresses, the supported wire
        /// drive count, the revision, the two profile members and the three decimal-place members.
        /// The decimal-place block (0x07D3 to 0x07D5) is declared before the MQTT block (0x0578 to
        /// 0x0589) even though its numbers are larger.
        /// </summary>
        public enum ProductionMonitoring : int
        {
            EnablePMObject = 0x03E6,
            StatsEnable = 0x03E7,
            StatsReset = 0x03E9,
            StatsWelds = 0x03EB,
            StatsAcquireEnable = 0x03EC,
            [Attributes.GARSAREXCacheable]
            StatsAcquireStartAddr = 0x03ED,
            SstatsAcquireRecSize = 0x03EE,
            StatsAcquireRecords = 0x03EF,
            StatsWeldSelect = 0x03F0,
            WeldingHistoryIndex = 0x03F1,
            StatsTimeAction = 0x03F2,
            StatsAcquireWeld = 0x03F3,
            AlarmReset = 0x03F4,
            /// <summary>
            /// The limit configuration uses four members per measurement (action, samples,
            /// frequency, filter TC). Amps start at 0x03FC, volts at 0x0406, WFS at 0x0410, and the
            /// weld score group at 0x044D, so the blocks are not evenly spaced.
            /// </summary>
            AmpLimitAction = 0x03FC,
            AmpLimitSamples = 0x03FD,
            AmpFrequency = 0x03FE,
            AmpFilterTC = 0x03FF,
            VoltLimitAction = 0x0406,
            VoltLimitSamples = 0x0407,
            VoltFrequency = 0x0408,
            VoltFilterTC = 0x0409,
            WfsLimitAction = 0x0410,
            WfsLimitSamples = 0x0411,
            WfsFrequency = 0x0412,
            WfsFilterTC = 0x0413,
            [Attributes.GARSAREXCacheable]
            NumOfSupportedWireDrives = 0x0419,
            /// <summary>
            /// These consumable members (0x041A to 0x0421) carry the same names as WireDrive's head
            /// 1 consumable members but use different numbers (0x7930 and up).
            /// </summary>
            CurConsumWeight = 0x041A,
            InitConsumWeight = 0x041B,
            WarnConsumWeight = 0x041C,
            CurWireDiam = 0x041E,
            UserDefConsDens = 0x041F,
            ConsumDensSel = 0x0420,
            ConsumLow = 0x0421,
            SelectWeldBasedWP = 0x0426,
            SystemConfigured = 0x0427,
            TimerSelClearShiftTime = 0x0428,
            ShiftArcTime = 0x0429,
            TimerSelClearWeldTot = 0x042A,
            LastWeldTime = 0x042B,
            [Attributes.GARSAREXCacheable]
            ProdMonRev = 0x042C,
            WeldHistoryFormat = 0x042D,
            PartSerialNo = 0x042E,
            TimeWeldStart = 0x042F,
            CurWeldID = 0x0430,
            CurEventID = 0x0431,
            /// <summary>
            /// The weld and event ID buffers come in low/high pairs: weld IDs at 0x0432 and 0x0433,
            /// event IDs at 0x0434 and 0x0435.
            /// </summary>
            LowWeldIDBuf = 0x0432,
            HighWeldIDBuf = 0x0433,
            LowEvtIDBuf = 0x0434,
            HighEvtIDBuf = 0x0435,
            SystemStatus = 0x0436,
            SessionID = 0x0437,
            HaveReset = 0x0438,
            OperatorSerialNum = 0x0441,
            ConsumableSerialNum = 0x0442,
            [Attributes.GARSAREXCacheable]
            WeldProfileEx_NumberOfProfiles = 0x0446,
            [Attributes.GARSAREXCacheable]
            WeldProfileEx_FlashSectionBeingUsed = 0x0447,
            CPCurrentArcTime = 0x0448,
            CPWeldTimeCounter = 0x0449,
            CPIdleTimeCounter = 0x044A,
            CPFaultTimeCounter = 0x044B,
            CommPortUsing = 0x044C,
            WeldScoreLimAct = 0x044D,
            WeldScoreLimSamp = 0x044E,
            WeldScoreFreq = 0x044F,
            WeldScoreFilterTC = 0x0450,
            /// <summary>
            /// The five WLP members are consecutive, 0x0461 to 0x0465, followed by
            /// RequiredLimitsConfig at 0x0466.
            /// </summary>
            WLPTime = 0x0461,
            WLPCurrent = 0x0462,
            WLPVoltage = 0x0463,
            WLPWFS = 0x0464,
            WLPWeldScore = 0x0465,
            RequiredLimitsConfig = 0x0466,
            WeldScoreEnable = 0x04B0,		 
            WeldScoreInst = 0x04B1,		 
            WeldScoreAvg = 0x04B2,		 
            WeldScoreTrainEnable = 0x04B3,		 
            [Attributes.GARSAREXCacheable]
            WeldScoreTrainAddress = 0x04B4,		 
            WeldScoreTrainPoints = 0x04B5,		 
            /// <summary>
            /// All three decimal-place members (0x07D3 to 0x07D5) are marked. Together with
            /// ProdMonRev and NumOfSupportedWireDrives, they are the marked members in this table
            /// that are not addresses.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            AmperageDecimalPlaces = 0x07D3,   // These 3 are defined system-wide by power source
            [Attributes.GARSAREXCacheable]
            VoltageDecimalPlaces = 0x07D4,
            [Attributes.GARSAREXCacheable]
            WFXDecimalPlaces = 0x07D5,
            /// <summary>
            /// The MQTT members fill every number from 0x0578 to 0x0589, eighteen in all. For
            /// example, MQTTTLSEnable is 0x0578 + 15 = 0x0587.
            /// </summary>
            MQTTEnable = 0x0578,
            MQTTBrokerHostname = 0x0579,
            MQTTFallbackIP = 0x057A,
            MQTTPortNumber = 0x057B,
            MQTTStatus = 0x057C,
            MQTTLastError = 0x057D,
            MQTTActualBrokerIP = 0x057E,
            MQTTTelemetryPeriod = 0x057F,
            MQTTUsername = 0x0580,
            MQTTPassword = 0x0581,
            MQTTInterfaceToUse = 0x0582, 
            MQTTInterfaceUsing = 0x0583,
            MQTTTopicNameSelection = 0x0584,
            MQTTTopicPath = 0x0585	,
            MQTTVersionToUse = 0x0586,
            MQTTTLSEnable = 0x0587,
            MQTTReset = 0x0588,
            MQTTCertFilesUsing = 0x0589	
        };

        /// <summary>
        /// Restricted to following specified values 
        /// </summary>
        public enum DeviceNetInterface : int
        {
            /// <summary>
            /// Three consecutive numbers, 0x0202 to 0x0204, none marked. SetPMProfileFromIO here is
            /// 0x0204, while Anybus uses 0x7814 for the same name.
            /// </summary>
            AIWeldState = 0x0202,
            AIReadyStatus = 0x0203,
            SetPMProfileFromIO = 0x0204
        };
        
        /// <summary>
        /// Restricted to following specified values 
        /// </summary>
        public enum EVSEPowerModule : int
        {
            /// <summary>
            /// The CPU2 members (0x7071 and 0x7072) and the CPU1 members (0x7880 to 0x7882) sit in
            /// separate bands.
            /// </summary>
            CPU2WaveformsZNumber = 0x7071,
            CPU2WaveformsChecksum = 0x7072,
            CPU1WaveformsChecksum = 0x7880,
            CPU1WaveformsSerialNumber = 0x7881,
            CPU1WaveformsFilename = 0x7882
        };
        
        /// <summary>
        /// Restricted to specified values
        /// </summary>
        public enum FeedHeadContactorController : int
        {
            /// <summary>
            /// The contactor states repeat ContactorController's 0x8000 and 0x8001. The number
            /// 0x8021 is named ManualContactorSelect here but LockoutActionChanges in
            /// ContactorController.
            /// </summary>
            Contactor1State = 0x8000,
            Contactor2State = 0x8001,
            SelectedProcess = 0x8020,
            ManualContactorSelect = 0x8021
        };

        /// <summary>
        /// Board-level identifiers occupy the 0x70xx band, with the binary hashes and the last two
        /// members above it. The marked members are the version, serial, checksum, reset and
        /// power-up counts, FPGAVersion and DSPYNumber, while counters such as CANMessagesRead and
        /// CPULoad are not marked.
        /// </summary>
        public enum Module : int
        {
            RS232BaudRate = 0x7000,
            [Attributes.GARSAREXCacheable]
            BootCodeVersion = 0x7001,
            [Attributes.GARSAREXCacheable]
            MainCodeVersion = 0x7002,
            BoardID = 0x7003,
            [Attributes.GARSAREXCacheable]
            BoardSerialNumber = 0x7004,
            [Attributes.GARSAREXCacheable]
            MainCodeChecksum = 0x7005,
            [Attributes.GARSAREXCacheable]
            BootCodeChecksum = 0x7006,
            [Attributes.GARSAREXCacheable]
            ParametersChecksum = 0x7007,
            [Attributes.GARSAREXCacheable]
            ParametersVersion = 0x7008,
            DipsBank1 = 0x7009,
            DipsBank2 = 0x700A,
            CANStatus = 0x700B,
            CANMessagesRead = 0x700C,
            CANMessagesLost = 0x700D,
            CANMessagesWritten = 0x700E,
            CPULoad = 0x700F,
            /// <summary>
            /// ResetCount and PowerupCount are marked, but BootCount (0x7012) right after them is
            /// not.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            ResetCount = 0x7010,
            [Attributes.GARSAREXCacheable]
            PowerupCount = 0x7011,
            BootCount = 0x7012,
            TestEnable = 0x7013,
            CPUPortC = 0x7014,
            CPUPortE = 0x7015,
            CPUPortF = 0x7016,
            CANPort2 = 0x7017,
            DSPVersion = 0x7018,
            [Attributes.GARSAREXCacheable]
            FPGAVersion = 0x7019,
            FPGADate = 0x701A,
            HSLWatchdogTime = 0x701B, // HSL = Host side link
            LostEvents = 0x701C,
            FPGAChecksum = 0x701D,
            MaxCPULoad = 0x701E,
            [Attributes.GARSAREXCacheable]
            DSPYNumber = 0x7022, // old VerDNC in Min/Max/Avg structure
            LogClearDate = 0x702E,
            RealtimeDate = 0x702F,
            RealtimeTime = 0x7030,
            DipsBank4 = 0x7031,
            DSPDepletionCount = 0x7043, // added 8/4/2011
            TimeT = 0x7044,
            ServerTime = 0x7045,
            FGENVersion = 0x7046,
            FGENChecksum = 0x7047,
            FGENDateStamp = 0x7048,
            ModuleHourCounter = 0x7049,
            EEAttrSaveCount = 0x704A,
            EEPriImgErrCount = 0x704B,
            EESecImgErrCount = 0x704C, 
            /// <summary>
            /// The CPU2 version and checksum members alternate at 0x7054 to 0x7057: main version,
            /// main checksum, boot version, boot checksum.
            /// </summary>
            CPU2MainCodeVersion = 0x7054,
            CPU2MainCodeChecksum = 0x7055,
            CPU2BootCodeVersion = 0x7056,
            CPU2BootCodeChecksum = 0x7057,
            HWFeaturesAddr = 0x7061,
            HWFeatureCount = 0x7062,
            ModeFeaturesAddr = 0x7063,
            ModeFeatureCount = 0x7064,
            /// <summary>
            /// The hash members pair main and boot for each CPU: 0x7456 and 0x7457, then 0x745A and
            /// 0x745B. KNumber (0x7661) and RepoHash (0x77FF) follow.
            /// </summary>
            MainCodeBinHash = 0x7456,
            BootCodeBinHash = 0x7457,
            CPU2MainCodeBinHash = 0x745A,
            CPU2BootCodeBinHash = 0x745B,
            KNumber = 0x7661,
            RepoHash = 0x77FF 
        };
        
        /// <summary>
        /// StaticDNS and StaticDNSIP are both 0x0206, so they are one value with two names, and
        /// ToString may return either. The numbers 0x0208 and 0x0209 have no member, and
        /// InactivityTimeout (0x0207) is declared between the two aliases.
        /// </summary>
        public enum Wifi : int
        {
            UseDirectConnection = 0x0200,
            DisableServerAuthentication = 0x0201,
            DHCP = 0x0202,
            StaticIP = 0x0203,
            StaticGateway = 0x0204,
            StaticSubnet = 0x0205,
            StaticDNS = 0x0206,
            InactivityTimeout = 0x0207,
            StaticDNSIP = 0x0206,
            SSID = 0x020A,
            ConnectionStatus = 0x020B,
            IPAddress = 0x020C,
            GatewayAddress = 0x020D,
            DNS = 0x020E,
            WiFiReset = 0x020F,
            Device = 0x7800,
            NWPVersion = 0x7801, // GARSAREX object 30721
            MACVersion = 0x7802, // GARSAREX object 30722
            PHYVersion = 0x7803, // GARSAREX object 30723
            MACAddress = 0x7804, // GARSAREX object 30724
            AverageRSSI = 0x7805, // GARSAREX object 30725
            DisconnectReason = 0x7806, // GARSAREX object 30726
            ErrorStatus = 0x7807, // GARSAREX object 30727
            StatusWord = 0x7808, // GARSAREX object 30728
            NumberProfiles = 0x7809, // GARSAREX object 30729
            NumberDisconnects = 0x780A, // GARSAREX object 30730
            ValidPackets = 0x780B, // GARSAREX object 30731
            FCSErrors = 0x780C, // GARSAREX object 30732
            MismatchedPakets = 0x780D, // GARSAREX object 30733
            NumOpenTCPConn = 0x780E, // GARSAREX object 30734
            NumOpenUDPConn = 0x780F, // GARSAREX object 30735
            /// <summary>
            /// The Bluetooth members sit at 0x7810 to 0x7814 and 0x7830 to 0x7831. The disable and
            /// mode flags follow at 0x7840 to 0x7842.
            /// </summary>
            BluetoothInitialized = 0x7810,
            BluetoothServerOpen = 0x7811,
            BluetoothBoardID = 0x7812,
            BluetoothStack = 0x7813,
            BlueToothConnectionStatus = 0x7814,
            BlueToothStatistics = 0x7830,
            BluetoothPairedID1 = 0x7831,
            WiFiDisabled = 0x7840,
            BluetoothDisabled = 0x7841,
            WiFiInAPMode = 0x7842,
            /// <summary>
            /// SendHostName, DHCPHostName and FQDNHostName are 0x7843 to 0x7845 here, while
            /// Ethernet uses 0x7C04 to 0x7C06 for the same three names.
            /// </summary>
            SendHostName = 0x7843,
            DHCPHostName = 0x7844,
            FQDNHostName = 0x7845,
            SupportedConnectionMethodsBitmap = 0x785E
        };

        /// <summary>
        /// The members fill every number from 0x7970 to 0x797F, sixteen in all. The three
        /// statistics members (0x797B to 0x797D) have the same numbers as Ethernet.SaasSocketStats,
        /// SaasSendStats and SaasErrorStats.
        /// </summary>
        public enum SaaS : int
        {
            SaaSEnabled = 0x7970,
            SaaSDefaultServerIP = 0x7971,
            SaaSServerName = 0x7972,
            SaaSActualServerIP = 0x7973,
            SaaSLastSocketError = 0x7974,
            SaaSResponseLatency = 0x7975,
            SaaSTestConnection = 0x7976,
            SaaSTestResponse = 0x7977,
            SaaSDisableSending = 0x7978,
            SaaSDNSStatus = 0x7979,
            SaaSNoModules = 0x797A,
            SaaSSocketStatistics = 0x797B,
            SaaSSendStatistics = 0x797C,
            SaaSErrorStatistics = 0x797D,
            SaaSUseProxyServer = 0x797E,
            SaaSProxyServerIP = 0x797F
        };

        public enum PowerMeterUI: int
        {
            /// <summary>
            /// Two consecutive numbers, 0x7805 and 0x7806.
            /// </summary>
            WiFiLockout = 0x7805,
            BluetoothLockout = 0x7806
        };

        /// <summary>
        /// ModuleAID, ModuleBID, EthernetSpeed, DuplexModeStatus and TraceBufferAddress are the
        /// marked members. The rest of the table is laid out in strided blocks of per-connection
        /// members, so any number inside those blocks can be computed from the connection index.
        /// </summary>
        public enum Ethernet : int
        {
            MACAddress = 0x0203,		// GARSAREX object 515
            AlternateIP = 0x0204,
            IPAddress = 0x0208,		// GARSAREX object 520
            StaticIP = 0x0209,		// GARSAREX object 521
            DHCP = 0x020A,			// GARSAREX object 522
            StaticGateway = 0x020B,	// GARSAREX object 523
            StaticSubnet = 0x020C,	// GARSAREX object 524
            ALTCPPort = 0x020D,
            DefaultGateway = 0x020E,
            SubnetMask = 0x020F,
            MaskHostLow = 0x0210,
            MaskHostHigh = 0x0211,
            EthernetWatchdogTime = 0x0212,
            MaskControlLow = 0x0213,
            MaskControlHigh = 0x0214,
            MaskConfigLow = 0x0215,
            MaskConfigHigh = 0x0216,
            MaskAdminLow = 0x0217,
            MaskAdminHigh = 0x0218,
            NumOpenUDPConnections = 0x0219,
            HTMLFlashAddress = 0x021B,	//GARSAREX object 539
            DisableCacheReads = 0x021C,	//GARSAREX object 540
            NumOpenTCPConnections = 0x021D,
            NumOpenUDPOutputs = 0x021E,
            WatchdogTimeoutBehavior = 0x0220,
            MaskPMLow = 0x0221,
            MaskPMHigh = 0x0222,
            Enable_DHCP_TO = 0x0223,
            /// <summary>
            /// Each TCP slot has six members at a stride of 10: tcp n MsgCount is 0x0226 + 10n. For
            /// example, tcp2Error = 0x0226 + 20 + 3 = 0x023D. The four numbers after each slot's
            /// Reset, such as 0x022C to 0x022F, are undefined.
            /// </summary>
            tcp0MsgCount = 0x0226,
            tcp0IP = 0x0227,
            tcp0Port = 0x0228,
            tcp0Error = 0x0229,
            tcp0NumOpen = 0x022A,
            tcp0Reset = 0x022B,
            tcp1MsgCount = 0x0230,
            tcp1IP = 0x0231,
            tcp1Port = 0x0232,
            tcp1Error = 0x0233,
            tcp1NumOpen = 0x0234,
            tcp1Reset = 0x0235,
            tcp2MsgCount = 0x023A,
            tcp2IP = 0x023B,
            tcp2Port = 0x023C,
            tcp2Error = 0x023D,
            tcp2NumOpen = 0x023E,
            tcp2Reset = 0x023F,
            tcp3MsgCount = 0x0244,
            tcp3IP = 0x0245,
            tcp3Port = 0x0246,
            tcp3Error = 0x0247,
            tcp3NumOpen = 0x0248,
            tcp3Reset = 0x0249,
            tcp4MsgCount = 0x024E,
            tcp4IP = 0x024F,
            tcp4Port = 0x0250,
            tcp4Error = 0x0251,
            tcp4NumOpen = 0x0252,
            tcp4Reset = 0x0253,
            /// <summary>
            /// Each UDP input slot has four members at a stride of 4: udp n MsgCount is 0x0259 +
            /// 4n. For example, udp3Port = 0x0259 + 12 + 2 = 0x0267.
            /// </summary>
            udp0MsgCount = 0x0259,
            udp0IP = 0x025A,
            udp0Port = 0x025B,
            udp0Reset = 0x025C,
            udp1MsgCount = 0x025D,
            udp1IP = 0x025E,
            udp1Port = 0x025F,
            udp1Reset = 0x0260,
            udp2MsgCount = 0x0261,
            udp2IP = 0x0262,
            udp2Port = 0x0263,
            udp2Reset = 0x0264,
            udp3MsgCount = 0x0265,
            udp3IP = 0x0266,
            udp3Port = 0x0267,
            udp3Reset = 0x0268,
            udp4MsgCount = 0x0269,
            udp4IP = 0x026A,
            udp4Port = 0x026B,
            udp4Reset = 0x026C,
            /// <summary>
            /// Each UDP output slot has three members at a stride of 3: udpOut n IP is 0x026D + 3n.
            /// For example, udpOut4IP is 0x026D + 12 = 0x0279, and its Reset is 0x027B.
            /// </summary>
            udpOut0IP = 0x026D,
            udpOut0Port = 0x026E,
            udpOut0Reset = 0x026F,
            udpOut1IP = 0x0270,
            udpOut1Port = 0x0271,
            udpOut1Reset = 0x0272,
            udpOut2IP = 0x0273,
            udpOut2Port = 0x0274,
            udpOut2Reset = 0x0275,
            udpOut3IP = 0x0276,
            udpOut3Port = 0x0277,
            udpOut3Reset = 0x0278,
            udpOut4IP = 0x0279,
            udpOut4Port = 0x027A,
            udpOut4Reset = 0x027B,
            /// <summary>
            /// BootVersion (0x7001) and DipsBank4 (0x7031) have the same numbers as
            /// Module.BootCodeVersion and Module.DipsBank4. Only the Module member of the first
            /// pair is marked.
            /// </summary>
            BootVersion = 0x7001,
            DipsBank4 = 0x7031,
            UsingUTTime = 0x7064,
            [Attributes.GARSAREXCacheable]
            ModuleAID = 0x7100,
            [Attributes.GARSAREXCacheable]
            ModuleBID = 0x7101,
            EthernetStats = 0x7800,	// GARSAREX object 30720	
            EthernetTxStats = 0x7801,	// GARSAREX object 30721
            EthernetRxStats = 0x7802,	// GARSAREX object 30722
            EthernetUDPStats = 0x7803,	// GARSAREX object 30723
            UDPOutFaultByte = 0x7804,
            UDPOutStatusByte = 0x7805,
            ActualWFS = 0x780A,		// GARSAREX object 30730
            PhysicalLinkup = 0x780B,	// GARSAREX object 30731
            [Attributes.GARSAREXCacheable]
            EthernetSpeed = 0x780C,	// GARSAREX object 30732
            [Attributes.GARSAREXCacheable]
            DuplexModeStatus = 0x780D,	// GARSAREX object 30733
            EthernetCommSetting = 0x780E,
            EthernetLED2Function = 0x7810, 	// GARSAREX object 30736
            DHCPComplete = 0x7811,	// GARSAREX object 30737
            GatewayAddrSet = 0x7812,	// GARSAREX object 30738
            EthernetPHYPolarity = 0x7819,	// GARSAREX object 30745
            EventLogging = 0x7823,	// GARSAREX object 30755
            EnableFirewall = 0x7824,	// GARSAREX object 30756
            DnsServerIP = 0x7850,
            SmtpServerName = 0x7851,
            SmtpServerIP = 0x7852,
            SmtpPort = 0x7853,
            FromEmailAddress = 0x7854,
            EmailMachineName = 0x7855,
            EmailCompanyName = 0x7856,
            /// <summary>
            /// A single EmailAddress1 (0x7857) and EmailConfig1 (0x7865) are defined. The numbers
            /// between them are left without members.
            /// </summary>
            EmailAddress1 = 0x7857,
            EmailConfig1 = 0x7865,
            TestEmail = 0x7873,
            NumEmailSent = 0x7874,
            DisableEmail = 0x7875,
            MailWeldHistTimer = 0x7876,
            EnableCANTrace = 0x787A,
            DomainName = 0x787B,
            Hostname = 0x787C,
            /// <summary>
            /// The FEC0 statistics occupy 0x7900 to 0x7906 with no gaps.
            /// </summary>
            EnetFEC0Stats1 = 0x7900,
            EnetFEC0Stats2 = 0x7901,
            EnetFEC0Stats3 = 0x7902,
            EnetFEC0TxStats = 0x7903,
            EnetFEC0RxStats1 = 0x7904,
            EnetFEC0RxStats2 = 0x7905,
            EnetFEC0RxStats3 = 0x7906,
            SaasSocketStats = 0x797B, // GARSAREX object 31099
            SaasSendStats = 0x797C, // GARSAREX object 31100
            SaasErrorStats = 0x797D, // GARSAREX object 31101
            CheckPointAssemblyId = 0x7981, // GARSAREX object 31105
            SaasTimeSinceLastNOK = 0x7983, // GARSAREX object 31107
            SaasLastNOKReply = 0x7984, // GARSAREX object 31108
            SaasAllNOKReplies = 0x7985, // GARSAREX object 31109
            /// <summary>
            /// The XT members run 0x7A00 to 0x7A0C. 0x7A06 is skipped, and XTSendPort jumps to
            /// 0x7A10.
            /// </summary>
            EnableArcLinkXT = 0x7A00,
            NumExternalE0 = 0x7A01,
            TotalExternalObj = 0x7A02,
            ExternMsgRetryCnt = 0x7A03,
            ExternMsgTimeout = 0x7A04,
            NumExternMsgTimeouts = 0x7A05,
            XTTXMsgCount = 0x7A07,
            XTRXMsgCount = 0x7A08,
            EnableBroadcaststoObjects = 0x7A09,
            XTDirectIP = 0x7A0A,
            XTDirectMACIDUWORD = 0x7A0B,
            XTDirectMACIDLowULONG = 0x7A0C,
            XTSendPort = 0x7A10,
            TraceEnable = 0x7A40,
            TraceFilter = 0x7A41,
            TraceLogging = 0x7A42,
            /// <summary>
            /// Only the buffer address is marked in this trace group. The number 0x7A44 has no
            /// member, so TraceIndex follows at 0x7A45.
            /// </summary>
            [Attributes.GARSAREXCacheable]
            TraceBufferAddress = 0x7A43,
            TraceIndex = 0x7A45,
            TraceNumRecords = 0x7A46,
            NTPServerName = 0x7B37,
            /// <summary>
            /// These three host-name members (0x7C04 to 0x7C06) have other numbers than the same
            /// names in Wifi (0x7843 to 0x7845).
            /// </summary>
            SendHostName = 0x7C04,
            DHCPHostName = 0x7C05,
            FQDNHostName = 0x7C06
        };
    }
}

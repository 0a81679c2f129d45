/*
 * Groups ArcLink action codes into nested enums. General uses codes from 0 to 61, while each
 * object-specific enum uses codes from 512 upward. Because those ranges overlap, 512 names a
 * different action in UserInterface, WeldController, WeldSequencer, PhaseGen, ProdMon and WiFi, so
 * a code's number alone does not identify the action; the enum it comes from does. Names also
 * repeat across enums with different values, so the enum must match the object addressed.
 */
using GARSAREX;

namespace GARSAREX.ArcLink
{
    public static class Actions
    {
        /// <summary>
        /// Every value is explicit and some numbers are skipped (3, 4, 17, 18, 21 and others), so
        /// casting an arbitrary number to General can give a value with no name.
        /// </summary>
        public enum General 
        {
            Recognition = 0,
            AssignObjAddress = 1,
            GroupData = 2,
            AssignGroupAddress = 5,
            RemoveGroupAddress = 6,
            GetStateDefaults  = 7,
            AttributeSearch = 8,
            CrossReference = 9,
            ConfigSearch = 10,
            CreateEvent = 11,
            CreateBlockEvent = 12,
            RemoveEvent = 13,
            RemoveBlockEvent = 14,
            GetNextGroupAddress = 15,
            GetNextBlockID = 16,
            Noop = 19,
            CreateBlock = 20,
            ReadEnumString = 22,
            FileOpen = 24,
            FileData = 25,
            FileClose = 26,
            ReadMemory = 27,
            WriteMemory = 28,
            SwitchSeqCont = 29,
            SwitchExtCont = 30,
            RemoveBlock = 31,
            GetControls = 32,
            ObjCrossRef = 33,
            GetAttributeSI = 34,
            ReadUnitsString = 35,
            ReadEventLog = 38,
            Diagnostics = 40,
            LockObjSema = 41,
            UnlockObjSema = 42,
            GetFlashAddress = 44,
            GetWeldDaqChannels = 47,
            GetWeldDaqChannelInfo = 48,
            SetWeldDaqChannels = 49,
            CLink = 51,
            PairedMapInfo = 52,
            SaveFlashAttributesToFlashMemory = 54,
            GetTraceBufferInformation = 55,
            SetTraceTriggers = 56,
            SetTraceBufferTriggers = 57,
            StartWeldDaq = 58,
            GetModuleMemInfo = 59,
            GetModuleMemNames = 61
        }

        /// <summary>
        /// Only the first member is numbered, and each later one is one higher than the one before.
        /// ReadUserMemory is 512 and SetupMemory ends at 536, so inserting or reordering a member
        /// shifts every value after it.
        /// </summary>
        public enum UserInterface
        {
            ReadUserMemory = 512,
            WriteUserMemory,
            ReadProcMemory,
            WriteProcMemory,
            ReadUserLimits,
            WriteUserLimits,
            GetEEParams,
            GetLimitParams,
            GetParamInfoOld,
            ReadFavWeldModes,
            WriteFavWeldModes,
            ReadMemoryNames,
            WriteMemoryNames,
            SetEEParams, 
            SetLimitParams,
            ClearParamLists, 
            GetNumParams,
            ReadMemoryName, 
            WriteMemoryName,
            GetPreferenceList,
            GetParamInfo, 
            SetDisplayText, 
            GetParamInfo3,
            /// <summary>
            /// Its name matches its implicit value: counting up from 512 places it at 535.
            /// </summary>
            Action535,
            SetupMemory,
        }

        /// <summary>
        /// Implicit runs restart after each explicit value. GetTrimUnscaled is 517, 518 is skipped
        /// by the explicit 519, and counting from GetFlashAttributes at 530 reaches OutputDisable
        /// at 537.
        /// </summary>
        public enum WeldController
        {
            SearchWeldTable = 512,
            ReadProcedureData,
            ReadModeData,
            ReadTrimInfo,
            GetTrimScaled,
            GetTrimUnscaled,
            GetWPRelSeqLims = 519,
            SetControlVars,
            CalcSynWFS,
            SendMode0ToFGen,
            UpdateMode0Vars,
            GetInductanceTestParams = 527,
            GetFlashAttributes = 530, //!< (**P3f) Get copy of Ram flash attributes
            RestoreFlashAttributes, //!< (**P3f) Restore Ram flash attributes
            ReadSynergicData, //!< (**P3f) Read Synergic data
            ReadEndCycleData, //!< (**P3f) Read Weld End cycle Data
            GetSlaveID,
            ReadSysIntItems, //!< (**P3f) System items Pressures etc.
            GetEDSData, //!< Read Weld Result Data
            OutputDisable, //!< disables power module. required to allow other commands to write the wave form to the arc.
            /// <summary>
            /// The explicit 538 continues the run that ends at 537. Inserting a member between 530
            /// and 537 would push OutputDisable onto 538, and C# accepts that duplicate value
            /// without error.
            /// </summary>
            GetAmpsForWorkpoint = 538,
            GetCategoryName = 541,
            SetAutoEnable = 545,    //!< (**C7) to use for hand held units. It unlatchs the power source.
            ReadProcedureDataExtended = 550,
            AutoData = 553,
            GetFavoritesID = 558,
            SetFavoritesID = 559,
            FlexibleWeldModeSearch = 560,
            GetGasMixIDString = 561
        }

        public enum WeldSequencer
        {
            WriteSequencerValues = 512,
            /// <summary>
            /// Takes 513 implicitly from the member above.
            /// </summary>
            ReadSequencerValues
        }

        public enum WireDrive
        {
            /// <summary>
            /// Same name and value as UserInterface.GetPreferenceList, which reaches 531 by
            /// counting.
            /// </summary>
            GetPreferenceList = 531,
            SetConsumableSerialNumber = 533,
            SetConsumableWireDriveName = 534,
            SetDualConsumableSerialNumber = 536,
            SetDualFeedheadName = 537
        }

        public enum PhaseGen
        {
            GetTrailSSNs = 512,
        }

        /// <summary>
        /// Older and newer forms of the same request are kept as separate codes, such as
        /// GetProfileConfigOld at 515 and GetProfileConfig at 525, so both stay addressable.
        /// </summary>
        public enum ProdMon
        {
            ReadHistoryRecV1 = 512,
            SetShiftTimes = 513,
            GetShiftTimes = 514,
            GetProfileConfigOld = 515,
            SetProfileConfigOld = 516,
            GetWeldTotals = 517,
            ReadHistoryRecMultOld = 518,
            AcquireResource = 519,
            ReadHistoryRecV2  = 520,
            ReadHistoryRecMultV2  = 521,
            SetPartSerialNo       = 522, //!< (**M2d) set the part serial number for productino monitoring return
            GetEventLogsById      = 523,
            ReadHistoryRecMultById = 524,
            GetProfileConfig       = 525, 
            SetProfileConfig       = 526, 
            ReadHistoryRec         = 527, 
            ReadHistoryRecMult     = 528,
            SetSaasServerName      = 529,
            SetCheckPointId        = 530,        //!< (**ModSeries) Add a 10-digit ID to the current weld cycle
            CreateCheckPointAssemblyId = 531,   //!< (**ModSeries) Create a list of weld cycle ID's from the incoming 10-digit ID's
            SendCheckPointMessage = 532,        //!< (**ModSeries) Send all IDs to ArcCenter for this weld cycle
            /// <summary>
            /// The certificate-file group is 545 to 548 here, while WiFi uses 516, 517, 518 and 522
            /// for the same names.
            /// </summary>
            OpenCertFile        = 545, 
            SendCertFileData    = 546,
            CloseCertFile       = 547, 
            DeleteCertFile      = 548 
        }

        public enum Ethernet
        {
            SetEmailItems = 514,
            SetEmailString = 515,
            /// <summary>
            /// These Weld DAQ codes (518 to 525) differ from the same-named General codes (47 to
            /// 58).
            /// </summary>
            GetWeldDaqChannels = 518,  
            GetWeldDaqChannelInfo = 519,
            SetWeldDaqChannels = 520,
            GetTraceBufInfo = 521,
            SetWeldDaqTriggers = 522,
            SetWeldDaqTestChan = 524,
            StartWeldDaq = 525,
            /// <summary>
            /// These are 526 and 527 here but 520 and 521 in WiFi.
            /// </summary>
            SetDHCPHostName = 526,
            SetFQDNHostName = 527,
            WriteNTPServerName = 528,
        }

        public enum WiFi
        {
            SetConnectionData = 512,
            GetDirectSettings = 513,
            DeleteProfile = 515,
            OpenCertFile = 516,
            SendCertFileData = 517,
            CloseCertFile = 518,
            GetNetworkList = 519,   
            SetDHCPHostName = 520,
            SetFQDNHostName = 521,
            DeleteCertFile = 522,
        }
    }
}

using System;
using System.Text;

namespace GARSAREX.ArcLink
{
    /// <summary>
    /// Address modes for ArcLink objects.
    /// </summary>
    public enum AddressMode : int
    {
        /// <summary>
        /// Values are not contiguous; 2, 3 and 5 are unassigned, so a raw mode read from a device
        /// may not map to a named member.
        /// </summary>
        MasterSlave = 0,
        MasterSlaves = 1,
        SlaveMaster = 4,
        PeerPeer = 6,
        PeerPeers = 7
    }


    /// <summary>
    /// Connection IDs for ArcLink objects.
    /// </summary>
    public enum ConnectionID : int
    {
        /// <summary>
        /// These IDs share names with AddressMode members but not their numbers, so the two enums
        /// must not be cast into each other.
        /// </summary>
        MasterSlave = 2, //!< Peer-to-peer master/slave trunk connection
        SlaveMaster = 3, //!< Peer-to-peer slave/master return connection
        General = 15     //!< General (master/slaves) trunk/return connection
    }


    /// <summary>
    /// Object classes for ArcLink.
    /// </summary>
    public enum ObjectClass : int
    {
        /// <summary>
        /// Numbering runs 0 to 66 contiguously, skips 67 to 69, then resumes at 70; inserting a
        /// member in the middle would shift every later implicit value, which is why each value is
        /// explicit.
        /// </summary>
        WeldSeq         = 0,  //!< Welding sequencer
        WeldCont        = 1,  //!< Welding power source controller
        WireDrive       = 2,  //!< Wire feeder (no digital interface)
        UserInt         = 3,  //!< Basic user interface
        GasCont         = 4,  //!< Gas controller
        SenseLead       = 5,  //!< Sense Lead artitrator
        DeviceNet       = 6,  //!< DeviceNet Adapter
        SmartWire       = 7,  //!< SmartWire feeder
        Ethernet        = 8,  //!< Ethernet controller (for configuration)
        SpoolGun        = 9,  //!< SmartFeed SpoolGun
        Robot           = 10, //!< Automation/robot controller
        PhaseGen        = 11, //!< FanucSp/DualCOMG Phase Genrerator
        ArcObject       = 12, //!< ArcObject Subsystem
        Reserved        = 13, //!< TBD feature not yet implemented
        DualUI          = 14, //!< UI Board for FanucSp features and TigUI Ampy Board
        Pendant         = 15, //!< Torch User Interface (dedicated hand-held scaler, etc.)
        DNTravel        = 16, //!< Traveler Control (for two-unit installation)
        ProdMon         = 17, //!< Production Monitoring controller.
        SpreadArc       = 18, //!< Spread Arc controller
        FluxHopper      = 19, //!< Flux Hopper
        TractorTravel   = 20, //!< Tractor controller
        TravelCont      = 21, //!< Travel Power Source Controller
        RemoteController= 22, //!< Remote Controller
        StickTigUI      = 23, //!< StickTig and EF75 Enhanced StickTig UI board
        STTSwitch       = 24, //!< StickTig Pole Switch
        ACSwitch        = 25, //!< AccuTig Pole Switch
        HFSwitch        = 26, //!< High Frequency Switch
        DNInterface     = 27, //!< DN Interface
        PFC             = 28, //!< Power Factor Controller
        WaterCooler     = 29, //!< Water Cooler
        OrbControl      = 30, //!< OrbControl Controller
        Oscillator      = 31, //!< Arc Manipulation Oscillator objects
        CtwdControl     = 32, //!< Cold Wire Feed Source Control
        TigGas          = 33, //!< TIG Shield Gas Controller
        USB             = 34, //!< USB Adapter
        MeterUI         = 35, //!< Meter UI Board
        CANopen         = 36, //!< CAN Open Adapter
        AnyBus          = 37, //!< AnyBus Attached Controller
        OrbUI           = 38, //!< Orbital UI
        Rover           = 39, //!< Rover
        UserDefined     = 40, //!< User Defined
        MagArc          = 41, //!< Magnetized Detector
        BatteryMgr      = 42, //!< Battery Manager for PipeTIG/PowerWay
        HybridCtrl      = 43, //!< Hybrid Plasma/GMAW Controller
        GunId           = 44, //!< GunID for PipeTIG/PowerWAY (obsolete)
        PowerLine       = 45, //!< PowerLine (obsolete)
        PowerLineMaster = 46, //!< PowerLine Master
        InternalEthernet= 47, //!< Internal Ethernet Controller (for Internal Network)
        Plasma          = 48, //!< Plasma Control
        KeyDongle       = 49, //!< KeyDongle Connection
        NFC             = 50, //!< NFC Interface board
        Wifi            = 51, //!< Wifi Interface Board
        PowerMeterUI    = 52, //!< POwer Meter UI Board
        HMI             = 53, //!< Human Machine Interface
        Tractor         = 54, //!< Tractor
        Tractor2        = 55, //!< Dual Tractor
        J1939           = 56, //!< CAN Open Adapter for Engine Interface
        GougeHead       = 57, //!< Gouge Head
        IOModule        = 58, //!< IOModule removable PCB
        GasMux          = 59, //!< Gas Control board (MCU2)
        DualWD          = 60, //!< Duail Wire Drive Interface (CSW135)
        Contactor       = 61, //!< Wire drive contactor object (CSW-135)
        PTController    = 62, //!< PerformanceTIG controller
        CutlincClient   = 63, //!< CutlincClient Controller
        CrossLinc       = 64, //!< CrossLinc Controller
        EngineController= 65, //!< Engine Controller
        WirelessRemote  = 66, //!< Wireless Remote Control
        ArcLinkBridge   = 70, //!< Multinkbridge object
        WeldModeLicenser= 71, //!< Weld Mode Licensing logic
        IOObject        = 72, //!< I/O Interface
        AirCompressor   = 73, //!< Air Compressor controller
        EVChargePowerSource = 74,   //!< EV Charging PowerSource
        EVChargeController = 75,    //!< EV Charging Controller
        JobManager      = 76,   //!< JobManager functionality
        AnybusCompactCom= 77,   //!< CompactCom for AWLP
        JobSequencer    = 78,   //!< Job Sequencer module
        OPCUA           = 79,   //!< OPC UA Adapter
        IndustrialEthernetIP    = 80, //!< EIP Adapter
        Profinet        = 81,   //!< ProfiNet Adapter
        EVIO            = 82,   //!< EV Valve Diagnostic IO interface
        JobModeUI       = 83,   //!< Job Mode UI
        PFCControlType2 = 84,    //!< New PFC Controller
        ChargeController=85,     //!< Charge Controller

        /// <summary>
        /// Values from here on sit outside the 0 to 85 device range and are matched by exact
        /// number.
        /// </summary>
        TestObject        = 1000,   //!< Test object
        /// <summary>
        /// Each disabled class is its base class with bit 0x8000 set, for example WireDrive 2
        /// becomes 0x8002; masking with 0x7FFF recovers the base class for these entries.
        /// </summary>
        DisabledWeldSeq   = 0x8000, //!< Disabled Sequencer object
        DisabledWeldCont  = 0x8001, //!< Disabled Controller object
        DisabledWireDrive = 0x8002, //!< Disabled Wire drive object
        DisabledGasCont   = 0x8004, //!< Disabled Gas controller object
        DisabledSenseLead = 0x8005, //!< Disabled Senselead object
        DisabledDeviceNet = 0x8006, //!< Disabled DeviceNet object
        DisabledPhaseGen  = 0x800B, //!< Disabled phase generator object
        DisabledProdMon   = 0x8011, //!< Prod Mon disabled object

        NotValid          = -1,     //!< No machine object
        RemoteIOControllerMapping = 0x4000, //!< Remapping bit, cleared by the class normalizers

        //Boot classes --- a successful boot attempt will lose the boot bits
        BootACDCSlave     = 0xFFFC,  //!< Master is in Bootflash, Slave is ACDC power source
        BootEnetSlave     = 0xFFFD,  //!< Booting Ethernet (which is a virtual object)
        BootSlave         = 0xFFFE,  //!< Booting slave node
        BootMaster        = 0xFFFF   //!< Booting master node
    }


    /// <summary>
    /// Enumerations for ArcLink errors.
    /// </summary>
    public enum ErrorCode : int
    {
        /// <summary>
        /// Members after Success take implicit values 1, 2, 3 and so on in declaration order, so
        /// reordering or inserting here changes the numeric codes compared against device replies.
        /// </summary>
        Success = 0,
        AttributeNotFound,
        AttributeReadOnly,
        AttributeLimitError,
        AttributeHighLimit,
        AttributeLowLimit,
        ScheduleNotFound,
        GroupNotFound,
        ObjectNotFound,
        StateNotFound,
        AttributeTypeInvalid,
        PropertyNotApplicable,
        PropertyNotSupported,
        PropertyReadOnly,
        PropertyInvalid,
        ProxyObjectUnavailable,
        ProxyBusy,
        ProxyAborted,
        ProxyFailed,
        ProxyObjectNotMapped,
        BlockIDNotFound,
        ActionNotFound,
        GroupAddressNotFound,
        EventNotFound,
        ServiceNotSupported,
        ServiceUnavailable,
        FragmentBusy,
        FragmentSeqError,
        FragmentTimeout,
        FragmentChange,
        RequestSizeInvalid,
        ResponseSizeInvalid,
        ProxySourceUnavailable,
        ProxyNoResponse,
        WriteFailed,
        ReadFailed,
        InvalidSelection,
        Busy,
        IdleStateOnly,
        EthernetAccessDenied,
        EthernetControlAccess,
        EthernetConfigAccess,
        EthernetAdminAccess,
        EthernetProdMonAccess,
        DaqTooManyChannels,
        DaqIncorrectChanRq,
        MalformedPacket,
        ParameterNotFound,
        InvalidData,

        /// <summary>
        /// Explicit values restart here, so the implicit sequence above ends at InvalidData
        /// with 48.
        /// </summary>
        FanucProxyNoMap   = 0x1101,  //!< Fanuc Proxy No Object Mapped
        FanucProxyTimeout = 0x1102,  //!< Fanuc Proxy Timeout for Peripheral uC Response
        FanucProxyNoBus   = 0x1103,  //!< Fanuc Proxy No IBS bus connection to Peripheral uC

        FlashFileAddressNotFound    = 0x8001 //!< (**W3) Flash file address not found for a requested file type
    }


    /// <summary>
    /// Enumerations for ArcLink property types.
    /// </summary>
    public enum PropertyType : int
    {
        /// <summary>
        /// Values are implicit from 0 in this order; the order must stay as is because the number
        /// is what is carried as an attribute's Type property.
        /// </summary>
        Boolean     , //!< True/false type
        Enumerated1 , //!< 8-bit enumerated type
        Enumerated2 , //!< 16-bit enumerated type
        Enumerated4 , //!< 32-bit enumerated type
        Bitmap1     , //!< 8-bit bitmap type
        Bitmap2     , //!< 16-bit bitmap type
        Bitmap4     , //!< 32-bit bitmap type
        Signed1     , //!< Signed 8-bit integer
        Signed2     , //!< Signed 16-bit integer
        Signed4     , //!< Signed 32-bit integer
        Unsigned1   , //!< Unsigned 8-bit integer
        Unsigned2   , //!< Unsigned 16-bit integer
        Unsigned4   , //!< Unsigned 32-bit integer
        Float       , //!< Four-byte scientific notation floating-point
        Ascii       , //!< ASCII string
        Custom        //!< Custom type
    }


    /// <summary>
    /// Enumerations for ArcLink property meanings.
    /// </summary>
    public enum Property : int
    {
        /// <summary>
        /// Implicit numbering from 0; the position of each member is its property index, so members
        /// must not be reordered.
        /// </summary>
        Value     , //!< Attribute's value
        Class     , //!< Attribute's class
        EE        , //!< Attribute's multiple use flag
        Type      , //!< Attribute's type (PropertyType)
        Units     , //!< Attribute's units
        HighLimit , //!< Attribute's high limit
        LowLimit  , //!< Attribute's low limit
        Decimal   , //!< Attribute's decimal setting in LCD/menus
        Name        //!< Attribute's name, if available
    }


    /// <summary>
    /// Enumerations for ArcLink units.
    /// </summary>
    public enum Units : int
    {
        /// <summary>
        /// Implicit values run from 0 in declaration order up to ArcHours at 80; new members must
        /// be appended before LbPerHr, and LbPerHr must keep its explicit 1000.
        /// </summary>
        None, //!< No units
        Other,
        Meters,
        Kilograms,
        Seconds,
        Amperes,
        Kelvin,
        Moles,
        Candela,
        Farads,
        Hertz,
        Joules,
        Newtons,
        Ohms,
        Pascals,
        Volts,
        Watts,
        Milliseconds,
        Minutes,
        Hours,
        Days,
        Months,
        Years,
        Centimeters,
        Kilometers,
        Inches,
        Feet,
        Yards,
        Miles,
        CmPerSec,
        CmPerMin,
        MetersPerSec,
        MetersPerMin,
        InPerSec,
        InPerMin,
        FtPerSec,
        FtPerMin,
        Bars,
        LbPerSqFt,
        Horsepower,
        Kilowatts,
        DegreesC,
        AmpsPerMs,
        VoltsPerMs,
        KwPerMs,
        AmpsMs,
        VoltsMs,
        KwMs,
        Percent,
        CmPerSecSq,
        LitersPerMin,
        Kilopascals,
        GramsPerLiter,
        LitersPerMole,
        NewtonMeters,
        Henries,
        Pounds,
        MicrosecPerTick,
        Millimeters,
        MmPerSec,
        JoulesPerMm,
        Degrees,
        PoundsPerCuIn,
        Microseconds,
        AmpsPer50us,
        VoltsPer50us,
        KwPer50us,
        AmpsPer10V,
        VoltsPer100A,
        IPMPerSec,
        MMPerMin,
        NanoSeconds,
        LbsPerSqIn,
        MilliOhms,
        MilliOhmsPerMs,
        GalPerMin,
        Gallons,
        Liters,
        ArcSeconds,
        ArcHours,
        /// <summary>
        /// Pinned to 1000 so it does not depend on how many members precede it.
        /// </summary>
        LbPerHr = 1000
    }


    /// <summary>
    /// Weld processs types
    /// </summary>
    public enum WeldProcessType : int
    {
        /// <summary>
        /// Implicit values from 0; this list is ordered differently from ProcessCode beyond
        /// TouchSense, so the two must not be cast into each other past value 7.
        /// </summary>
        SMAW,
        FCAW_S,
        GTAW,
        GMAW,
        Gouge,
        PAW,
        SAW,
        TouchSense,
        FCAW,
        GSFCAW,
        GTAW_P,
        GMAW_P,
        GMAW_S,
        SAW_S,
        PAC
    }


    /// <summary>
    /// Weld controller latching faults bit fields
    /// </summary>
    [Flags]
    public enum WeldContLatchFault : int
    {
        /// <summary>
        /// Bits are combined with bitwise OR; a device may report several faults at once, and None
        /// means no bit set.
        /// </summary>
        None            = 0x00000000,
        SecOverCurr     = 0x00000001,
        SenseLoss       = 0x00000002,
        HiVolts         = 0x00000004,
        Thermal         = 0x00000008,
        CapBOver        = 0x00000010,
        CapAOver        = 0x00000020,
        CapBUnder       = 0x00000040,
        CapAUnder       = 0x00000080,
        PriOverCurr     = 0x00000100,
        CapDelta        = 0x00000200,
        DspHB           = 0x00000400,
        PowerDown       = 0x00000800,
        /// <summary>
        /// MiscHw3 takes bit 12 while MiscHW and MiscHW2 take bits 14 and 15, so the numbering of
        /// these three names does not follow their bit order.
        /// </summary>
        MiscHw3         = 0x00001000,
        SoftStartFailed = 0x00002000,
        MiscHW          = 0x00004000,
        MiscHW2         = 0x00008000,
        CommFailed      = 0x00010000,
        DspAdcTime      = 0x00020000,
        ChopperComm     = 0x00040000,
        PrimInBrd       = 0x00080000,
        FgenFault       = 0x00100000,
        DspDacTime      = 0x00200000,
        SecOverPower    = 0x00400000,
        MomentaryACDropoutFault     = 0x00800000,
        WaterCoolerShutdownFault    = 0x01000000,
        SinglePhaseInputFault       = 0x02000000,
        FgenProcessorCPULoadOverRun = 0x04000000,
        AutoDriveSAFault            = 0x08000000
    }

    /// <summary>
    /// Wire drive latching faults bit fields
    /// </summary>
    [Flags]
    public enum WireDriveLatchFault : int
    {
        /// <summary>
        /// Bit positions are sparse, so unnamed bits can appear in a reported value and will print
        /// as a number rather than a name.
        /// </summary>
        None            = 0x00000000,
        Shutdown1       = 0x00000001,
        Water           = 0x00000002,
        OverCurrent     = 0x00000100,
        OverLoad        = 0x00000200,
        OverVolts       = 0x00000800,
        UserInterfaceNotFound = 0x00002000,
        NoAutoDriveSAControllers = 0x00010000,
        StuckMotor       = 0x00020000,
        MotorTemperature = 0x00040000,
        Miscellaneous    = 0x00080000
    }


    /// <summary>
    /// AnyBus Module State constants
    /// </summary>
    public enum AnybusModuleState : int
    {
        Setup = 0,
        Initializing = 1,
        WaitProcess = 2,
        Idle = 3,
        ProcessActive = 4,
        Error = 5,
        Exception = 6,
    }


    /// <summary>
    /// Weld Sequencer state exit condition constants
    /// </summary>
    public enum WeldSeqExitCondition : int
    {
        /// <summary>
        /// NotInitialized is pinned to 0; the rest follow implicitly, so Forced is 10 and
        /// SequenceStop is 11.
        /// </summary>
        NotInitialized = 0,
        ProgramChange,
        RestartState,
        TriggerOperation,
        ArcStatus,
        StateTimer,
        WeldTimer,
        WeldCycleDataError,
        ObjectError,
        Unknown,
        Forced,
        SequenceStop
    }


    /// <summary>
    /// AnyBus trace filter bits
    /// </summary>
    [Flags]
    public enum AnybusTraceFilterBit : int
    {
        LogFeedbackChanges = 0x00000001,
        Action520 = 0x00000002,
        WeldState = 0x00000004,
        ArcStatus = 0x00000008,
        OnOffCommands = 0x00000010,
        Events = 0x00000020,
        SetWFS = 0x00000040,
        IO = 0x00000080,
    }


    /// <summary>
    /// AnyBus Attached cotnroller bus types
    /// </summary>
    public enum AnybusBusType : int
    {
        /// <summary>
        /// Values are bus type codes, not a sequence, so each must be matched exactly.
        /// </summary>
        Profibus = 0x00005,
        DeviceNet = 0x00025,
        ProfiNet = 0x00084,
        ProfiNet2Port = 0x00096,
        EthernetNetIP = 0x0009C
    }


    /// <summary>
    /// AnyBus attached controller min/max limit status bitmask
    /// </summary>
    [Flags]
    public enum AnybusWeldLimitStatusBit : int
    {
        WeldMode  = 0x00000001,
        WorkPoint = 0x00000002,
        Trim      = 0x00000004,
        WC1       = 0x00000008,
        WC2       = 0x00000010,
        WC3       = 0x00000020,
        WC4       = 0x00000040
    }


    /// <summary>
    /// DeviceNet errors
    /// </summary>
    [Flags]
    public enum DeviceNetErrorBit : int
    {
        InvalidSched = 0x00000001,
        SchedSelTimeout = 0x00000002,
        ConnTimeout = 0x00000004,
        NoPollConn = 0x00000008,
        AN1LowLimit = 0x00000010,
        AN1HighLimit = 0x00000020,
        AN2LowLimit = 0x00000040,
        AN2HighLimit = 0x00000080,
        AN3LowLimit = 0x00000100,
        AN3HighLimit = 0x00000200
    }


    /// <summary>
    /// DeviceNet connection states
    /// </summary>
    public enum DeviceNetConnState : int
    {
        NonExistent = 0,
        Configuring = 1,
        WaitingForID = 2,
        Established = 3,
        TimedOut = 4
    }


    /// <summary>
    /// ArcLink services.
    /// </summary>
    public enum Service : int
    {
        /// <summary>
        /// Single-attribute services take 0 to 4 and block variants 5 to 8.
        /// </summary>
        Read = 0,
        Write = 1,
        Event = 2,
        UnconfEvent = 3,
        Action = 4,
        BlockRead = 5,
        BlockWrite = 6,
        BlockEvent = 7,
        BlockUnconfEvent = 8
    }


    /// <summary>
    /// Attribute classes for ArcLink.
    /// </summary>
    public enum AttributeClass : int
    {
        NetworkConfig = 0,
        NetworkStatus = 1,
        Command = 2,
        Reference = 3,
        Config = 4,
        Signal = 5,
        Status = 6,
        CommandSeq = 7,
        ReferenceSeq = 8,
        ConfigSeq = 9,
        CommandSMem = 10,
        ReferenceSMem = 11,
        Debug = 12,
        SetupParam = 13,
        VersionInfo = 14
    }


    /// <summary>
    /// Attribute storage settings.
    /// </summary>
    public enum AttributeEE : int
    {
        /// <summary>
        /// Values 4 to 7 are unassigned; the saved kinds are split into 0 to 3 and 8 to 10.
        /// </summary>
        NotSaved = 0,
        Saved = 1,
        SavedInfrequently = 2,
        SavedFrequently = 3,
        NVRamSaved = 8,
        FlashSaved = 9,
        ResetProofSaved = 10
    }


    /// <summary>
    /// Calibration types
    /// </summary>
    public enum CalibrationType : int
    {
        /// <summary>
        /// These values are one greater than the matching PowerWaveArchitecture members, for
        /// example L11088 is 1 here and 0 there.
        /// </summary>
        Unknown = 0,
        L11088 = 1,
        G4800 = 2,
        EngineDrive = 3,
        G8951 = 4
    }


    /// <summary>
    /// Class type offsets
    /// </summary>
    public enum ClassTypeOffset : int
    {
        Controlled = 0,
        Config = 1,
        Input = 2,
        SemiAuto = 3,
        SubArc = 4,
        Ctrl_Parallel = 5,
        AlpsHost = 6,
        AlpsPeriperal = 7
    }


    /// <summary>
    /// Firmware file types
    /// </summary>
    public enum FirmwareFileType : int
    {
        Param = 0,
        Boot = 1,
        Main = 2,
        FPGA = 3,
        FGen = 4,
        DSP = 5,
        WeldSet = 6,
        FatalLog = 7,
        EEPROM = 8,
        Switchboard = 9,
        Licenses = 10,
        WeldScoreData = 11,
        FlashAttributes = 12,
        ProfileLimitsExData = 13,
        WeldSet2 = 14,
        WeldSetUser = 15,
        ParameterSetCode = 16,
        FGENWeldSet = 17,
        Mode0MCU = 18,
        Mode0FGEN = 19,
        ResetSection = 20,
        StackRAMSection = 21,
        DSPLnkTraceSection = 22,
        RecommendedData = 23,
        CPU1BootCode = 24,
        CPU1MainCode = 25,
        CPU2BootCode = 26,
        CPU2MainCode = 27,
        GasMuxConfig = 28,
        FPGANew = 29,
        UserMemory = 30,
        ProcedureMemory = 31,
        SampleMemory = 32,
        SequencerAppMemory = 33,
        ActiveJobFile = 34,
        JobList = 35,
        BufferedJobFile = 36,
        /// <summary>
        /// 0xFFFF marks an unknown file type and sits far above the defined range of 0 to 36.
        /// </summary>
        UNDEFINED = 0xFFFF
    }


    /// <summary>
    /// Firmware section IDs
    /// </summary>
    public enum FirmwareSectionID : int
    {
        /// <summary>
        /// These must match the section codes in FirmwareSectionCode; WeldSetUser uses the same
        /// value 15 as the WeldSetUser file type.
        /// </summary>
        WeldScoreData = 200,
        ProfileLimitsEx = 1437218630,
        WeldSetUser = 15
    }


    /// <summary>
    /// Gas type bit fields
    /// </summary>
    [Flags]
    public enum GasType : int
    {
        /// <summary>
        /// UserGas bits are numbered in reverse, UserGas1 being the highest of the three at 0x04.
        /// </summary>
        None          = 0x00000000,
        UserGas3      = 0x00000001,
        UserGas2      = 0x00000002,
        UserGas1      = 0x00000004,
        Helium        = 0x00000008,
        Hydrogen      = 0x00000010,
        CarbonDioxide = 0x00000020,
        Oxygen        = 0x00000040,
        Argon         = 0x00000080
    }


    /// <summary>
    /// Weld mode descriptor bit fields
    /// </summary>
    [Flags]
    public enum ModeDescriptor : int
    {
        /// <summary>
        /// Bit positions skip several values, for example 0x10 to 0x40, so only named bits carry a
        /// meaning here.
        /// </summary>
        SynergicWFS        = 0x00000001,
        WireRequired       = 0x00000002,
        GasRequired        = 0x00000004,
        PulseProcedure     = 0x00000008,
        TestFile           = 0x00000080,
        STTSwitchReq       = 0x00000100,
        HighFreqReq        = 0x00000200,
        ACSwitchReq        = 0x00000400,
        NonSynSTT          = 0x00000800,
        VoltageSenseStuds  = 0x00001000,
        ColdFireReq        = 0x00004000,
        UniDirVoltageSense = 0x00008000,
        ArcObjMaster       = 0x00010000,
        ArcObjSlave        = 0x00020000,
        ArcObjACSwitching  = 0x00040000,
        NegSine            = 0x00080000,
        InductanceTest     = 0x00200000,
        SyncPulse          = 0x00400000,
        SyncSource         = 0x00800000,
        ACProcess          = 0x01000000,
        AuxFGen            = 0x02000000
    }


    /// <summary>
    /// Power source architectures
    /// </summary>
    public enum PowerWaveArchitecture : int
    {
        L11088 = 0,
        G4800 = 1
    }


    /// <summary>
    /// Process codes
    /// </summary>
    public enum ProcessCode : int
    {
        SMAW = 0,
        SSFCAW = 1,
        GTAW = 2,
        GMAW = 3,
        Gouge = 4,
        PAW = 5,
        SAW = 6,
        TouchSense = 7
    }


    /// <summary>
    /// Weld Sequencer states
    /// </summary>
    public enum WeldSeqState : int
    {
        /// <summary>
        /// Each state number n has its mask in WeldSeqStateMask equal to 1 shifted left by n, for
        /// example Weld1 6 maps to 0x40; the two enums must be kept in step.
        /// </summary>
        Idle = 0,
        Setup,
        Preflow,
        Strike,
        Start,
        Upslope,
        Weld1,
        Weld2,
        Downslope,
        Crater,
        Burnback,
        Postflow,
        Restrike,
        Faulted,
        Reserved1,
        Reserved2
    }


    /// <summary>
    /// Weld Sequencer state bit masks
    /// </summary>
    [Flags]
    public enum WeldSeqStateMask : int
    {
        /// <summary>
        /// Bit n matches WeldSeqState value n, so a set of states can be tested with one mask, such
        /// as Weld1 OR Weld2 giving 0xC0.
        /// </summary>
        Idle      = 0x00000001,
        Setup     = 0x00000002,
        Preflow   = 0x00000004,
        Strike    = 0x00000008,
        Start     = 0x00000010,
        Upslope   = 0x00000020,
        Weld1     = 0x00000040,
        Weld2     = 0x00000080,
        Downslope = 0x00000100,
        Crater    = 0x00000200,
        Burnback  = 0x00000400,
        Postflow  = 0x00000800,
        Restrike  = 0x00001000,
        Faulted   = 0x00002000,
        Reserved1 = 0x00004000,
        Reserved2 = 0x00008000
    }


    /// <summary>
    /// Wire sizes
    /// </summary>
    public enum WireSize : int
    {
        /// <summary>
        /// Values are implicit from 0 and are not sorted by size; later sizes such as size_p040
        /// were appended at the end, so new sizes must also go at the end.
        /// </summary>
        size_None = 0,
        size_NA,
        size_p025,
        size_p030,
        size_p035,
        size_p045,
        size_3_64,
        size_p052,
        size_1_16,
        size_p068,
        size_p072,
        size_5_64,
        size_3_32,
        size_7_64,
        size_p120,
        size_1_8,
        size_5_32,
        size_3_16,
        size_7_32,
        size_1_4,
        size_5_16,
        size_3_8,
        size_0p8mm,
        size_0p9mm,
        size_1p0mm,
        size_1p2mm,
        size_1p4mm,
        size_1p6mm,
        size_2p0mm,
        size_2p4mm,
        size_2p5mm,
        size_3p2mm,
        size_4p0mm,
        size_5p0mm,
        size_5p6mm,
        size_6p0mm,
        size_6p3mm,
        size_p040,
        size_0p6mm,
        size_1p32mm,
        size_11_64
    }


    /// <summary>
    /// Wire types
    /// </summary>
    public enum WireType : int
    {
        /// <summary>
        /// Implicit numbering from 0; append new wire types only at the end so existing numbers
        /// stay fixed.
        /// </summary>
        None = 0,
        NotApplicable,
        Steel,
        Stainless,
        Aluminum,
        CrNiAlloy,
        NiAlloy,
        NiCrAlloy,
        CopperNi,
        SiBronze,
        AlBronze,
        Stick,
        CoredWire,
        MetalCore,
        SelfShield,
        GasShield,
        CarbonArc,
        L_50_L_56,
        L_50,
        L_54,
        L_56,
        L_60,
        L_70,
        L_50Steel,
        L_54Steel,
        L_56Steel,
        LA_71,
        LA_75,
        LA_81,
        LA_90,
        LA_100,
        ER70S_X,
        ER70S_3,
        ER70S_4,
        ER70S_6,
        SteelSG_1,
        SteelSG_2,
        SteelSG_3,
        Stnles2xx,
        Stnles3xx,
        Stnles4xx,
        SoftAlum,
        HardAlum,
        Al_1100,
        Al_2319,
        Al_4043,
        Al_4047,
        Al_4145,
        Al_5183,
        Al_5356,
        AlMg5,
        AlMg4_5Mn,
        AlMg3,
        AlSi5,
        Al99_5,
        NiMo_1,
        NiMo_2,
        NiMo_3,
        NiMo_7,
        NiCrMo_1,
        NiCrMo_2,
        NiCrMo_3,
        NiCrMo_4,
        NiCrMo_7,
        NiCrMo_8,
        NiCrMo_9,
        C_276,
        Copper,
        CuSi,
        CuSn,
        CuNi,
        CuAl,
        NR_5,
        NR_131,
        NR_151,
        NR_152,
        NR_202,
        NR_203M,
        NR_203Ni,
        NR_203NiC,
        NR_204,
        NR_207,
        NR_211MP,
        NR_232,
        NR_305,
        NR_311,
        NR_311Ni,
        NR_314,
        NR_400,
        NS_3M,
        OS_70,
        OSHD_70,
        OS_71,
        OS_71M,
        OS81B2_H,
        OS81K2_H,
        OS81Nil_H,
        OS91K2_H,
        MC_100,
        MC_120_55,
        MC_409,
        MC_702,
        MC_710,
        MC_710_H,
        Other,
        NiFeCI,
        Ni1,
        NiCI,
        MCWEC4XX,
        ER80SNi,
        Al4XXX,
        Al5XXX
    }
}

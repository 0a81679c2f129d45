/*
 * Gives each file kind a fixed numeric code, with the codes grouped in separate bands: 0–22,
 * 100–105, 110–111, 200–201, and 1007 upward.
 */
namespace GARSAREX.FileOps
{
    public enum FileType
    {
        FPGA = 0,
        DSPFinal = 1,
        DSPMain = 2,
        DSPFlashUtil = 3,
        DSPLoader = 4,
        FGen = 5,
        DSPALBoot = 6,
        DSPALMain = 7,
        PSOCMain = 8,
        DSPClBoot = 9,
        BINSections = 10,
        DSPClMain = 11,
        DSPAlTest = 12,
        G6860DspBoot = 13,
        G6860DspMain = 14,
        G6568ArclinkMain = 15,
        G6989DspMain = 16,
        ColdFireMain = 17,
        BootCode = 18,
        Parameters = 19,
        WeldSet = 20,
        DspAlRoboticMain = 21,
        UncompressedWeldMemory = 22,

        /// <summary>
        /// SnapShot starts a new band at 100, so 23–99 are unassigned, and casting an integer from
        /// that gap yields a value with no name.
        /// </summary>
        SnapShot = 100,
        WeldManager = 101,
        ScopeTraceOld = 102,
        ScopeTrace = 103,
        ScopeTraceFloat = 104,
        ScopeTraceWithBookmarks = 105,

        WeldView = 110,
        WeldViewTrainingFile = 111,

        LicenseCollection = 200,
        LicenseFile = 201,

        /// <summary>
        /// The format variants sit far above the base WeldSet (20), and their last digits follow
        /// the number in each name, e.g. WeldSetFormat7 is 1007 and WeldSetFgen11 is 3011.
        /// </summary>
        WeldSetFormat7 = 1007,
        WeldSetFormat8 = 1008,
        WeldSetFormat9 = 1009,
        WeldSetFormat10 = 1010,
        WeldSetFormat11 = 1011,
        WeldSetWDLite1 = 2001,
        WeldSetWDLite2 = 2002,
        WeldSetWDLite4 = 2004,
        WeldSetFgen10 = 3010,
        WeldSetFgen11 = 3011
    }


}

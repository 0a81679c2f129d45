/*
 * Holds fixed numbers for ArcLink code: a packet data limit, three PASSWORD constants, flash
 * region start addresses with matching sizes for two layouts, and two firmware section IDs.
 */
using GARSAREX;


namespace GARSAREX.ArcLink
{
    public static class Constants
    {
        public const int AL_MAX_DATA       = 254; /*!< Largest ArcLink packet data */
        public const uint AL_PASSWORD       = 140989193;
        public const uint FGEN_PASSWORD     = 42342753;
        public const uint DSP_PASSWORD      = 21043603;
    }

    /// <summary>
    /// A region's start plus its Size gives its end, and several regions abut. FatalLogs 0x00020000
    /// + 0x00020000 reaches BootCode at 0x00040000, and the chain continues through FPGACode,
    /// FGenCode, DSPCode and Parameters to MainCode at 0x00180000. Changing one start or size can
    /// therefore make neighbours overlap.
    /// </summary>
    public static class FirmwareAddress
    {
        public const uint Parameters            = 0x00160000;
        public const uint FatalLogs             = 0x00020000;
        public const uint BootCode              = 0x00040000;
        public const uint MainCode              = 0x00180000;
        public const uint WeldSet               = 0x00400000;
        public const uint FPGACode              = 0x000C0000;
        public const uint FGenCode              = 0x000E0000;
        public const uint DSPCode               = 0x00140000;
        public const uint WeldScoreData         = 0x007C0000;
        public const uint EEPROM                = 0x90000000;
        /// <summary>
        /// EEPROM and ModeZero sit far above the other regions, and ModeZero has no Size constant.
        /// </summary>
        public const uint ModeZero              = 0xF0010000;
        /// <summary>
        /// Both FlashAttributes sections share FlashAttributesSize, and 0x00A20000 + 0x00020000 is
        /// where WeldProfileExSection1 begins.
        /// </summary>
        public const uint FlashAttributes1      = 0x00A00000;
        public const uint FlashAttributes2      = 0x00A20000;
        public const uint WeldProfileExSection1 = 0x00A40000;
        public const uint WeldProfileExSection2 = 0x00A60000;

        public const uint ParametersSize        = 0x00020000;
        public const uint FatalLogsSize         = 0x00020000;
        public const uint BootCodeSize          = 0x00080000;
        public const uint MainCodeSize          = 0x00200000;
        public const uint WeldSetSize           = 0x00080000;
        public const uint FPGACodeSize          = 0x00020000;
        public const uint FGenCodeSize          = 0x00060000;
        public const uint DSPCodeSize           = 0x00020000;
        public const uint EEPROMSize            = 0x00010000;
        public const uint WeldScoreDataSize     = 0x00040000;
        public const uint FlashAttributesSize   = 0x00020000;
        public const uint WeldProfileExSize     = 0x00020000;
    }

    /// <summary>
    /// Parameters spans only 0x200 bytes, leaving a gap before FatalLogs at 0x6200, whose 0x1E00
    /// bytes end exactly at BootCode 0x8000.
    /// </summary>
    public static class FirmwareAddressOld
    {
        public const uint Parameters          = 0x00004000;
        public const uint FatalLogs           = 0x00006200;
        public const uint BootCode            = 0x00008000;
        public const uint MainCode            = 0x00020000;
        public const uint SwitchBoardCode     = 0x00070000;
        public const uint WeldSet             = 0x00080000;
        public const uint FPGACode            = 0x000E0000;
        public const uint EEPROM              = 0x00200000;
        public const uint ModeZero            = 0x0013F000;
        public const uint EthernetMainCode    = 0x00030000;
        public const uint EthernetEEPROM      = 0x00600000;

        public const uint ParametersSize      = 0x00000200;
        public const uint FatalLogsSize       = 0x00001E00;
        public const uint BootCodeSize        = 0x00018000;
        public const uint MainCodeSize        = 0x00040000;
        public const uint SwitchBoardCodeSize = 0x00010000;
        public const uint WeldSetSize         = 0x00020000;
        public const uint FPGACodeSize        = 22338;
        public const uint EEPROMSize          = 0x00004000;
    }

    public static class FirmwareSectionCode
    {
        /// <summary>
        /// These values equal FirmwareSectionID.WeldScoreData and
        /// FirmwareSectionID.ProfileLimitsEx, so the two definitions only agree if changed
        /// together.
        /// </summary>
        public const uint WeldScoreDataSecID   = 200;
        public const uint ProfileLimitsExSecID = 1437218630;
    }
}

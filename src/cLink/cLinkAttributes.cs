/*
 * Groups attribute id enumerations by device kind inside a static class, and members after the
 * first in each enum take implicit sequential values.
 */
namespace GARSAREX.cLink
{
    public static class cLinkAttributes
    {
        public enum General
        {
            BoardRevision = 0,
            BootCodeRevision,
            MainCodeRevision,
            BootCodeChecksum,
            MainCodeChecksum,
            Bootstrap,
            WatchdogTime,
            ReadyStatus,
            AlarmStatus,
            FaultStatus,
            DeviceClass,
            ProtocolVersion,
            ObjectIndicator,
        }

        /// <summary>
        /// Switchboard continues where General stops: ObjectIndicator is 12, WeldSetVersion starts
        /// at 13, so SlopeAdjust ends at 31.
        /// </summary>
        public enum Switchboard
        {
            WeldSetVersion = 13,
            WeldSetChecksum,
            MaxAmperage,
            ControlCycleTime,
            WeldMode,
            Workpoint,
            Trigger,
            Amperage,
            Voltage,
            Trim,
            WaveControl1,
            WaveControl2,
            FeedbackPeriod,
            HardwareClosedLoop,
            SoftwareClosedLoop,
            WeldDevVersion,
            VoltageTrimmer,
            AmperageTrimmer,
            SlopeAdjust,

        }

        /// <summary>
        /// Starting at 10, MaxOutput through ModeParam3 span 10–24, so values 10–12 equal General's
        /// DeviceClass, ProtocolVersion and ObjectIndicator, and 13–24 overlap Switchboard.
        /// </summary>
        public enum sbLinkSwitchboard
        {
            MaxOutput = 10,
            MaxParameterRows,
            MaxParameterCols,
            ControlCycleTime,
            MaxAmpsPerCycle,
            CountsPerAmp,
            CountsPerVolt,
            ArcDetectThrA,
            ArcDetectThrV,
            ArcDetectTime,
            ScaleFactor1,
            ScaleFactor2,
            ModeParam1,
            ModeParam2,
            ModeParam3,

        }
    }
}

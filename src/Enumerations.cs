namespace GARSAREX
{
    /// <summary>
    /// Power source features.
    /// </summary>
    public enum PowerWaveFeature : int
    {
        TandemMIG = 0,
        BarcodeScanner = 1,
        STT = 2,
        ModSeriesArc = 3,
        RapidArc = 4,
        PowerMode = 5,
        RobotSupport = 6
    }


    /// <summary>
    /// Weld DAQ channel types.
    /// </summary>
    public enum WeldDaqChannelType : int
    {
        /// <summary>
        /// Values are explicit so the numbers stay fixed if members are added.
        /// </summary>
        OperationalState = 0,
        Feedback = 1,
        Debug = 2,
        Command = 3,
        Verification = 4
    }
}

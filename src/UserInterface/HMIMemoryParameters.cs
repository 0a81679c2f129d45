/*
 * Assigns a fixed integer index to each named parameter. The members are listed in groups rather
 * than numeric order, yet together they use every value from 0 to 84 exactly once.
 */
namespace GARSAREX.UserInterface
{
    /// <summary>
    /// Because the indices are unique and contiguous, any int from 0 to 84 cast to this enum gives
    /// a named member, and 85 or above does not.
    /// </summary>
    public enum HMIMemoryParameters
    {
        WeldModeIndex = 0,
        WaveControlOne = 1,
        WaveControlTwo = 2,
        WaveControlThree = 3,
        WaveControlFour = 4,
        Frequency = 42,
        Balance = 43,
        ArcTwoPhase = 44,
        ArcTwoBalance = 45,
        ArcThreePhase = 46,
        ArcThreeBalance = 47,
        ArcFourPhase = 48,
        ArcFourBalance = 49,
        /// <summary>
        /// ArcFivePhase and ArcFiveBalance take 55 and 56 rather than following 49, since 50–54 are
        /// used by NSSTTTrim, SpotTime, StrikeFaultTime, FluxPreflowTime and TractorTravelSpeed.
        /// </summary>
        ArcFivePhase = 55,
        ArcFiveBalance = 56,
        NSSTTTrim = 50,
        SpotTime = 51,
        FluxPreflowTime = 53,
        TractorTravelSpeed = 54,
        WeldProfile = 57,
        TwoStepFourStep = 58,
        ManualEnabled = 59,
        WeldProcessType = 63,
        WeldCategoryType = 64,
        WeldWireType = 65,
        WeldWireSize = 66,
        WeldGasType = 67,
        ConnectedAccessoryType = 70,

        /// <summary>
        /// The start, weld and crater stages keep their core values in the blocks 7–14, 15–22 and
        /// 23–30, while their ForceWorkpointAmps members (36, 37, 38) and Workpoint members (61,
        /// 60, 62) sit outside those blocks.
        /// </summary>
        PreflowTime = 5,
        RunInWFS = 6,
        StrikeSVolts = 39,
        StrikeTrim = 40,
        StrikeWFS = 41,
        StrikeFaultTime = 52,
        StartTime = 7,
        StartNonSynergicWFS = 8,
        StartWorkpointAmps = 9,
        StartWorkpointWFS = 10,
        StartWorkpointVolts = 11,
        StartWorkpointKW = 12,
        StartTrim = 13,
        StartSVolts = 14,
        StartForceWorkpointAmps = 36,
        StartWorkpoint = 61,
        WeldNonSynergicWFS = 15,
        WeldWorkpointAmps = 16,
        WeldWorkpointMaxAmps = 17,
        WeldWorkpointWFS = 18,
        WeldWorkpointVolts = 19,
        WeldWorkpointKW = 20,
        WeldTrim = 21,
        WeldSVolts = 22,
        WeldForceWorkpointAmps = 37,
        WeldWorkpoint = 60,
        CraterTime = 23,
        CraterNonSynergicWFS = 24,
        CraterWorkpointAmps = 25,
        CraterWorkpointWFS = 26,
        CraterWorkpointVolts = 27,
        CraterWorkpointKW = 28,
        CraterTrim = 29,
        CraterSVolts = 30,
        CraterForceWorkpointAmps = 38,
        CraterWorkpoint = 62,
        BurnbackTime = 31,
        PostflowTime = 32,
        UpSlopeTime = 33,
        DownSlopeTime = 34,
        RestrikeTime = 35,

        /// <summary>
        /// Remote range minimum.
        /// </summary>
        RemoteRangeMinimum = 68,
        /// <summary>
        /// RemoteRangeMaximum pairs with RemoteRangeMinimum at 68, and the block continuing from 71
        /// runs to ExternalTrimHighAdjust at 84, the highest value.
        /// </summary>
        RemoteRangeMaximum = 69,
        ReadySetWeldGas = 71,
        ReadySetWeldDiameter = 72,
        ReadySetWeldThickness = 73,
        RswRecommendedWorkpointLow = 74,
        RswRecommendedWorkpointHigh = 75,
        RswRecommendedTrimLow = 76,
        RswRecommendedTrimHigh = 77,
        ReadySetWeldMaterial = 78,
        RswRecommendedWfsLow = 79,
        RswRecommendedWfsHigh = 80,
        ExternalWorkpointLowAdjust = 81,
        ExternalWorkpointHighAdjust = 82,
        ExternalTrimLowAdjust = 83,
        ExternalTrimHighAdjust = 84
    }
}

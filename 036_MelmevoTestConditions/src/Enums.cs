/*
 * Declares the enums used by test conditions and results. The three [Flags] enums are bit sets,
 * meant to be combined with bitwise OR and tested one bit at a time.
 */
using Melmevo.Core;
using System;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Each member maps through its description attribute to a resource key for its display text.
    /// </summary>
    public enum AccelerationType
    {
        [LocalizableDescriptionAttribute("AccelerationType_None", typeof(Resources))]
        None,
        [LocalizableDescriptionAttribute("AccelerationType_Accelerating", typeof(Resources))]
        Accelerating,
        [LocalizableDescriptionAttribute("AccelerationType_Decelerating", typeof(Resources))]
        Decelerating,
        [LocalizableDescriptionAttribute("AccelerationType_Any", typeof(Resources))]
        Any,
    }

    public enum BrakeTriggerEventType
    {
        None,
        TriggerEventTime,
        BrakeTriggerFlag,
    }

    /// <summary>
    /// Temperature | Mass gives 5, and None (0) means no correction.
    /// </summary>
    [Flags]
    public enum CorrectToStandard
    {
        None = 0,
        Temperature = 1 << 0,
        Pressure = 1 << 1,
        Mass = 1 << 2,
    }

    public enum CorrectedDistanceType
    {
        NearestTenUserUnits,
        UserCorrectedStartSpeedUserUnits,
    }

    public enum CoastdownSolverType
    {
        Standard,
        Constrained,
    }

    /// <summary>
    /// Unlike the other flag enums, None is bit 1 rather than zero, so it is a settable bit and a
    /// value of 0 matches no member.
    /// </summary>
    [Flags]
    public enum MfddStatus
    {
        None = 1,
        TestStarted = 1 << 1,
        StartSpeedNotMet = 1 << 2,
        EndSpeedNotMet = 1 << 3,
        Calculated = 1 << 4,
    }

    public enum MfddStartEndType
    {
        [LocalizableDescriptionAttribute("MfddStartEndType_Percent", typeof(Resources))]
        Percent,
        [LocalizableDescriptionAttribute("MfddStartEndType_SpeedKmh", typeof(Resources))]
        SpeedKmh,
    }

    /// <summary>
    /// Each member holds its own bit, so one status can report several stages at once; for example,
    /// StartConditionMet | Calibrated is 66. Only the centreline deviation members carry
    /// description attributes.
    /// </summary>
    [Flags]
    public enum TestStatus
    {
        None = 0,
        PreStartConditionMet = 1 << 0,
        StartConditionMet = 1 << 1,
        PreEndConditionMet = 1 << 2,
        Reset = 1 << 3,
        ValidationFailed = 1 << 4,
        NotCalibrated = 1 << 5,
        Calibrated = 1 << 6,
        EndConditionDelayRunning = 1 << 7,
        PerformingCalibration = 1 << 8,
        MultiPartPaused = 1 << 9,
        CalibrationStarted = 1 << 10,  //A calibration region possibly not complete
        [LocalizableDescriptionAttribute("CentrelineDeviationNotEnoughData", typeof(Resources))]
        CentrelineDeviationNotEnoughData = 1 << 11,
        [LocalizableDescriptionAttribute("CentrelineDeviationThresholdExceeded", typeof(Resources))]
        CentrelineDeviationThresholdExceeded = 1 << 12,
        [LocalizableDescriptionAttribute("CentrelineDeviationOutsideTolerance", typeof(Resources))]
        CentrelineDeviationOutsideTolerance = 1 << 13,
        SoftReset = 1 << 14,
        [LocalizableDescriptionAttribute("CentrelineDeviationWaitingForValidationData", typeof(Resources))]
        CentrelineDeviationWaitingForValidationData = 1 << 15,
    }
}

/*
 * Groups GPS configuration values into immutable structs, and the top-level constructor rebuilds
 * each nested setting from its fields. The lever-arm values appear twice: directly as ImuLeverArm
 * and inside RoofMount as LeverArmOffsets, each rebuilt through the same four-field constructor.
 * All nested fields are value types, so the rebuilt copies share nothing with the arguments.
 */
namespace Melmevo.FileRoutines;
public partial struct RcfGpsSettings
{
    public readonly int BaudRate;
    public readonly byte DgpsMode;
    public readonly ushort ElevationMask;
    public readonly RcfImuLeverArmSettings ImuLeverArm;
    public readonly RcfKalmanFilterSettings KalmanFilter;
    public readonly RcfRoofMountSettings RoofMount;
    public readonly byte Optimisation;
    public readonly sbyte TimeOffset;
    public readonly bool RobotBlendEnabled;

    /// <summary>
    /// The parameters come in a different order from the fields, so callers must pass dgpsMode,
    /// optimisation and baudRate first. The roofMountImu argument becomes RoofMount.
    /// </summary>
    internal RcfGpsSettings(byte dgpsMode, byte optimisation, int baudRate, ushort elevationMask, sbyte timeOffset, bool robotBlend, RcfImuLeverArmSettings imuLeverArm, RcfRoofMountSettings roofMountImu, RcfKalmanFilterSettings kalmanFilter)
    {
        DgpsMode = dgpsMode;
        BaudRate = baudRate;
        Optimisation = optimisation;
        ElevationMask = elevationMask;
        TimeOffset = timeOffset;
        RobotBlendEnabled = robotBlend;
        ImuLeverArm = new RcfImuLeverArmSettings(imuLeverArm.IsEnabled, imuLeverArm.AboveBelow, imuLeverArm.AheadBehind, imuLeverArm.LeftRight);
        // RcfRoofMountSettings takes the lever-arm offsets first and the low-dynamics flag second.
        RoofMount = new RcfRoofMountSettings(roofMountImu.LeverArmOffsets, roofMountImu.IsAdasLowDynamicsMode);
        KalmanFilter = new RcfKalmanFilterSettings(kalmanFilter.PositionLevel, kalmanFilter.VelocityLevel);
    }
}

public struct RcfImuLeverArmSettings
{
    public readonly bool IsEnabled;
    public readonly float AboveBelow;
    public readonly float AheadBehind;
    public readonly float LeftRight;

    /// <summary>
    /// The arguments run above/below, ahead/behind, then left/right, matching the field order.
    /// </summary>
    internal RcfImuLeverArmSettings(bool isEnabled, float aboveBelow, float aheadBehind, float leftRight)
    {
        IsEnabled = isEnabled;
        AboveBelow = aboveBelow;
        AheadBehind = aheadBehind;
        LeftRight = leftRight;
    }
}

public struct RcfKalmanFilterSettings
{
    public readonly byte PositionLevel;
    public readonly byte VelocityLevel;

    internal RcfKalmanFilterSettings(byte positionLevel, byte velocityLevel)
    {
        PositionLevel = positionLevel;
        VelocityLevel = velocityLevel;
    }
}

public struct RcfRoofMountSettings
{
    public readonly bool IsAdasLowDynamicsMode;
    public readonly RcfImuLeverArmSettings LeverArmOffsets;

    /// <summary>
    /// Unlike the other constructors in this file, this one is public, so code outside the assembly
    /// can build roof-mount settings.
    /// </summary>
    public RcfRoofMountSettings(RcfImuLeverArmSettings leverArmOffsets, bool isAdasLowDynamicsMode)
    {
        IsAdasLowDynamicsMode = isAdasLowDynamicsMode;
        LeverArmOffsets = new RcfImuLeverArmSettings(leverArmOffsets.IsEnabled, leverArmOffsets.AboveBelow, leverArmOffsets.AheadBehind, leverArmOffsets.LeftRight);
    }
}

/*
 * Holds slip-angle settings: an enable flag, the module that supplies the data, and the wheel and
 * centre-of-gravity offsets. The constructor keeps the module only if it reports channels, and it
 * marks the settings OkToUse; RcfSlipOffsets likewise marks itself IsConfigured. Default instances
 * of both read false for those flags.
 */
namespace Melmevo.FileRoutines;
public struct RcfSlipAngleSettings
{
    public readonly bool IsEnabled;
    public readonly RcfModule SlipModule;
    public readonly RcfSlipOffsets SlipOffsets;
    public readonly bool OkToUse;

    internal RcfSlipAngleSettings(bool isEnabled, RcfModule slipModule, RcfSlipOffsets slipOffsets)
    {
        IsEnabled = isEnabled;
        // A module with ChannelCount 0 is replaced by default(RcfModule), which drops its other
        // fields. For example, serial number 5 with 0 channels is stored with serial number 0. Any
        // nonzero count, negatives included, keeps the module field for field.
        SlipModule = slipModule.ChannelCount != 0
            ? new RcfModule(slipModule.SerialNumber, slipModule.ChannelCount, slipModule.LogStatus, slipModule.SerialStatus, slipModule.SendOverCanStatus)
            : default(RcfModule);
        SlipOffsets = slipOffsets;
        OkToUse = true;
    }
}

public struct RcfModule
{
    public readonly int SerialNumber;
    public readonly int ChannelCount;
    public readonly int LogStatus;
    public readonly int SerialStatus;
    public readonly int SendOverCanStatus;
    internal RcfModule(int serialNumber, int channelCount, int logStatus, int serialStatus, int sendOverCanStatus)
    {
        SerialNumber = serialNumber;
        ChannelCount = channelCount;
        LogStatus = logStatus;
        SerialStatus = serialStatus;
        SendOverCanStatus = sendOverCanStatus;
    }
}

public struct RcfSlipOffsets
{
    public readonly float Separation;
    public readonly int Orientation;
    public readonly RcfOffset FrontLeft;
    public readonly RcfOffset FrontRight;
    public readonly RcfOffset RearLeft;
    public readonly RcfOffset RearRight;
    public readonly RcfOffset CentreOfGravity;
    public readonly bool IsConfigured;

    /// <summary>
    /// The offsets are taken in front-left, front-right, rear-left, rear-right, then
    /// centre-of-gravity order.
    /// </summary>
    internal RcfSlipOffsets(float separation, int orientation, RcfOffset frontLeft, RcfOffset frontRight, RcfOffset rearLeft, RcfOffset rearRight, RcfOffset centreOfGravity)
    {
        Separation = separation;
        Orientation = orientation;
        FrontLeft = frontLeft;
        FrontRight = frontRight;
        RearLeft = rearLeft;
        RearRight = rearRight;
        CentreOfGravity = centreOfGravity;
        IsConfigured = true;
    }
}

public struct RcfOffset
{
    public readonly float AheadBehind;
    public readonly float RightLeft;

    /// <summary>
    /// The arguments run right/left then ahead/behind, opposite to the field order: new
    /// RcfOffset(1.5f, 2f) stores RightLeft 1.5 and AheadBehind 2.
    /// </summary>
    internal RcfOffset(float rightLeft, float aheadBehind)
    {
        AheadBehind = aheadBehind;
        RightLeft = rightLeft;
    }
    internal RcfOffset(RcfOffset offset)
    {
        AheadBehind = offset.AheadBehind;
        RightLeft = offset.RightLeft;
    }
}

namespace Melmevo.SetupUI.VBOX4;

/// <summary>
/// Values equal the number of A2D calibration channels a unit offers, so a count can be cast
/// directly.
/// </summary>
public enum A2dCalibrationChannelsCount 
{
    /// <summary>
    /// Zero marks a count not yet known.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// One A2D calibration channel available
    /// </summary>
    One = 1,
    /// <summary>
    /// Two A2D calibration channels available
    /// </summary>
    Two = 2,
    /// <summary>
    /// Three A2D calibration channels available
    /// (Not used on VB4)
    /// </summary>
    Three = 3,
    /// <summary>
    /// Four A2D calibration channels available
    /// (Not used on VB4)
    /// </summary>
    Four = 4,
}

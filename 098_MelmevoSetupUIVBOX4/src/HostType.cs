namespace Melmevo.SetupUI.VBOX4;

/// <summary>
/// Methods to obtain live channel data from VBox
/// </summary>
public enum HostType
{
    /// <summary>
    /// Use legacy channel setup
    /// </summary>
    ChannelSetup = 0,
    /// <summary>
    /// Use MFD display
    /// </summary>
    Mfd = 1,
    /// <summary>
    /// Use legacy serial pipe
    /// </summary>
    SendOverSerial = 2,
    /// <summary>
    /// Used to generate summary file during a log file being downloaded
    /// </summary>
    LogSummary = 3,
    /// <summary>
    /// Used for the auto IMU orientation process
    /// </summary>
    Imu = 4,
    /// <summary>
    /// Not Applicable
    /// </summary>
    NA = 5,   
}

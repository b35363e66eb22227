namespace Melmevo.SetupUI.VBOX4;

/// <summary>
/// Enum defining which type of ModuleGroupConvert to use
/// </summary>
public enum ModuleGroupsConverterType
{
    /// <summary>
    /// Most modules are always logged.
    /// e.g. GPS/GLO/IMU/Pulse/A2D
    /// </summary>
    AlwaysLogged = 0,
    /// <summary>
    /// Some modules do not log until they are enabled.
    /// e.g. Digital IO, Sonic Module, RemoteLap Pro/VBox Nav
    /// </summary>
    RequiresEnabling = 1,
    /// <summary>
    /// Used by the log summary.
    /// e.g. to prevent output of unwanted modules into the summary file.
    /// </summary>
    LogSummary = 2,
}

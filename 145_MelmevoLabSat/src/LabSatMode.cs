using System.ComponentModel;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Represents the operational mode that the device is set to - either watching for recording
    /// signal on its antenna, or replaying a scenario.
    /// </summary>
    public enum LabSatMode
    {
        /// <summary>
        /// Record mode.
        /// </summary>
        [Description("Record")]
        Record = 1,

        /// <summary>
        /// Replay mode.
        /// </summary>
        [Description("Replay")]
        Replay = 2
    }
}

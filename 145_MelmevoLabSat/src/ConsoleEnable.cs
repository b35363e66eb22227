using System.ComponentModel;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Constants which indicate the connection status of hardware devices.
    /// </summary>
    internal enum ConsoleEnable
    {
        /// <summary>
        /// Device is connected in an active state.
        /// </summary>
        Enabled,

        /// <summary>
        /// Device is disconnected or connected in an inactive state.
        /// </summary>
        Disabled,

        /// <summary>
        /// Unset is 255, while Enabled is 0 and Disabled is 1.
        /// </summary>
        [Description("Not set")]
        Unset = 255
    }
}

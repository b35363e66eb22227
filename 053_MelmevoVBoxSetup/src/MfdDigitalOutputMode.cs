using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Mfd Digital Output Modes.
    /// </summary>
    public enum MfdDigitalOutputMode
    {
        /// <summary>
        /// Toggle
        /// </summary>
        [LocalizableDescription("Toggle", typeof(BaseModulesResources))]
        Toggle = 0,

        /// <summary>
        /// Pulse
        /// </summary>
        [LocalizableDescription("Pulse", typeof(BaseModulesResources))]
        Pulse = 0xFF
    }
}

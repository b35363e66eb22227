namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// This enumerator determines the output mode.
    /// </summary>
    public enum DacChannelOutputMode : int
    {
        /// <summary>
        /// Frequency output.
        /// </summary>
        [LocalizableDescription("Frequency", typeof(Properties.BaseModulesResources))]
        Frequency = 0,

        /// <summary>
        /// Level output.
        /// </summary>
        [LocalizableDescription("Level", typeof(Properties.BaseModulesResources))]
        Level = 1,

        /// <summary>
        /// Analogue output.
        /// </summary>
        [LocalizableDescription("Analogue", typeof(Properties.BaseModulesResources))]
        Analogue = 2,

        // The DAC01/DAC02 module's names: a voltage output (on the channels that have no other,
        // and on those that may also follow CAN), and the on/off output that follows a CAN signal
        // through its lower, middle and upper states.
        Analog = Analogue,
        AnalogOnly = Analogue,
        CAN = Level
    }
}

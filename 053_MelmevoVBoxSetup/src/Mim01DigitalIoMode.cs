using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of the Mim020 Digital Io modes
    /// </summary>
    public enum Mim01DigitalIoMode
    {
        /// <summary>
        /// Frequency
        /// </summary>
        [LocalizableDescription("Frequency", typeof(BaseModulesResources))]
        Frequency = 1,

        /// <summary>
        /// Pulse counter
        /// </summary>
        [LocalizableDescription("PulseCounter", typeof(BaseModulesResources))]
        PulseCounter = 2,

        /// <summary>
        /// State
        /// </summary>
        [LocalizableDescription("State", typeof(BaseModulesResources))]
        State = 3,

        // the MIM01 module's names: speed from the counted pulses, the input's level
        VehicleSpeed = PulseCounter,
        DigitalLevel = State,
    }
}

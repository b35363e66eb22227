using System;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Flag Enum to stipulate the outputs in use
    /// </summary>
    [Flags]
    public enum OutputConfigureUsage
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Digital
        /// </summary>
        Digital1 = 1 << 0,
        /// <summary>
        /// Analog 1
        /// </summary>
        Analog1 = 1 << 1,
        /// <summary>
        /// Analog 2
        /// </summary>
        Analog2 = 1 << 2,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        AnalogueChannel1 = Analog1,
        AnalogueChannel2 = Analog2,
        DigitalTrigger = Digital1,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        SolidStateRelay = 1 << 3,
        WheelSpeedAnalogOutput = 1 << 4,
        WheelSpeedAltSignAnalogOutput = 1 << 5,
    }
}

using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The Serial Mode 
    /// </summary>
    public enum SerialMode
    {
        /// <summary>
        /// Melmevo serial Protocol
        /// </summary>
        [LocalizableDescription("Melmevo", typeof(BaseModulesResources))]
        Melmevo = 0,

        /// <summary>
        /// Nmea serial Protocol
        /// </summary>
        [LocalizableDescription("Nmea", typeof(BaseModulesResources))]
        Nmea = 1,

        /// <summary>
        /// Adas remote unit serial Protocol
        /// </summary>
        [LocalizableDescription("SerialMode_AdasRemote", typeof(BaseModulesResources))]
        AdasRemote = 2,

        /// <summary>
        /// Brake Test serial Protocol
        /// </summary>
        [LocalizableDescription("SerialMode_BrakeTest", typeof(BaseModulesResources))]
        BrakeTest = 4,

        /// <summary>
        /// VB3is serial Protocol
        /// </summary>
        [LocalizableDescription("SerialMode_Vb3is", typeof(BaseModulesResources))]
        Vb3is = 8,

        /// <summary>
        /// None
        /// </summary>
        [LocalizableDescription("SerialMode_None", typeof(BaseModulesResources))]
        None = 255,

        // The 5-100 Hz speed sensor's serial modes, held in the low three bits of its options:
        // its own serial data (for logging), NMEA, and off (chosen: the free value 3).
        Log = Melmevo,
        NMEA = Nmea,
        Off = 3,

        // the VB3i speed sensor module's serial modes (105); it stores its own numbers for the unit
        LegacyPassThrough = 16,
        Basic = 32,
        Jbus = 64,
        RTK = 128,
        RaceCoach = 256,
    }
}

using Melmevo.VBox.Setup.Properties;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Values follow declaration order from 0, so reordering the members changes the stored
    /// numbers.
    /// </summary>
    public enum LogCondition
    {
        /// <summary>
        /// Start logging to the VBox internal memory only when the vehicle is moving. 
        /// </summary>
        [LocalizableDescription("LogCondition_OnlyWhenMoving", typeof(BaseModulesResources))]
        OnlyWhenMoving,

        /// <summary>
        /// Start logging to the VBox internal memory immediately after power up. 
        /// </summary>
        [LocalizableDescription("LogCondition_Continuously", typeof(BaseModulesResources))]
        Continuously,

        /// <summary>
        /// Start logging to the VBox internal memory depending on set criteria. 
        /// </summary>
        [LocalizableDescription("LogCondition_Advanced", typeof(BaseModulesResources))]
        Advanced,

        // the VBOX Micro module's name: logging also while stationary
        Stationary = Continuously,

        // the VBOX II SX / SL module's logging under the Kalman filter (079)
        Kalman = 3,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Always = Continuously,
        MinSpeed = OnlyWhenMoving,
        MaxSpeed = 4,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        None = 5,
        GpsRange = 6,
        NoDataMatrix = 7,
    }
}

using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Mfd Distance Units.
    /// </summary>
    public enum MfdDistanceUnits
    {
        /// <summary>
        /// Feet
        /// </summary>
        [LocalizableDescription("Feet", typeof(BaseModulesResources))]
        Feet = 0,

        /// <summary>
        /// Metres
        /// </summary>
        [LocalizableDescription("Metres", typeof(BaseModulesResources))]
        Metres = 0xFF
    }
}

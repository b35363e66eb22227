using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Mfd Speed Units.
    /// </summary>
    public enum MfdSpeedUnits
    {
        /// <summary>
        /// Kilometres per hour
        /// </summary>
        [LocalizableDescription("KilometresPerHour", typeof(BaseModulesResources))]
        KilometresPerHour = 0,

        /// <summary>
        /// Miles per hour
        /// </summary>
        [LocalizableDescription("MilesPerHour", typeof(BaseModulesResources))]
        MilesPerHour = 0xFF
    }
}

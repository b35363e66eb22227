namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the GPS optimisation.
    /// </summary>
    public enum GpsOptimisation
    {
        /// <summary>
        /// Low setting. No longer available but will be read from EEPROM as a legacy test system. Equivalent to High.
        /// </summary>
        [LocalizableDescription("GpsOptimisation_Low", typeof(Properties.BaseModulesResources))]
        Low = 0,

        /// <summary>
        /// Medium setting. No longer available but will be read from EEPROM as a legacy test system. Equivalent to High.
        /// </summary>
        [LocalizableDescription("GpsOptimisation_Medium", typeof(Properties.BaseModulesResources))]
        Medium = 1,

        /// <summary>
        /// High setting.
        /// </summary>
        [LocalizableDescription("GpsOptimisation_High", typeof(Properties.BaseModulesResources))]
        High = 2
    }
}

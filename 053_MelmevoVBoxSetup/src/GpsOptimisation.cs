namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the GPS optimisation.
    /// </summary>
    public enum GpsOptimisation
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Normal = Medium,
        ADAS = 10,
        Aerospace = 11,
        ImuDynamic = 12,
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
        High = 2,

        // The VBOX II module's fastest setting (its receiver's 0.3 fix); the engine's reply maps
        // 0.3 to High in this generation, so nothing reads it back as this.
        Fast = 3,

        // the 5-100 Hz speed sensor module's name for the middle setting
        Standard = Medium,

        // the VBOX 3i robot module's name for no optimisation
        Disabled = Low,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        HighDynamics = High,
        VeryLowDynamics = 4,
        ReacquisitionWithPositionHold = 5,
        Robot = 6,
        Solution2 = 7,
        StationaryCosite = 8,
        UsingRabbit = 9,

    }
}

namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the fuel speed source.
    /// </summary>
    public enum FimFuelSpeedSource : int
    {
        /// <summary>
        /// Disables the fuel speed source.
        /// </summary>
        [LocalizableDescription("FuelSpeedSourceDisabled", typeof(Properties.BaseModulesResources))]
        Disabled = 0,

        /// <summary>
        /// Use CAN Id 302 CAN Identifier to get the speed from the CAN bus.
        /// </summary>
        [LocalizableDescription("FuelSpeedSourceUseCanId302", typeof(Properties.BaseModulesResources))]
        CanId302 = 1,

        /// <summary>
        /// Uses the ACC input to calculate the speed.
        /// The settings below only apply when this scale is being used.
        /// </summary>
        [LocalizableDescription("FuelSpeedSourceUseChannel4", typeof(Properties.BaseModulesResources))]
        UseChannel4 = 2,
    }
}

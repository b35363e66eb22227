namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the Fuel unit.
    /// </summary>
    public enum FuelUnits : int
    {
        /// <summary>
        /// Litres units.
        /// </summary>
        [LocalizableDescription("FuelUnitsLitres", typeof(Properties.BaseModulesResources))]
        Litres = 0,

        /// <summary>
        /// Gallon UK units.
        /// </summary>
        [LocalizableDescription("FuelUnitsGallonUK", typeof(Properties.BaseModulesResources))]
        GallonUK = 1,

        /// <summary>
        /// Gallon US units.
        /// </summary>
        [LocalizableDescription("FuelUnitsGallonUS", typeof(Properties.BaseModulesResources))]
        GallonUS = 2,
    }
}

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is the interface which all CanHub V2's are required to implement, They are only required to expose these two methods/properties.
    /// Everything else is handled within the VBox class and Updated each time SaveSettings is called.
    /// </summary>
    public interface ICanHubV2 : ICanHub, IVBoxApi
    {
        /// <summary>
        /// Gets a value indicating whether does the Vbox need to update the CanHub Settings.
        /// </summary>
        bool IsWriteCanHubSettingsToVboxRequired { get; }

        /// <summary>
        /// Write the settings to the unit.
        /// </summary>
        /// <returns>Were we successful.</returns>
        bool WriteSettingsToUnit();
    }
}

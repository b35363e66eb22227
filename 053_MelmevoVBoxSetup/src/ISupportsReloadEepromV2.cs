namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// If this interface exists then the unit at hand will have a 'reloadEeprom' command used once the setup has been saved to eeprom.
    /// Applicable to standard USB VBoxes
    /// </summary>
    public interface ISupportsReloadEepromV2
    {

        /// <summary>
        /// Tells whether this unit supports the V2 reload eeprom command.
        /// </summary>
        bool IsReloadEepromV2Supported { get; }

        /// <summary>
        /// Indicates to the GUI whether the reload Eeprom command is required to be called.
        /// </summary>
        void SetReloadEepromRequired();
    }
}

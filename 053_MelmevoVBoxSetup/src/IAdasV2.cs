namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;

    /// <summary>
    /// Determines the behaviours for an ADAS V2 module.
    /// </summary>
    public interface IAdasV2 : IAdas
    {
        /// <summary>
        /// Gets the number of channels to send to the vbox over serial.
        /// </summary>
        int ChannelsBeingSentOverSerialCount { get; }

        /// <summary>
        /// Gets or sets the value to set for physical offset.
        /// </summary>
        GEODETICpoint_t Reference { get; set; }

        /// <summary>
        /// Gets the current ADAS v2 Mode.
        /// </summary>
        AdasMode_t.Modes AdasV2Mode { get; }

        /// <summary>
        /// This reads back the old ADAS style file.
        /// </summary>
        /// <param name="unlock">Should the writing unlock system be used?</param>
        void UpdateEeprom(bool unlock = true);

        /// <summary>
        /// Update the eeprom from any changes made in the previous (old style) adas properties.
        /// </summary>
        void UpdateOldSettings();

        /// <summary>
        /// Write the calculated settings to the unit.
        /// </summary>
        /// <param name="unlock">Unlock the eeprom when writing it and reset to lock it after.</param>
        /// <param name="originalEEPROM">It's possible it failed because one or more of the modules wasn't in the correct mode, so restore the original values first (connect causes this).</param>
        /// <returns>Was it succesful?.</returns>
        bool WriteSettingsToUnit(bool unlock, List<byte> originalEEPROM = null);

        /// <summary>
        /// Gets the ADAS Eeprom byte array.
        /// </summary>
        /// <returns>Eeprom byte array for the ADAS Eeprom.</returns>
        byte[] GetAdasEeprom();

        /// <summary>
        /// Updates the ADAS model from an eeprom object (e.g. when loading whereby SMA filters need changing).
        /// </summary>
        /// <param name="newData">Eeprom object to convert into base ADAS model.</param>
        void UpdateAdasModel(ADAS_EEprom_t newData);
    }
}

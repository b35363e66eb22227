namespace Melmevo.LabSat
{
    /// <summary>
    /// Interface for a LabSat type.
    /// </summary>
    internal interface ILabSatType
    {
        /// <summary>
        /// Determines if the EEPROM can be parsed by this type.
        /// </summary>
        /// <param name="eeprom">The EEPROM.</param>
        /// <returns>If the EEPROM compatible.</returns>
        bool DoesHandleCustomEeprom(byte[] eeprom);

        /// <summary>Creates the corresponding LabSat of this type.</summary>
        /// <param name="index">The index of the device.</param>
        /// <returns>A new <see cref="ILabSat"/>.</returns>
        ILabSat Create(uint index);

        /// <summary>
        /// Gets the key.
        /// </summary>
        string Key { get; }

        /// <summary>Gets the EEPROM signature.</summary>
        string EepromSignature { get; }
    }
}

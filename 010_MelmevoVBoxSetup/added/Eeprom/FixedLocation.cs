namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// Bytes of the EEPROM that belong to the unit (version text, special codes, serial number,
    /// checksums): settings written to the unit leave them as they are.
    /// </summary>
    public class FixedLocation
    {
        public FixedLocation(int address, int size)
        {
            Address = address;
            Size = size;
        }

        public int Address { get; }

        public int Size { get; }

        /// <summary>The location's size in bytes, as the VBOX 4 module (091) names it.</summary>
        public int Length => Size;
    }
}

namespace Melmevo.DataSource
{
    /// <summary>
    /// Order of the bytes of a CAN signal in its frame.
    /// </summary>
    public enum ByteOrder
    {
        /// <summary>Least significant byte first (little endian).</summary>
        Intel,

        /// <summary>Most significant byte first (big endian).</summary>
        Motorola,

        IntelMotorola = Intel,
        MotorolaIntel = Motorola,
        LittleEndian = Intel,
        BigEndian = Motorola,

        // Names the set-up program's CAN outputs use: Motorola order, most significant byte first.
        MotorolaMsb = Motorola,
        MotorolaLsb = Motorola,
        MostSignificant = Motorola,
        MSB = Motorola,
        // and Intel order, least significant byte first
        LSB = Intel,

        // the VB3i speed sensor module's name (105)
        MSB_First = Motorola,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        MsbFirst = Motorola,
        UsesWindowsNaturalByteOrder = Intel,
    }
}

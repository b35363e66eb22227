namespace Melmevo.DataSource
{
    /// <summary>
    /// How the raw bits of a CAN signal are read as a number.
    /// </summary>
    public enum DataFormat
    {
        Unsigned,

        /// <summary>Two's complement signed integer.</summary>
        Signed,

        /// <summary>The whole loaded 32-bit word, read without shift or mask.</summary>
        Unsigned2sComp,

        /// <summary>IEEE 754 single precision.</summary>
        IEEE_Float,

        /// <summary>IEEE 754 double precision.</summary>
        IEEE_Double,

        /// <summary>IEEE 754 single precision with the byte order swapped.</summary>
        FloatSwap,

        BigEndian,

        /// <summary>Unsigned 64-bit integer, the whole of an 8 byte field.</summary>
        UInt64,

        /// <summary>Signed 64-bit integer (fixed length of 64 bits).</summary>
        LongLong,

        /// <summary>Signed 32-bit integer (fixed length of 32 bits).</summary>
        Long,

        UnsignedInteger = Unsigned,
        SignedInteger = Signed,
        Signed2sComp = Signed,
        Float = IEEE_Float,
        IEEEFloat = IEEE_Float,
        FloatingLittleEndian = IEEE_Float,
        Double = IEEE_Double,
        IEEEDouble = IEEE_Double,
        DoubleLittleEndian = IEEE_Double,
        Single = IEEE_Float,
        IEEE754_Float32 = IEEE_Float,
        IEEE754_Float64 = IEEE_Double,

        // Names the set-up program's CAN outputs and module channels use for the same formats.
        UnsignedBinary = Unsigned,
        SignedBinary = Signed,
        Short = Signed,
        Int = Signed,
        Int16 = Signed,
        Byte = Unsigned,
        DoubleWord = Unsigned,
        ScaledUns16 = Unsigned,
        Float32 = IEEE_Float,
        Unsigned32bitFloat = IEEE_Float,
        SinglePrecisionFloatingPoint = IEEE_Float,
        IEEE_float = IEEE_Float,
        FloatingPoint = IEEE_Float,

        /// <summary>Binary coded decimal digits.</summary>
        BinaryCodedDecimal = Long + 1,

        /// <summary>No format (a signal that carries no value).</summary>
        None,

        /// <summary>A VCI channel's 32-bit integer value (its own format bit, apart from signed).</summary>
        Integer,

        /// <summary>Text characters (the DAC module's ASCII format bit).</summary>
        ASCII,

        /// <summary>A coded value (the CAN02 module's coded format bit).</summary>
        Coded,

        /// <summary>A VCI channel's unsigned value (its own format bit, apart from unsigned).</summary>
        UnsignedValue,

        /// <summary>A VCI channel that is on or off (no format bit set).</summary>
        Boolean,

        /// <summary>The VBOX Micro VCI's two's complement format bit (0x10), apart from its integer bit (0x20).</summary>
        Signed2sComplement,

        // the DAC module's names
        SignMagnitude = Signed,
        IEEESingle = IEEE_Float,

        // the CAN02 module's name
        SignedBit = Signed,

        // the VBOX Micro module's name
        UInt = Unsigned,

        // the VBOX 3i robot module's names, and its wheel speed input's raw hexadecimal format
        // (a format bit of its own, apart from signed and unsigned)
        Float_IEEE_Encoded = IEEE_Float,
        Motorola = BigEndian,
        RawHex = Signed2sComplement + 1,

        // the VB3i speed sensor module's names (105): its CAN outputs' formats and its wheel speed inputs' formats
        Intel32BitSigned = Signed,
        Unsigned32Bit = Unsigned,
        Integer16Bit = Signed,
        IEEE754Float = IEEE_Float,
        Text = ASCII,
        Binary = Unsigned,
        Binary2sComp = Signed,
        Hexadecimal = RawHex,
        Hex = RawHex,
        InverseBinary = Signed2sComplement + 2,
        SpecialVbox = Signed2sComplement + 3,

        // the VBOX 3i v3 module's (050) names: the same formats as above (README)
        SinglePrecision = IEEE_Float,
        ULong = Unsigned,
        ShortInt = Signed,
    }
}

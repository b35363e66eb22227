namespace Melmevo.WPF.Controls
{
    using System;

    /// <summary>
    /// Specifies when to add arrowheads to a path.
    /// </summary>
    [Flags]
    public enum ArrowEnds
    {
        /// <summary>
        /// Do not add automatic arrowheads.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Add arrowhead at the start of the path.
        /// </summary>
        Start = 0x1,

        /// <summary>
        /// Add arrowhead at the end of the path.
        /// </summary>
        End = 0x2,

        /// <summary>
        /// Add arrowheads at both the start and end of the path.
        /// </summary>
        Both = 0x3
    }

    /// <summary>
    /// Specifies the numeral system to use when converting a decimal to a string.
    /// </summary>
    public enum NumeralSystem
    {
        /// <summary>
        /// Decimal is a numerical value on a scale of 0 to 9 in a denary or scale-of-ten form.
        /// </summary>
        Decimal,

        /// <summary>
        /// Hexadecimal is a numeral system with a radix, or base, of 16.
        /// </summary>
        Hexadecimal
    }

    /// <summary>
    /// Specifies the data format of the binary value.
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Number will be treated as unsigned numerical data.
        /// </summary>
        Unsigned = 0x01,

        /// <summary>
        /// Number will be treated as a signed numerical data.
        /// </summary>
        Signed = 0x02,

        /// <summary>
        /// The same as an unsigned number, except the minimum value is limited to zero and
        /// the maximum value is + value / 2.
        /// </summary>
        PseudoSigned = 0x04,

        /// <summary>
        /// A number that conforms to IEEE 754 model with 32 bits: Sign 1 bit, Exponent
        /// 8 bits and Coefficient 23 bits.
        /// </summary>
        Float32 = 0x08,

        /// <summary>
        /// A number that conforms to IEEE 754 model with 64 bits: Sign 1 bit, Exponent
        /// 11 bits and Coefficient 52 bits.
        /// </summary>
        Float64 = 0x10
    };

    /// <summary>
    /// Specifies the byte order of the binary value.
    /// </summary>
    public enum ByteOrder
    {
        /// <summary>
        /// Byte order start with the most significant byte
        /// </summary>
        Motorola,

        /// <summary>
        /// Byte order start with the least significant byte
        /// </summary>
        Intel
    };
}

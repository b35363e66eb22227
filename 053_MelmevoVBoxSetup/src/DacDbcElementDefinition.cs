namespace Melmevo.VBox.Setup
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Melmevo.Core;

    /// <summary>
    /// This mimics DBC_ELEMENT_STRUCT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 54)]
    public struct DacDbcElementDefinition
    {
        /// <summary>
        /// Gets or sets the channel 11 or 29 bit Can identifier.
        /// </summary>
        public uint Identifier;

        /// <summary>
        /// Gets or sets the total bit length of the variable - one setting per des.
        /// </summary>
        public byte BitLength;

        /// <summary>
        /// Gets or sets the bit offset from the start frame,e.g. if three variables were in the same frame and each were 16 bit then the offsets would be 0,16 and 32.
        /// </summary>
        public byte BitOffset;

        /// <summary>
        /// Gets or sets the flags.
        /// Bit 0: byte order.
        /// bit 1: data type.
        /// bit 2: value type. N/A for DAC though.
        /// bit 3: extended or standard CAN ident.
        /// Bit 4: physical quantity.
        /// Bit 5: mux.
        /// bit6: spare.
        /// bit7: zero maximum offset if clear.
        /// </summary>
        public byte Flags;

        /// <summary>
        /// Gets or sets count of data bytes: 1 through 8 same as DLC.
        /// </summary>
        public byte DataLengthCode;

        /// <summary>
        /// Gets or sets maximum value.
        /// </summary>
        public float MaximumValue;

        /// <summary>
        /// Gets or sets minimum value for table conversion.
        /// </summary>
        public float MinimumXValue;

        /// <summary>
        /// Gets or sets maximum value for table conversion.
        /// </summary>
        public float MaximumXValue;

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public float MinimumValue;

        /// <summary>
        /// gets or sets the offset factor used to convert the raw value to the actual value.
        /// </summary>
        public float OffsetValue;

        /// <summary>
        /// Gets or sets the scaling factor used to convert the raw value to the actual value.
        /// </summary>
        public float ScalingValue;

        /// <summary>
        /// Gets or sets the variable name.
        /// </summary>
        public StringSixteenBytes Name;

        /// <summary>
        /// Gets or sets name of a units string.
        /// </summary>
        public StringSixBytes Units;
    }
}

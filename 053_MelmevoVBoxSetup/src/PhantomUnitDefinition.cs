using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The Module Definition
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 37)]
    public struct PhantomUnitDefinition
    {
        /// <summary>
        /// Identifier of the request.  Only the lower 29 bits are valid, bits 29, 30 and 31 are reserved and should be zero.
        /// </summary>
        public uint RequestIdentifier;

        /// <summary>
        /// This is the starting position of the byte that is to be requested.
        /// </summary>
        public byte RequestPositionStart;

        /// <summary>
        /// This is the length of number of bytes that are to be requested from the specified position
        /// </summary>
        public byte RequestLength;

        /// <summary>
        /// Only used for information in the eeprom, future use.
        /// </summary>
        public byte RequestDirection;

        /// <summary>
        /// Data length code.  This is how many bytes should be contained in the response to the request.
        /// </summary>
        public byte DataLengthCode;

        /// <summary>
        /// Scale an Offset Definition
        /// </summary>
        public ChannelScaleOffsetDefinition ScaleOffset;

        /// <summary>
        /// Not used, future use.
        /// </summary>
        public StringTenBytes Name;

        /// <summary>
        /// Not used, future use.
        /// </summary>
        public StringNineBytes Units;

        /// <summary>
        /// Not used, future use.
        /// </summary>
        public ushort Status;
    }
}

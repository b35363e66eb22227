/*
 * Packed byte layout for one VCI channel request, marshalled in declaration order with no padding
 * between fields.
 */
using System.Runtime.InteropServices;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Fields other than Name and Units take 19 bytes (4+1+1+1+1+8+1+2), leaving 19 of the declared
    /// 38 for those two.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 38)]
    public struct VciUnitDefinition
    {
        [MarshalAs(UnmanagedType.I4)]
        public int RequestIdentifier;

        public byte RequestPositionStart;

        public byte RequestLength;

        public byte RequestDirection;

        public byte DataLengthCode;

        public ChannelScaleOffsetDefinition ScaleOffset;

        public StringTenBytes Name;

        public StringNineBytes Units;

        public byte DataType;

        public short Status;
    }
}

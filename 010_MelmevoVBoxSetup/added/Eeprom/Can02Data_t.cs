// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A channel taken from a CAN02 module (16 bytes, 800 to 816).
    /// Its fields are those the VBOX 3i v3 module's wheel speed inputs (050) read and write: the
    /// CAN message and the signal's place in it, then the signal's scale and offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Can02Data_t
    {
        public Can02Settings_t Settings;
        public ByteSwapped.Single Scale;
        public ByteSwapped.Single Offset;

        public override string ToString() => "Id : 0x" + ((uint)Settings.Id).ToString("X") + ", Scale : " + (float)Scale + ", Offset : " + (float)Offset;

        /// <summary>
        /// The CAN message of the channel (8 bytes): its identifier, its data length code (bit 7
        /// the extended identifier), the direction flags (bit 0 encrypted, bits 3 to 7 the byte
        /// order and sign), the signal's start bit and length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Can02Settings_t
        {
            public ByteSwapped.UInt32 Id;
            public byte DLC;
            public byte Direction;
            public byte PositionStart;
            public byte Length;
        }
    }
}

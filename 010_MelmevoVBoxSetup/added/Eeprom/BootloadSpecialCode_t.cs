// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The bootloader's special code (8 bytes, 0x2C4 to the DTLS words).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BootloadSpecialCode_t
    {
        public ByteSwapped.UInt32 Code;
        public ByteSwapped.UInt32 Checksum;
    }
}

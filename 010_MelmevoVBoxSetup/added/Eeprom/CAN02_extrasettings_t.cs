// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A CAN02 module's extra settings in the extra EEPROM.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CAN02_extrasettings_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private byte[] reserved;

        public override string ToString() => string.Empty;
    }
}

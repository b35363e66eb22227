// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The GNSS settings (40 bytes, 4104 to 4144). The VBOX 3i v3 and VBOX 4 modules (050, 091)
    /// read and write these fields, all floats as the unit's other v3 settings are (the DGNSS mode
    /// as its number); their places are not in the sources and are taken in the order the
    /// modules read them (README).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GnssSettings_t
    {
        public ByteSwapped.Single DynamicMode;
        public ByteSwapped.Single DgnssMode;
        public ByteSwapped.Single DgnssBaudRate;
        public ByteSwapped.Single ElevationMask;
        public ByteSwapped.Single MinimumSpeed_ms;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        private byte[] reserved;

        public override string ToString() => string.Empty;
    }
}

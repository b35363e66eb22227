// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A lever arm in metres (24 bytes: three doubles).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LeverArmOffsets_t
    {
        public ByteSwapped.Double X;
        public ByteSwapped.Double Y;
        public ByteSwapped.Double Z;

        public override string ToString() => "X = " + (double)X + ", Y = " + (double)Y + ", Z = " + (double)Z;
    }
}

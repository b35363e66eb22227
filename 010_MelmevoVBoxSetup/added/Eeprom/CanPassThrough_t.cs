// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A CAN message that passes two channels through (8 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanPassThrough_t
    {
        public CanId_t CanId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public ChannelInfo_t[] Channel;

        public override string ToString() => CanId + (Channel == null ? string.Empty : " : " + string.Join(", ", Channel));
    }
}

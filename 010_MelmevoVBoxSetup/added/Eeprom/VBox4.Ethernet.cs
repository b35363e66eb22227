// The VBOX 4's Ethernet settings block: the unit's address, subnet, the destination's address and
// port, and the mode, each a 32-bit word; the module reads the mode's four bytes at offset 656 of
// the image, so the block starts at 640.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    public partial class VBox4
    {
        /// <summary>How the unit sends its data over Ethernet.</summary>
        public enum EthernetMode : uint
        {
            Off = 0,
            Broadcast = 1,
            Unicast = 2,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EthernetSettings_t
        {
            public ByteSwapped.UInt32 MelmevoUnitIP;
            public ByteSwapped.UInt32 Subnet;
            public ByteSwapped.UInt32 DestinationIP;
            public ByteSwapped.UInt32 DestinationPort;
            public EthernetMode Mode;
        }
    }
}

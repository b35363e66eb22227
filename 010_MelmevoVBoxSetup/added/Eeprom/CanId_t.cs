// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// A CAN identifier as the unit stores it (4 bytes, big-endian): bit 31 extended, bit 30
    /// enabled, the identifier in the low 29 bits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanId_t
    {
        private const uint ExtendedBit = 0x80000000;
        private const uint EnabledBit = 0x40000000;
        private const uint RtrBit = 0x20000000;
        private const uint IdBits = 0x1FFFFFFF;

        private ByteSwapped.UInt32 value;

        public uint Id
        {
            get => (uint)value & IdBits;
            set => this.value = ((uint)this.value & ~IdBits) | (value & IdBits);
        }

        public bool Extended
        {
            get => ((uint)value & ExtendedBit) != 0;
            set => this.value = value ? (uint)this.value | ExtendedBit : (uint)this.value & ~ExtendedBit;
        }

        public bool Enabled
        {
            get => ((uint)value & EnabledBit) != 0;
            set => this.value = value ? (uint)this.value | EnabledBit : (uint)this.value & ~EnabledBit;
        }

        /// <summary>A remote (RTR) frame (bit 29).</summary>
        public bool Rtr
        {
            get => ((uint)value & RtrBit) != 0;
            set => this.value = value ? (uint)this.value | RtrBit : (uint)this.value & ~RtrBit;
        }

        /// <summary>The identifier with its extended bit (bit 31).</summary>
        public uint IdIncludingXtd => (uint)value & (IdBits | ExtendedBit);

        public override string ToString() => Enabled ? "0x" + Id.ToString("X") + (Extended ? " (extended)" : string.Empty) : "Not enabled";
    }
}

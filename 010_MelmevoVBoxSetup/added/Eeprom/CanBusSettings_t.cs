// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The CAN bus settings (24 bytes, 1280 to the dual antenna settings at 1304). The set-up code
    /// reads parts of it through the nested records: a VCI bus timing, and the settings byte of a
    /// CAN hub port.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanBusSettings_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        private byte[] reserved;

        public override string ToString() => string.Empty;

        /// <summary>A VCI bus timing: the two bus timing registers.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Vci_t
        {
            public byte Btr0;
            public byte Btr1;

            public override string ToString() => "BTR0 : 0x" + Btr0.ToString("X2") + ", BTR1 : 0x" + Btr1.ToString("X2");
        }

        /// <summary>
        /// The settings byte of a CAN hub port: its mode in the low seven bits and the termination
        /// resistor in the top bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CanHubPortSettings_t
        {
            private byte bits;

            public CanHubPortMode Mode
            {
                get => (CanHubPortMode)(bits & 0x7F);
                set => bits = (byte)((bits & 0x80) | ((byte)value & 0x7F));
            }

            public bool TerminationEnabled
            {
                get => (bits & 0x80) == 0x80;
                set => bits = (byte)(value ? bits | 0x80 : bits & 0x7F);
            }

            /// <summary>
            /// What a hub port carries. The numbers of the unit's firmware are not in the tree;
            /// they are given here in the order the code names them.
            /// </summary>
            public enum CanHubPortMode : byte
            {
                InOnly,
                Bypassed,
                Disabled,
                Can,
                None,
                VBoxCan,
            }

            public override string ToString() => "Mode : " + Mode + ", Termination : " + TerminationEnabled;
        }
    }
}

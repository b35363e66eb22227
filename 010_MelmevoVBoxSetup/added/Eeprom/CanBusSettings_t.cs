// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The CAN bus settings (24 bytes, 1280 to the dual antenna settings at 1304). The set-up code
    /// reads parts of it through the nested records: a VCI bus timing, and the settings byte of a
    /// CAN hub port.
    /// The fields are those the VBOX 3i v3 module (050) reads and writes, in the order its CAN output
    /// reads them; the module names 1284 as the bus configuration's (Orientation's) address, the
    /// other places are not in the sources and are chosen (README).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CanBusSettings_t
    {
        public Vci_t Vci1BaudRate;                      // 1280
        public byte OldTerminationFormat;               // 1282: the active termination
        private byte reserved1283;
        public ByteSwapped.Int32 Orientation;           // 1284: the bus configuration
        public ByteSwapped.Int32 StablilisedOutput;     // 1288: not 0 = CAN delay on
        public ByteSwapped.Single UpdateRateHz;         // 1292
        public Vci_t Can1BaudRate;                      // 1296
        public CanHubPortSettings_t Can1Settings;       // 1298
        public CanHubPortSettings_t Vci1Settings;       // 1299
        public CanHubPortSettings_t Vci2Settings;       // 1300

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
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

                // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
                Off = Disabled,
                VBoxIII = 6,
                VBoxII = 7,
                Port = 8,
                EnabledForAll = 9,
                CanBus_hub = 10,
                can2_out = 11,
                // the VBOX 4 setup UI's (098) names: a new value (README)
                MODE_OUTPUT = 12,
            }

            public override string ToString() => "Mode : " + Mode + ", Termination : " + TerminationEnabled;
        }
    }
}

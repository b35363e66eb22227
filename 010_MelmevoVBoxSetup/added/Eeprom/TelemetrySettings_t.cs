// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The serial telemetry settings (16 bytes): the RS232 port's settings first, the rest
    /// reserved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TelemetrySettings_t
    {
        public Rs232Settings_t Rs232;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        private byte[] reserved;

        public override string ToString() => string.Empty;

        /// <summary>
        /// The RS232 port's settings: its output rate (the set-up core's SerialOutputRate value;
        /// the set-up modules cast, as the core is built above these layouts).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Rs232Settings_t
        {
            public byte OutputRate;
        }
    }
}

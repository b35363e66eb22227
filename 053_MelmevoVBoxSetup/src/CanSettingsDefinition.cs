namespace Melmevo.VBox.Setup
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// This mimics CAN_SETTINGS_STRUCT, and is used for can bus 1 and can bus 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 8)]
    public struct CanSettingsDefinition
    {
        /// <summary>
        /// 0 = PolledMelmevo, 1 = PolledUser, 2 = Timed, see CANModes enum for further details.
        /// </summary>
        public byte Mode;

        /// <summary>
        /// Rate in kBaud.
        /// </summary>
        public short Baud;

        /// <summary>
        /// Number of transmit channel blocks to output V2.5 to V2.7 only use 16
        /// </summary>
        public byte TxCount;

        /// <summary>
        /// The Transmit timer in ms.
        /// </summary>
        public short Timer;

        /// <summary>
        /// 0 = Standard, 1 = Extended, see CanFrame enum for further details,
        /// </summary>
        public byte ExtendedIdents;

        /// <summary>
        /// 0 = unpacked, 1 = packed, only used in Melmevo Mode.
        /// </summary>
        public byte Packed;
    }
}

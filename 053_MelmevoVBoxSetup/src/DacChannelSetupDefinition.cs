namespace Melmevo.VBox.Setup
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This mimics DAC_CHANNEL_SETUP_STRUCT in the DAC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 55)]
    public struct DacChannelSetupDefinition
    {
        /// <summary>
        /// Gets or sets the various flags.
        /// Bit0 = Big endian
        /// Bit1 = Signed
        /// Bit2 = Mux highest byte
        /// Bit3 = Mux next byte
        /// bit4&amp;5 = 00 frequency, 01 level output, 10 analogue output.
        /// </summary>
        public byte Flags;

        /// <summary>
        /// Gets or sets the DBC setup element for this Dac Channel.
        /// </summary>
        public DacDbcElementDefinition DbcElement;
    }
}

using System;
using System.Runtime.InteropServices;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// VBox 3i digital pulse output definition
    /// 18 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 18)]
    public struct DigitalPulseOutputDefinition
    {      
        /// <summary>
        /// Byte 0 - Target channel number to configure.
        /// </summary>
        public byte ChannelNumber;

        /// <summary>
        /// Byte 1 - Specifies channel status flags.
        ///          VBOX_Flags_t.VBOX_OutputChannelEnabled - if the output channel should be enabled (if applicable)
        ///          VBOX_Flags_t.VBOX_OutputInvert - Invert the output of the channel
        /// </summary>
        public byte StatusFlags;

        /// <summary>
        /// Byte 2 - 9 - Specifies a value at which a digital output channel is triggered (0 or 1)
        /// </summary>
        public double TriggerValue;

        /// <summary>
        /// Byte 10 - 17 - Specifies a value at which a digital output channel is deactivated (0 or 1).
        /// </summary>
        public double Hysteresis;
    }
}

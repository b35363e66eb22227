// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The digital (pulse, frequency and analogue) outputs (72 bytes, 728 to 800).
    /// The fields are those the VBOX 3i v3 module (050) reads and writes, in the order its output
    /// configuration reads them: the pulse (level) output, the frequency output, the two analogue
    /// outputs (OutputConfigureUsage names AnalogueChannel1 and 2); the sources give no places, so
    /// they are chosen (README).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DigitalOutput_t
    {
        public Pulse_t Pulse;                           // 20 bytes

        public Frequency_t Frequency;                   // 16 bytes

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Analogue_t[] Analogue;                   // 2 x 14 bytes

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        private byte[] reserved;

        public override string ToString() => string.Empty;

        /// <summary>The level output: the channel, the condition flags, the trigger value and hysteresis.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Pulse_t
        {
            public ChannelInfo_t Channel;
            public ByteSwapped.UInt16 StatusFlags;
            public ByteSwapped.Double TriggerValue;
            public ByteSwapped.Double Hysteresis;
        }

        /// <summary>The frequency output: its two constants and its speed range.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Frequency_t
        {
            public ByteSwapped.UInt32 Constant1;
            public ByteSwapped.UInt32 Constant2;
            public ByteSwapped.Single MaxSpeed;
            public ByteSwapped.Single MinSpeed;
        }

        /// <summary>An analogue output: the channel, its scale and offset, the test value.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Analogue_t
        {
            public ChannelInfo_t Channel;
            public ByteSwapped.Single Scale;
            public ByteSwapped.Single Offset;
            public ByteSwapped.Single TestValue;
        }
    }
}

// The VBOX firmware structures of the EEPROM layouts (010), written from their callers: the
// fields the set-up code and the data file routines use, in order, and sized by the layouts'
// fixed addresses (VBox3iv3.Addresses); bytes whose fields no caller names are kept as reserved.
using System.Runtime.InteropServices;
using Melmevo.VBox.Setup.DataTypes;

namespace Melmevo.VBox.Setup.Eeprom
{
    /// <summary>
    /// The logging settings (64 bytes, from 832): the log rate, eight logging conditions and the
    /// post-trigger delay.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LoggerSettings_t
    {
        public ByteSwapped.Int32 Rate;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public LoggerFilter_t[] Filter;

        public ByteSwapped.UInt32 PostTriggerDelay;

        public override string ToString() => "Rate: " + (int)Rate;
    }

    /// <summary>
    /// A logging condition: the channel, the value and the condition (7 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LoggerFilter_t
    {
        public ChannelInfo_t Channel;
        public ByteSwapped.Single Value;
        public byte Condition;
    }
}

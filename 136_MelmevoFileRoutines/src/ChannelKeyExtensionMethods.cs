/*
 * Splits a ChannelKey into two parts: bits 8 to 15 give the module's RecordId and the low byte
 * gives the channel index, so 0x0503 gives module 5, channel 3.
 */
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.FileRoutines
{
    public static class ChannelKeyExtensionMethods
    {
        public static RecordId ModuleId(this ChannelKey @this) => (RecordId)(byte)((int)@this >> 8);

        public static byte ChannelIndex(this ChannelKey @this) => (byte)(int)@this;

        public static (RecordId, byte) ModuleIdAndChannelIndex(this ChannelKey @this) => 
            (@this.ModuleId(), @this.ChannelIndex());

    }
}

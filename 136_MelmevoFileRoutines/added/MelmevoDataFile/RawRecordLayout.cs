using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    /// <summary>
    /// The layout of one raw logger record (a unit's internal memory, its serial message and the
    /// DBN file's data lines): the logged standard channels one after another in the order of their
    /// bits, each a big-endian integer, then each logged CAN channel as a big-endian single.
    /// The sizes are the ones the DBN files give (satellites 1, time 3, latitude and longitude 4)
    /// and 2 bytes for every other channel (chosen; README).
    /// </summary>
    public static class RawRecordLayout
    {
        /// <summary>The bytes of a logged CAN channel (a big-endian IEEE single, as the DBN reader's 4-byte CAN values).</summary>
        public const int CanChannelLength = 4;

        /// <summary>The bytes of a standard channel in the record.</summary>
        public static int ChannelLength(VBoxChannel channel)
        {
            switch (channel)
            {
                case VBoxChannel.Satellites:
                    return 1;
                case VBoxChannel.Time:
                    return 3;
                case VBoxChannel.Latitude:
                case VBoxChannel.Longitude:
                    return 4;
                default:
                    return 2;
            }
        }

        /// <summary>The logged channels of the two 32-bit log channel masks as one set.</summary>
        public static VBoxChannel Channels(uint logChannels1, uint logChannels2) => (VBoxChannel)((ulong)logChannels2 << 32 | logChannels1);

        /// <summary>The bytes of one record with these standard channels and this many CAN channels.</summary>
        public static int RecordLength(VBoxChannel channels, int canChannelCount)
        {
            int length = canChannelCount * CanChannelLength;
            for (int bit = 0; bit < 64; bit++)
            {
                var channel = (VBoxChannel)(1UL << bit);
                if ((channels & channel) == channel)
                {
                    length += ChannelLength(channel);
                }
            }

            return length;
        }
    }
}

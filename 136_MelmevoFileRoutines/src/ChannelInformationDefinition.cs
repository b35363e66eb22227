/*
 * Pairs a ChannelDefinition with an Offset. The internal constructor builds the channel from an
 * existing definition plus an offset. The public one builds it from separate fields.
 */
using System;

namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {
    public partial class VbbFile
    {

      public class ChannelInformationDefinition
      {
        public readonly ChannelDefinition Channel;
        internal readonly Int32 Offset;
        internal ChannelInformationDefinition(ChannelDefinition channel, int offset)
        {
          Channel = new ChannelDefinition(channel, offset);
          Offset = offset;
        }

        public ChannelInformationDefinition(byte groupId, byte channelId, string key, string name, string units, DataType dataType, double scale, double offset)
        {
          // Group id goes in the high byte and channel id in the low byte, so group 1, channel 5
          // gives 0x0105.
          Channel = new ChannelDefinition(groupId, name, units, key, (UInt16)((groupId << 8) + channelId), "", dataType);
        }

      }

    }
  }
}

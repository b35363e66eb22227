using Melmevo.DataSource;

namespace Melmevo.TestConditions
{
    public partial struct LineResult
    {
        /// <summary>
        /// The value of the channel with this name (case insensitive) among the line's required
        /// channels, null where the line has no such channel (the R41 test's values at its
        /// microphone line).
        /// </summary>
        public double? GetChannelValue(string channelName) => RequiredChannels.GetChannelValue(channelName);

        /// <summary>The value of the standard channel among the line's required channels, null where it has none.</summary>
        public double? GetChannelValue(VBoxChannel channel) => RequiredChannels.GetChannelValue(channel);
    }
}

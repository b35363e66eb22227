using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Channel bits of the base GPS channels, as they appear in Details.AvailableChannels.
    /// </summary>
    public static class BaseChannelBits
    {
        public const VBoxChannel HeadingBit = VBoxChannel.Heading;
    }
}

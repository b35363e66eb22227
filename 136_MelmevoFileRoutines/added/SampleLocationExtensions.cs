using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    public static class SampleLocationExtensions
    {
        /// <summary>True when the sample carries both a latitude and a longitude.</summary>
        public static bool HasLocation(this Sample sample)
        {
            var channels = sample?.StandardChannels?.Channels;
            return channels != null
                && channels.Exists(c => c.StandardChannel == VBoxChannel.Latitude)
                && channels.Exists(c => c.StandardChannel == VBoxChannel.Longitude);
        }
    }
}

namespace Melmevo.VBoxFileProcessor
{
    using System;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Geodetic = Melmevo.Geodetics.Geodetic;

    /// <summary>
    /// The position of a sample for the plug-ins that work on positions.
    /// </summary>
    [CLSCompliant(false)]
    public static class SampleGeodeticExtensions
    {
        /// <summary>
        /// The sample's position from its latitude and longitude channels (in minutes, as VBOX
        /// files hold them) and its height (0 when absent); null when either coordinate is missing.
        /// </summary>
        public static Geodetic? GetGeodetic(this Sample sample)
        {
            double? latitude = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude)?.Value;
            double? longitude = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude)?.Value;
            if (latitude == null || longitude == null)
            {
                return null;
            }

            double? height = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Height)?.Value;
            return Geodetic.FromDegrees(latitude.Value / 60, longitude.Value / 60, height ?? 0);
        }
    }
}

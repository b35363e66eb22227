namespace Melmevo.FileRoutines
{
    public static partial class ChannelNames
    {
        /// <summary>Gets the name of the GNSS latitude channel.</summary>
        public static string LatitudeChannelName => "Latitude";

        /// <summary>Gets the name of the GNSS longitude channel.</summary>
        public static string LongitudeChannelName => "Longitude";

        /// <summary>Gets the name of the channel that tells the quality of the GNSS fix (its solution type).</summary>
        public static string GpsQualityIndicatorChannelName => "Solution Type";
    }
}

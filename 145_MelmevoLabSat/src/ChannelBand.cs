using System.ComponentModel;

namespace Melmevo.LabSat
{
    /// <summary>
    /// Constants indicating the signal band to be replayed
    /// Some devices will allow more than one either of the same band or different band for different channels
    /// </summary>
    public enum ChannelBand
    {
        [Description("GPS/Galileo L1")]
        GPSL1,
        [Description("GLONASS L1")]
        GLONASSL1,
        [Description("BDS B1")]
        Beidou,
        /// <summary>
        /// Unset is 255, well clear of the real bands, which number from zero.
        /// </summary>
        [Description("Not set")]
        Unset = 255
    }
}

using System.Collections.Generic;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Holds the high speed logging module A -> D settings for an <see cref="IRcf"/> item.
    /// </summary>
    public struct RcfAtoDSettings
    {
        /// <summary>
        /// The settings for the 32 channels of the module.
        /// </summary>
        public readonly List<RcfChannelSettings> AtoDChannels;

        /// <summary>
        /// True if High Speed Logging Mode is in use.
        /// </summary>
        public readonly bool IsHighSpeedLogging;

        /// <summary>
        /// Copies the list so the caller's list can change without affecting these settings; null
        /// stays null.
        /// </summary>
        internal RcfAtoDSettings(List<RcfChannelSettings> adChannels, bool isHighSpeedLogging)
        {
            AtoDChannels = adChannels is not null ? new List<RcfChannelSettings>(adChannels) : null;
            IsHighSpeedLogging = isHighSpeedLogging;
        }
    }
}

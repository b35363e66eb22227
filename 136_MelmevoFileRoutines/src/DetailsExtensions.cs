/*
 * Looks for a heading channel among a Details object's available CAN channels, using a fixed list
 * of channel names. HasNonStandardHeadingChannel answers yes or no, matches case-insensitively and
 * tolerates a null list. GetNonStandardHeadingChannel returns the matching CanChannel and uses
 * exact, case-sensitive names. GetBestHeadingChannel matches case-insensitively, falls back to the
 * base HeadingBit flag, and wraps its result in a MelmevoChannel. Both getters search in the same
 * priority order.
 */
using Melmevo.DataSource;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using System;
using System.Linq;
using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;

namespace Melmevo.FileRoutines
{
    public static class DetailsExtensions
    {
        /// <summary>
        /// Returns true if the file contains a channel for the true heading (Like heading revolution 
        /// vbox GPS+AINS in GPS only mode), false otherwise
        /// </summary>
        /// <param name="detail">
        /// The Details collection
        /// </param>
        /// <returns>
        /// True if the file contains a true heading channel
        /// </returns>
        public static bool HasNonStandardHeadingChannel(this Details detail)
        {
            // Returning early keeps the Any call below from running on a null list.
            if (detail.AvailableCanChannels == null)
            {
                return false;
            }

            // return TrueHeading2 to support old files too
            return detail.AvailableCanChannels.Any(c =>
                string.Equals(c.Name, ChannelNames.RobotHead, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(c.Name, ChannelNames.TrueHeadFil, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(c.Name, ChannelNames.TrueHeading, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(c.Name, ChannelNames.TrueHeading2, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(c.Name, ChannelNames.HeadingImu2, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(c.Name, ChannelNames.HeadingImu, StringComparison.InvariantCultureIgnoreCase)
            );
        }

        /// <summary>
        /// Retuns a {CanChannel}
        /// anything it's the true heading
        /// null On failure
        /// </summary>
        public static CanChannel GetNonStandardHeadingChannel(this Details details)
        {
            // List.Find returns the first match or null, so the order of these lookups sets the
            // priority. RobotHead is tried first, then TrueHeadFil, TrueHeading2, TrueHeading,
            // HeadingImu and HeadingImu2. Comparison uses ==, which is ordinal and case-sensitive,
            // so a name that differs only in case counts for HasNonStandardHeadingChannel but is
            // not found here. AvailableCanChannels must not be null.
            var trueHeadingChannel = details.AvailableCanChannels.Find(c => c.Name == ChannelNames.RobotHead);
            if (trueHeadingChannel == null)
            {
                trueHeadingChannel = details.AvailableCanChannels.Find(c => c.Name == ChannelNames.TrueHeadFil);
                if (trueHeadingChannel == null)
                {
                    trueHeadingChannel = details.AvailableCanChannels.Find(c => c.Name == ChannelNames.TrueHeading2);
                    if (trueHeadingChannel == null)
                    {
                        trueHeadingChannel = details.AvailableCanChannels.Find(c => c.Name == ChannelNames.TrueHeading);
                        if (trueHeadingChannel == null)
                        {
                            trueHeadingChannel = details.AvailableCanChannels.Find(c => c.Name == ChannelNames.HeadingImu);
                            if (trueHeadingChannel == null)
                            {
                                trueHeadingChannel = details.AvailableCanChannels.Find(c => c.Name == ChannelNames.HeadingImu2);
                            }
                        }
                    }
                }
            }

            // Null when none of the six names is present.
            return trueHeadingChannel;
        }

        public static MelmevoChannel GetBestHeadingChannel(this Details detail)
        {
            // Same priority order as GetNonStandardHeadingChannel, but the matching here ignores
            // case.
            var trueHeadingChannel = detail.AvailableCanChannels.Find(c => string.Equals(c.Name, ChannelNames.RobotHead, StringComparison.InvariantCultureIgnoreCase));
            if(trueHeadingChannel == null)
            {
                trueHeadingChannel = detail.AvailableCanChannels.Find(c => string.Equals(c.Name, ChannelNames.TrueHeadFil, StringComparison.InvariantCultureIgnoreCase));
                if(trueHeadingChannel == null)
                {
                    trueHeadingChannel = detail.AvailableCanChannels.Find(c => string.Equals(c.Name, ChannelNames.TrueHeading2, StringComparison.InvariantCultureIgnoreCase));
                    if (trueHeadingChannel == null)
                    {
                        trueHeadingChannel = detail.AvailableCanChannels.Find(c => string.Equals(c.Name, ChannelNames.TrueHeading, StringComparison.InvariantCultureIgnoreCase));
                        if (trueHeadingChannel == null)
                        {
                            trueHeadingChannel = detail.AvailableCanChannels.Find(c => string.Equals(c.Name, ChannelNames.HeadingImu, StringComparison.InvariantCultureIgnoreCase));
                            if (trueHeadingChannel == null)
                            {
                                trueHeadingChannel = detail.AvailableCanChannels.Find(c => string.Equals(c.Name, ChannelNames.HeadingImu2, StringComparison.InvariantCultureIgnoreCase));
                                if(trueHeadingChannel == null)
                                {
                                    // With no named CAN heading channel, the base heading flag in
                                    // the AvailableChannels bitmask decides the result. If the
                                    // flag is set, a channel with an empty name, value 0 and
                                    // HeadingBit is returned; otherwise the result is null.
                                    if((detail.AvailableChannels & BaseChannelBits.HeadingBit) != 0)
                                    {
                                        return new MelmevoChannel(string.Empty, 0, BaseChannelBits.HeadingBit);
                                    }
                                    return null;
                                }
                            }
                        }
                    }
                }
            }

            // Only the name and units are carried over; the value is 0 because the result names a
            // channel rather than a reading.
            return new MelmevoChannel(trueHeadingChannel.Name, 0, trueHeadingChannel.Units);
        }
    }
}

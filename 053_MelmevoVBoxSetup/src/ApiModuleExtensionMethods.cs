/*
 * Extension methods that check whether an API module's channels are still referenced by logging,
 * CAN or serial output, advanced logging, CAN pass-through or output configuration settings. With
 * reset set to true, they also clear those references. The three flag checks read only the
 * module's own channels. The three methods that take a settings interface walk each module channel
 * against each referencing entry and match them through AreEqual. AreEqual pairs the module's
 * VbbId with the record id held in a setting and compares the channel objects. With reset left
 * false a method only reports; with reset true it also detaches the matches it visits.
 */
using System.Linq;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    public static class ApiModuleExtensionMethods
    {
        public static bool IsResetLoggingRequired(this VBoxApiModuleBase @this)
        {
            // True only when logging is selective and at least one channel is marked as logged;
            // each flag adds 0 or 1 to the Sum, so any logged channel makes it non-zero.
            return (!@this.ChannelsAreAlwaysLogged &&
                    @this.Channels?.Sum(c => c.IsBeingLogged ? 1 : 0) != 0);
        }

        public static bool IsResetSendOverCanRequired(this VBoxApiModuleBase @this)
        {
            // A null Channels makes Sum yield null, and the lifted comparison null > 0 is false,
            // so such a module reports no reset.
            return @this.Channels?.Sum(c => c.IsBeingSentOverCan ? 1 : 0) > 0;
        }

        public static bool IsResetSendOverSerialRequired(this VBoxApiModuleBase @this)
        {
            return @this.Channels?.Sum(c => c.IsBeingSentOverSerial ? 1 : 0) > 0;
        }

        public static bool IsResetAdvancedLoggingRequired(this VBoxApiModuleBase @this, ILogging logging,
            bool reset = false)
        {
            bool valueReturn = false;

            foreach (VBoxApiChannelBase channel in @this.Channels)
            {
                // The filter deconstructs each condition's channel into record id, channel and a
                // discarded third value; conditions with no channel or a different shape never
                // match.
                foreach (AdvancedLoggingChannel lc in logging.LogOptions.AdvancedLogOptions.Where(lc =>
                {
                    if (lc.Channel?.Channel is (RecordId id, VBoxApiChannelBase apiChannel, ushort _))
                    {
                        return @this.AreEqual(channel, (id, apiChannel, 0));
                    }
                    return false; }))
                {
                    valueReturn = true;
                    // Without reset the first match settles the answer for this module channel and
                    // the rest of the inner loop is skipped; the outer loop still moves on to the
                    // next channel.
                    if (!reset)
                    {
                        break;
                    }
                    // With reset the matching condition goes through the logging options' remove
                    // command rather than being deleted directly.
                    logging.LogOptions.RemoveAdvancedLogCondition.Execute(lc);
                }
            }

            return valueReturn;
        }

        public static bool IsResetCanPassThroughRequired(this VBoxApiModuleBase @this, ICanPassThrough canPassThrough,
            bool reset = false)
        {
            bool valueReturn = false;

            foreach (VBoxApiChannelBase channel in @this.Channels)
            {
                foreach (CanPassThroughChannel iChannel in canPassThrough.CanPassThrough.Channels)
                {
                    // Each pass-through entry holds two channel slots, checked separately; a break
                    // from either slot leaves the inner loop for the current module channel only.
                    if (iChannel.Channel0?.Channel is (RecordId id, VBoxApiChannelBase apiChannel, ushort _) &&
                        @this.AreEqual(channel, (id, apiChannel, 0)))
                    {
                        valueReturn = true;
                        if (!reset)
                        {
                            break;
                        }
                        // Clearing a slot sets it to AvailableChannel.NotUsed, which the check
                        // below treats the same as null.
                        iChannel.Channel0 = AvailableChannel.NotUsed;
                    }

                    if (iChannel.Channel1?.Channel is (RecordId id1, VBoxApiChannelBase apiChannel1, ushort _) &&
                        @this.AreEqual(channel, (id1, apiChannel1, 0)))
                    {
                        valueReturn = true;
                        if (!reset)
                        {
                            break;
                        }
                        iChannel.Channel1 = AvailableChannel.NotUsed;
                    }
                    
                    // An entry is marked unused only when both slots are null or NotUsed, e.g.
                    // after Channel0 was cleared here and Channel1 was already NotUsed; on a reset
                    // pass this runs for every entry visited, not only the ones just cleared.
                    if (reset)
                    {
                        if (iChannel.Channel0 == null || iChannel.Channel0 == AvailableChannel.NotUsed)
                        {
                            if (iChannel.Channel1 == null || iChannel.Channel1 == AvailableChannel.NotUsed)
                            {
                                iChannel.IsInUse = false;
                            }
                        }
                    }
                }
            }

            return valueReturn;
        }

        public static bool IsResetOutputConfigureRequired(this VBoxApiModuleBase @this, IOutputConfigure outputConfig, bool reset = false)
        {
            bool valueReturn = false;

            foreach (VBoxApiChannelBase channel in @this.Channels)
            {
                // Analogue, frequency and level outputs are scanned in turn with the same filter;
                // a break without reset leaves only the current list, so the later lists are still
                // scanned.
                foreach (OutputConfigureAnalogueSettings analogueSettings in outputConfig.OutputConfigure.AnalogueSettings.Where(a => 
                {
                    if (a.Channel?.Channel is (RecordId id, VBoxApiChannelBase apiChannel, ushort _))
                    {
                        return @this.AreEqual(channel, (id, apiChannel, 0));
                    }
                    return false;
                }))
                {
                    valueReturn = true;
                    if (!reset)
                    {
                        break;
                    }
                    analogueSettings.Channel = AvailableChannel.NotUsed;
                }
                foreach (OutputConfigureFrequencySettings frequencySettings in outputConfig.OutputConfigure.FrequencySettings.Where(a => 
                {
                    if (a.Channel?.Channel is (RecordId id, VBoxApiChannelBase apiChannel, ushort _))
                    {
                        return @this.AreEqual(channel, (id, apiChannel, 0));
                    }
                    return false;
                }))
                {
                    valueReturn = true;
                    if (!reset)
                    {
                        break;
                    }
                    frequencySettings.Channel = AvailableChannel.NotUsed;
                }
                foreach (OutputConfigureLevelSettings levelSettings in outputConfig.OutputConfigure.LevelSettings.Where(a =>
                {
                    if (a.Channel?.Channel is (RecordId id, VBoxApiChannelBase apiChannel, ushort _))
                    {
                        return @this.AreEqual(channel, (id, apiChannel, 0));
                    }
                    return false;
                }))
                {
                    valueReturn = true;
                    if (!reset)
                    {
                        break;
                    }
                    levelSettings.Channel = AvailableChannel.NotUsed;
                }
            }

            return valueReturn;
        }

        /// <summary>
        /// The tuple's third element is not compared, so references that differ only there count as
        /// equal; callers pass 0 for it.
        /// </summary>
        private static bool AreEqual(this VBoxApiModuleBase @this, VBoxApiChannelBase channel, (RecordId vbbId, VBoxApiChannelBase apiChannel, ushort vciId) apiChannel)
        {
            return @this.VbbId == apiChannel.vbbId && channel.Equals(apiChannel.apiChannel);
        }
    }
}

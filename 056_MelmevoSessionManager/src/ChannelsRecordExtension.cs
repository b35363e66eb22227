using Melmevo.DataSource;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Setup.Eeprom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// This class contains extensions to access channel values/data from <see cref="ChannelsRecord"/>.
    /// </summary>
    public static class ChannelsRecordExtension
    {
        private static readonly VbbSessionService vbbservice = (VbbSessionService)SessionServiceMapper.Mapper.Map<VbbSession>();
        private static readonly InMemorySessionService inmservice = (InMemorySessionService)SessionServiceMapper.Mapper.Map<InMemorySessionBase>();

        /// <summary>
        /// Gets a value from the specified channel within a channels record. This channel must be the global channel 
        /// information from <see cref="SessionBase"/>, not the channel specific to only one <see cref="GNSSGroupChannelsRecord"/>.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="channel">The channel to retrieve the value from.</param>
        /// <returns>The value found in the channels record for the specified channel.</returns>
        public static double? GetChannelValue(this ChannelsRecord record, SessionChannelInfo channel)
        {
            // The channel belongs to this group, the record holds values of mixed groups, or the group does not apply.
            if (!(record.GroupId != channel.GroupId && !record.MixedGroupRecord) || record.GroupNotApplicable)
            {
                // UTC time is always returned with the day included, and it bypasses the key
                // lookup.
                if (channel.StandardChannel == VBoxChannel.Time) return GetUtcTimeIncludingDay(record);

                // The channel key from the session info is used to find the correct value in the channel values.
                var channelKey = record.MixedGroupRecord ? channel.ChannelKeyIncludingGroupId : channel.ChannelKey;
                // Without a sample, standard channels are stored under their VBB key with no group
                // prefix, and that key overrides the one chosen above.
                if (channel.StandardChannel != VBoxChannel.None && record.Sample == null)
                {
                    // Standard channels without a sample use the key without the group id.
                    channelKey = channel.StandardChannel.GetVbbChannelKey();
                }

                // The session info could also be a CAN channel, so the value needs to be retrieved from the ChannelsRecord.ChannelValues table first.
                if (record.ChannelValues != null && record.ChannelValues.ContainsKey(channelKey))
                {
                    // The dictionary is checked before the sample, so a stored value (for example
                    // a CAN or temporary one) takes precedence over one computed from the sample.
                    return record.ChannelValues[channelKey];
                }
                else if (record.Sample != null)
                {
                    // Otherwise, the channel value is calculated dynamically from the sample.
                    return record.Sample.GetChannelValue(channel.ToMelmevoChannel());
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the <see cref="ChannelsRecord"/> belongs to the same GNSS channels group as a channel.
        /// </summary>
        /// <param name="record">The record containing channels data.</param>
        /// <param name="channel">The channel to compare with.</param>
        /// <returns><c>True</c> if the video channel is in the same group as the channels record it is being compared with.</returns>
        /// <remarks>This method does not specify whether the <see cref="ChannelsRecord"/> is in a non-VBB session. In those sessions, the group
        /// is not considered.</remarks>
        public static bool IsInSameGroupAsChannel(this ChannelsRecord record, SessionChannelInfo channel)
        {
            // Groups do not apply in non-VBB sessions, so every channel counts as in the same
            // group.
            if (record.GroupNotApplicable)
            {
                return true;
            }

            return record.GroupId == channel.GroupId;
        }

        /// <summary>
        /// Gets a value from the specified channel within a channels record.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="channel">The channel to retrieve the value from.</param>
        /// <returns>The value found in the channels record for the specified channel.</returns>
        public static double? GetChannelValue(this ChannelsRecord record, Melmevo.DataSource.MelmevoChannel channel)
        {
            return record.GetChannelValue(channel, null);
        }

        /// <summary>
        /// Gets a value from the specified channel within a channels record.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="channel">The channel to retrieve the value from.</param>
        /// <param name="contextId">The context id of the context this channel is being used in.</param>
        /// <returns>The value found in the channels record for the specified channel.</returns>
        public static double? GetChannelValue(this ChannelsRecord record, Melmevo.DataSource.MelmevoChannel channel, string contextId, bool includeReplacedChannelByContext = false)
        {
            // A null channel yields null rather than throwing.
            if (channel == null) return null;

            if (channel.StandardChannel != VBoxChannel.None) return record.GetChannelValue(channel.StandardChannel, contextId, includeReplacedChannelByContext);
            else return record.GetChannelValue(channel.Name, contextId, includeReplacedChannelByContext, (channel as VbbMelmevoChannel)?.GroupId);
        }
        /// <summary>
        /// Gets a value from the specified channel within a channels record.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="channel">The channel to retrieve the value from.</param>
        /// <returns>The value found in the channels record for the specified channel.</returns>
        public static double? GetChannelValue(this ChannelsRecord record, VBoxChannel channel)
        {
            return record.GetChannelValue(channel, null);
        }

        /// <summary>
        /// Gets a value from the specified channel within a channels record.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="channel">The channel to retrieve the value from.</param>
        /// <param name="contextId">The context id of the context this channel is being used in.</param>
        /// <returns>The value found in the channels record for the specified channel.</returns>
        public static double? GetChannelValue(this ChannelsRecord record, VBoxChannel channel, string contextId, bool includeReplacedChannelByContext = true)
        {
            // A context id is needed for any replaced-channel lookup. A replaced value, when
            // found, wins over the channel's own value.
            if (!string.IsNullOrEmpty(contextId))
            {
                if (includeReplacedChannelByContext)
                {
                    // Finding the replaced channel key.
                    var replacedChannelKey = new Melmevo.DataSource.MelmevoChannel(string.Empty, 0, channel).GetReplacedChannelKey(record.IsVbb, contextId);
                    // The replaced key is read through the single-key string overload, with no
                    // context and no further replacement, so replacements are not followed in a
                    // chain.
                    var replacedChannelValue = record.GetChannelValue(replacedChannelKey);
                    if (replacedChannelValue.HasValue) return replacedChannelValue.Value;
                }
            }

            if (record.Sample == null)
            {
                var vbbChannelKey = channel.GetVbbChannelKey();
                // Without a sample, the dictionary is required to be non-null here, because it is
                // read without a null check.
                return record.ChannelValues.ContainsKey(vbbChannelKey) ? Convert.ToDouble(record.ChannelValues[vbbChannelKey]) : (double?)null;
            }
            else
            {
                return record.Sample.GetChannelValue(channel);
            }
        }

        /// <summary>
        /// Gets a value from the specified channel within a channels record.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="additionalChannelKey">The additional channel to retrieve the value from.</param>
        /// <returns>The value found in the channels record for the specified channel.</returns>
        public static double? GetChannelValue(this ChannelsRecord record, string additionalChannelKey)
        {
            return record.GetChannelValue(additionalChannelKey, null, false);
        }

        /// <summary>
        /// Gets a value from the specified channel within a channels record.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="additionalChannelKey">The additional channel to retrieve the value from.</param>
        /// <param name="contextId">The context id of the context this channel is being used in.</param>
        /// <returns>The value found in the channels record for the specified channel.</returns>
        public static double? GetChannelValue(this ChannelsRecord record, string additionalChannelKey, string contextId, bool includeReplacedChannelByContext = false, int? groupId = null)
        {
            // The day is derived rather than stored, so it is served before any key lookup.
            if (additionalChannelKey == ChannelNames.DayChannelName) return GetDay(record);

            // In mixed-group records, keys of groups other than 0 and the GPS group carry a
            // "groupId_" prefix. For example, group 3 and "Temp" give "3_Temp". Online samples are
            // never prefixed.
            if (groupId.HasValue && !(record.Sample is VbbOnlineSample) && record.MixedGroupRecord && groupId != 0 && groupId != MelmevoDataFile.VbbFile.GpsGroupIdentifier) additionalChannelKey = groupId.Value + "_" + additionalChannelKey;

            // Lookup order with a context: the replaced channel first, then the context-specific
            // key, then the plain key.
            if (!string.IsNullOrEmpty(contextId))
            {
                if (includeReplacedChannelByContext)
                {
                    // Finding the replaced channel key.
                    var replacedChannelKey = new Melmevo.DataSource.MelmevoChannel(additionalChannelKey, 0).GetReplacedChannelKey(record.IsVbb, contextId);
                    var replacedChannelValue = record.GetChannelValue(replacedChannelKey);
                    if (replacedChannelValue.HasValue) return replacedChannelValue.Value;
                }

                // Finding context specific channel key.
                var contextSpecificChannelKey = additionalChannelKey + "_|_ContextSpecificChannel_|_" + contextId; 
                var contexChannelValue = record.GetChannelValue(contextSpecificChannelKey);
                if (contexChannelValue.HasValue) return contexChannelValue.Value;
            }

            if (record.Sample == null)
            {
                return record.ChannelValues.ContainsKey(additionalChannelKey) ? Convert.ToDouble(record.ChannelValues[additionalChannelKey]) : (double?)null;
            }
            else
            {
                return record.Sample.GetChannelValue(additionalChannelKey);
            }
        }

        /// <summary>
        /// Gets the heading value from the GPS heading or COG channels based on what is available according to the
        /// priority set in the channel prioritiser.
        /// </summary>
        /// <param name="session">The session these records are in.</param>
        /// <returns>The user selected value between the Heading and COG channels (the one that should be used where
        /// one value is required).</returns>
        public static double? GetBestHeadingValue(this ChannelsRecord record, SessionBase session)
        {
            return session.GetBestHeadingChannelValue(record);
        }


        /// <summary>
        /// Gets the heading value from the GPS heading or COG channels based on what is available according to the
        /// priority set in the channel prioritiser.
        /// </summary>
        /// <param name="session">The session these records are in.</param>
        /// <returns>The user selected value between the Heading and COG channels (the one that should be used where
        /// one value is required).</returns>
        public static double? GetBestHeadingValue(this GNSSGroupChannelsRecord record, SessionBase session)
        {
            return session.GetBestHeadingChannelValue(record);
        }

        /// <summary>
        /// Like the string overload of GetChannelValue, but when this group has no stored value,
        /// the other group records are searched in list order.
        /// </summary>
        public static double? GetChannelValueFromAnyGroup(this GNSSGroupChannelsRecord gpsGroupRecord, string additionalChannelKey, string contextId, bool includeReplacedChannelByContext = false)
        {
            if (additionalChannelKey == ChannelNames.DayChannelName) return GetDay(gpsGroupRecord);

            if (!string.IsNullOrEmpty(contextId))
            {
                if (includeReplacedChannelByContext)
                {
                    // Finding the replaced channel key.
                    var replacedChannelKey = new Melmevo.DataSource.MelmevoChannel(additionalChannelKey, 0).GetReplacedChannelKey(gpsGroupRecord.IsVbb, contextId);
                    var replacedChannelValue = gpsGroupRecord.GetChannelValue(replacedChannelKey);
                    if (replacedChannelValue.HasValue) return replacedChannelValue.Value;
                }

                // Finding context specific channel key.
                var contextSpecificChannelKey = additionalChannelKey + "_|_ContextSpecificChannel_|_" + contextId; 
                var contexChannelValue = gpsGroupRecord.GetChannelValue(contextSpecificChannelKey);
                if (contexChannelValue.HasValue) return contexChannelValue.Value;
            }

            if (gpsGroupRecord.Sample == null)
            {
                var value = gpsGroupRecord.ChannelValues.ContainsKey(additionalChannelKey) ? Convert.ToDouble(gpsGroupRecord.ChannelValues[additionalChannelKey]) : (double?)null;

                // No value found for this GNSS group, check other groups.
                if (!value.HasValue && gpsGroupRecord.OtherGroupRecords != null)
                {
                    // No interpolation here; the first value found in another group is returned.
                    foreach (var otherGroupRecord in gpsGroupRecord.OtherGroupRecords)
                    {
                        value = otherGroupRecord.GetChannelValue(additionalChannelKey, contextId, includeReplacedChannelByContext);
                        if (value != null)
                        {
                            return value;
                        }
                    }
                }

                return value;
            }
            else
            {
                return gpsGroupRecord.Sample.GetChannelValue(additionalChannelKey);
            }
        }

        public static double? GetChannelValueFromAnyGroup(this GNSSGroupChannelsRecord gpsGroupRecord, SessionChannelInfo channel, bool includeReplacedChannelByContext = true)
        {
            if (channel == null) return null;

            return gpsGroupRecord.GetChannelValueFromAnyGroup(channel.ToMelmevoChannel(true), channel.ContextId, includeReplacedChannelByContext);
        }

        public static double? GetChannelValueFromAnyGroup(this GNSSGroupChannelsRecord gpsGroupRecord, Melmevo.DataSource.MelmevoChannel channel, string contextId, bool includeReplacedChannelByContext = true)
        {
            // A VBB channel is read from the record of its own group. If that group is missing,
            // the lookup falls through to the generic lookup below.
            if (channel is VbbMelmevoChannel vbbChannel)
            {
                if (vbbChannel.GroupId == gpsGroupRecord.GroupId)
                {
                    return gpsGroupRecord.GetChannelValue(channel, contextId, includeReplacedChannelByContext);
                }
                else
                {
                    if (gpsGroupRecord.OtherGroupRecords != null)
                    {
                        var otherChannelsRecord = gpsGroupRecord.OtherGroupRecords.Find(c => c.GroupId == vbbChannel.GroupId);
                        if (otherChannelsRecord != null) return otherChannelsRecord.GetChannelValue(channel, contextId, includeReplacedChannelByContext);
                    }
                }
            }

            // When the channel's group is not found, a standard channel is read from this record
            // only, while a named channel searches all groups.
            if (channel.StandardChannel != VBoxChannel.None) return gpsGroupRecord.GetChannelValue(channel.StandardChannel, contextId, includeReplacedChannelByContext);
            else return gpsGroupRecord.GetChannelValueFromAnyGroup(channel.Name, contextId, includeReplacedChannelByContext);
        }

        /// <summary>
        /// Builds an exportable sample from a GNSS group record of a VBB session. The standard,
        /// calculated and CAN blocks are filled in session channel order, and the calculated block
        /// stays empty.
        /// </summary>
        internal static Sample ToSample(this GNSSGroupChannelsRecord record, VbbSession session, List<SessionChannelInfo> listOfCalculatedAndContextBasedChannelsToIncludeInExport = null, bool applyPrefixToExportedCalculatedChannels = false, Dictionary<int, ChannelsRecord> previousOtherGroupChannelRecords = null)
        {
            var standardChannelsBlock = new StandardChannels();
            var calculatedChannelsBlock = new CalculatedChannels();
            var canChannelsBlock = new CanChannels();

            standardChannelsBlock.Channels.Add(new Melmevo.DataSource.MelmevoChannel(string.Empty, record.GetUtcTime(), VBoxChannel.Time));
            // The day channel is added only on a plain export. When a calculated list is given,
            // the day is not written to the CAN block.
            if (listOfCalculatedAndContextBasedChannelsToIncludeInExport == null) canChannelsBlock.Channels.Add(new Melmevo.DataSource.MelmevoChannel(ChannelNames.DayChannelName, record.GetDay()));

            // A full export walks every channel, while an export with a calculated list uses the
            // session-level channels that are not auto-calculated. The calculated ones are
            // appended from the list at the end.
            var channelsToCheck = listOfCalculatedAndContextBasedChannelsToIncludeInExport == null ? session.AllAvailableChannels : session.AvailableSessionLevelChannels.Where(c => !c.IsAutoCalculatedChannel);

            foreach (var channel in channelsToCheck)
            {
                if (record.ChannelValues.ContainsKey(channel.ChannelKey))
                {
                    var channelAndValue = channel.ToMelmevoChannel();
                    if (channelAndValue.StandardChannel == VBoxChannel.Time)
                    {
                        continue; // UTC Time is automatically added already in the method call above.
                    }
                    // A missing value is written as 0 rather than NaN here, unlike in the
                    // other-group branches.
                    channelAndValue.Value = record.GetChannelValue(channel).GetValueOrDefault();
                    if (channelAndValue.StandardChannel == VBoxChannel.SolutionType || channelAndValue.Name == "Solution Type")
                    {
                        // A solution type strictly between 1 and 2^32 - 1 adds 128 to the GPS
                        // speed channel already in the standard block. This can only happen if the
                        // speed channel was added earlier in the loop, so the order of
                        // channelsToCheck decides whether the flag is applied.
                        bool skipNMEAParse = channelAndValue.Value < (Math.Pow(2, 32) - 1) && channelAndValue.Value > 1;
                        if (skipNMEAParse)
                        {
                            var gpsSpeed = standardChannelsBlock.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                            if (gpsSpeed != null)
                            {
                                // The flag is added on top of the speed value, so running this
                                // export twice on the same channel object would add it twice.
                                gpsSpeed.Value += 128;
                            }
                        }
                    }
                    if (channelAndValue.StandardChannel == VBoxChannel.CorrectedGpsSpeedMph)
                    {
                        // GpsSpeedMph has its MSB bit set to 1 if correction is applied.
                        double correctedSpeedStatus = record.GetChannelValue(VBoxChannel.CorrectedGpsSpeedMph) ?? 0;
                        if (correctedSpeedStatus != 0)
                        {
                            var gpsSpeed = standardChannelsBlock.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                            if (gpsSpeed != null)
                            {
                                // The correction flag adds 256 to GPS speed. Like the other flags,
                                // it depends on GPS speed being in the block already. The
                                // corrected speed channel is never added to the block itself.
                                gpsSpeed.Value += 256;
                            }
                        }
                    }
                    else if (channelAndValue.StandardChannel == VBoxChannel.SpeedsGpsAltitudeKm)
                    {
                        // The altitude flag adds 32 to an altitude channel that is already in the
                        // standard block. This branch never adds that channel, so the flag applies
                        // only if another entry already put it there.
                        double gpsAltitudeKm = record.GetChannelValue(VBoxChannel.SpeedsGpsAltitudeKm) ?? 0;
                        if (gpsAltitudeKm != 0)
                        {
                            var gpsAltitude = standardChannelsBlock.Channels.Find(c => c.StandardChannel == VBoxChannel.SpeedsGpsAltitudeKm);
                            if (gpsAltitude != null)
                            {
                                gpsAltitude.Value += 32;
                            }
                        }
                    }
                    else if (channelAndValue.StandardChannel != VBoxChannel.None)
                    {
                        standardChannelsBlock.Channels.Add(channelAndValue);
                    }
                    else
                    {
                        if (channel.IsKalmanFilterStatusChannel) channelAndValue.Name = ChannelNames.KalmanFilterStatusChannelName;
                        canChannelsBlock.Channels.Add(channelAndValue);
                    }
                }
                else if (channel.IsVbbAscChannel)
                {
                    // ASC channels are not in the record's dictionary, so their value is looked up
                    // in the session at this record's full UTC time.
                    var value = vbbservice.GetAscChannelValueAt(session, channel, record.GetUtcTimeIncludingDay());
                    var channelAndValue = channel.ToMelmevoChannel();
                    channelAndValue.Value = value;
                    canChannelsBlock.Channels.Add(channelAndValue);
                }
                else if (record.OtherGroupRecords != null)
                {
                    bool found = false;
                    foreach (var otherGroupRecord in record.OtherGroupRecords)
                    {
                        if (otherGroupRecord.ChannelValues.ContainsKey(channel.ChannelKey))
                        {
                            // The longitudinal box speed flag adds 64 to GPS speed in the standard
                            // block and is not exported as its own channel.
                            if (channel.ChannelKey == VBoxChannel.LonBoxSpeedKmh.GetVbbChannelKey())
                            {
                                var bitState1 = otherGroupRecord.GetChannelValue(channel) ?? 0;
                                if (bitState1 != 0)
                                {
                                    var lonBoxSpeed = standardChannelsBlock.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
                                    if (lonBoxSpeed != null)
                                    {
                                        lonBoxSpeed.Value += 64;
                                    }
                                }
                                found = true;
                                break;
                            }
                            else if (string.Compare(channel.ChannelKey, VBoxChannel.Shx1DigitalInputState.GetVbbChannelKey(), true) == 0)
                            {
                                var value = otherGroupRecord.GetChannelValue(channel) ?? 0;
                                var digitalInputChannel = standardChannelsBlock.Channels.Find(c => c.StandardChannel == VBoxChannel.Shx1DigitalInputState);

                                // The digital input and output channels are created on demand, so
                                // a later group record overwrites the value rather than adding a
                                // second entry.
                                if (digitalInputChannel == null)
                                {
                                    digitalInputChannel = new Melmevo.DataSource.MelmevoChannel(string.Empty, 0, VBoxChannel.Shx1DigitalInputState);
                                    standardChannelsBlock.Channels.Add(digitalInputChannel);
                                }
                                digitalInputChannel.Value = value;
                                found = true;
                                break;
                            }
                            else if (string.Compare(channel.ChannelKey, VBoxChannel.Shx1DigitalOutput.GetVbbChannelKey(), true) == 0)
                            {
                                var value = otherGroupRecord.GetChannelValue(channel) ?? 0;
                                var digitalOutputChannel = standardChannelsBlock.Channels.Find(c => c.StandardChannel == VBoxChannel.Shx1DigitalOutput);

                                if (digitalOutputChannel == null)
                                {
                                    digitalOutputChannel = new Melmevo.DataSource.MelmevoChannel(string.Empty, 0, VBoxChannel.Shx1DigitalOutput);
                                    standardChannelsBlock.Channels.Add(digitalOutputChannel);
                                }
                                digitalOutputChannel.Value = value;
                                found = true;
                                break;
                            }
                            else
                            {
                                // Previous records are keyed by group id. A group with no entry,
                                // or a null dictionary, keeps the latest value of that group
                                // without interpolation.
                                var previousOtherGroupRecord = previousOtherGroupChannelRecords?.TryGetValue(otherGroupRecord.GroupId, out var rec) == true ? rec : null;
                                var laterValue = otherGroupRecord.GetChannelValue(channel) ?? double.NaN;

                                if (previousOtherGroupRecord != null)
                                {
                                    var earlierValue = previousOtherGroupRecord.GetChannelValue(channel) ?? double.NaN;
                                    // Interpolation runs only when both values are known and
                                    // differ by more than 1e-11. When they are equal it returns
                                    // the same value anyway, and when either is NaN the later
                                    // value is kept as it is. The denominator depends on the two
                                    // group records having different times.
                                    if (!(double.IsNaN(laterValue) || double.IsNaN(earlierValue)) && Maths.Compare(laterValue, earlierValue, epsilon: 1e-11) != Test.Equal)
                                    {
                                        // Linear interpolation of the other group's value back to
                                        // this record's time. For example, earlier 10 at t=100.0
                                        // and later 20 at t=100.4 with this record at t=100.1
                                        // gives 10 + 10 * (0.1 / 0.4) = 12.5. This formula weights
                                        // by the distance from the earlier record. So a record time
                                        // close to the later record moves the result toward the
                                        // later value.
                                        var interpValue = earlierValue + (laterValue - earlierValue) * (record.GetUtcTimeIncludingDay() - previousOtherGroupRecord.GetUtcTimeIncludingDay()) / (otherGroupRecord.GetUtcTimeIncludingDay() - previousOtherGroupRecord.GetUtcTimeIncludingDay());
                                        laterValue = interpValue;
                                    }
                                }

                                var rcChannel = channel.ToMelmevoChannel();
                                rcChannel.Value = laterValue;
                                canChannelsBlock.Channels.Add(rcChannel);
                                found = true;
                                break;
                            }
                        }
                    }
                    // A channel that no other group has is still exported as NaN, so every sample
                    // keeps the same channel set.
                    if (!found)
                    {
                        var canChannel = channel.ToMelmevoChannel();
                        canChannel.Value = double.NaN;
                        canChannelsBlock.Channels.Add(canChannel);
                    }
                }
                else
                {
                    // Without other group records, only non-standard channels with group id above
                    // 1 get a NaN placeholder. All other channels are left out of the sample.
                    if (channel.GroupId > 1 && channel.StandardChannel == VBoxChannel.None)
                    {
                        var canChannel = channel.ToMelmevoChannel();
                        canChannel.Value = double.NaN;
                        canChannelsBlock.Channels.Add(canChannel);
                    }
                }
            }

            // Fetching context-based values.
            if (listOfCalculatedAndContextBasedChannelsToIncludeInExport != null)
            {
                foreach (var channel in listOfCalculatedAndContextBasedChannelsToIncludeInExport)
                {
                    // The value is read from any group with replaced channels included, and a
                    // missing value becomes 0.
                    var channelAndValue = new Melmevo.DataSource.MelmevoChannel(channel.ChannelName, record.GetChannelValueFromAnyGroup(channel, true).GetValueOrDefault(), channel.Units);

                    // Applying prefix to calculated channel if needed.
                    if (applyPrefixToExportedCalculatedChannels)
                    {
                        string exportedChannelName = "Exported_" + channelAndValue.Name;
                        bool alreadyExists = canChannelsBlock.Channels.Any(c => c.Name == exportedChannelName);
                        int index = 2;

                        // Names get a numeric suffix until they are unique within the CAN block.
                        // For example, with "Exported_X" and "Exported_X_2" already present, the
                        // name becomes "Exported_X_3". Channel names added earlier in the same
                        // block count as clashes.
                        while (alreadyExists)
                        {
                            exportedChannelName = "Exported_" + channelAndValue.Name + "_" + index;
                            alreadyExists = canChannelsBlock.Channels.Any(c => c.Name == exportedChannelName);
                            index++;
                        }

                        channelAndValue.Name = exportedChannelName;
                    }
                    canChannelsBlock.Channels.Add(channelAndValue);
                }
            }

            return new Sample(standardChannelsBlock, calculatedChannelsBlock, canChannelsBlock);
        }

        /// <summary>
        /// Copies values into the given channels in place. Channels without a match keep their
        /// current value. A VBB channel of another group is skipped when the values come from the
        /// dictionary.
        /// </summary>
        public static void PopulateChannelValuesFromRecord(this ChannelsRecord record, List<Melmevo.DataSource.MelmevoChannel> channelsToPopulate)
        {
            if (record.Sample != null)
            {
                foreach (var chnl in channelsToPopulate)
                {
                    Melmevo.DataSource.MelmevoChannel channelToAssignFrom = null;

                    if (chnl.StandardChannel == VBoxChannel.None)
                    {
                        // CAN channels are matched by name before calculated channels, so a CAN
                        // channel wins when both share a name.
                        channelToAssignFrom = record.Sample.CanChannels.Channels.Find(c => c.Name == chnl.Name);
                        if (channelToAssignFrom == null)
                        {
                            channelToAssignFrom = record.Sample.CalculatedChannels.Channels.Find(c => c.Name == chnl.Name);
                        }
                    }
                    else
                    {
                        channelToAssignFrom = record.Sample.StandardChannels.Channels.Find(c => c.StandardChannel == chnl.StandardChannel);
                    }

                    if (channelToAssignFrom != null)
                    {
                        chnl.Value = channelToAssignFrom.Value;
                    }
                }
            }
            else if (record.ChannelValues != null)
            {
                foreach (var chnl in channelsToPopulate)
                {
                    var vbbChnl = chnl as VbbMelmevoChannel;
                    if (vbbChnl != null && vbbChnl.GroupId != record.GroupId)
                    {
                        continue;
                    }

                    var vbbChannelKey = chnl.GetVbbChannelKey();
                    if (record.ChannelValues.ContainsKey(vbbChannelKey))
                    {
                        chnl.Value = record.ChannelValues[vbbChannelKey];
                    }
                }
            }
        }

        /// <summary>
        /// Returns the specified <see cref="Sample"/>.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="session">The session.</param>
        /// <returns>The specified <see cref="Sample"/>.</returns>
        public static Sample ToSample(this ChannelsRecord record, SessionBase session)
        {
            if (session is VbbSession vbbSession)
            {
                // In VBB sessions only GNSS group records can become samples, and any other record
                // yields null.
                if (record is GNSSGroupChannelsRecord gpsRecord) return gpsRecord.ToSample(vbbSession);
                else return null;
            }
            else return record.Sample;
        }

        /// <summary>
        /// Returns the specified samples.
        /// </summary>
        /// <param name="records">The records.</param>
        /// <param name="session">The session.</param>
        /// <returns>The specified samples.</returns>
        public static IEnumerable<Sample> ToSamples(this IEnumerable<ChannelsRecord> records, SessionBase session)
        {
            // Records that are not GNSS group records are skipped. Each record yielded is built
            // through ToSample, so in non-VBB sessions the existing sample is yielded.
            foreach (var record in records)
            {
                if (record is GNSSGroupChannelsRecord gpsRecord)
                {
                    var sample = record.ToSample(session);
                    yield return sample;
                }
            }
        }

        /// <summary>
        /// Keeps the existing values of this record and adds only the keys it lacks. If either
        /// dictionary is null, nothing changes.
        /// </summary>
        private static ChannelsRecord Merge(this ChannelsRecord record, ChannelsRecord another)
        {
            if (record.ChannelValues != null && another.ChannelValues != null)
            {
                foreach (var item in another.ChannelValues)
                {
                    if (!record.ChannelValues.ContainsKey(item.Key))
                    {
                        record.ChannelValues.Add(item.Key, item.Value);
                    }
                }
            }
            return record;
        }

        /// <summary>
        /// This method retrieves a value from the specified channel within a channels record, and populates it on the channel passed in.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="session">The session these records are in.</param>
        /// <param name="channel">The channel whos value to retrieve from a channels record and write to in the return data.</param>
        /// <param name="context">If the channel being retrieved is part of a context, the context id of this context.</param>
        /// <param name="includeReplacedChannelByContext"><c>True</c> if the replacement channel value is to be fetched if the channel is being replaced.</param>
        /// <returns>A melmevo channel containing the value retrieved from the specified channel. If the channel itself cannot be found,
        /// null is returned.</returns>
        public static Melmevo.DataSource.MelmevoChannel GetMelmevoChannelAndValue(this ChannelsRecord record, SessionBase session, Melmevo.DataSource.MelmevoChannel channel, string context, bool includeReplacedChannelByContext = true)
        {
            // The VBB group id is passed on so that the definition is taken from the matching
            // group.
            if (channel.StandardChannel != VBoxChannel.None) return record.GetMelmevoChannelAndValue(session, channel.StandardChannel, context, includeReplacedChannelByContext, (channel as VbbMelmevoChannel)?.GroupId);
            else return record.GetMelmevoChannelAndValue(session, channel.Name, context, includeReplacedChannelByContext, (channel as VbbMelmevoChannel)?.GroupId);
        }

        /// <summary>
        /// This method retrieves a value from the specified channel within a channels record, and populates it on the channel passed in.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="session">The session these records are in.</param>
        /// <param name="channel">The standard channel whos value to retrieve from a channels record and write to in the return data.</param>
        /// <param name="context">If the channel being retrieved is part of a context, the context id of this context.</param>
        /// <param name="includeReplacedChannelByContext"><c>True</c> if the replacement channel value is to be fetched if the channel is being replaced.</param>
        /// <returns>A melmevo channel containing the value retrieved from the specified channel. If the channel itself cannot be found,
        /// null is returned.</returns>
        public static Melmevo.DataSource.MelmevoChannel GetMelmevoChannelAndValue(this ChannelsRecord record, SessionBase session, VBoxChannel channel, string context, bool includeReplacedChannelByContext = true, int? channelGroupId = null)
        {
            Melmevo.DataSource.MelmevoChannel channelAndValue = null;
            // VBB sessions and sample-less records take the definition from the session channel
            // list, and others take a copy of the sample's channel. The result is always a new
            // object, and its value is then overwritten.
            if (session is VbbSession vbbSess || record.Sample == null)
            {
                var vbbChannel = session.AvailableSessionLevelChannels.Find(c => c.StandardChannel == channel && (!channelGroupId.HasValue || c.GroupId == channelGroupId.Value));
                if (vbbChannel != null)
                {
                    channelAndValue = vbbChannel.ToMelmevoChannel();
                }
            }
            else
            {
                channelAndValue = record.Sample.StandardChannels.Channels.Find(c => c.StandardChannel == channel)?.Clone();
            }

            if (channelAndValue != null)
            {
                // A missing value is written as 0 rather than left unset.
                channelAndValue.Value = record.GetChannelValue(channel, context, includeReplacedChannelByContext).GetValueOrDefault();
            }

            return channelAndValue;
        }


        /// <summary>
        /// This method retrieves a value from the specified channel within a channels record, and populates it on the channel passed in.
        /// </summary>
        /// <param name="record">The channels record used to retrieve the value from.</param>
        /// <param name="session">The session these records are in.</param>
        /// <param name="additionalChannelName">The additional channel name to retrieve from a channels record and write to in the return data.</param>
        /// <param name="context">If the channel being retrieved is part of a context, the context id of this context.</param>
        /// <param name="includeReplacedChannelByContext"><c>True</c> if the replacement channel value is to be fetched if the channel is being replaced.</param>
        /// <returns>A melmevo channel containing the value retrieved from the specified channel. If the channel itself cannot be found,
        /// null is returned.</returns>
        public static Melmevo.DataSource.MelmevoChannel GetMelmevoChannelAndValue(this ChannelsRecord record, SessionBase session, string additionalChannelName, string context, bool includeReplacedChannelByContext = false, int? channelGroupId = null)
        {
            Melmevo.DataSource.MelmevoChannel channelAndValue = null;
            if (session is VbbSession vbbSess || record.Sample == null)
            {
                // The first session channel with a matching key wins, optionally limited to the
                // given group.
                var vbbChannel = session.AvailableSessionLevelChannels.Find(c => c.ChannelKey == additionalChannelName && (!channelGroupId.HasValue || c.GroupId == channelGroupId.Value));
                if (vbbChannel != null)
                {
                    channelAndValue = vbbChannel.ToMelmevoChannel();
                    if (vbbChannel != null)
                    {
                        channelAndValue = vbbChannel.ToMelmevoChannel();
                    }
                }
            }
            else
            {
                channelAndValue = record.Sample.CanChannels.Channels.Find(c => c.Name == additionalChannelName)?.Clone();
                if (channelAndValue == null)
                {
                    channelAndValue = record.Sample.CalculatedChannels.Channels.Find(c => c.Name == additionalChannelName)?.Clone();
                }
            }

            // Finding context specific channel definition.
            if (!string.IsNullOrEmpty(context))
            {
                // The context definition matches on the key prefix "name_|_". It replaces the
                // channel found above with a new channel that has zero value and the context's
                // units.
                var contextChannelDef = session.GetContextBasedChannels(context).FirstOrDefault(c => c.ChannelKey.StartsWith(additionalChannelName + "_|_") && (!channelGroupId.HasValue || c.GroupId == channelGroupId.Value));
                if (contextChannelDef != null)
                {
                    // The CAN channel is just replaced or coerced/restricted.
                    channelAndValue = session is VbbSession ?
                        new VbbMelmevoChannel(additionalChannelName, contextChannelDef.Units, 0, contextChannelDef.GroupId, contextChannelDef.GroupName) :
                        new Melmevo.DataSource.MelmevoChannel(additionalChannelName, 0, contextChannelDef.Units);
                }
            }

            if (channelAndValue != null)
            {
                channelAndValue.Value = record.GetChannelValue(additionalChannelName, context, includeReplacedChannelByContext).GetValueOrDefault();
            }

            return channelAndValue;
        }

        public static int GetDay(this ChannelsRecord record)
        {
            // Without a sample, the day is the whole number of days in the stored UTC-with-day
            // seconds. For example, 172800.5 / 86400 truncates to 2. The UTC key is required to be
            // present.
            return (int)(record.Sample != null ? record.Sample.GetChannelValue(ChannelNames.DayChannelName).Value : record.ChannelValues[VBoxChannel.Time.GetVbbChannelKey()] / 86400);
        }

        /// <summary>
        /// Returns the UTC time including day of this sample.
        /// </summary>
        public static double GetUtcTimeIncludingDay(this ChannelsRecord record)
        {
            // Without a sample, the stored UTC value already includes the day. Reading it throws
            // if the key is missing.
            return record.Sample != null ? (double)record.Sample.GetUtcTimeIncludingDay().Value : record.ChannelValues[VBoxChannel.Time.GetVbbChannelKey()];
        }

        /// <summary>
        /// Returns the UTC time including day of this sample against the specified group id.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="groupId">The group id.</param>
        /// <returns>The UTC time including day of this sample against the specified group id.</returns>
        internal static double? GetUtcTimeIncludingDay(this GNSSGroupChannelsRecord record, int groupId)
        {
            // The GPS group is this record itself. For other groups the method returns null when
            // that group's record, or the list, is absent.
            if (groupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier) return record.GetUtcTimeIncludingDay();
            else return record.OtherGroupRecords?.Find(c => c.GroupId == groupId)?.GetUtcTimeIncludingDay();
        }

        /// <summary>
        /// Returns the GPS heading.
        /// </summary>
        public static AngleDegrees? GetGpsHeading(this GNSSGroupChannelsRecord gpsrecord)
        {
            return gpsrecord.GetGpsHeading(null);
        }

        /// <summary>
        /// Returns the GPS heading.
        /// </summary>
        public static AngleDegrees? GetGpsHeading(this GNSSGroupChannelsRecord gpsrecord, string contextId)
        {
            var heading = gpsrecord.GetChannelValue(VBoxChannel.Heading, contextId);
            // Null is kept when the heading is missing.
            return heading.HasValue ? (AngleDegrees?)heading : null;
        }

        /// <summary>
        /// Returns the location.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        public static Geodetic? GetLocation(this GNSSGroupChannelsRecord record, SessionBase session)
        {
            // Latitude and longitude are stored in minutes, so they are divided by 60 and
            // converted to radians. For example, 3000 minutes gives 50 degrees. A missing altitude
            // becomes 0.
            var lat = record.GetChannelValueFromAnyGroup(session.LatitudeChannel, null);
            var lon = record.GetChannelValueFromAnyGroup(session.LongitudeChannel, null);
            // A null longitude stays null after negation.
            if (session.InvertLongitude) lon = -lon;
            var alt = record.GetChannelValue(VBoxChannel.Height);

            if (!lat.HasValue || !lon.HasValue)
            {
                return null;
            }

            return new Geodetic(latitude: lat.Value * AngleConstants.DegreeToRadians / 60,
                                longitude: lon.Value * AngleConstants.DegreeToRadians / 60,
                                altitude: alt ?? 0);
        }

        /// <summary>
        /// Returns the target vehicle position.
        /// </summary>
        /// <param name="gpsrecord">The gpsrecord.</param>
        /// <param name="session">The session.</param>
        /// <param name="otherVehiclKey">The other vehicl key.</param>
        /// <returns></returns>
        public static (double? LateralOffset, double? LongitudinalOffset, double? HeadingOffset, double? Speed) GetTargetVehiclePosition(this GNSSGroupChannelsRecord gpsrecord, SessionBase session, string otherVehiclKey)
        {
            // Both the "diff" and "dif" spellings are matched, case-insensitively. The first
            // session channel whose key starts with the prefix wins.
            var lateralOffSetChannel = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey.StartsWith("Latdiff-" + otherVehiclKey, System.StringComparison.InvariantCultureIgnoreCase) || c.ChannelKey.StartsWith("Latdif-" + otherVehiclKey, System.StringComparison.InvariantCultureIgnoreCase));
            var longitudinalOffsetChannel = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey.StartsWith("Lngdiff-" + otherVehiclKey, System.StringComparison.InvariantCultureIgnoreCase) || c.ChannelKey.StartsWith("Lngdif-" + otherVehiclKey, System.StringComparison.InvariantCultureIgnoreCase));
            var yawChannel = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey.StartsWith("Yawdiff-" + otherVehiclKey, System.StringComparison.InvariantCultureIgnoreCase) || c.ChannelKey.StartsWith("Yawdif-" + otherVehiclKey, System.StringComparison.InvariantCultureIgnoreCase));
            var speedChannel = session.AvailableSessionLevelChannels.FirstOrDefault(c => c.ChannelKey.StartsWith("Spd-" + otherVehiclKey, System.StringComparison.InvariantCultureIgnoreCase));

            var lateral = lateralOffSetChannel == null ? null : gpsrecord.GetChannelValueFromAnyGroup(lateralOffSetChannel);
            var longitudinal = longitudinalOffsetChannel == null ? null : gpsrecord.GetChannelValueFromAnyGroup(longitudinalOffsetChannel);
            var heading = yawChannel == null ? null : gpsrecord.GetChannelValueFromAnyGroup(yawChannel);
            var speed = speedChannel == null ? null : gpsrecord.GetChannelValueFromAnyGroup(speedChannel);

            return (lateral, longitudinal, heading, speed);
        }

        /// <summary>
        /// Returns the UTC time of this sample.
        /// </summary>
        public static double GetUtcTime(this ChannelsRecord record)
        {
            // Without a sample, the time of day is the full UTC value minus whole days. For
            // example, 172800.5 - 2 * 86400 = 0.5.
            return record.Sample == null ? record.ChannelValues[VBoxChannel.Time.GetVbbChannelKey()] - (record.GetDay() * 86400) : (double)record.Sample.GetUtcTime().GetValueOrDefault();
        }

        /// <summary>
        /// Determines whether this instance is empty.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>
        ///   <c>true</c> if the specified is empty; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsEmpty(this ChannelsRecord record)
        {
            // A record counts as empty only when it has no dictionary values and no standard
            // sample channels.
            return (record.ChannelValues == null || record.ChannelValues.Count == 0) && (record.Sample?.StandardChannels?.Channels == null || record.Sample.StandardChannels.Channels.Count == 0);
        }

        /// <summary>
        /// Determines whether [is trigger channel group] [the specified record].
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public static bool IsTriggerChannelGroup(this ChannelsRecord record)
        {
            // Records with a sample always count as trigger groups. Otherwise only group id 40
            // does.
            return record.Sample == null ? record.GroupId == 40 : true;
        }
        /// <summary>
        /// Performs the specified action on each of the ChannelRecord objects in the specified collection.
        /// </summary>
        /// <param name="records">The collection of records.</param>
        /// <param name="action">The action to perform.</param>
        public static void ForEach(this IEnumerable<ChannelsRecord> records, Action<ChannelsRecord> action)
        {
            foreach (var record in records)
            {
                action(record);
            }
        }

        public static ChannelsRecord AddOrModifyChannelValue(this ChannelsRecord channelsrecord, SessionBase session, Melmevo.DataSource.MelmevoChannel channelAndValue, string contextId, bool isLinearChannel = false)
        {
            // Session types other than VBB and in-memory are left unchanged.
            if (session is VbbSession vbbSession)
            {
                vbbservice.AddChannelValue(vbbSession, channelsrecord, channelAndValue, isLinearChannel, contextId);
            }
            else if (session is InMemorySessionBase inmSession)
            {
                inmservice.AddChannelValue(inmSession, channelsrecord, channelAndValue, isLinearChannel, contextId);
            }
            return channelsrecord;
        }

        /// <summary>
        /// Adds or modifies channel value within the <see cref="ChannelsRecord"/>. This change is temporary and is not synced to the session file.
        /// </summary>
        /// <param name="channelsrecord">The channels record.</param>
        /// <param name="channelAndValue">The channel, with the associated value.</param>
        /// <param name="contextId">The context id.</param>
        /// <returns>
        /// The modified <see cref="ChannelsRecord"/>.
        /// </returns>
        public static ChannelsRecord AddOrModifyChannelValueTemporarilyInRecord(this ChannelsRecord channelsrecord, Melmevo.DataSource.MelmevoChannel channelAndValue, string contextId)
        {
            // Sample-less records use the VBB key and records with a sample use the channel key. A
            // context appends the same suffix that the context-specific reads look for.
            var channelKey = channelsrecord.Sample == null ? channelAndValue.GetVbbChannelKey() : channelAndValue.GetKey();
            if (!string.IsNullOrEmpty(contextId))
            {
                channelKey += "_|_ContextSpecificChannel_|_" + contextId;
            }

            // The dictionary is required to be non-null. An existing key is overwritten, so
            // repeated calls keep one value.
            if (channelsrecord.ChannelValues.ContainsKey(channelKey))
            {
                channelsrecord.ChannelValues[channelKey] = channelAndValue.Value;
            }
            else
            {
                channelsrecord.ChannelValues.Add(channelKey, channelAndValue.Value);
            }

            return channelsrecord;
        }

        /// <summary>
        /// Gets the channel value that was assigned using <see cref="AddOrModifyChannelValueTemporarilyInRecord"/>.
        /// </summary>
        /// <param name="channelsrecord">The channels record.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>The value for this channel if found; null otherwise.</returns>
        public static double? GetTemporaryChannelValue(this ChannelsRecord channelsrecord, Melmevo.DataSource.MelmevoChannel channel)
        {
            // The context suffix is not applied here, so context-specific temporary values are not
            // found by this read.
            var channelKey = channelsrecord.Sample == null ? channel.GetVbbChannelKey() : channel.GetKey();
            if (channelsrecord.ChannelValues.ContainsKey(channelKey)) return channelsrecord.ChannelValues[channelKey];

            return null;
        }

        public static ChannelsRecord ReplaceChannelValue(this ChannelsRecord channelsrecord, SessionBase session, string contextId, Melmevo.DataSource.MelmevoChannel channelAndValue)
        {
            if (session is VbbSession vbbSession)
            {
                vbbservice.ReplaceChannelValue(vbbSession, contextId, channelsrecord, channelAndValue);
            }
            else if (session is InMemorySessionBase inmSession)
            {
                inmservice.ReplaceChannelValue(inmSession, contextId, channelsrecord, channelAndValue);
            }
            return channelsrecord;
        }

        /// <summary>
        /// Computes the number of samples from the record's position to the start of the group's samples.
        /// Then sets a value in the sample at this position.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="group">The group.</param>
        /// <param name="definition">The definition.</param>
        /// <param name="value">The value.</param>
        internal static void SetAdditionalChannelValue(this ChannelsRecord record, MelmevoDataFile.VbbFile.ChannelGroupDefinition group, MelmevoDataFile.VbbFile.ChannelDefinition definition, double value)
        {
            // The offset is the record's file position relative to the group's current position.
            group.SetAdditionalChannelValue(definition, value, record.VbbRecordPosition - group.CurrentPosition);
        }

        public static bool HasLocation(this ChannelsRecord record, SessionBase session)
        {
            return record.HasLocation(session, out _, out _);
        }

        /// <summary>
        /// A location counts as present when either coordinate is non-zero, and missing values read
        /// as 0. A position exactly at 0,0 therefore reads as no location.
        /// </summary>
        public static bool HasLocation(this ChannelsRecord record, SessionBase session, out Melmevo.DataSource.LatitudeMinutes latitude, out Melmevo.DataSource.LongitudeMinutes longitude)
        {
            var longitudeMultiplier = session.InvertLongitude ? -1 : 1;
            if (record is GNSSGroupChannelsRecord gpsChannelsRecord)
            {
                latitude = (Melmevo.DataSource.LatitudeMinutes)gpsChannelsRecord.GetChannelValueFromAnyGroup(session.LatitudeChannel, null).GetValueOrDefault();
                longitude = (Melmevo.DataSource.LongitudeMinutes)(longitudeMultiplier * gpsChannelsRecord.GetChannelValueFromAnyGroup(session.LongitudeChannel, null).GetValueOrDefault());
            }
            else
            {
                latitude = (Melmevo.DataSource.LatitudeMinutes)record.GetChannelValue(session.LatitudeChannel).GetValueOrDefault();
                longitude = (Melmevo.DataSource.LongitudeMinutes)(longitudeMultiplier * record.GetChannelValue(session.LongitudeChannel).GetValueOrDefault());
            }

            return (double)latitude != 0 || (double)longitude != 0;
        }

        /// <summary>
        /// Returns a clone in memory of this <see cref="ChannelsRecord"/>. The RecordPosition property will be reset to 0 automatically.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>A clone in memory of this <see cref="ChannelsRecord"/>.</returns>
        public static ChannelsRecord CloneChannelValues(this ChannelsRecord record)
        {
            // The sample path keeps the mixed-group flag, but the dictionary path copies only the
            // group id.
            if (record.Sample != null) return new ChannelsRecord(record.Sample.Clone()) { MixedGroupRecord = record.MixedGroupRecord, GroupId = record.GroupId };
            else return new ChannelsRecord(record.ChannelValues.ToDictionary(c => c.Key, d => d.Value), record.isNonVbb) { GroupId = record.GroupId };
        }

        /// <summary>
        /// Gets the interpolated record.
        /// </summary>
        /// <param name="startingRecord">The starting record.</param>
        /// <param name="endingRecord">The ending record.</param>
        /// <param name="interpolateAt">The interpolate at.</param>
        /// <returns>The interpolated record.</returns>
        public static ChannelsRecord GetInterpolatedRecord(this ChannelsRecord startingRecord, ChannelsRecord endingRecord, TimeSeconds interpolateAt)
        {
            var timeAtStartingRecord = startingRecord.GetUtcTimeIncludingDay();
            var timeAtEndingRecord = endingRecord.GetUtcTimeIncludingDay();

            // Times outside the two records, including a reversed pair, yield null.
            if ((double)interpolateAt < timeAtStartingRecord || (double)interpolateAt > timeAtEndingRecord)
            {
                return null;
            }

            var difference = timeAtEndingRecord - timeAtStartingRecord;
            if (difference < 0)
            {
                return null;
            }
            else if (difference == 0)
            {
                return startingRecord;
            }

            // For example, records at 10.0 and 10.2 interpolated at 10.05 give a ratio of 0.25.
            double ratio = ((double)interpolateAt - timeAtStartingRecord) / difference;
            return GetInterpolatedRecordByRatio(startingRecord, endingRecord, ratio);
        }

        private static ChannelsRecord GetInterpolatedRecordByRatio(ChannelsRecord startingRecord, ChannelsRecord endingRecord, double ratio)
        {
            if (startingRecord.Sample != null && endingRecord.Sample != null)
            {
                var sample = GetInterpolatedRecordByRatio(startingRecord.Sample, endingRecord.Sample, ratio);
                // Sample interpolation always produces a GNSS group record, and the group id and
                // flags are not carried over.
                return new GNSSGroupChannelsRecord(sample);
            }
            else
            {
                var dictionary = GetInterpolatedRecordByRatio(startingRecord.ChannelValues, endingRecord.ChannelValues, ratio);
                return new ChannelsRecord(dictionary, startingRecord.isNonVbb);
            }
        }

        /// <summary>
        /// Gets the interpolated record by ratio.
        /// </summary>
        /// <param name="startingSample">The starting sample.</param>
        /// <param name="endingSample">The ending sample.</param>
        /// <param name="ratio">The ratio.</param>
        /// <returns>The interpolated record.</returns>
        private static Dictionary<string,double> GetInterpolatedRecordByRatio(Dictionary<string, double> startingSample, Dictionary<string, double> endingSample, double ratio)
        {
            Dictionary<string, double> interpolatedRecord = new Dictionary<string, double>();

            // Only keys of the starting record are produced. Keys present only in the ending
            // record are dropped, and keys missing from the ending record become 0.
            foreach (string key in startingSample.Keys)
            {
                if(!endingSample.ContainsKey(key))
                {
                    interpolatedRecord.Add(key, 0);
                }
                else
                {
                    double interpolatedValue = startingSample[key] + (endingSample[key] - startingSample[key]) * ratio;

                    // Some channel types are integer type channel and so the value needs to be rounded and assigned.
                    // For example: GPS Quality channels which determines the status of the solution (2D, 3D, or no fix).
                    var channelAndValue = new Melmevo.DataSource.MelmevoChannel(key, 0);
                    if (channelAndValue.IsIntegerChannel())
                    {
                        interpolatedValue = Math.Round(interpolatedValue, 0);
                    }

                    interpolatedRecord.Add(key, interpolatedValue);
                }
            }

            return interpolatedRecord;
        }

        /// <summary>
        /// Gets the interpolated record by ratio.
        /// </summary>
        /// <param name="startingSample">The starting sample.</param>
        /// <param name="endingSample">The ending sample.</param>
        /// <param name="ratio">The ratio.</param>
        /// <returns>The interpolated record.</returns>
        private static Sample GetInterpolatedRecordByRatio(Sample startingSample, Sample endingSample, double ratio)
        {
            // The starting sample is cloned so that the interpolation does not change it.
            Sample interpolatedRecord = startingSample.Clone();

            if (interpolatedRecord.StandardChannels != null)
            {
                foreach (Melmevo.DataSource.MelmevoChannel channel in interpolatedRecord.StandardChannels.Channels)
                {
                    var endingChannel = endingSample.StandardChannels.Channels.Find(c => c.StandardChannel == channel.StandardChannel);
                    if (endingChannel != null)
                    {
                        channel.Value = channel.Value + (endingChannel.Value - channel.Value) * ratio;

                        // Some channel types are integer type channel and so the value needs to be rounded and assigned.
                        // For example: GPS Quality channels which determines the status of the solution (2D, 3D, or no fix).
                        if (channel.IsIntegerChannel())
                        {
                            channel.Value = Math.Round(channel.Value, 0);
                        }
                    }
                    else
                    {
                        // Channels missing from the ending sample become 0 rather than keeping
                        // their starting value.
                        channel.Value = 0;
                    }
                }
            }

            if (interpolatedRecord.CalculatedChannels != null)
            {
                foreach (Melmevo.DataSource.MelmevoChannel channel in interpolatedRecord.CalculatedChannels.Channels)
                {
                    var endingChannel = endingSample.CalculatedChannels.Channels.Find(c => c.Name == channel.Name);
                    if (endingChannel != null)
                    {
                        // Calculated and CAN channels are never rounded, even when they hold
                        // integer-like values.
                        channel.Value = channel.Value + (endingChannel.Value - channel.Value) * ratio;
                    }
                    else
                    {
                        channel.Value = 0;
                    }
                }
            }

            if (interpolatedRecord.CanChannels != null)
            {
                foreach (Melmevo.DataSource.MelmevoChannel channel in interpolatedRecord.CanChannels.Channels)
                {
                    var endingChannel = endingSample.CanChannels.Channels.Find(c => c.Name == channel.Name);
                    if (endingChannel != null)
                    {
                        channel.Value = channel.Value + (endingChannel.Value - channel.Value) * ratio;
                    }
                    else
                    {
                        channel.Value = 0;
                    }
                }
            }

            return interpolatedRecord;
        }

        /// <summary>
        /// This method adds or modifies the given auto calculated channel to the channel record.
        /// </summary>
        /// <param name="channelsrecord">The channels record.</param>
        /// <param name="session">The session.</param>
        /// <param name="autoCalculatedChannel">The auto calculated channel.</param>
        /// <param name="value">The value.</param>
        /// <param name="isUpdatingAfterSessionModification">Indicates if this method is called while updating the auto calculated channel after a session modification.</param>
        /// <returns>The updated channel record.</returns>
        internal static ChannelsRecord AddAutoCalculatedChannelValue(this ChannelsRecord channelsrecord, SessionBase session, SessionChannelInfo autoCalculatedChannel, double value, bool isUpdatingAfterSessionModification)
        {
            // Only the in-memory service receives the session-modification flag.
            if (session is VbbSession vbbSession)
            {
                vbbservice.AddAutoCalculatedChannelValue(vbbSession, channelsrecord, autoCalculatedChannel, value);
            }
            else if (session is InMemorySessionBase inmSession)
            {
                inmservice.AddAutoCalculatedChannelValue(inmSession, channelsrecord, autoCalculatedChannel, value, isUpdatingAfterSessionModification);
            }
            return channelsrecord;
        }
    }
}

/*
 * Extension methods that let plugin code read, write and classify channel values in session
 * records, convert colours, and rework test-condition trees. Most channel helpers resolve a
 * context from the plugin's ContentID, or null when no plugin is given, and pass it to a library
 * overload of the same name. Where a ChannelInfo carries a session-specific channel for the
 * current session key, that channel's group decides the answer; otherwise the group of its
 * MelmevoChannel is used. The condition helpers walk nested Condition trees recursively: they find
 * or wrap brake-trigger conditions, flag end-of-session conditions, and swap condition channels
 * for their context-correct versions.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.SessionManager;
using System.Linq;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Maths;
using Melmevo.TestConditions;


namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        public static List<(string, int)> DepartsLane(this GNSSGroupChannelsRecord record, SessionBase session, 
            PluginViewModelBase plugin, List<List<Melmevo.Libraries.Adas.LaneDeparture>> laneDepartures, 
            List<Melmevo.Libraries.Adas.Lane> lanes, IList<System.Windows.Point> corners, 
            IList<Libraries.Adas.Extensions.SimpleEntrancePoint> entrancePoints, Libraries.Adas.Extensions.LaneDepartureOptions options)
        {
            // Reads plugin.ContentID without a null check, so a plugin must be supplied; the rest
            // of the arguments go through unchanged to the ADAS library.
            return Melmevo.Libraries.Adas.ChannelsRecordADASExtensions.DepartsLane(record, session, plugin.ContentID, laneDepartures, lanes, corners, entrancePoints, options);
        }

        /// <summary>
        /// Channels taken from another plugin are unwrapped to their original channel and the
        /// context they came from. Any other channel is returned as is, with the calling plugin's
        /// ContentID as context, or null when no plugin is given.
        /// </summary>
        public static MelmevoChannel GetChannelAndContext(this ChannelInfo channel, PluginViewModelBase plugin, out string contextId)
        {
            if (channel.IsOtherPluginChannel)
            {
                return channel.Channel.ExtractOtherPluginOriginalChannelAndContext(out contextId);
            }
            else
            {
                contextId = plugin?.ContentID;
                return channel.Channel;
            }
        }

        /// <summary>
        /// A null channel gives a null GroupId, and null &gt;= 129 is false, so null is not treated
        /// as a VBB/ASC channel.
        /// </summary>
        public static bool IsVbbAscChannel(this ChannelInfo channel)
        {
            // Channels from VBB/ASC files have a GroupId of 129 or above
            return channel?.GroupId >= 129;
        }

        /// <summary>
        /// Returns 0 for a null channel. The attached session channel's group is used only when its
        /// session key matches this session and the channel object is present; otherwise the
        /// MelmevoChannel's own group lookup is used.
        /// </summary>
        public static int GetGroupId(this ChannelInfo channel, SessionBase session, PluginViewModelBase plugin)
        {
            if (channel == null) return 0;

            if ((channel.CurrentSessionChannel != null) && channel.CurrentSessionChannel.Value.Item1 == session.SessionKey)
            {
                if (channel.CurrentSessionChannel.Value.Item2 != null)
                {
                    return channel.CurrentSessionChannel.Value.Item2.GroupId;
                }
            }

            return channel.Channel.GetGroupId(session, plugin);
        }

        public static bool IsInGpsChannelGroup(this ChannelInfo channel)
        {
            // A missing GroupId or a GroupId of 0 also counts as the GPS group, along with the VBB
            // GPS group identifier.
            return (channel.GroupId == null) || 
                (channel.GroupId == 0) || channel.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier;
        }

        /// <summary>
        /// Uses the same session-key rule as GetGroupId: a matching, non-null session channel is
        /// compared directly with the GPS group identifier, and anything else falls back to the
        /// MelmevoChannel lookup.
        /// </summary>
        public static bool IsInGpsChannelGroup(this ChannelInfo channel, Melmevo.SessionManager.SessionBase session, PluginViewModelBase plugin)
        {
            if (channel == null) return false;

            if ((channel.CurrentSessionChannel != null) && channel.CurrentSessionChannel.Value.Item1 == session.SessionKey)
            {
                if (channel.CurrentSessionChannel.Value.Item2 != null)
                {
                    return channel.CurrentSessionChannel.Value.Item2.GroupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier;
                }
            }

            return channel.Channel.IsInGpsChannelGroup(session, plugin);
        }

        public static TestConditions.LineResult ConvertToLineResult(this ChannelsRecord record, SessionBase session,
            double testStartTime, double testStartDistance)
        {
            // GNSS group records have their own sample conversion, so they skip the per-channel
            // build below.
            if (record is GNSSGroupChannelsRecord gpsRecord)
                return gpsRecord.ToSample(session).ConvertToLineResult(testStartTime, testStartDistance);

            // Every session-level channel gets one entry, and a missing value is stored as 0
            // rather than dropped, so the list always matches AvailableSessionLevelChannels in
            // count and order.
            List<MelmevoChannelResult> melmevoChannelResultsFromRecord = new List<MelmevoChannelResult>();
            double utcTime = record.GetUtcTime();
            var distance = record.GetChannelValue("Distance");

            foreach (var sessionChannelInfo in session.AvailableSessionLevelChannels)
            {
                if (sessionChannelInfo.StandardChannel != VBoxChannel.None)
                {
                    // Standard channels are identified by their VBoxChannel, so their name is left
                    // empty; custom channels carry their name and units instead.
                    melmevoChannelResultsFromRecord.Add(new MelmevoChannelResult(string.Empty, record.GetChannelValue(sessionChannelInfo) ?? 0, sessionChannelInfo.StandardChannel, true));
                }
                else
                {
                    melmevoChannelResultsFromRecord.Add(new MelmevoChannelResult(sessionChannelInfo.ChannelName, record.GetChannelValue(sessionChannelInfo) ?? 0, sessionChannelInfo.Units, true));
                }
            }

            // Distance is made relative to the test start. For example, a record distance of 1250
            // with testStartDistance 1000 gives 250. A missing distance counts as 0, which gives
            // -1000. A missing Speed becomes 0.
            return new TestConditions.LineResult(utcTime, null, testStartTime,
                (distance ?? 0) - testStartDistance, null, record.GetChannelValue(VBoxChannel.Speed) ?? 0,
                null, null, new System.Collections.ObjectModel.Collection<MelmevoChannelResult>(melmevoChannelResultsFromRecord));
        }

        public static Geodetic GetGeodetic(this ChannelsRecord record, PluginViewModelBase plugin)
        {
            // Latitude and longitude are divided by 60 to turn minutes into the degrees
            // FromDegrees expects; for example, 3120 becomes 52. Missing channels become 0, so a
            // record with no position yields 0,0 at height 0.
            return Geodetic.FromDegrees((record.GetChannelValue(VBoxChannel.Latitude, plugin?.ContentID, true) ?? 0) / 60, (record.GetChannelValue(VBoxChannel.Longitude, plugin?.ContentID, true) ?? 0) / 60, record.GetChannelValue(VBoxChannel.Height, plugin?.ContentID, true) ?? 0);
        }
        
        public static Geodetic GetGeodeticWithoutHeight(this ChannelsRecord record, PluginViewModelBase plugin)
        {
            // Same conversion as GetGeodetic, but the height is fixed at 0 and the height channel
            // is never read.
            return Geodetic.FromDegrees((record.GetChannelValue(VBoxChannel.Latitude, plugin?.ContentID, true) ?? 0) / 60,(record.GetChannelValue(VBoxChannel.Longitude, plugin?.ContentID, true) ?? 0) / 60,0);
        }
        

        public static double? GetChannelValue(this ChannelsRecord record, ChannelInfo channel, PluginViewModelBase plugin, bool givePriorityToSmoothedChannel = false)
        {
            // An attached session channel is read regardless of which session key it belongs to.
            // On that path givePriorityToSmoothedChannel and the plugin context have no effect.
            if (channel.CurrentSessionChannel != null && channel.CurrentSessionChannel.Value.Item2 != null)
            {
                return record.GetChannelValue(channel.CurrentSessionChannel.Value.Item2);
            }
            else
            {
                return record.GetChannelValue(channel.Channel, plugin?.ContentID, givePriorityToSmoothedChannel);
            }
        }

        public static double? GetChannelValue(this ChannelsRecord record, MelmevoChannel channel, PluginViewModelBase plugin, bool givePriorityToSmoothedChannel = false)
        {
            return record.GetChannelValue(channel, plugin?.ContentID, givePriorityToSmoothedChannel);
        }

        public static double? GetChannelValueFromAnyGroup(this GNSSGroupChannelsRecord gpsGroupRecord,
            MelmevoChannel channel, PluginViewModelBase plugin, bool givePriorityToSmoothedChannel = false)
        {
            // plugin must not be null here, since ContentID is read directly, unlike the
            // null-tolerant wrappers around it.
            return gpsGroupRecord.GetChannelValueFromAnyGroup(channel, plugin.ContentID, givePriorityToSmoothedChannel);
        }

        public static double? GetChannelValueFromAnyGroup(this GNSSGroupChannelsRecord gpsGroupRecord,
            string additionalChannelKey, PluginViewModelBase plugin, bool givePriorityToSmoothedChannel = false)
        {
            return gpsGroupRecord.GetChannelValueFromAnyGroup(additionalChannelKey, plugin.ContentID, givePriorityToSmoothedChannel);
        }
        
        public static ChannelsRecord AddOrModifyChannelValue(this ChannelsRecord record, SessionBase session,
        MelmevoChannel channelAndValue, PluginViewModelBase plugin, bool isLinearChannel = false)
        {
            // Passes plugin?.ContentID, so with no plugin the value is written under a null
            // context.
            return record.AddOrModifyChannelValue(session, channelAndValue, plugin?.ContentID, isLinearChannel);
        }

        public static bool IsInSameGroupAsChannel(this ChannelsRecord record, ChannelInfo channel, PluginViewModelBase plugin, Melmevo.SessionManager.SessionBase session)
        {
            //Compare with group of this channel unless it is a non-VBB-session, then the record is the start / end of log record, replay tool using VBB.
            if (session is not Melmevo.SessionManager.VbbSession) return true;

            if (channel == null) return false;

            // Only a session channel recorded for this exact session key decides the group.
            // Otherwise the channel's own group lookup is used, and that needs a non-null plugin.
            if ((channel.CurrentSessionChannel != null) && channel.CurrentSessionChannel.Value.Item1 == session.SessionKey)
            {
                if (channel.CurrentSessionChannel.Value.Item2 != null)
                {
                    return channel.CurrentSessionChannel.Value.Item2.GroupId == record.GroupId;
                }
            }

            return channel.Channel.GetGroupId(session, plugin.ContentID) == record.GroupId;
        }

        public static bool IsInSameGroupAsChannel(this ChannelsRecord record, MelmevoChannel channel, PluginViewModelBase plugin, Melmevo.SessionManager.SessionBase session)
        {
            //Compare with group of this channel unless it is a non-VBB-session, then the record is the start / end of log record, replay tool using VBB.
            if (session is not Melmevo.SessionManager.VbbSession) return true;

            if (channel == null) return false;

            // Unlike the ChannelInfo overload, no session-specific channel is consulted; the group
            // comes from the MelmevoChannel lookup alone.
            return channel.GetGroupId(session, plugin.ContentID) == record.GroupId;
        }

        public static bool IsInSameGroupAsPluginDefinedChannel(this ChannelsRecord record, string PluginDefinedChannelName, PluginViewModelBase plugin, Melmevo.SessionManager.SessionBase session)
        {
            //Compare with group of this channel unless it is a non-VBB-session, then the record is the start / end of log record, replay tool using VBB.
            if (session is not Melmevo.SessionManager.VbbSession) return true;
            // The first channel computed by the plugin whose name matches exactly is used. If no
            // name matches, the result is false even when the record's group would otherwise
            // agree.
            PluginDefinedChannel pluginDefinedChannel = plugin.ChannelsComputedByPluginMain.Find(c => c.Channel.Name == PluginDefinedChannelName);

            return pluginDefinedChannel != null && pluginDefinedChannel.GroupId == record.GroupId;
        }

        public static ChannelsRecord AddOrModifyChannelValueTemporarilyInRecord(this ChannelsRecord channelsrecord, MelmevoChannel channelAndValue, PluginViewModelBase plugin)
        {
            // Forwards the plugin's ContentID, or null without a plugin, as the context of the
            // temporary value.
            return channelsrecord.AddOrModifyChannelValueTemporarilyInRecord(channelAndValue, contextId: plugin?.ContentID);
        }
        
        public static double? GetChannelValue(this ChannelsRecord record, string additionalChannelKey, PluginViewModelBase plugin, bool givePriorityToSmoothedChannel = false)
        {
            return record.GetChannelValue(additionalChannelKey, plugin?.ContentID, givePriorityToSmoothedChannel);
        }
        
        public static double? GetChannelValue(this ChannelsRecord record, VBoxChannel standardChannel, PluginViewModelBase plugin, bool givePriorityToSmoothedChannel = false)
        {
            return record.GetChannelValue(standardChannel, plugin?.ContentID, givePriorityToSmoothedChannel);
        }
        public static AngleDegrees? GetGpsHeading(this GNSSGroupChannelsRecord record, PluginViewModelBase plugin)
        {
            return record.GetGpsHeading(plugin?.ContentID);
        }
        /// <summary>
        /// Resolves other-plugin channels to their original channel and context first, so the value
        /// is read under the context that actually produced it.
        /// </summary>
        public static MelmevoChannel GetMelmevoChannelAndValue(this ChannelsRecord record, SessionBase session, ChannelInfo channel, PluginViewModelBase plugin, bool getSmoothedChannelValueIfChannelIsSmoothed = false)
        {
            var chnl = channel.GetChannelAndContext(plugin, out string contextId);
            return record.GetMelmevoChannelAndValue(session, chnl, contextId, getSmoothedChannelValueIfChannelIsSmoothed);
        }

        public static MelmevoChannel GetMelmevoChannelAndValue(this ChannelsRecord record, SessionBase session, VBoxChannel channel, PluginViewModelBase plugin, bool getSmoothedChannelValueIfChannelIsSmoothed = false)
        {
            return record.GetMelmevoChannelAndValue(session, channel, plugin?.ContentID, getSmoothedChannelValueIfChannelIsSmoothed);
        }

        public static MelmevoChannel GetMelmevoChannelAndValue(this ChannelsRecord record, SessionBase session, string additionalChannelName, PluginViewModelBase plugin, bool getSmoothedChannelValueIfChannelIsSmoothed = false)
        {
            return record.GetMelmevoChannelAndValue(session, additionalChannelName, plugin?.ContentID, getSmoothedChannelValueIfChannelIsSmoothed);
        }

        /// <summary>
        /// Reads each channel with a null context and overwrites its Value in place. A channel with
        /// no value in the record keeps whatever Value it had before.
        /// </summary>
        public static void PopulateValueFromRecord(this ChannelsRecord record, params MelmevoChannel[] chnls)
        {
            foreach (MelmevoChannel chnl in chnls)
            {
                var value = record.GetChannelValue(chnl, null);
                if (value != null)
                {
                    chnl.Value = value.Value; 
                }
            }
        }

        public static void SetMicrophoneChannel(this ChannelsRecord currentRecord, ChannelInfo microphoneChannelInfo, string correctedChannelSuffix, PluginViewModelBase plugin, SessionBase session)
        {
            // Returns when the channel info is null or IsEmpty is true; only an explicit false
            // goes on.
            if (microphoneChannelInfo?.IsEmpty != false)
            {
                return;
            }

            // No value for the microphone channel in this record means no corrected channel is
            // written for it.
            var microphoneChannelValue = currentRecord.GetChannelValue(microphoneChannelInfo, plugin);

            if (microphoneChannelValue == null)
            {
                return;
            }

            // Set corrected microphone channel
            currentRecord.AddOrModifyChannelValue(session,
                new MelmevoChannel(microphoneChannelInfo.ChannelName + correctedChannelSuffix, microphoneChannelValue.Value - 1), plugin);
        }
        
        public static System.Drawing.Color ToDrawingColour(this System.Windows.Media.Color colour)
        {
            // Copies alpha, red, green and blue bytes one for one, so the two colour types
            // round-trip without loss.
            return System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
        public static bool IsSameAs(this System.Drawing.Color color1, System.Windows.Media.Color color2)
        {
            // Alpha is compared too, so the same RGB at different opacity is not the same.
            return color1.A == color2.A && color1.R == color2.R && color1.G == color2.G && color1.B == color2.B;
        }
        public static System.Windows.Media.Color ToMediaColour(this System.Drawing.Color colour)
        {
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
        public static Melmevo.Core.RLColor ToRLColor(this System.Windows.Media.Color colour)
        {
            return new Melmevo.Core.RLColor(colour.A, colour.R, colour.G, colour.B);
        }
        /// <summary>
        /// Searches the tree depth first and stops at the first match. A test condition matches
        /// when its source is a BrakingTriggerForce channel or a data-file channel definition with
        /// Id 284. A BrakingTriggerAcceleration source is not matched here, though
        /// IsBrakeTriggerCondition accepts it.
        /// </summary>
        public static bool HasBrakeTriggerCondition(this TestConditions.Condition condition)
        {
            if (condition.TestConditions != null)
            {
                foreach (IEvaluatesToBoolean evaluatesToBoolean in condition.TestConditions)
                {
                    if (evaluatesToBoolean is TestConditions.Condition subCondition)
                    {
                        if (subCondition.HasBrakeTriggerCondition())
                        {
                            return true;
                        }
                    }
                    else if (evaluatesToBoolean is TestCondition testCondition)
                    {
                        if (testCondition.Source is MelmevoChannel melmevoChannel && melmevoChannel.StandardChannel2 == VBoxChannel2.BrakingTriggerForce)
                            return true;
                        var melmevoDataFileChannel = testCondition.Source as ChannelDefinition;
                        if (melmevoDataFileChannel != null && melmevoDataFileChannel.Id == 284)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Replaces each brake-trigger test condition, at any depth, with an AND of itself and a
        /// new condition from the factory. For example, [A, Brake, B] becomes [A, And(Brake, X),
        /// B].
        /// </summary>
        public static void AndWithEachBrakeTriggerCondition(this Melmevo.TestConditions.Condition condition, Func<IEvaluatesToBoolean> additionalCondition)
        {
            if (condition.TestConditions == null || additionalCondition == null) return;
            // Indexed loop because items are replaced in place. Replacing does not change Count,
            // so the indexes stay valid.
            for (int i = 0; i < condition.TestConditions.Count; i++)
            {
                IEvaluatesToBoolean evaluatesToBoolean = condition.TestConditions[i];
                if (evaluatesToBoolean is TestConditions.Condition subCondition)
                {
                    subCondition.AndWithEachBrakeTriggerCondition(additionalCondition);
                }
                else if(evaluatesToBoolean is TestCondition testCondition && testCondition.IsBrakeTriggerCondition())
                {
                    // The factory is invoked once per match, so each wrapper gets its own
                    // condition instance rather than a shared one.
                    condition.TestConditions[i] = new AndCondition(new System.Collections.ObjectModel.Collection<IEvaluatesToBoolean>() {evaluatesToBoolean, additionalCondition.Invoke()});
                }
            }
        }

        /// <summary>
        /// Matches a source that is a BrakingTriggerForce or BrakingTriggerAcceleration channel, or
        /// a data-file channel definition with Id 284.
        /// </summary>
        private static bool IsBrakeTriggerCondition(this TestCondition testCondition)
        {
            if (testCondition.Source is MelmevoChannel melmevoChannel
                    && (melmevoChannel.StandardChannel2 == VBoxChannel2.BrakingTriggerForce || melmevoChannel.StandardChannel2 == VBoxChannel2.BrakingTriggerAcceleration))
                return true;
            var melmevoDataFileChannel = testCondition.Source as ChannelDefinition;
            if (melmevoDataFileChannel != null && melmevoDataFileChannel.Id == 284)
                return true;
            return false;
        }
        

        /// <summary>
        /// Sets EndOfSessionReached on every end-of-session condition in the tree, at any depth.
        /// Other conditions are left unchanged.
        /// </summary>
        public static void SetEndOfSession(this TestConditions.Condition condition)
        {
            if (condition.TestConditions != null)
            {
                foreach (IEvaluatesToBoolean evaluatesToBoolean in condition.TestConditions)
                {
                    if (evaluatesToBoolean is TestConditions.Condition subCondition) subCondition.SetEndOfSession();
                    else if (evaluatesToBoolean is EndOfSessionCondition endOfSessionCondition) endOfSessionCondition.EndOfSessionReached = true;
                }
            }
        }




        /// <summary>
        /// Replaces each non-Speed condition channel with its context-based version, prunes empty
        /// or null children, then assigns contexts to time-event conditions. Each nested call runs
        /// the whole method, so time-event assignment happens at every level of the tree.
        /// </summary>
        internal static void SetCorrectContextAndUnitsForVboConditionChannels(this TestConditions.Condition condition, InMemorySessionBase session, PluginViewModelBase plugin)
        {
            if (condition.TestConditions != null)
            {
                // Empty children are only collected here and removed after the loop, because
                // removing from the collection while enumerating it would throw.
                List<TestConditions.Condition> emptyConditions = new List<TestConditions.Condition>();
                foreach (IEvaluatesToBoolean evaluatesToBoolean in condition.TestConditions)
                {
                    if (evaluatesToBoolean is TestConditions.Condition subCondition)
                    {
                        subCondition.SetCorrectContextAndUnitsForVboConditionChannels(session, plugin);
                        // A child condition whose TestConditions is null is left in place.
                        if (subCondition.TestConditions != null && subCondition.TestConditions.Count == 0) emptyConditions.Add(subCondition);
                    }
                    else if (evaluatesToBoolean is TestCondition testCondition)
                    {
                        // Speed channels keep their original source and are never swapped for a
                        // context-based channel.
                        if (testCondition.Source is MelmevoChannel melmevoChannel && melmevoChannel.StandardChannel != VBoxChannel.Speed)
                        {
                            var correctChannel = GetContextBasedChannel(melmevoChannel, plugin, session);
                            if (correctChannel != null)
                            {
                                // The replacement keeps the condition's original Value but takes
                                // its name, standard channels and units from the context-correct
                                // channel.
                                var channelToReplaceWithDueToContext = new MelmevoChannel(correctChannel.Name, melmevoChannel.Value, correctChannel.StandardChannel, correctChannel.Units);
                                channelToReplaceWithDueToContext.StandardChannel2 = correctChannel.StandardChannel2;
                                // Source is set by reflection using the property name, so if that
                                // property were renamed GetProperty would return null and this
                                // line would throw.
                                testCondition.GetType().GetProperty("Source").SetValue(testCondition, channelToReplaceWithDueToContext);
                            }
                        }
                    }
                }

                emptyConditions.ForEach(c => condition.TestConditions.Remove(c));
                if (condition.TestConditions != null)
                {
                    // Walks backwards so that RemoveAt does not shift indexes that are still to be
                    // checked.
                    for (int i = condition.TestConditions.Count - 1; i >= 0; i--)
                    {
                        if (condition.TestConditions[i] == null)
                        {
                            condition.TestConditions.RemoveAt(i);
                        }
                    }
                }

                AssignTimeEventConditions(condition, session, plugin);
            }
        }

        /// <summary>
        /// Gets all channels from conditions.
        /// </summary>
        /// <param name="condition">The condition that channels are needed from.</param>
        /// <returns></returns>
        public static List<MelmevoChannel> GetChannelsAssociated(this TestConditions.Condition condition)
        {
            List<MelmevoChannel> chnlInfo = new List<MelmevoChannel>();
            // A null condition or a null child list gives an empty list rather than an exception.
            if (condition?.TestConditions != null)
            {
                foreach (var c in condition.TestConditions)
                {
                    if (c is TestConditions.Condition con)
                    {
                        // Channels from nested conditions are appended without removing
                        // duplicates, so the same channel can appear more than once.
                        chnlInfo.AddRange(GetChannelsAssociated(con));
                    }
                    else if (c is TestCondition t)
                    {
                        if (t.Splits != null && t.Splits.Count > 0)
                        {
                            //Splits need the position channels
                            chnlInfo.Add(new MelmevoChannel(string.Empty, default, VBoxChannel.Latitude));
                            chnlInfo.Add(new MelmevoChannel(string.Empty, default, VBoxChannel.Longitude));
                            chnlInfo.Add(new MelmevoChannel(string.Empty, default, VBoxChannel.Height));
                        }
                        else
                        {
                            MelmevoChannel? channel;
                            // Data-file channel definitions are converted to MelmevoChannels.
                            // Sources of any other type become null and are skipped.
                            if (t.Source is ChannelDefinition melmevoDataFileChannel)
                                channel = melmevoDataFileChannel.ToMelmevoChannel(true);
                            else
                                channel = t.Source as MelmevoChannel;
                            if (channel != null)
                                chnlInfo.Add(channel);
                        }
                    }
                }
            }

            return chnlInfo;
        }

        /// <summary>
        /// Gets a string to act as the Source in the CSV Data output file based on what is known about the condition
        /// </summary>
        /// <param name="condition">The condition that the string is needed for</param>
        /// <param name="session">The session that the condition is used within</param>
        /// <returns></returns>
        public static string GetSourceDescription(this IEvaluatesToBoolean condition, SessionBase session)
        {
            // Test conditions report their own source description. Any other condition falls back
            // to its general Description.
            if (condition is TestCondition testCondition)
            {
                return testCondition.SourceDescription;
            }

            return condition.Description;
        }

        /// <summary>
        /// Looks only at direct children; deeper levels are handled because the caller recurses.
        /// Context IDs that are already set are never overwritten.
        /// </summary>
        private static void AssignTimeEventConditions(TestConditions.Condition condition, SessionBase session, PluginViewModelBase plugin)
        {
            condition.TestConditions.Where(c => c is TimeEventCondition).Cast<TimeEventCondition>().ToList().ForEach(timeEventCondition =>
            {
                // A time event condition gets a context only when it has none yet and has at least
                // one context channel.
                if (timeEventCondition.TimeEventContextId == null && timeEventCondition.GetContextChannels().Any())
                {
                    // Only the first standard channel among the context channels is used. If none
                    // is a standard channel, the context stays null.
                    var standardChannel = timeEventCondition.GetContextChannels().FirstOrDefault(c => c.IsStandardChannel);
                    if (standardChannel != null)
                    {
                        var channel = new ChannelInfo(standardChannel.Name, standardChannel.StandardChannel);

                        var correctedChannelInfo = channel.GetCorrectedChannelInfoBasedOnSourceContext(plugin,
                            session,
                            channel.CurrentSessionChannel?.Item2?.Units,
                            out string correctedContextId);

                        // If no corrected channel is found, the context ID is left null rather
                        // than guessed.
                        if (correctedChannelInfo?.Channel != null)
                            timeEventCondition.TimeEventContextId = correctedChannelInfo.Channel.ContextID;
                    }
                }
            });
            condition.TestConditions.Where(c => c is TimeEventTypeCondition).Cast<TimeEventTypeCondition>().ToList().ForEach(timeEventTypeCondition =>
            {
                // Time event type conditions with no context take the plugin's ContentID, so
                // plugin must not be null when any such condition lacks a context.
                if (timeEventTypeCondition.TimeEventContextId == null)
                    timeEventTypeCondition.TimeEventContextId = plugin.ContentID;
            });
        }
    }
}

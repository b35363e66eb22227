using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>
        /// Gets the session channel information.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="stdChannel">The standard channel.</param>
        /// <returns>An instance of <see cref="SessionChannelInfo"/></returns>
        public static SessionChannelInfo GetSessionChannelInfo(this SessionBase session, VBoxChannel stdChannel)
        {
            // Passing no plugin leaves the lookup without a content context.
            return session.GetSessionChannelInfo(new MelmevoChannel(string.Empty, 0, stdChannel), (PluginViewModelBase)null);
        }

        /// <summary>
        /// Determines whether the session has channel.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="stdChannel">The standard channel.</param>
        /// <param name="plugin">The plugin.</param>
        /// <returns>True if the channel exists, else false.</returns>
        public static bool HasChannel(this SessionBase session, VBoxChannel stdChannel, PluginViewModelBase plugin)
        {
            // The lookup is scoped by the plugin's ContentID when a plugin is given. A null plugin
            // passes a null ContentID.
            return session.GetSessionChannelInfo(new MelmevoChannel(string.Empty, 0, stdChannel), plugin?.ContentID) != null;
        }

        /// <summary>
        /// Gets the records in range.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="primaryChannel">The primary channel.</param>
        /// <param name="otherChannelsRequired">The other channels required.</param>
        /// <param name="plugin">The plugin.</param>
        /// <param name="startTimeIncludingDay">The start time including day.</param>
        /// <param name="endTimeIncludingDay">The end time including day.</param>
        /// <returns>A collection of <see cref="ChannelsRecord"/>s</returns>
        public static IEnumerable<ChannelsRecord> GetRecordsInRangeAgainstPrimaryChannel(this SessionBase session, ChannelInfo primaryChannel, List<ChannelInfo> otherChannelsRequired, PluginViewModelBase plugin, double? startTimeIncludingDay = null, double? endTimeIncludingDay = null)
        {
            // Only the primary channel's context is passed on. The contexts of the other channels
            // are discarded, and their records are read against the primary channel's timing.
            var p = primaryChannel.GetChannelAndContext(plugin, out var primaryContext);
            var o = otherChannelsRequired.Select(c => c.GetChannelAndContext(plugin, out var _)).ToList();
            return session.GetRecordsInRangeAgainstPrimaryChannel(p, o, primaryContext, startTimeIncludingDay, endTimeIncludingDay);
        }

        /// <summary>
        /// Prepares the basic test setup.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="plugin">The plugin.</param>
        /// <param name="startCondition">The start condition.</param>
        /// <param name="endCondition">The end condition.</param>
        /// <param name="resetCondition">The reset condition.</param>
        /// <param name="lineCondition">The line condition.</param>
        /// <param name="preStartCondition">The pre start condition.</param>
        /// <param name="preEndCondition">The pre end condition.</param>
        /// <param name="testRegionValidationConditionForSetup">The test region validation condition for setup.</param>
        /// <param name="softResetCondition">The soft reset condition.</param>
        /// <param name="testEndSampleValidationCondition">The test end sample validation condition.</param>
        /// <param name="allowRestartOnEndCondition">if set to <c>true</c> [allow restart on end condition].</param>
        /// <param name="mfdd">The MFDD.</param>
        /// <returns>An instance of <see cref="TestSetup"/></returns>
        public static TestSetup PrepareBasicTestSetup(this SessionBase session, MultipleRunsTestViewModel plugin,
            Condition startCondition, Condition endCondition, Condition resetCondition, Condition lineCondition,
            Condition preStartCondition, Condition preEndCondition, Condition testRegionValidationConditionForSetup = null,
            Condition softResetCondition = null, Condition testEndSampleValidationCondition = null, bool allowRestartOnEndCondition = false, Mfdd mfdd = null)
        {
            TestSetup testSetup;
            // VBB sessions need their conditions converted into VBB test conditions, and GPS
            // channels resolved from the file definitions. Every other session keeps its own
            // Condition objects and only has their channel context and units corrected in place.
            if (session is VbbSession vbb)
            {
                // Only required channels that exist in the session and belong to the GPS group go
                // into the test region. Missing channels are dropped, not passed on as null.
                var colllectionTestRegionChannels = new Collection<MelmevoChannel>(plugin.RequiredChannelsForTestSetup.Select(c => vbb.GetSessionChannelInfo(c, plugin))
                    .Where(sch => sch != null && sch.IsGpsGroup()).Select(d => new MelmevoChannelResult(d.ChannelName, 0, d.VbbChannelDefinition, true)
                    {
                        StandardChannel = d.StandardChannel
                    }).ToList<MelmevoChannel>());
                // The centre line deviation channel is added after the GPS filter, so it is
                // included whether or not it belongs to the GPS group.
                if (plugin.MySetting.IncludeCentreLineDeviationChannelInTestRegion)
                {
                    colllectionTestRegionChannels.Add(new MelmevoChannel(string.Empty, 0, VBoxChannel2.CentreLineDeviation));
                }
                testSetup = new TestSetup(
                    ToVbbTestCondition(startCondition, vbb, plugin),
                    ToVbbTestCondition(endCondition, vbb, plugin),
                    ToVbbTestCondition(resetCondition, vbb, plugin),
                    ToVbbTestCondition(lineCondition, vbb, plugin),
                    ToVbbTestCondition(preStartCondition, vbb, plugin),
                    ToVbbTestCondition(preEndCondition, vbb, plugin),
                    ToVbbTestCondition(testRegionValidationConditionForSetup, vbb, plugin),
                    allowRestartOnEndCondition,
                    colllectionTestRegionChannels,
                    mfdd,
                    CorrectedDistanceSettings.Instance as CorrectedDistanceSettings,
                    CentrelineDeviationSettings.Instance as CentrelineDeviationSettings,
                    true,
                    plugin.SaeStandardCorrectedDistance);
                // These two conditions are not constructor arguments, so they are set afterwards
                // and converted the same way as the others.
                testSetup.SoftResetCondition = ToVbbTestCondition(softResetCondition, vbb, plugin);
                testSetup.TestEndValidationCondition = ToVbbTestCondition(testEndSampleValidationCondition, vbb, plugin);
                // A replaced GPS speed or heading channel for this plugin overrides the GNSS
                // channel that the test setup reads. With no replacement, the default is left
                // untouched.
                var gpsSpeedReplacedChannel = vbb.GetReplacedChannel(plugin.ContentID, new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
                if (gpsSpeedReplacedChannel != null)
                {
                    testSetup.SetGnssSpeedChannelOverride(vbb.VbbFileAccess, gpsSpeedReplacedChannel.VbbChannelDefinition);
                }

                var gpsHeadingReplacedChannel = vbb.GetReplacedChannel(plugin.ContentID, new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading));
                if (gpsHeadingReplacedChannel != null)
                {
                    testSetup.SetGnssHeadingChannelOverride(vbb.VbbFileAccess, gpsHeadingReplacedChannel.VbbChannelDefinition);
                }
            }
            else
            {
                // Each condition is optional. The null-conditional call skips absent ones, and the
                // same conditions are then passed on as they are, null included.
                startCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                endCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                resetCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                lineCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                preStartCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                preEndCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                softResetCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                testRegionValidationConditionForSetup?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                testEndSampleValidationCondition?.SetCorrectContextAndUnitsForVboConditionChannels(session as InMemorySessionBase, plugin);
                // Required channels that cannot be resolved in this session's context are dropped.
                var requiredChannelsForTestSetup = plugin.RequiredChannelsForTestSetup.Select(c => GetContextBasedChannel(c, plugin, session)).Where(d => d != null).ToList();
                // The Day channel is always appended on this path so that times including the day
                // can be formed from in-memory data.
                requiredChannelsForTestSetup.Add(new MelmevoChannel("Day", 0));
                testSetup = new TestSetup(startCondition, endCondition, resetCondition, lineCondition, preStartCondition, preEndCondition, testRegionValidationConditionForSetup, allowRestartOnEndCondition, new Collection<MelmevoChannel>(requiredChannelsForTestSetup), mfdd, CorrectedDistanceSettings.Instance as CorrectedDistanceSettings, CentrelineDeviationSettings.Instance as CentrelineDeviationSettings, true, plugin.SaeStandardCorrectedDistance);
                testSetup.SoftResetCondition = softResetCondition;
                testSetup.TestEndValidationCondition = testEndSampleValidationCondition;
            }

            // This block runs for both session kinds, after the setup has been built. It has
            // effect only when the setup created a centre line deviation object and the setting
            // asks for that channel.
            if (testSetup.CentrelineDeviation != null && plugin.MySetting.IncludeCentreLineDeviationChannelInTestRegion)
            {
                testSetup.CentrelineDeviation.ChannelName = plugin.mySetting.CentreLineDeviationChannel.GetContextBasedChannelKey(plugin.ContentID);
                testSetup.CentrelineDeviation.AddValueToSample = plugin.MySetting.IncludeCentreLineDeviationChannelInTestRegion;
                // The manual heading is applied only in Manual mode. In other modes
                // ManualHeadingDegrees is left as the setup created it.
                if (plugin.MySetting.CentrelineHeadingReferenceMode == Settings.eCentrelineHeadingReferenceMode.Manual)
                {
                    testSetup.CentrelineDeviation.ManualHeadingDegrees = plugin.MySetting.ManualReferenceHeading;
                }
            }

            return testSetup;
        }

        /// <summary>
        /// Converts to channel info.
        /// </summary>
        /// <param name="channel">The session channel information.</param>
        /// <returns>An instance of <see cref="ChannelInfo"/></returns>
        public static ChannelInfo ToChannelInfo(this SessionChannelInfo channel)
        {
            // Offset, scale and context are copied from the session channel so that the
            // ChannelInfo reads values the same way the session does.
            var channelInfo = new ChannelInfo(channel.ToMelmevoChannel(true, false), null)
            {
                Offset = channel.Offset,
                Scale = channel.Scale,
                ContextId = channel.ContextId,
            };
            return channelInfo;
        }

        /// <summary>
        /// Gets the channels associated.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <returns>A collection of <see cref="MelmevoChannel"/></returns>
        public static List<MelmevoChannel> GetChannelsAssociated(this TestConditionBase condition)
        {
            // The channels of every sub-condition are merged with MelmevoChannelComparer, so a
            // channel used by several conditions appears once. Union keeps the order of first
            // appearance, in the order the conditions are visited here, and absent conditions add
            // nothing.
            var resultChannels = new List<MelmevoChannel>();
            var comparer = new MelmevoChannelComparer();
            var preStartCondChannels = condition.PreStartCondition?.GetChannelsAssociated();
            if (preStartCondChannels != null)
            {
                resultChannels = resultChannels.Union(preStartCondChannels, comparer).ToList();
            }
            
            var startCondChannels = condition.StartCondition?.GetChannelsAssociated();
            if (startCondChannels != null)
            {   
                resultChannels = resultChannels.Union(startCondChannels, comparer).ToList();
            }

            var resetCondChannels = condition.ResetCondition?.GetChannelsAssociated();
            if (resetCondChannels != null)
            {
                resultChannels = resultChannels.Union(resetCondChannels, comparer).ToList();
            }

            var preEndCondChannels = condition.PreEndCondition?.GetChannelsAssociated();
            if (preEndCondChannels != null)
            {
                resultChannels = resultChannels.Union(preEndCondChannels, comparer).ToList();
            }

            var endCondChannels = condition.EndCondition?.GetChannelsAssociated();
            if (endCondChannels != null)
            {
                resultChannels = resultChannels.Union(endCondChannels, comparer).ToList();
            }

            var testEndSampleValidationConditionChannels = condition.TestEndSampleValidationCondition?.GetChannelsAssociated();
            if (testEndSampleValidationConditionChannels != null)
            {
                resultChannels = resultChannels.Union(testEndSampleValidationConditionChannels, comparer).ToList();
            }

            var testRegionSamplesValidationCondChannels = condition.TestRegionSamplesValidationCondition?.GetChannelsAssociated();
            if (testRegionSamplesValidationCondChannels != null)
            {
                resultChannels = resultChannels.Union(testRegionSamplesValidationCondChannels, comparer).ToList();
            }

            var testRegionValidationConditionForSetup = condition.TestRegionValidationConditionForSetup?.GetChannelsAssociated();
            if (testRegionValidationConditionForSetup != null)
            {
                resultChannels = resultChannels.Union(testRegionValidationConditionForSetup, comparer).ToList();
            }

            var softResetCondChannels = condition.SoftResetCondition?.GetChannelsAssociated();
            if (softResetCondChannels != null)
            {
                resultChannels = resultChannels.Union(softResetCondChannels, comparer).ToList();
            }

            var lineCondChannels = condition.LineCondition?.GetChannelsAssociated();
            if (lineCondChannels != null)
            {
                resultChannels = resultChannels.Union(lineCondChannels, comparer).ToList();
            }

            return resultChannels;
        }

        /// <summary>
        /// Gets the test time including day.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>An instance of <see cref="TimeSeconds"/></returns>
        public static TimeSeconds GetTestTimeIncludingDay(this ITestResult result)
        {
            // A negative TestTime is treated as "not set" and the duration falls back to EndTime
            // minus StartTime. Example: with TestTime -1, StartTime 100.0 and EndTime 112.5, the
            // result is 12.5 seconds. A TestTime of exactly zero is returned as it is.
            if (result.TestTime >= 0)
            {
                return result.TestTime;
            }

            return (TimeSeconds)(result.EndTime - result.StartTime);
        }

       /// <summary>
        /// Gets the minimum maximum value from start of test.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channelName">Name of the channel.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromStartOfTest(this IResultRegion testresult, string channelName)
        {
            // A null or empty name returns null straight away, so it is never turned into a
            // channel with a blank name.
            if (string.IsNullOrEmpty(channelName))
            {
                return null;
            }

            return testresult.GetMinMaxValueFromStartOfTest(new MelmevoChannel(channelName, 0));
        }

        /// <summary>
        /// Gets the minimum maximum value from start of test.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="stdChannel">The standard channel.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel)
        {
            return testresult.GetMinMaxValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
        }

        /// <summary>
        /// Gets the minimum maximum value from start of test.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromStartOfTest(this IResultRegion testresult, SessionChannelInfo channel)
        {
            // The discarded out values are not needed here; only the value list feeds the range. A
            // null or empty list yields null rather than a zero range, so callers can tell "no
            // data" from a real reading of zero.
            var vals = testresult.Session.GetChannelValsIncludingInterPolatedStartAndEndVal(channel, testresult.StartTime, testresult.EndTime, out _, out _);
            if (vals != null && vals.Count > 0)
            {
                // Both extremes are taken over the same list, which includes the values
                // interpolated at the region's start and end times, so a peak that falls between
                // samples at either boundary still counts.
                return (vals.Max(c => c.Item1), vals.Min(c => c.Item1));
            }

            return null;
        }

        /// <summary>
        /// Gets the minimum maximum value from start of test.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromStartOfTest(this IResultRegion testresult, ChannelInfo channel)
        {
            // A ChannelInfo that has not been resolved against the current session falls back to a
            // lookup by its channel description. Otherwise the session channel already found is
            // used directly, without a second lookup.
            if (channel.CurrentSessionChannel?.Item2 == null)
            {
                return testresult.GetMinMaxValueFromStartOfTest(channel.Channel);
            }

            return testresult.GetMinMaxValueFromStartOfTest(channel.CurrentSessionChannel.Value.Item2);
        }

        /// <summary>
        /// Gets the minimum maximum value from start of test.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channel">The channel.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromStartOfTest(this IResultRegion testresult, MelmevoChannel channel)
        {
            // Lookup is scoped by the plugin's ContentID, so the same channel can resolve
            // differently for different plugins. A channel absent from the session yields null.
            var sessionChannel = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
            if (sessionChannel != null)
            {
                return testresult.GetMinMaxValueFromStartOfTest(sessionChannel);
            }

            return null;
        }

        /// <summary>
        /// Gets the minimum maximum value from previous line.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channelName">Name of the channel.</param>
        /// <param name="lineresult">The lineresult.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromPreviousLine(this IResultRegion testresult, string channelName, LineResult lineresult)
        {
            // A null or empty name returns null straight away, so it is never turned into a
            // channel with a blank name.
            if (string.IsNullOrEmpty(channelName))
            {
                return null;
            }

            return testresult.GetMinMaxValueFromPreviousLine(new MelmevoChannel(channelName, 0), lineresult);
        }

        /// <summary>
        /// Gets the minimum maximum value from previous line.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="stdChannel">The standard channel.</param>
        /// <param name="lineresult">The lineresult.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromPreviousLine(this IResultRegion testresult, VBoxChannel stdChannel, LineResult lineresult)
        {
            return testresult.GetMinMaxValueFromPreviousLine(new MelmevoChannel(string.Empty, 0, stdChannel), lineresult);
        }

        /// <summary>
        /// Gets the minimum maximum value from previous line.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="lineresult">The lineresult.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromPreviousLine(this IResultRegion testresult, SessionChannelInfo channel, LineResult lineresult)
        {
            // Only a TestResult carries LineResults and StartOfTest, so any other condition result
            // yields null instead of a range.
            if(testresult.TestConditionResult is TestResult result)
            {
                var idx = result.LineResults.IndexOf(lineresult);
                // The segment runs from the line before this one to this line. The first line, or
                // a line that is not found (IndexOf gives -1), is measured from the start of the
                // test instead. Example: for lines [A, B, C], C is measured from B, A from
                // StartOfTest.
                var prevLine = idx > 0 ? result.LineResults[idx - 1] : result.StartOfTest;
                // Both gate times are converted through the session into UTC time including the
                // day, so a segment that crosses midnight still gives an increasing interval.
                var vals = testresult.Session.GetChannelValsIncludingInterPolatedStartAndEndVal(channel, prevLine.GetUtcTimeIncludingDay(testresult.Session), lineresult.GetUtcTimeIncludingDay(testresult.Session), out _, out _);
                if (vals != null && vals.Count > 0)
                {
                    return (vals.Max(c => c.Item1), vals.Min(c => c.Item1));
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the minimum maximum value from previous line.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="lineresult">The lineresult.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromPreviousLine(this IResultRegion testresult, ChannelInfo channel, LineResult lineresult)
        {
            if (channel.CurrentSessionChannel?.Item2 == null)
            {
                return testresult.GetMinMaxValueFromPreviousLine(channel.Channel, lineresult);
            }

            return testresult.GetMinMaxValueFromPreviousLine(channel.CurrentSessionChannel.Value.Item2,
                lineresult);
        }

        /// <summary>
        /// Gets the minimum maximum value from previous line.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="lineresult">The lineresult.</param>
        /// <returns>A tuple of max and min value</returns>
        public static (double max, double min)? GetMinMaxValueFromPreviousLine(this IResultRegion testresult, MelmevoChannel channel, LineResult lineresult)
        {
            var sessionChannel = testresult.Session.GetSessionChannelInfo(channel, testresult.Plugin.ContentID);
            if (sessionChannel != null)
            {
                return testresult.GetMinMaxValueFromPreviousLine(sessionChannel, lineresult);
            }

            return null;
        }

        /// <summary>
        /// Gets the maximum value from start of test.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="channelName">Name of the channel.</param>
        /// <returns>(Max value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double max, double timestamp)? GetMaxValueFromStartOfTest(this IResultRegion testresult, string channelName)
        {
            // A null or empty name returns null straight away, so it is never turned into a
            // channel with a blank name.
            if (string.IsNullOrEmpty(channelName))
            {
                return null;
            }

            return testresult.GetMaxValueFromStartOfTest(new MelmevoChannel(channelName, 0));
        }

        /// <summary>
        /// Gets the maximum value from start of test.
        /// </summary>
        /// <param name="testresult">The test result.</param>
        /// <param name="stdChannel">The standard channel.</param>
        /// <returns>(Max value and Timestamp), null in case of Nodata/ no value</returns>
        public static (double max, double timestamp)? GetMaxValueFromStartOfTest(this IResultRegion testresult, VBoxChannel stdChannel)
        {
            return testresult.GetMaxValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, stdChannel));
        }
    }
}

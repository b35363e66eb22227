/*
 * Derives extra channels for EuroNCAP test plugins from raw session data, and turns line results
 * into test events and graph marks. When a session scan starts, fresh filters are built and the
 * yaw-rate and acceleration source channels are stored in the settings. Each incoming record then
 * gets its derived values written: target speed, time to collision, range, speed difference, an
 * FCW change flag, and filtered longitudinal acceleration and yaw rate.
 * GetDependantChannelsForPluginDefinedChannel tells the framework which raw channels feed each of
 * those derived names. State shared across records lives on the plugin: the cached source and
 * target speeds, the previous FCW value, both filters and HasImu.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.SessionManager;
using Melmevo.Core.Filters;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.FileRoutines;
using System;
using System.Linq;
using Melmevo.VBOXTestSuite.EuroNCAPTest.Properties;
using Melmevo.Charts;
using System.Globalization;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest
{
    /// <summary>
    /// PluginType, TestResultType and LineResultType are constrained to the EuroNCAP bases so that
    /// MySetting can be cast to EuroNCAPSettingsBase and the FCW and AEB members of the test result
    /// can be called.
    /// </summary>
    public abstract class EuroNCAPTestServiceBase<PluginType, TestResultType, LineResultType> : TestServiceBase<PluginType, TestResultType, LineResultType>
        where PluginType : EuroNCAPTestBase<TestResultType, LineResultType>
        where TestResultType : EuroNCAPTestResultBase
        where LineResultType : EuroNCAPLineResultBase
    {
        /// <summary>
        /// Retrieves dependent channels based on the plugin's defined channels.
        /// </summary>
        /// <param name="session">The session containing channel data.</param>
        /// <param name="plugin">The plugin requiring specific channel information.</param>
        /// <param name="pluginChannel">Defines the channel type required by the plugin.</param>
        /// <returns>An enumerable of session channel information relevant to the plugin channel requested.</returns>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(
            SessionBase session, PluginType plugin, PluginDefinedChannel pluginChannel)
        {
            // Because this is an iterator, the cast runs only when enumeration starts, and it
            // throws if MySetting is not an EuroNCAPSettingsBase; only the ForwardCollisionChange
            // case reads it.
            var settings = (EuroNCAPSettingsBase)plugin.MySetting;

            switch (pluginChannel.Channel.Name)
            {
                // Both the tg1 and st1 sources are listed when present, since
                // OnRecordReceivedPreProcess takes the tg1 value first and falls back to st1.
                case "TimeToCollision":
                    {
                        var ttcTg1Channel = session.GetSessionChannelInfo("T2Csv-tg1", plugin);
                        var ttcSt1Channel = session.GetSessionChannelInfo("T2Csv-st1", plugin);

                        if (ttcTg1Channel != null)
                            yield return ttcTg1Channel;
                        if (ttcSt1Channel != null)
                            yield return ttcSt1Channel;
                        break;
                    }
                case "TargetSpd":
                    {
                        var targetSpeedTg1Channel = session.GetSessionChannelInfo("Spd-tg1", plugin);
                        var targetSpeedSt1Channel = session.GetSessionChannelInfo("Spd-st1", plugin);
                        if (targetSpeedTg1Channel != null)
                            yield return targetSpeedTg1Channel;
                        if (targetSpeedSt1Channel != null)
                            yield return targetSpeedSt1Channel;
                        break;
                    }
                // The speed difference needs both speeds, so nothing is yielded unless both
                // channels exist.
                case "sv-tg1-SpeedDiff":
                    {
                        var mySpeedChannel = session.GetSessionChannelInfo("Spd-tg1", plugin);
                        var targetSpeedChannel = session.GetSessionChannelInfo(VBoxChannel.Speed, plugin);
                        if (targetSpeedChannel != null && mySpeedChannel != null)
                        {
                            yield return targetSpeedChannel;
                            yield return mySpeedChannel;
                        }
                        break;
                    }


                case "SourceTargetRange":
                    {
                        var sourceTargetRangeTg1Channel = session.GetSessionChannelInfo("LngRsv-tg1", plugin);
                        var sourceTargetRangeSt1Channel = session.GetSessionChannelInfo("LngRsv-st1", plugin);
                        if (sourceTargetRangeTg1Channel != null)
                            yield return sourceTargetRangeTg1Channel;
                        if (sourceTargetRangeSt1Channel != null)
                            yield return sourceTargetRangeSt1Channel;
                        break;
                    }
                // The IMU longitudinal acceleration channel is preferred; the standard channel is
                // used if there is no IMU or the IMU channel is not found.
                case "FilteredLngAccel":
                    {
                        var forLongitudinalAccSession = false;
                        if (session.HasImu)
                        {
                            var chanInfo = session.GetSessionChannelInfo(session.ImuChannels.Item2, plugin); //Longitudinal Acceleration channel for IMU data
                            if (chanInfo != null)
                            {
                                forLongitudinalAccSession = true;
                                yield return chanInfo;
                            }
                        }
                        if (!forLongitudinalAccSession)
                            yield return session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
                        break;
                    }
                // Follows the same choice of yaw-rate source that OnSessionScanInitiated stores in
                // settings.YawRateChannel.
                case "FilteredYawRate":
                    {
                        if (session.HasImu)
                            yield return session.GetSessionChannelInfo(session.ImuChannels.Item1, plugin); //Yaw rate channel for IMU data
                        else
                        {
                            var chanInfo = session.GetSessionChannelInfo("Yaw_Rate", plugin); //Normal Yaw rate channel
                            if (chanInfo != null)
                                yield return chanInfo;
                        }
                        break;
                    }
                // FCW detection depends on a user-configured channel, so nothing is yielded when
                // none is set.
                case "ForwardCollisionChange":
                    {
                        if (settings.FCWChannel != null && !settings.FCWChannel.IsEmpty)
                        {
                            var chanInfo = session.GetSessionChannelInfo(settings.FCWChannel.Channel, plugin);
                            if (chanInfo != null)
                                yield return chanInfo;
                        }
                        break;
                    }
            }
        }

        protected override void OnSessionScanInitiated(PluginType plugin, PluginLevelSessionInfo session)
        {
            base.OnSessionScanInitiated(plugin, session);
            // New filter instances per scan mean no filter history carries over from an earlier
            // session; both filters get the same arguments, so acceleration and yaw rate are
            // smoothed alike.
            plugin.AccelFilter = new ButterworthFilter(session.Session.LogRate, 10, 12);
            plugin.YawRateFilter = new ButterworthFilter(session.Session.LogRate, 10, 12);
            plugin.HasImu = session.Session.HasImu;
            var settings = (EuroNCAPSettingsBase)plugin.MySetting;

            // If there is no IMU and no Yaw_Rate channel is found, YawRateChannel keeps whatever
            // value it already had.
            if (plugin.HasImu == true)
                settings.YawRateChannel = session.Session.ImuChannels.Item1;
            else
            {
                var chanInfo = session.Session.GetSessionChannelInfo("Yaw_Rate", plugin);
                if (chanInfo != null)
                    settings.YawRateChannel = chanInfo.ToMelmevoChannel();
            }

            // Without an IMU, the null-conditional makes XAccelChannel null when the longitudinal
            // acceleration channel is absent, and OnRecordReceivedPreProcess then skips the
            // filtered acceleration.
            if (plugin.HasImu == true)
                settings.XAccelChannel = session.Session.ImuChannels.Item2;
            else
                settings.XAccelChannel = session.Session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin)?.ToMelmevoChannel();

            // The remaining channels are always taken from the IMU tuple, whatever HasImu says.
            settings.YAccelChannel = session.Session.ImuChannels.Item3;

            settings.TemperatureChannel = session.Session.ImuChannels.Item4;


            settings.PitchChannel = session.Session.ImuChannels.Item5;

            settings.RollChannel = session.Session.ImuChannels.Item6;

            settings.ZAccelChannel = session.Session.ImuChannels.Item7;
        }
        /// <summary>
        /// Invoked before the channel record group of data is sent out. If we need additional/derived channels, this method should be   
        /// used
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="session"></param>
        /// <param name="record"></param>
        protected override void OnRecordReceivedPreProcess(PluginType plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            // The source speed is cached from GNSS records, so the speed difference further down
            // can use it when a later record in another group arrives.
            if (record is GNSSGroupChannelsRecord gnssGroupChannelsRecord)
                plugin.SourceSpeedChnlValue = gnssGroupChannelsRecord.GetChannelValue(VBoxChannel.Speed, plugin);

            if (record.IsInSameGroupAsPluginDefinedChannel("TargetSpd", plugin, session))
            {
                // The tg1 value is used and st1 is the fallback; if both are missing,
                // GetValueOrDefault writes 0 rather than leaving the channel out.
                var spdTg1 = record.GetChannelValue("Spd-tg1");
                spdTg1 ??= record.GetChannelValue("Spd-st1");

                var targetSpeedValue = spdTg1;
                record.AddOrModifyChannelValue(session, new MelmevoChannel("TargetSpd", targetSpeedValue.GetValueOrDefault()), plugin, false);
            }


            if (record.IsInSameGroupAsPluginDefinedChannel("TimeToCollision", plugin, session))
            {
                // Same tg1-then-st1 fallback as target speed; a record with neither writes a time
                // to collision of 0.
                var ttcTg1 = record.GetChannelValue("T2Csv-tg1");
                ttcTg1 ??= record.GetChannelValue("T2Csv-st1");

                var ttcValue = ttcTg1;
                record.AddOrModifyChannelValue(session, new MelmevoChannel("TimeToCollision", ttcValue.GetValueOrDefault()), plugin, false);
            }
            if (record.IsInSameGroupAsPluginDefinedChannel("SourceTargetRange", plugin, session))
            {
                // Same fallback for range; a missing value becomes 0, which the SourceTargetRange
                // line condition will see.
                var sourceTargetRangeTg1 = record.GetChannelValue("LngRsv-tg1");
                sourceTargetRangeTg1 ??= record.GetChannelValue("LngRsv-st1");

                var sourceTargetRangeValue = sourceTargetRangeTg1;
                record.AddOrModifyChannelValue(session, new MelmevoChannel("SourceTargetRange", sourceTargetRangeValue.GetValueOrDefault()), plugin, false);
            }

            // Reads back the TargetSpd value written just above, so the cached target speed is
            // current for this record.
            if (record.IsInSameGroupAsPluginDefinedChannel("TargetSpd", plugin, session))
                plugin.TargetSpeedChnlValue = record.GetChannelValue("TargetSpd", plugin);

            if (record.IsInSameGroupAsPluginDefinedChannel("sv-tg1-SpeedDiff", plugin, session))
            {
                // The difference uses the latest cached values, which may come from different
                // records; for example, source 50 and target 20 give 30.
                if (plugin.SourceSpeedChnlValue != null && plugin.TargetSpeedChnlValue != null)
                {
                    var diff = plugin.SourceSpeedChnlValue.Value - plugin.TargetSpeedChnlValue.Value;
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("sv-tg1-SpeedDiff", diff), plugin, false);
                }
            }
            var setting = (EuroNCAPSettingsBase)plugin.MySetting;
            //Capture the FCW events
            if (setting.FCWChannel != null && !setting.FCWChannel.IsEmpty && record.IsInSameGroupAsChannel(setting.FCWChannel, plugin, session))
            {
                // Edge detection on the FCW channel: when rising, it fires only if the previous
                // value was below the threshold and the current one is at or above it. For
                // threshold 1, previous 0 and current 1 give 1; previous 1 and current 2 give 0.
                var fccCurrentValue = record.GetChannelValue(setting.FCWChannel.ChannelName, plugin);
                var fccPostConditionSatisfied = false;
                if (fccCurrentValue != null)
                {
                    // The first FCW value seen after PrevFccChannelValue is null can never fire,
                    // because there is nothing to compare it with.
                    if (plugin.PrevFccChannelValue != null)
                    {
                        if (setting.FCWChannelValueRising && fccCurrentValue.Value >= setting.FCWChannelValue && setting.FCWChannelValue > plugin.PrevFccChannelValue)
                            fccPostConditionSatisfied = true;
                        else if (!setting.FCWChannelValueRising && fccCurrentValue.Value <= setting.FCWChannelValue && setting.FCWChannelValue < plugin.PrevFccChannelValue)
                            fccPostConditionSatisfied = true;
                    }

                    // The previous value only advances when the record has a value, so a gap
                    // compares against the last known sample.
                    plugin.PrevFccChannelValue = fccCurrentValue.Value;
                }
                // The flag is written for every record in the FCW group, as 0 when there is no
                // edge or no value.
                record.AddOrModifyChannelValue(session, new MelmevoChannel("ForwardCollisionChange", fccPostConditionSatisfied ? 1d : 0d), plugin, false);
            }

            if (setting.XAccelChannel != null && !string.IsNullOrEmpty(setting.XAccelChannel.Name) && record.IsInSameGroupAsChannel(setting.XAccelChannel, plugin, session))
            {
                var accelValue = record.GetChannelValue(setting.XAccelChannel.Name, plugin);
                // As in the yaw rate branch, a record in this group without a value for the X
                // acceleration channel is skipped.
                if (accelValue != null)
                {
                    // Each call advances the filter state by one sample, so the filter must only
                    // be fed records that carry this channel.
                    var filteredValue = plugin.AccelFilter.GetNextValue(accelValue.Value);
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("FilteredLngAccel", filteredValue), plugin, false);
                }
            }

            if (setting.YawRateChannel != null && !string.IsNullOrEmpty(setting.YawRateChannel.Name) && record.IsInSameGroupAsChannel(setting.YawRateChannel, plugin, session))
            {
                var yawRateValue = record.GetChannelValue(setting.YawRateChannel.Name, plugin);
                if (yawRateValue != null)
                {
                    // Like the acceleration filter, the yaw-rate filter receives one sample per
                    // record that has a value.
                    var filteredValue = plugin.YawRateFilter.GetNextValue(yawRateValue.Value);
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("FilteredYawRate", filteredValue), plugin, false);
                }
            }
        }


        protected override void OnRestart(PluginType plugin)
        {
            // Clearing HasImu before the base restart forces it to be set again by the next
            // OnSessionScanInitiated; nothing else is reset here.
            plugin.HasImu = null;
            base.OnRestart(plugin);
        }

        protected override void OnConfigurationChanged(PluginType plugin)
        {
            base.OnConfigurationChanged(plugin);
            // Existing x-axis marks are removed, because they were placed under the previous
            // configuration.
            ClearXAxisEventMarks(plugin);
        }
        protected override void LineResultReceived(PluginType plugin, TestResultType parentTest, LineResultType lineResult, string LineConditionSourceDescription)
        {
            // Matching is a case-insensitive substring test on the condition description, and FCW
            // lines are only handled while an FCW channel is configured.
            if (((EuroNCAPSettingsBase)plugin.MySetting).FCWChannel != null && !((EuroNCAPSettingsBase)plugin.MySetting).FCWChannel.IsEmpty && LineConditionSourceDescription != null && LineConditionSourceDescription.ToLower(CultureInfo.InvariantCulture).Contains("ForwardCollisionChange".ToLower(CultureInfo.InvariantCulture)))
            {
                RecievedFCWSignal(plugin, parentTest, lineResult);
            }

            if (LineConditionSourceDescription != null && LineConditionSourceDescription.ToLower(CultureInfo.InvariantCulture).Contains("SourceTargetRange".ToLower(CultureInfo.InvariantCulture)))
            {
                parentTest.RecievedCollisionPoint(lineResult);
            }
            // Unlike the checks above, the AebStart and AebEnd match is case-sensitive.
            if (LineConditionSourceDescription != null && (LineConditionSourceDescription.Contains("AebStart") || LineConditionSourceDescription.Contains("AebEnd")))
            {
                // Only the first AEB mark per test is handled; once an AEB mark exists for this
                // test, later AebStart or AebEnd lines are ignored. Other marks, such as the FCW
                // mark, do not count.
                if (!plugin.XAxisEventMarks.Any(c => c.TestID.HasValue && c.TestID.Value.Equals(parentTest.Id) && c.Label == Resources.AEBGraphLineCaption))
                {
                    // A description containing AebStart counts as a start; any other matching line
                    // counts as an end.
                    var aebStart = LineConditionSourceDescription.Contains("AebStart");
                    RecievedXAccelSignal(plugin, parentTest, lineResult, aebStart);
                }
            }
            // The base runs last, after the test result has already been updated with this line.
            base.LineResultReceived(plugin, parentTest, lineResult, LineConditionSourceDescription);
        }
        private void RecievedFCWSignal(PluginType plugin, TestResultType parentTest, LineResultType lineResult)
        {
            //Get channel value 1 record ahead of the line time specified.
            var nextRecord = parentTest.Session.GetRecordAt(lineResult.GetUtcTimeIncludingDay() + 1d / (plugin.LogRate.Value), new List<MelmevoChannel>() { ((EuroNCAPSettingsBase)plugin.MySetting).FCWChannel.Channel }, true, false);
            var nextChannelValue = nextRecord.GetChannelValue(((EuroNCAPSettingsBase)plugin.MySetting).FCWChannel?.ChannelName, plugin);
            // The earlier record is fetched with a null channel list, unlike the later one, which
            // asks for the FCW channel.
            var currentChannelValue = parentTest.Session.GetRecordAt(lineResult.GetUtcTimeIncludingDay() - 1d / (plugin.LogRate.Value), null, true, false).GetChannelValue(((EuroNCAPSettingsBase)plugin.MySetting).FCWChannel?.ChannelName, plugin);
            // The FCW signal is reported only if the value moved in the configured direction, for
            // example from 0 to 1 when rising; equal values or a missing sample report nothing.
            if (nextChannelValue.HasValue && currentChannelValue.HasValue && nextChannelValue.Value > currentChannelValue.Value && ((EuroNCAPSettingsBase)plugin.MySetting).FCWChannelValueRising)
                parentTest.RecievedFCWSignal(lineResult); //The FCW Flag is now true
            else if (nextChannelValue.HasValue && currentChannelValue.HasValue && nextChannelValue.Value < currentChannelValue.Value && !((EuroNCAPSettingsBase)plugin.MySetting).FCWChannelValueRising)  //The FCW Flag is now false
                parentTest.RecievedFCWSignal(lineResult);
            // The FCW mark is added even when no FCW signal was reported above.
            AddXAxisEventMarks(plugin, lineResult.Id.ToString(), parentTest, lineResult, Resources.FCWGraphLineCaption);

        }

        /// <summary>
        /// A start only records the start line. An end is applied only after a start, and only then
        /// is the AEB mark drawn at the start line.
        /// </summary>
        private void RecievedXAccelSignal(PluginType plugin, TestResultType parentTest, LineResultType lineResult, bool aebStart)
        {
            if (aebStart)
            {
                // No mark is added here, so further AebStart lines before an end still pass the
                // mark check in LineResultReceived and call TAEBStartReached again.
                parentTest.TAEBStartReached(lineResult);
                return;
            }
            // An AebEnd that arrives without a prior start is ignored.
            if (parentTest.AEBStarted)
            {
                parentTest.TAEBEndReached(lineResult);
                if (parentTest.AebStartLine != null)
                    AddXAxisEventMarks(plugin, parentTest.AebStartLine.Id.ToString(), parentTest, parentTest.AebStartLine, Resources.AEBGraphLineCaption, false, true);
            }
        }
    }
}

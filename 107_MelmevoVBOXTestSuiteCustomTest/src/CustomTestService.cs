/*
 * Hooks a custom test plugin into the test-service lifecycle: it can beep when a run starts or
 * ends, drops runs too short to hold more than one sample, and adds derived channels to each
 * incoming record. Wheel slip needs state built earlier: OnCalibrationInitiatedOnSession fills
 * plugin.CalibratedWheelSpeedChannels, and OnRecordReceivedPreProcess computes slip only once that
 * list is non-empty and steady-speed calibration reports done. Column thresholds are rebuilt from
 * the pass conditions after deserialization and after each configuration change.
 * GetDependantChannelsForPluginDefinedChannel maps the derived brake-trigger and slip channels
 * back to the source channels they are computed from.
 */
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    public class CustomTestService : TestServiceBase<CustomTestViewModel, CustomTestResult, CustomTestLineResult>
    {
        protected override void TestRunInitiated(CustomTestViewModel plugin, string testSetupID, CustomTestResult testRun, LineResult? startLine)
        {
            // Beeps only for live data that is not being reloaded, and only if the setting asks
            // for it; the base handler runs after the beep in every case.
            if (plugin.IsInOnlineMode && !plugin.IsReloadingLonely && plugin.MySetting != null && ((CustomTestSettings)plugin.MySetting).BeepUponStart)
            {
                Console.Beep();
            }

            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);
        }

        protected override void TestRunCompleted(CustomTestViewModel plugin, string testSetupId, CustomTestResult testRun)
        {
            if (plugin.IsInOnlineMode && !plugin.IsReloadingLonely && ((CustomTestSettings)plugin.MySetting).BeepUponEnd)
            {
                Console.Beep();
            }

            base.TestRunCompleted(plugin, testSetupId, testRun);
        }

        protected override bool IsTestRunResultFitToBeIncluded(CustomTestViewModel plugin, ITestSetup setup, ITestResult result)
        {
            // A run counts only if it lasts longer than one sample period. With LogRate 10 the
            // period is 0.1 s, so a 0.1 s run is dropped and a 0.15 s run kept; a LogRate of 0
            // gives an infinite period, so no run qualifies.
            var resultTime = (double)result.GetTestTimeIncludingDay();
            var samplePeriod = 1.0 / plugin.LogRate;
            return resultTime > samplePeriod;
        }

        protected override void OnRecordReceivedPreProcess(CustomTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // Copies the brake trigger into the plugin channel "CustomBrakeTrigger", but only for
            // trigger-group records that actually carry a trigger value.
            if (record.IsTriggerChannelGroup())
            {
                var triggerUsed = record.GetChannelValue(VBoxChannel.BrakeTrigger, plugin);

                if (triggerUsed.HasValue)
                {
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("CustomBrakeTrigger", triggerUsed.Value), plugin);
                }
            }

            // Slip is computed only when wheel channels are configured, calibrated channels have
            // been resolved for the session and the steady-speed calibration is complete.
            if (plugin.MySetting != null 
                && ((CustomTestSettings)plugin.MySetting).WheelChannels != null
                && (((CustomTestSettings)plugin.MySetting).WheelChannels).Count > 0
                && plugin.CalibratedWheelSpeedChannels != null
                && plugin.CalibratedWheelSpeedChannels.Count > 0
                && CalibrationManager.Instance(plugin.HostId).IsCalibrated(typeof(SteadySpeedCalibration)))
            {
                foreach (var channel in plugin.CalibratedWheelSpeedChannels)
                {
                    // Only records from the same group as the calibrated channel hold its sample.
                    // Populating first loads the channel's Value, which
                    // AddWheelSlipPercentageChannels reads.
                    if (record.IsInSameGroupAsChannel(channel, plugin, session))
                    {
                        record.PopulateChannelValuesFromRecord(new List<MelmevoChannel>() { channel });
                        AddWheelSlipPercentageChannels(record, session, plugin, channel, SpeedUnit.KilometresPerHour);
                    }
                }
            }
        }

        protected override void OnDeserialized(CustomTestViewModel plugin, StreamingContext context)
        {
            base.OnDeserialized(plugin, context);
            // Thresholds must be rebuilt here because the loaded settings may carry different pass
            // conditions than the thresholds held before.
            SetColumnThresholdsBasedOnPassConditions(plugin);
        }

        protected override void OnConfigurationChanged(CustomTestViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            SetColumnThresholdsBasedOnPassConditions(plugin);
        }

        protected override void OnCalibrationInitiatedOnSession(CustomTestViewModel plugin, SessionBase session)
        {
            base.OnCalibrationInitiatedOnSession(plugin, session);
            // Resolves each calibrated channel through the session and drops the ones the session
            // has no info for, so later lookups get only channels present in this session.
            plugin.CalibratedWheelSpeedChannels = CalibratedChannels(plugin, typeof(SteadySpeedCalibration))
                                                                        .Select(chnl => session.GetSessionChannelInfo(chnl, plugin))
                                                                        .Where(d => d != null)
                                                                        .Select(e => e.ToMelmevoChannel())
                                                                        .ToList();
        }

        private void SetColumnThresholdsBasedOnPassConditions(CustomTestViewModel plugin)
        {
            // Clearing first ensures that thresholds for pass conditions no longer in the settings
            // do not linger.
            ClearThresholds(plugin);
            foreach (var pc in ((CustomTestSettings)plugin.MySetting).PassConditions)
            {
                AddThresholdInformation(plugin, pc.Channel, pc.ThresholdLow, pc.ThresholdHigh);
            }
        }

        protected override ReportHeaderBase FetchReportHeader(CustomTestViewModel plugin)
        {
            return new CustomTestReportHeader(GetSessionDataList<CustomTestSessionData>(plugin), () => plugin.HeadingWithParametersToDisplay, (CustomTestSettings)plugin.MySetting);
        }

        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, CustomTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            // CustomBrakeTrigger depends on the brake trigger. A "_Slip" channel depends on every
            // wheel channel whose name is a prefix of its own, so more than one wheel channel can
            // be yielded.
            if (pluginChannel.Channel.Name == "CustomBrakeTrigger")
            {
                yield return session.GetSessionChannelInfo(VBoxChannel.BrakeTrigger);
            }

            else if (pluginChannel.Channel.Name.EndsWith("_Slip"))
            {
                var settings = (CustomTestSettings)plugin.MySetting;

                if (settings.WheelChannels != null)
                {
                    foreach (var channel in settings.WheelChannels)
                    {
                        if (channel.Channel != null && pluginChannel.Channel.Name.StartsWith(channel.Channel.ChannelName))
                        {
                            yield return session.GetSessionChannelInfo(channel.Channel.Channel, plugin);
                        }
                    }
                }
            }
        }

        public override string CalibrationTitle(CustomTestViewModel plugin, Type calibrationType)
        {
            return Properties.Resources.WheelSpeed;
        }

        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(CustomTestViewModel plugin, Type calibrationType)
        {
           // Only steady-speed calibration has channels here; any other calibration type yields
           // none, as do wheel entries with no channel.
           if (plugin.MySetting != null 
                && ((CustomTestSettings)plugin.MySetting).WheelChannels != null
                && (((CustomTestSettings)plugin.MySetting).WheelChannels).Count > 0
                && calibrationType == typeof(SteadySpeedCalibration))
           {
                foreach (var channel in ((CustomTestSettings)plugin.MySetting).WheelChannels)
                {
                    if (channel.Channel != null)
                    {
                        yield return channel.Channel.Channel;
                    }
                }
           }
        }

        public override string FileNotCalibratedMessage(CustomTestViewModel plugin, Type CalibrationType)
        {
            return Properties.Resources.FileNotCalibrated;
        }

        private void AddWheelSlipPercentageChannels(ChannelsRecord record, SessionBase session, PluginViewModelBase plugin, MelmevoChannel wheelSpeed, SpeedUnit wheelSpeedUnits)
        {
            var customTestSettings = (CustomTestSettings)plugin.MySetting;
            if (customTestSettings.WheelChannels == null) { return; }

            // The calibrated channel's name is the wheel channel name plus the calibration
            // postfix, so that is how the record's channel is matched back to its wheel setting.
            var matchingWheelChnl = customTestSettings.WheelChannels.FirstOrDefault(c => c.Channel != null && !c.Channel.IsEmpty && c.Channel.ChannelName + SteadySpeedCalibration.Instance.ChannelPostFix == wheelSpeed.Name);
            if (matchingWheelChnl != null)
            {
                var wheelSlippageChannelName = matchingWheelChnl.Channel.ChannelName + "_Slip";
                // Slip is computed when either the wheel or the vehicle is above the minimum
                // speed. The 0.0001 check keeps the division away from zero when only the wheel is
                // moving.
                if (wheelSpeed.Value > (double)SpeedConstants.MinimumSpeedKilometresPerHour || plugin.CurrentSpeed > (double)SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    if (plugin.CurrentSpeed > 0.0001) // Avoid Divide by Zero
                    {
                        // Slip is relative to vehicle speed. With the wheel at 55 km/h and the
                        // vehicle at 50 km/h: (55 − 50) / 50 × 100 = 10%. A wheel at 45 km/h gives
                        // −10%.
                        var wheelSlippage = (GpsUnitsConverter.SpeedUserUnitsToKmh(wheelSpeed.Value, wheelSpeedUnits) - plugin.CurrentSpeed) / plugin.CurrentSpeed * 100; // Percentage
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(wheelSlippageChannelName, wheelSlippage), plugin);
                        return;
                    }
                }

                // Below the speed threshold, or with near-zero vehicle speed, a slip of 0 is
                // written, so each matched wheel always gets a slip value in the record.
                record.AddOrModifyChannelValue(session, new MelmevoChannel(wheelSlippageChannelName, 0), plugin);
            }
        }
    }
}

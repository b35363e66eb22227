/*
 * Runs the longitudinal aquaplane test on top of the plugin base service. It refreshes the
 * plugin's list of calibrated wheel speed channels after configuration changes, after
 * deserialization and when a calibration starts on a session. For each incoming record it turns
 * every matching calibrated wheel speed into a slip percentage channel named FL_Slip, FR_Slip,
 * RL_Slip or RR_Slip. Those same names map each slip channel back to its wheel's session channel
 * as a dependency. It also lists the channels that need steady speed calibration, keeps the latest
 * validation result on the plugin, and builds the report header.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.TestConditions;
using System.Runtime.Serialization;
using System.Runtime;
using Melmevo.SessionManager;
using System.Collections.Generic;
using Melmevo.DataSource;
using System.Linq;
using System;
using Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest.Properties;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    public class LongAquaplaneTestService : TestServiceBase<LongitudinalAquaplaneViewModel,
        LongAquaplaneTestResult,
        LongAquaplaneLineResult>
    {

        /// <summary>
        /// Rebuilds the calibrated channel list after the base handling, so the list follows the
        /// newly configured wheels.
        /// </summary>
        protected override void OnConfigurationChanged(LongitudinalAquaplaneViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);

            plugin.CalibratedWheelSpeedChannels= CalibratedChannels(plugin, typeof(SteadySpeedCalibration)).ToList();
        }

        /// <summary>
        /// Same rebuild as on a configuration change, so a loaded plugin starts with a current
        /// list.
        /// </summary>
        protected override void OnDeserialized(LongitudinalAquaplaneViewModel plugin, StreamingContext context)
        {
            base.OnDeserialized(plugin, context);

            plugin.CalibratedWheelSpeedChannels= CalibratedChannels(plugin, typeof(SteadySpeedCalibration)).ToList();
        }

        /// <summary>
        /// Here each channel is resolved through the session first. Channels the session cannot
        /// resolve come back null and are dropped before conversion.
        /// </summary>
        protected override void OnCalibrationInitiatedOnSession(LongitudinalAquaplaneViewModel plugin, SessionBase session)
        {
            base.OnCalibrationInitiatedOnSession(plugin, session);

            plugin.CalibratedWheelSpeedChannels = (from chnl in CalibratedChannels(plugin, typeof(SteadySpeedCalibration))
                                                     select session.GetSessionChannelInfo(chnl, plugin) into d
                                                     where d != null
                                                     select d.ToMelmevoChannel()).ToList();
        }
        
        /// <summary>
        /// Returns the session channel of the configured wheel behind each slip channel. An unset
        /// wheel or an unknown name yields nothing. The names must match those written by
        /// AddWheelSlipPercentageChannels.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo?> GetDependantChannelsForPluginDefinedChannel(SessionBase session, LongitudinalAquaplaneViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            var setting = plugin.MySetting as LongAquaplaneSettings;

            switch(pluginChannel.Channel.Name)
            {
                case "FL_Slip":
                    if (setting.FLWheelChannel != null && !setting.FLWheelChannel.IsEmpty)
                    {
                        yield return session.GetSessionChannelInfo(setting.FLWheelChannel.Channel, plugin);
                    }
                    break;
                case "FR_Slip":
                    if (setting.FRWheelChannel != null && !setting.FRWheelChannel.IsEmpty)
                    {
                        yield return session.GetSessionChannelInfo(setting.FRWheelChannel.Channel, plugin);
                    }
                    break;
                case "RL_Slip":
                    if (setting.RLWheelChannel != null && !setting.RLWheelChannel.IsEmpty)
                    {
                        yield return session.GetSessionChannelInfo(setting.RLWheelChannel.Channel, plugin);
                    }
                    break;
                case "RR_Slip":
                    if (setting.RRWheelChannel != null && !setting.RRWheelChannel.IsEmpty)
                    {
                        yield return session.GetSessionChannelInfo(setting.RRWheelChannel.Channel, plugin);
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing unless there are calibrated channels and steady speed calibration is done
        /// for this host. Each calibrated channel in the same group as the record has its value
        /// read from the record first, so the slip calculation sees the current wheel speed. The
        /// speed is taken as km/h.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(LongitudinalAquaplaneViewModel plugin, SessionBase session,
            ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            if (plugin.CalibratedWheelSpeedChannels != null && plugin.CalibratedWheelSpeedChannels.Count > 0 && CalibrationManager.Instance(plugin.HostId).IsCalibrated(typeof(SteadySpeedCalibration)))
            {
                foreach (MelmevoChannel item in plugin.CalibratedWheelSpeedChannels)
                {
                    if (record.IsInSameGroupAsChannel(item, plugin, session))
                    {
                        record.PopulateChannelValuesFromRecord(new List<MelmevoChannel> { item });
                        AddWheelSlipPercentageChannels(record, session, plugin, item, SpeedUnit.KilometresPerHour);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the result on the plugin after the base handling, replacing any earlier one.
        /// </summary>
        protected override void AdditionalConditionTestResultReceived(LongitudinalAquaplaneViewModel plugin, string ConditionID, LongAquaplaneTestResult testResult)
        {
            base.AdditionalConditionTestResultReceived(plugin, ConditionID, testResult);
            plugin.LastReceivedValidationTestResult = testResult;
        }
       
        public override string CalibrationTitle(LongitudinalAquaplaneViewModel plugin, Type calibrationType)
        {
            return Resources.WheelSpeed;
        }

        public override string FileNotCalibratedMessage(LongitudinalAquaplaneViewModel plugin, Type CalibrationType)
        {
            return Resources.FileNotCalibrated;
        }

        /// <summary>
        /// Only steady speed calibration has channels to calibrate. For it, this yields the
        /// configured, non-empty wheel channels in FL, FR, RL, RR order. Missing settings or no
        /// configured wheel yield nothing.
        /// </summary>
        public override IEnumerable<MelmevoChannel?> ChannelsToCalibrate(LongitudinalAquaplaneViewModel plugin, Type calibrationType)
        {
            if (plugin.MySetting != null)
            {
                if ((((LongAquaplaneSettings)plugin.MySetting).FLWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).FLWheelChannel.IsEmpty) ||
                    (((LongAquaplaneSettings)plugin.MySetting).FRWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).FRWheelChannel.IsEmpty) ||
                    (((LongAquaplaneSettings)plugin.MySetting).RLWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).RLWheelChannel.IsEmpty) ||
                    (((LongAquaplaneSettings)plugin.MySetting).RRWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).RRWheelChannel.IsEmpty))
                {
                    if (calibrationType == typeof(Melmevo.TestConditions.SteadySpeedCalibration))
                    {
                        if (((LongAquaplaneSettings)plugin.MySetting).FLWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).FLWheelChannel.IsEmpty)
                            yield return ((LongAquaplaneSettings)plugin.MySetting).FLWheelChannel.Channel;

                        if (((LongAquaplaneSettings)plugin.MySetting).FRWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).FRWheelChannel.IsEmpty)
                            yield return ((LongAquaplaneSettings)plugin.MySetting).FRWheelChannel.Channel;

                        if (((LongAquaplaneSettings)plugin.MySetting).RLWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).RLWheelChannel.IsEmpty)
                            yield return ((LongAquaplaneSettings)plugin.MySetting).RLWheelChannel.Channel;

                        if (((LongAquaplaneSettings)plugin.MySetting).RRWheelChannel != null && !((LongAquaplaneSettings)plugin.MySetting).RRWheelChannel.IsEmpty)
                            yield return ((LongAquaplaneSettings)plugin.MySetting).RRWheelChannel.Channel;
                    }
                }
            }
        }

        /// <summary>
        /// The heading is passed as a delegate, so it is read from the plugin when the header
        /// invokes it, not when the header is built.
        /// </summary>
        protected override ReportHeaderBase? FetchReportHeader(LongitudinalAquaplaneViewModel plugin)
        {
            return new LongAquaplaneReportHeader(GetSessionDataList<LongAquaplaneSessionData>(plugin),
                (LongAquaplaneSettings)plugin.MySetting, () => plugin.HeadingWithParametersToDisplay);
        }

        /// <summary>
        /// Finds the wheel by comparing the calibrated channel's name with each configured channel
        /// name plus the calibration postfix. The first match in FL, FR, RL, RR order wins, and a
        /// channel that matches none adds nothing. Slip is the wheel speed minus the vehicle speed,
        /// divided by the vehicle speed, times 100. For example, a wheel at 55 with the vehicle at
        /// 50 gives 10, and a wheel at 45 gives -10.
        /// </summary>
        private void AddWheelSlipPercentageChannels(ChannelsRecord record, SessionBase session, PluginViewModelBase plugin, MelmevoChannel wheelSpeed, SpeedUnit wheelSpeedUnits)
        {
            LongAquaplaneSettings setting = (LongAquaplaneSettings)plugin.MySetting;
            string newSlipChannelName = null;

            if (setting.FLWheelChannel != null && !setting.FLWheelChannel.IsEmpty
                && (setting.FLWheelChannel.ChannelName + Melmevo.TestConditions.SteadySpeedCalibration.Instance.ChannelPostFix) == wheelSpeed.Name)
            {
                newSlipChannelName = "FL_Slip";
            }
            else if (setting.FRWheelChannel != null && !setting.FRWheelChannel.IsEmpty
                && (setting.FRWheelChannel.ChannelName + Melmevo.TestConditions.SteadySpeedCalibration.Instance.ChannelPostFix) == wheelSpeed.Name)
            {
                newSlipChannelName = "FR_Slip";
            }
            else if (setting.RLWheelChannel != null && !setting.RLWheelChannel.IsEmpty
                && (setting.RLWheelChannel.ChannelName + Melmevo.TestConditions.SteadySpeedCalibration.Instance.ChannelPostFix) == wheelSpeed.Name)
            {
                newSlipChannelName = "RL_Slip";
            }
            else if (setting.RRWheelChannel != null && !setting.RRWheelChannel.IsEmpty
                && (setting.RRWheelChannel.ChannelName + Melmevo.TestConditions.SteadySpeedCalibration.Instance.ChannelPostFix) == wheelSpeed.Name)
            {
                newSlipChannelName = "RR_Slip";
            }

            if (!string.IsNullOrEmpty(newSlipChannelName))
            {
                // Slip is only computed when either the wheel or the vehicle is above the minimum
                // speed. The vehicle speed must also be above 0.0001, so the division has a usable
                // divisor.
                if (wheelSpeed.Value > (double)SpeedConstants.MinimumSpeedKilometresPerHour
                    || plugin.CurrentSpeed > (double)SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    if (plugin.CurrentSpeed > 0.0001)
                    {
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(newSlipChannelName,
                        (GpsUnitsConverter.SpeedUserUnitsToKmh(wheelSpeed.Value, wheelSpeedUnits) - plugin.CurrentSpeed) / plugin.CurrentSpeed * 100), plugin);
                        return;
                   }
                }

                // When speeds are too low or the vehicle speed is near zero, the slip channel
                // still gets a value, 0. For example, a spinning wheel with the vehicle at 0
                // records 0 instead of dividing by zero.
                record.AddOrModifyChannelValue(session, new MelmevoChannel(newSlipChannelName, 0), plugin);
            }
        }
    }
}

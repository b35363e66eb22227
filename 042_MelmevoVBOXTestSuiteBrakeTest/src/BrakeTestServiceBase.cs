/*
 * Extends the shared test service for brake tests in three ways. It picks the configured wheel
 * channels for steady-speed calibration. It derives a per-wheel slip percentage channel on each
 * incoming record. It turns the configured temperature channels into a dashboard status.
 * Calibration start stores the resolved wheel channels in the plugin's
 * CalibratedWheelSpeedChannels, and record pre-processing reads that array, so slip appears only
 * after calibration has been initiated and the calibration manager reports it done. The plugin's
 * settings are cast to BrakeTestSettingsBase throughout, so a settings object of another type
 * throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest
{
    /// <summary>
    /// The type parameters bind the service to a brake-test plugin and its multiple-run result
    /// types. The class is abstract, so it is used through a concrete brake-test service.
    /// </summary>
    public abstract class BrakeTestServiceBase<Plugin, TestResult, LineResult> : TestServiceBase<Plugin, TestResult, LineResult>
        where Plugin : BrakeTestBase<TestResult, LineResult>
        where TestResult : MultipleRunsTest.TestRunResultBase
        where LineResult : MultipleRunsTest.TestRunLineResultBase
    {
        /// <summary>
        /// Returns the same wheel-speed resource text for every plugin and calibration type; both
        /// arguments are ignored.
        /// </summary>
        public override string CalibrationTitle(Plugin plugin, Type calibrationType)
        {
            return Resources.WheelSpeed;
        }

        /// <summary>
        /// Like CalibrationTitle, this returns one fixed resource message regardless of the plugin
        /// or the calibration type passed in.
        /// </summary>
        public override string FileNotCalibratedMessage(Plugin plugin, Type CalibrationType)
        {
            return Resources.FileNotCalibrated;
        }

        /// <summary>
        /// Yields only when the requested type is SteadySpeedCalibration and the settings exist
        /// with at least one wheel entry; any other case gives an empty sequence. Wheel entries
        /// whose Channel is null are skipped rather than ending the sequence.
        /// </summary>
        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(Plugin plugin, Type calibrationType)
        {
            if (plugin.MySetting != null && ((BrakeTestSettingsBase)plugin.MySetting).WheelChannels != null && ((BrakeTestSettingsBase)plugin.MySetting).WheelChannels.Count != 0 && calibrationType == typeof(SteadySpeedCalibration))
            {
                foreach (var d in ((BrakeTestSettingsBase)plugin.MySetting).WheelChannels)
                {
                    if (d.Channel != null)
                    {
                        yield return d.Channel.Channel;
                    }
                }

                yield break;
            }
        }

        protected override void OnCalibrationInitiatedOnSession(Plugin plugin, SessionBase session)
        {
            base.OnCalibrationInitiatedOnSession(plugin, session);

            // Each channel reported as calibrated for steady speed is resolved in the session.
            // Channels the session cannot resolve come back null and are dropped. ToArray stores
            // the result, so the per-record code reads a fixed array instead of re-running this
            // query for every record.
            plugin.CalibratedWheelSpeedChannels = CalibratedChannels(plugin, typeof(SteadySpeedCalibration)).Select(chnl => session.GetSessionChannelInfo(chnl, plugin)).Where(d => d != null).Select(e => e.ToMelmevoChannel(false)).ToArray();
        }

        /// <summary>
        /// Handles only the "TemperatureCheck" key, and only when at least one temperature channel
        /// is configured. Any other key, and a null or empty temperature list, goes to the base
        /// implementation.
        /// </summary>
        protected override object GetCustomGaugeValue(Plugin plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            if (key == "TemperatureCheck" && ((BrakeTestSettingsBase)plugin.MySetting).TemperatureChannels != null && ((BrakeTestSettingsBase)plugin.MySetting).TemperatureChannels.Count != 0)
            {
                bool isAboveMaximum = false;
                bool isBelowMinimum = false;
                // Group membership is tested against the first temperature channel only. A record
                // from another group gives "--" with category None instead of a status.
                if (record.IsInSameGroupAsChannel(((BrakeTestSettingsBase)plugin.MySetting).TemperatureChannels[0].Channel, plugin, session))
                {
                    foreach (var d in ((BrakeTestSettingsBase)plugin.MySetting).TemperatureChannels)
                    {
                        // A channel with no value in this record is skipped. If no channel has a
                        // value, both flags stay false and the result is TempOK.
                        var temperature = record.GetChannelValue(d.Channel?.ChannelName, plugin, false);
                        if (temperature.HasValue)
                        {
                            // Each flag latches: once any channel is out of range on that side,
                            // later channels cannot clear it. The comparisons are strict, so a
                            // reading equal to a threshold counts as in range. Example with limits
                            // 20 and 80: readings 85 and 50 set only the high flag, giving
                            // TempHigh.
                            if (!isBelowMinimum)
                            {
                                isBelowMinimum = temperature.Value < d.ThresholdLowInBaseUnit;
                            }

                            if (!isAboveMaximum)
                            {
                                isAboveMaximum = temperature.Value > d.ThresholdHighInBaseUnit;
                            }
                        }
                    }

                    // There are four outcomes. Neither flag gives OK and TempOK. High only gives
                    // InProgress and TempHigh. Low only gives NotOK and TempLow. Both, for example
                    // one channel cold and another hot, give NotOK and TempNotOK.
                    if (!isAboveMaximum && !isBelowMinimum)
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                        return Resources.TempOK;
                    }

                    if (isAboveMaximum && !isBelowMinimum)
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.InProgress;
                        return Resources.TempHigh;
                    }

                    if (!isAboveMaximum && isBelowMinimum)
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                        return Resources.TempLow;
                    }
                    else
                    {
                        valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                        return Resources.TempNotOK;
                    }
                }
                else
                {
                    valueCategory = DashBoardDataEventArgs.ValueCategory.None;
                    return "--";
                }
            }

            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        /// <summary>
        /// Maps a plugin-defined slip channel back to the wheel speed channel it is computed from.
        /// Any wheel entry whose channel name the slip name starts with is yielded, so when names
        /// share a prefix more than one entry can match. Channels not ending in "_Slip" yield
        /// nothing.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, Plugin plugin, PluginDefinedChannel pluginChannel)
        {
            if (pluginChannel.Channel.Name.EndsWith("_Slip"))
            {
                BrakeTestSettingsBase settings = (BrakeTestSettingsBase)plugin.MySetting;
                if (settings.WheelChannels != null)
                {
                    foreach (var d in settings.WheelChannels)
                    {
                        if (d.Channel != null && pluginChannel.Channel.Name.StartsWith(d.Channel.ChannelName))
                        {
                            yield return session.GetSessionChannelInfo(d.Channel.Channel, plugin);
                        }
                    }
                }
            }

            yield break;
        }

        protected override void OnRecordReceivedPreProcess(Plugin plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            // Slip is derived only when three conditions hold: the settings have wheel entries,
            // calibration start has filled CalibratedWheelSpeedChannels, and the host's
            // calibration manager reports steady-speed calibration. Otherwise the record leaves
            // with only the base pre-processing applied.
            if (plugin.MySetting != null && ((BrakeTestSettingsBase)plugin.MySetting).WheelChannels != null && ((BrakeTestSettingsBase)plugin.MySetting).WheelChannels.Count != 0 
                && plugin.CalibratedWheelSpeedChannels != null && plugin.CalibratedWheelSpeedChannels.Length != 0
                && DataCalibration.CalibrationManager.Instance(plugin.HostId).IsCalibrated(typeof(SteadySpeedCalibration)))
            {
                foreach (var wheelChannel in plugin.CalibratedWheelSpeedChannels)
                {
                    // Only calibrated wheel channels in the same group as the record are handled.
                    // Each is populated from this record before the slip step reads its Value.
                    if (record.IsInSameGroupAsChannel(wheelChannel, plugin, session))
                    {
                        record.PopulateChannelValuesFromRecord(new List<MelmevoChannel>() { wheelChannel } );
                        this.AddWheelSlipPercentageChannels(record, session, plugin, wheelChannel, SpeedUnit.KilometresPerHour);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the wheel entry whose channel name plus the steady-speed calibration postfix
        /// equals the calibrated channel's name. It then adds or overwrites "&lt;wheel channel
        /// name&gt;_Slip" on the record. A calibrated channel with no matching entry writes
        /// nothing.
        /// </summary>
        private void AddWheelSlipPercentageChannels(ChannelsRecord record, SessionBase session, PluginViewModelBase plugin, MelmevoChannel wheelSpeed, SpeedUnit wheelSpeedUnits)
        {
            BrakeTestSettingsBase settings = (BrakeTestSettingsBase)plugin.MySetting;
            if (settings.WheelChannels == null)
            {
                return;
            }

            var wheelChannel =
                settings.WheelChannels.FirstOrDefault(
                    c =>
                        c.Channel != null && !c.Channel.IsEmpty &&
                        (c.Channel.ChannelName + SteadySpeedCalibration.Instance.ChannelPostFix) == wheelSpeed.Name);
            if (wheelChannel != null)
            {
                string wheelSlipName = wheelChannel.Channel.ChannelName + "_Slip";
                // Slip is calculated when either the wheel or the vehicle is above the minimum
                // speed; otherwise it is written as 0. This avoids dividing by a near-zero vehicle
                // speed, which would give very large percentages.
                if (wheelSpeed.Value > (double)SpeedConstants.MinimumSpeedKilometresPerHour || plugin.CurrentSpeed > (double)SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    // Guards the division. With vehicle speed at or below 0.0001 the slip is 0,
                    // even if the wheel is above the minimum. Example: wheel at 95 km/h and
                    // vehicle at 100 km/h gives (95 - 100) / 100 * 100 = -5 percent, and a wheel
                    // at 0 km/h at that vehicle speed gives -100.
                    if (plugin.CurrentSpeed > 0.0001)
                    {
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(wheelSlipName, (wheelSpeed.Value.SpeedUserUnitsToKmh(wheelSpeedUnits) - plugin.CurrentSpeed) / plugin.CurrentSpeed * 100), plugin, false);
                    }
                    else
                    {
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(wheelSlipName, 0), plugin, false);
                    }
                }
                else
                {
                    record.AddOrModifyChannelValue(session, new MelmevoChannel(wheelSlipName, 0), plugin, false);
                }
            }
        }
    }
}

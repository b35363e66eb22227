/*
 * Adds trigger-specific behaviour to the shared brake test service: building the report header,
 * computing accuracy footer values and driving the trigger gauge. The report header reads the
 * session data list and the trigger settings. The heading is passed as a delegate, so it is read
 * when it is needed. The trigger gauge depends on the StartOn channel chosen in the settings, and
 * its on/off text comes from the same threshold rule the settings describe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataSource.VehicleChannels;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    public class TriggerBrakeTestService : BrakeTestServiceBase<TriggerBrakeTestViewModel, TriggerTestResult, TriggerLineResult>
    {
        protected override ReportHeaderBase FetchReportHeader(TriggerBrakeTestViewModel plugin)
        {
            return new TriggerBrakeTestReportHeader(GetSessionDataList<TriggerBrakeTestSessionData>(plugin), (TriggerBrakeTestSettings)plugin.MySetting, () => plugin.HeadingWithParametersToDisplay);
        }

        protected override double? GetAccuracyValue(TriggerBrakeTestViewModel plugin, GridColumnInfo col, IEnumerable<TriggerTestResult> results, string resultCategory)
        {
            // CorrectedDistance is matched by a string literal, so renaming that property in
            // TriggerTestResult would silently drop its accuracy value.
            if (col.PropertyName == nameof(TriggerTestResult.Distance) || col.PropertyName == "CorrectedDistance")
            {
                var res = results.Where(c => c.IsSelected && c.RunComplete);
                var cnt = res.Count();
                // At least three selected, completed runs are needed. The value is the coefficient
                // of variation as a percentage. For example, a StdDev of 1 with a mean of 40 gives
                // 2.5. With fewer runs, or for any other column, null is returned.
                if (cnt > 2)
                {
                    return res.Select(d => Convert.ToDouble(d.GetPropertyValue(col))).StdDev() / res.Select(d => Convert.ToDouble(d.GetPropertyValue(col))).Average() * 100;
                }
            }

            return null;
        }

        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedGauge(SessionBase session, TriggerBrakeTestViewModel plugin, string pluginDefinedGaugeKey)
        {
            // Only the trigger gauge declares a dependent channel, and only when the settings have
            // a StartOn channel.
            if (pluginDefinedGaugeKey == TriggerBrakeTestViewModel.TriggerGaugeKey)
            {
                var triggerChannel = (plugin.MySetting as TriggerBrakeTestSettings)?.StartOn?.Channel;

                if (triggerChannel != null)
                {
                    SessionChannelInfo sessionChannelInfo = session.GetSessionChannelInfo(triggerChannel, plugin);
                    yield return sessionChannelInfo;
                }
            }
        }

        protected override object GetCustomGaugeValue(TriggerBrakeTestViewModel plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            valueCategory = DashBoardDataEventArgs.ValueCategory.None;
            if (key == TriggerBrakeTestViewModel.TriggerGaugeKey)
            {
                ChannelInfo trigger = ((TriggerBrakeTestSettings)plugin.MySetting).StartOn;
                if (trigger != null)
                {
                    // GNSS group records are searched across all groups, because the trigger
                    // channel may live in any of them.
                    double? val = (record is GNSSGroupChannelsRecord gnssRecord) ? gnssRecord.GetChannelValueFromAnyGroup(trigger.Channel, plugin, false) : record.GetChannelValue(trigger, plugin, false);
                    if (val != null)
                    {
                        // The dedicated brake trigger channel is treated as a switch: exactly 1
                        // shows On, and any other value shows Off.
                        if (trigger.StandardChannel == VBoxChannel.BrakeTrigger)
                        {
                            return val.Value == 1 ? Properties.Resources.TriggerGaugeOnText : Properties.Resources.TriggerGaugeOffText;
                        }
                        else
                        {
                            // The sign of the stored threshold sets the direction. With 5, a value
                            // of 6 shows On. With -0.5, a value of -0.7 shows On, because it is at
                            // or below the threshold. The field holds base units, unlike the
                            // converted StartOnMinVal property.
                            if (((TriggerBrakeTestSettings)plugin.MySetting).startOnMinVal >= 0)
                            {
                                return (val.Value >= ((TriggerBrakeTestSettings)plugin.MySetting).startOnMinVal) ? Properties.Resources.TriggerGaugeOnText : Properties.Resources.TriggerGaugeOffText;
                            }
                            else
                            {
                                return (val.Value <= ((TriggerBrakeTestSettings)plugin.MySetting).startOnMinVal) ? Properties.Resources.TriggerGaugeOnText : Properties.Resources.TriggerGaugeOffText;
                            }
                        }
                    }
                }
            }
            // The base is reached for other keys, a missing StartOn channel or a missing value; it
            // also sets valueCategory.
            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }
    }
}

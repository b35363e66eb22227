/*
 * Turns the plugin's trigger and warning settings into derived channels on each incoming record,
 * then turns those channels back into gauge text. OnRecordReceivedPreProcess reads each configured
 * source channel and tests it against its threshold and condition. It writes 0 or 1 into channels
 * named "Trigger Channel", "Audio Warning" and "Visual Warning", and copies one fixed channel into
 * a static channel shared through the view model type. GetDependantChannelsForPluginDefinedGauge
 * reports which of those named channels a gauge depends on, and GetCustomGaugeValue reads them
 * back by the same names. The pass/fail gauge instead uses the result items of the selected grid
 * area and keeps its last text on the plugin.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base
{
    /// <summary>
    /// The constraints tie the view model, whole-test result and per-line result types together, so
    /// members such as MySetting, LastPassFailValue and SelectedGridArea are available on every
    /// plugin handled here.
    /// </summary>
    public abstract class BaseService<TViewModel,TTestResult,TLineResult> : TestServiceBase<TViewModel,TTestResult,TLineResult> 
        where TViewModel : BaseViewModel<TTestResult,TLineResult> where TTestResult : BaseTestResult where TLineResult : TestRunLineResultBase
    {
        /// <summary>
        /// Standard channel id handled specially: a source with this id is stored unchanged instead
        /// of being reduced to 0 or 1, and SetBrakeTriggerChannel always reads it from any group.
        /// </summary>
        private const long BrakeConditionFlagChannel = 288230376151711744L;

        /// <summary>
        /// Every plugin-specific command is enabled, whatever the key or plugin state.
        /// </summary>
        public override bool CanEnablePluginSpecificCommand(TViewModel plugin, string commandKey)
        {
            return true;
        }

        /// <summary>
        /// Yields at most one channel, because each gauge key matches one branch only. Nothing is
        /// yielded when the settings are not BaseSettings or the matching source channel is unset.
        /// Key matching here is ordinal and case-sensitive, unlike GetCustomGaugeValue. The names
        /// must match those written in OnRecordReceivedPreProcess.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedGauge(SessionBase session, TViewModel plugin, string pluginDefinedGaugeKey)
        {
            if (!(plugin.MySetting is BaseSettings pluginSetting))
            {
                yield break;
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_Trigger") && pluginSetting.TriggerChannel != null)
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("Trigger Channel", 0), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_AudioWarning") &&pluginSetting.AudibleWarningChannel != null)
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("Audio Warning", 0), plugin);
            }

            if (string.Equals(pluginDefinedGaugeKey, "Gauge_VisualWarning") && pluginSetting.VisualWarningChannel != null)
            {
                yield return session.GetSessionChannelInfo(new MelmevoChannel("Visual Warning", 0), plugin);
            }
        }

        /// <summary>
        /// Base handling runs first. The context visibility calls then run in the same order for
        /// both modes, with false passed only for the Offline context.
        /// </summary>
        protected override void OnlineOfflineModeChanged(TViewModel plugin, bool isOnline)
        {
            base.OnlineOfflineModeChanged(plugin, isOnline);
            if (isOnline)
            {
                // Collects captioned elements one level inside the layout's containers. In online
                // mode, a null layout, no containers or no captions ends the method before any
                // context is touched.
                if (!(plugin.Layout?.LayoutElements.OfType<LayoutContainer>().SelectMany(a => a.LayoutElements.Where(b => !string.IsNullOrEmpty(b.Caption)))
                        .ToList() is { } elements) || !elements.Any())
                {
                    return;
                }

                ShowOrHideContextIfExists(plugin, LayoutContext.NonRunState);
                ShowOrHideContextIfExists(plugin, LayoutContext.PreparingState);
                ShowOrHideContextIfExists(plugin, LayoutContext.RunningState);
                ShowOrHideContextIfExists(plugin, LayoutContext.RunCompleteState);
                ShowOrHideContextIfExists(plugin, LayoutContext.Offline, false);
            }
            else
            {
                ShowOrHideContextIfExists(plugin, LayoutContext.NonRunState);
                ShowOrHideContextIfExists(plugin, LayoutContext.PreparingState);
                ShowOrHideContextIfExists(plugin, LayoutContext.RunningState);
                ShowOrHideContextIfExists(plugin, LayoutContext.RunCompleteState);
                ShowOrHideContextIfExists(plugin, LayoutContext.Offline, false);
            }
        }

        /// <summary>
        /// Base pre-processing runs first; the three derived channels and the brake trigger channel
        /// are then written onto the record. Nothing is written when the settings are not
        /// BaseSettings, not even the brake channel.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(TViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);
            if (!(plugin.MySetting is BaseSettings pluginSetting))
            {
                return;
            }

            SetChannelValue(pluginSetting.TriggerChannel, "Trigger Channel", 
                pluginSetting.TriggerStartValue, pluginSetting.SelectedTriggerCondition.ToTriggerCondition());

            SetChannelValue(pluginSetting.AudibleWarningChannel, "Audio Warning",
                pluginSetting.AudibleWarningTriggerValue, pluginSetting.SelectedAudibleCondition.ToTriggerCondition());

            SetChannelValue(pluginSetting.VisualWarningChannel, "Visual Warning",
                pluginSetting.VisualWarningTriggerValue, pluginSetting.SelectedVisualCondition.ToTriggerCondition());

            SetBrakeTriggerChannel();

            // Local function that closes over record, session and plugin. An unset source channel
            // leaves that derived channel unwritten for this record.
            void SetChannelValue(ChannelInfo channelInfo, string channelName, double triggerValue, TriggerCondition triggerCondition)
            {
                if (channelInfo == null || string.IsNullOrEmpty(channelName))
                {
                    return;
                }

                // Reads from the record itself when group ids match; otherwise it searches every
                // group, but only for a GNSSGroupChannelsRecord. A missing value or a record of
                // another type counts as 0.
                var value = record.GroupId == channelInfo.GroupId
                    ? record.GetChannelValue(channelInfo.Channel, plugin) ?? 0
                    : (record as GNSSGroupChannelsRecord)?.GetChannelValueFromAnyGroup(channelInfo.Channel, plugin) ?? 0;

                // For the BrakeConditionFlagChannel source the raw value is stored. Any other
                // source becomes 1 when the condition holds and 0 otherwise. Example: value 12.5
                // with trigger 10 gives 1 for GreaterThan and 0 for LessThan.
                var channelValue = (long) channelInfo.Channel.StandardChannel == BrakeConditionFlagChannel 
                    ? value 
                    : EvaluateChannelCondition(value, triggerValue, triggerCondition)
                        ? 1 : 0;

                // Adds or replaces the channel by name, so the gauge lookups in
                // GetCustomGaugeValue find it.
                record.AddOrModifyChannelValue(session, new MelmevoChannel(channelName, channelValue), plugin);
            }

            // CustomBrakeTriggerChannel is a static member of BaseViewModel<BaseTestResult,
            // TestRunLineResultBase>, so each record processed overwrites its Value for every
            // plugin. A record that is not GNSS, or a missing value, stores 0.
            void SetBrakeTriggerChannel()
            {
                BaseViewModel<BaseTestResult, TestRunLineResultBase>.CustomBrakeTriggerChannel.Value = (record as GNSSGroupChannelsRecord)?.GetChannelValueFromAnyGroup(new MelmevoChannel(string.Empty, 0, (VBoxChannel)BrakeConditionFlagChannel),
                    plugin) ?? 0;
                record.AddOrModifyChannelValue(session, BaseViewModel<BaseTestResult, TestRunLineResultBase>.CustomBrakeTriggerChannel, plugin);
            }
        }

        /// <summary>
        /// The three status gauges count a channel as set only when its value is within 1e-11 of 1.
        /// So 0, a missing channel (read as 0) or a raw brake value other than 1 shows Off or No.
        /// Any key not handled here goes to the base class.
        /// </summary>
        protected override object GetCustomGaugeValue(TViewModel plugin, string key, ChannelsRecord record,
            SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            valueCategory = DashBoardDataEventArgs.ValueCategory.Default;

            if (string.Equals(key, "Gauge_Trigger", System.StringComparison.InvariantCultureIgnoreCase))
            {
                var triggerChannelValue = RetrieveChannelValue(record, plugin, "Trigger Channel");
                return Maths.Compare(triggerChannelValue.GetValueOrDefault(), 1.0, 1e-11) != ValueIs.Equal 
                    ? GetResource("Off") 
                    : GetResource("On");
            }

            if (string.Equals(key, "Gauge_AudioWarning", System.StringComparison.InvariantCultureIgnoreCase))
            {
                var audioWarningChannelValue = RetrieveChannelValue(record, plugin, "Audio Warning");
                return Maths.Compare(audioWarningChannelValue.GetValueOrDefault(), 1.0, 1e-11) != ValueIs.Equal 
                    ? GetResource("No")
                    : GetResource("Yes");
            }

            if (string.Equals(key, "Gauge_VisualWarning", System.StringComparison.InvariantCultureIgnoreCase))
            {
                var visualWarningChannelValue = RetrieveChannelValue(record, plugin, "Visual Warning");
                return Maths.Compare(visualWarningChannelValue.GetValueOrDefault(), 1.0, 1e-11) != ValueIs.Equal 
                    ? GetResource("No")
                    : GetResource("Yes");
            }

            if (!string.Equals(key, "Gauge_PassFail", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
            }

            // The pass/fail text starts from the plugin's last shown value. It falls back to "--"
            // when that is empty or "--", or when there is no record.
            var dateTime = record?.GetUtcTimeIncludingDay();
            var gaugeResult = string.IsNullOrEmpty(plugin.LastPassFailValue) || string.Equals(plugin.LastPassFailValue, "--") || record == null
                ? "--" : plugin.LastPassFailValue;

            // Online, takes the latest completed result. Offline, takes the first result whose
            // window contains the record time; for example, time 105 matches a result from 100 to
            // 110. A null time matches none, since lifted comparisons with null are false.
            var resultItem = !isOffline ? plugin.SelectedGridArea?.ResultItems.OfType<TTestResult>().LastOrDefault(r => r.RunComplete) :
                plugin.SelectedGridArea?.ResultItems.OfType<TTestResult>().FirstOrDefault(r => (double)r.StartTime <= dateTime && dateTime <= (double)r.EndTime);

            // Only Pass or Fail replaces the text and sets StatusOK or StatusCritical. Any other
            // PassFail text keeps the earlier text with the Default category.
            if (resultItem != null)
            {
                valueCategory = string.Equals(resultItem.PassFail, Resources.Pass)
                    ? DashBoardDataEventArgs.ValueCategory.StatusOK
                    : string.Equals(resultItem.PassFail, Resources.Fail) ? DashBoardDataEventArgs.ValueCategory.StatusCritical : DashBoardDataEventArgs.ValueCategory.Default;

                if (string.Equals(resultItem.PassFail, Resources.Pass) || string.Equals(resultItem.PassFail, Resources.Fail))
                {
                    gaugeResult = resultItem.PassFail;
                }
            }
            else if (!plugin.IsInOnlineMode)
            {
                // Offline with no matching result clears the gauge; online it keeps the previous
                // text.
                gaugeResult = "--";
            }

            // Stored so the next call starts from this text.
            plugin.LastPassFailValue = gaugeResult;
            return gaugeResult;
        }

        /// <summary>
        /// Looks a channel up by name alone. A GNSS group record is searched across all its groups,
        /// and any other record only in its own channels. The result is null when the channel is
        /// absent.
        /// </summary>
        protected double? RetrieveChannelValue(ChannelsRecord channelsRecord, PluginViewModelBase pluginViewModelBase, string channelName)
        {
            var melmevoChannel = new MelmevoChannel(channelName, 0);
            return channelsRecord is GNSSGroupChannelsRecord groupChannelRecord
                ? groupChannelRecord.GetChannelValueFromAnyGroup(melmevoChannel, pluginViewModelBase)
                : channelsRecord.GetChannelValue(melmevoChannel, pluginViewModelBase);
        }

        /// <summary>
        /// Builds a ResourceMapper over the Resources type for the given name and returns its Text.
        /// </summary>
        private static string GetResource(string resourceName)
        {
            return new ResourceMapper(typeof(Resources), resourceName).Text;
        }

        /// <summary>
        /// Equal and NotEqual use a 1e-11 tolerance, while the ordering conditions compare exactly.
        /// Any condition value not listed falls through to Equal.
        /// </summary>
        private static bool EvaluateChannelCondition(double channelValue, double triggerValue, TriggerCondition triggerCondition)
        {
            switch (triggerCondition)
            {
                case TriggerCondition.NotEqual:
                    return Maths.Compare(channelValue, triggerValue, 1e-11) !=
                           ValueIs.Equal;
                case TriggerCondition.GreaterThan:
                    return channelValue > triggerValue;
                case TriggerCondition.LessThan:
                    return channelValue < triggerValue;
                case TriggerCondition.GreaterThanOrEqual:
                    return channelValue >= triggerValue;
                case TriggerCondition.LessThanOrEqual:
                    return channelValue <= triggerValue;
                case TriggerCondition.Equal:
                default:
                    return Maths.Compare(channelValue, triggerValue, 
                        1e-11) == ValueIs.Equal;
            }
        }
    }
}

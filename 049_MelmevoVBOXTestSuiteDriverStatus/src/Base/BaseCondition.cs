/*
 * Turns the setup values of BaseSettings into test conditions for the driver status tests.
 * TriggerStartCondition builds the condition that starts a run. It chooses between a user-set
 * comparison on the trigger channel and a fixed check on the plugin's custom brake trigger
 * channel. AudioVisualLineConditions yields one line condition per configured warning channel
 * through GenerateLineCondition. Each is keyed with the CONDITION_AUDIO or CONDITION_VISUAL
 * constant, which BaseTestResult later searches for in line descriptions.
 */
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.SessionManager.AbortableBackgroundWorker;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using ExpressionBuilder = Melmevo.TestConditions.ExpressionBuilder;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base
{
    public abstract class BaseCondition<TSettings, TSessionData> : TestConditionBase<TSettings, TSessionData> where TSettings : BaseSettings where TSessionData : BaseSessionData
    {
        protected BaseCondition(TSettings tSettings, TSessionData tSessionDataBase) : base(tSettings, tSessionDataBase)
        {
        }
        
        protected TestCondition TriggerStartCondition(ChannelInfo triggerChannelInfo,
                                                      TriggerCondition triggerChannelCondition)
        {
            // A null channel gives a null condition, so callers must accept having no start
            // condition.
            if (triggerChannelInfo == null)
            {
                return null;
            }

            // Example: with condition GreaterThan and TriggerStartValue 5, the condition compares
            // the trigger channel from MySettings (not from the argument) with 5; that channel is
            // passed as null when unset.
            if (triggerChannelInfo.Channel.StandardChannel != VBoxChannel.TriggerTimeSec)
            {
                return new TestCondition(this.MySettings.TriggerChannel?.Channel, triggerChannelCondition,
                                         this.MySettings.TriggerStartValue);
            }

            // For TriggerTimeSec the comparison and value arguments are ignored, and the condition
            // is equality with 0 on CustomBrakeTriggerChannel.
            return new TestCondition(BaseViewModel<BaseTestResult, TestRunLineResultBase>.CustomBrakeTriggerChannel, TriggerCondition.Equal, 0);
        }

        /// <summary>
        /// Deferred iterator yielding zero, one or two conditions, audio first; an unset selected
        /// condition falls back to DefaultTriggerCondition in BaseSettings.
        /// </summary>
        protected IEnumerable<PreDefinedLineCondition> AudioVisualLineConditions()
        {
            if (this.MySettings.AudibleWarningChannel != null)
            {
                yield return GenerateLineCondition(this.MySettings.AudibleWarningChannel, this.MySettings.AudibleWarningTriggerValue, BaseViewModel<BaseTestResult,BaseLineResult>.CONDITION_AUDIO, this.MySettings.SelectedAudibleCondition.ToTriggerCondition());
            }

            if (this.MySettings.VisualWarningChannel != null)
            {
                yield return GenerateLineCondition(this.MySettings.VisualWarningChannel, this.MySettings.VisualWarningTriggerValue, BaseViewModel<BaseTestResult,BaseLineResult>.CONDITION_VISUAL, this.MySettings.SelectedVisualCondition.ToTriggerCondition());
            }
        }

        /// <summary>
        /// Generates line conditions to be shown in the setup dropdowns.
        /// </summary>
        /// <param name="channelInfo">The channel.</param>
        /// <param name="triggerValue">The trigger value.</param>
        /// <param name="conditionKey">The condition lookup key.</param>
        /// <param name="triggerCondition">The trigger condition.</param>
        /// <returns>Line condition to be used for displaying in setup data grid.</returns>
        protected PreDefinedLineCondition GenerateLineCondition(ChannelInfo channelInfo, double triggerValue, string conditionKey, TriggerCondition triggerCondition = TriggerCondition.GreaterThanOrEqual)
        {
            // Only the channel's name is carried into the new channel, with 0 as second argument;
            // a null channelInfo throws here.
            TestCondition triggerCondition2 = new TestCondition(new MelmevoChannel(channelInfo.ChannelName, 0), triggerCondition, triggerValue);

            return new PreDefinedLineCondition(conditionKey, triggerCondition2);
        }
    }
}

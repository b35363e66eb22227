/*
 * Pairs a countdown channel with its display title and derives two things from the channel: its
 * unit type, read once when built, and a gauge key that combines a fixed prefix with the channel's
 * identity.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    public class CountDownGaugeInfo
    {
        private const string PluginSpecificCountDownGaugeKeyPrefix = "PluginSpecific_CountDownResult_";

        private CountDownChannel countDownChannelInfo;

        private ResourceMapper title;

        private ParameterUnitType unitType;

        public CountDownGaugeInfo(CountDownChannel channel, ResourceMapper title)
        {
            this.countDownChannelInfo = channel;
            this.title = title;
            // The unit type is resolved only here, so UnitType keeps this value for the object's
            // lifetime.
            this.unitType = channel.Channel.GetUnitTypeForChannel();
        }

        public ParameterUnitType UnitType => this.unitType;

        public CountDownChannel CountDownChannelInfo => this.countDownChannelInfo;

        /// <summary>
        /// Uses the standard channel's enum name when one is set, otherwise the channel's own Name,
        /// each after the same prefix.
        /// </summary>
        public string Key => countDownChannelInfo.Channel.StandardChannel != VBoxChannel.None ? PluginSpecificCountDownGaugeKeyPrefix + countDownChannelInfo.Channel.StandardChannel.ToString() : PluginSpecificCountDownGaugeKeyPrefix + countDownChannelInfo.Channel.Name;

        public ResourceMapper Title => title;
    }
}

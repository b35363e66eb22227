/*
 * Converts a ChannelTriggerConditions key into the matching TriggerCondition; the pair's string
 * value is ignored. The five listed keys map one to one, and any other key falls through to Equal.
 */
using System.Collections.Generic;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest
{
    public static class TriggerExtensions
    {
        public static TriggerCondition ToTriggerCondition(this KeyValuePair<ChannelTriggerConditions, string> channelTriggerCondition)
        {
            switch (channelTriggerCondition.Key)
            {
                case ChannelTriggerConditions.NotEqual:
                    return TriggerCondition.NotEqual;
                case ChannelTriggerConditions.GreaterThan:
                    return TriggerCondition.GreaterThan;
                case ChannelTriggerConditions.LessThan:
                    return TriggerCondition.LessThan;
                case ChannelTriggerConditions.GreaterThanOrEqual:
                    return TriggerCondition.GreaterThanOrEqual;
                case ChannelTriggerConditions.LessThanOrEqual:
                    return TriggerCondition.LessThanOrEqual;
                // Any key not handled by the five cases above, including values outside them, maps
                // to Equal.
                default:
                    return TriggerCondition.Equal;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// The corner checks on the run's records as the service hands them (the channel read by its
    /// name through the plug-in), with the same rules as the sample forms beside them.
    /// </summary>
    internal partial class CornerCalculations
    {
        /// <summary>
        /// The time (samples times logRate) the lateral acceleration is above the unbanked corner
        /// limit for the radius; a sample with no bracketing limit (-1) counts without comparing.
        /// </summary>
        internal double CountSamplesAboveLimit(PluginViewModelBase plugin, IEnumerable<ChannelsRecord> records, string channelName, double logRate)
        {
            var count = 0d;
            if (cornerLimits == null || !cornerLimits.Any())
            {
                return count;
            }

            foreach (var record in records)
            {
                var lateralAcceleration = record.GetChannelValue(channelName, plugin).Value;
                var interpolatedAcceleration = InterpolateLateralAcceleration(record.GetChannelValue(MiningCornerAnalysisViewModel.SmoothedRadiusOfTurnChannelName, plugin).Value);
                if (Maths.Compare(interpolatedAcceleration, -1d, 1e-11) == ValueIs.Equal || Math.Abs(lateralAcceleration) > interpolatedAcceleration)
                {
                    count += logRate;
                }
            }

            return count;
        }

        /// <summary>For each rule, adds the records whose lateral acceleration is at or above it.</summary>
        internal void CalculateAccelerationViolations(PluginViewModelBase plugin, IEnumerable<ChannelsRecord> records, ref List<AccelerationItem> rules, string channelName, double logRate)
        {
            foreach (var rule in rules)
            {
                rule.Value += records.Count(r => Math.Abs(r.GetChannelValue(channelName, plugin).Value) >= rule.Acceleration);
            }
        }
    }
}

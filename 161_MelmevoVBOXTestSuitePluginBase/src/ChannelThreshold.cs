using System;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// This class is designed to being able to draw a channel in a threshold bar 
    /// The thresholds are used to identify the colour of the threshold (in red or amber)
    /// The min and max range is used by the plugin to know how to scale the threshold (it can be a percentage)
    /// </summary>
    public class ChannelThreshold
    {
        /// <summary>
        /// Created fresh in the constructor, so two thresholds built from the same values still
        /// have different ids.
        /// </summary>
        private Guid id;
        private ChannelInfo channel;
        /// <summary>
        /// Any of the four bounds may be null, meaning that limit is not set.
        /// </summary>
        private double? thresholdHigh;
        private double? thresholdLow;
        private double? maxRange;
        private double? minRange;

        /// <summary>
        /// The parameters come in the order low, high, min, max, which differs from the field
        /// order; callers must follow the parameter list.
        /// </summary>
        public ChannelThreshold(ChannelInfo channel, double? thresholdlow, double? thresholdhigh, double? minrange, double? maxRange)
        {
            id = Guid.NewGuid();
            this.channel = channel;
            this.thresholdLow = thresholdlow;
            this.thresholdHigh = thresholdhigh;
            this.minRange = minrange;
            this.maxRange = maxRange;
        }

        public Guid Id
        {
            get { return id; }
        }

        public ChannelInfo Channel
        {
            get { return channel; }
        }

        public double? ThresholdHigh
        {
            get { return thresholdHigh; }
        }

        public double? ThresholdLow
        {
            get { return thresholdLow; }
        }

        public double? MinRange
        {
            get { return minRange; }
        }

        public double? MaxRange
        {
            get { return maxRange; }
        }
    }
}

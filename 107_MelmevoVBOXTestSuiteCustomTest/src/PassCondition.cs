using System.ComponentModel;
using System.Runtime.Serialization;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CustomTest
{
    /// <summary>
    /// The Pass Condition.
    /// </summary>
    [DataContract]
    public class PassCondition : INotifyPropertyChanged
    {
        /// <summary>
        /// The Channel.
        /// </summary>
        [DataMember]
        private ChannelInfo channel;

        /// <summary>
        /// The min Value.
        /// </summary>
        [DataMember]
        internal double minValue;

        /// <summary>
        /// The min value set directly.
        /// </summary>
        private double minValueSetDirectly;

        /// <summary>
        /// The max Value.
        /// </summary>
        [DataMember]
        internal double maxValue;

        /// <summary>
        /// The max value set directly.
        /// </summary>
        private double maxValueSetDirectly;

        /// <summary>
        /// The Threshold High.
        /// </summary>
        [DataMember]
        internal double thresholdHigh;

        /// <summary>
        /// The Threshold Low.
        /// </summary>
        [DataMember]
        internal double thresholdLow;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the Channel.
        /// </summary>
        public ChannelInfo Channel
        {
            get => channel;
            set
            {
                // A null or identical channel is ignored, so once set the channel never goes back
                // to null.
                if (!ReferenceEquals(channel, value) && value is not null)
                {
                    channel = value;
                    PropertyChanged.Raise(this, nameof(Channel));
                    // These fields are written directly rather than through the setters, so no
                    // unit conversion happens.
                    minValue = 0;
                    maxValue = 0;
                    minValueSetDirectly = 0;
                    maxValueSetDirectly = 0;
                    thresholdLow = 0;
                    thresholdHigh = 0;
                    PropertyChanged.Raise(this, nameof(MinValue));
                    PropertyChanged.Raise(this, nameof(MaxValue));
                    PropertyChanged.Raise(this, nameof(ThresholdLow));
                    PropertyChanged.Raise(this, nameof(ThresholdHigh));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Min Value.
        /// </summary>
        public double MinValue
        {
            // Stored in the channel's base unit and converted to the user unit on each read.
            get => CommonFunctions.Instance.ConvertToUserUnit(minValue, channel, false);
            set
            {
                minValue = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                // This remembers the limit the user chose, so a later ThresholdLow can widen the
                // minimum and then return to it.
                minValueSetDirectly = minValue;
                PropertyChanged.Raise(this, nameof(MinValue));
            }
        }

        /// <summary>
        /// Gets or sets the Max Value.
        /// </summary>
        public double MaxValue
        {
            get => CommonFunctions.Instance.ConvertToUserUnit(maxValue, channel, false);
            set
            {
                maxValue = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                maxValueSetDirectly = maxValue;
                PropertyChanged.Raise(this, nameof(MaxValue));
            }
        }

        /// <summary>
        /// Gets or sets the Threshold High.
        /// </summary>
        public double ThresholdHigh
        {
            get => CommonFunctions.Instance.ConvertToUserUnit(thresholdHigh, channel, false);
            set
            {
                thresholdHigh = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                PropertyChanged.Raise(this, nameof(ThresholdHigh));

                // The maximum widens to hold the threshold, or goes back to the chosen limit. For
                // example, with max 100, a threshold of 120 gives max 120; then a threshold of 90
                // gives 100 again.
                if (thresholdHigh > maxValueSetDirectly)
                {
                    maxValue = thresholdHigh;
                }
                else
                {
                    maxValue = maxValueSetDirectly;
                }

                PropertyChanged.Raise(this, nameof(MaxValue));
            }
        }

        /// <summary>
        /// Gets or sets the Threshold Low.
        /// </summary>
        public double ThresholdLow
        {
            get => CommonFunctions.Instance.ConvertToUserUnit(thresholdLow, channel, false);
            set
            {
                thresholdLow = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                PropertyChanged.Raise(this, nameof(ThresholdLow));

                // Mirror of ThresholdHigh: a low threshold below the chosen minimum lowers the
                // minimum, otherwise the chosen minimum returns.
                if (thresholdLow < minValueSetDirectly)
                {
                    minValue = thresholdLow;
                }
                else
                {
                    minValue = minValueSetDirectly;
                }

                PropertyChanged.Raise(this, nameof(MinValue));
            }
        }

        /// <summary>
        /// Fixes the Thresholds.
        /// </summary>
        internal void FixThresholds()
        {
            // The current, possibly widened, limits become the chosen ones, so later threshold
            // edits no longer fall back to the earlier limits.
            minValueSetDirectly = minValue;
            maxValueSetDirectly = maxValue;
        }

        /// <summary>
        /// Gets data contract deserialized.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            // The directly-set copies are not data members, so they are rebuilt from the loaded
            // limits. Without this they would stay 0 and threshold edits would compare against 0.
            minValueSetDirectly = minValue;
            maxValueSetDirectly = maxValue;
        }
    }
}

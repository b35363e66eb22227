/*
 * Stores one pass condition for a channel: an acceptable range (min/max) and a pair of thresholds.
 * The values are kept internally in the channel's base unit, and each public property converts
 * them to and from the user's unit. The range follows the thresholds: a threshold set outside the
 * directly set range widens MinValue or MaxValue to reach it, and moving it back restores the
 * directly set value. Changing the channel resets every value to zero. After deserialization, and
 * whenever FixThresholds is called, the current range becomes the directly set range.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.Utilities;
using Melmevo.FileRoutines;
using Melmevo.DataSource;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    /// <summary>
    /// Used for Settings file serialization
    /// </summary>
    [DataContract]
    public class PassCondition : INotifyPropertyChanged
    {
        [DataMember]
        private ChannelInfo channel;
        [DataMember]
        internal double minValue;
        /// <summary>
        /// The directly set bounds are not data members; they are rebuilt from minValue and
        /// maxValue after loading.
        /// </summary>
        private double minValueSetDirectly;
        [DataMember]
        internal double maxValue;
        private double maxValueSetDirectly;
        [DataMember]
        internal double thresholdHigh;
        [DataMember]
        internal double thresholdLow;

        public ChannelInfo Channel
        {
            get { return channel; }
            set
            {
                // A null channel or the same channel is ignored, so in those cases the values are
                // not reset.
                if ((channel != value) && (value != null))
                {
                    channel = value;
                    PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.Channel));
                    this.minValue = 0;
                    this.maxValue = 0;
                    this.minValueSetDirectly = 0;
                    this.maxValueSetDirectly = 0;
                    this.thresholdLow = 0;
                    this.thresholdHigh = 0;
                    PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.MinValue));
                    PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.MaxValue));
                    PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.ThresholdLow));
                    PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.ThresholdHigh));
                }
            }
        }
        public double MinValue
        {
            // Conversion depends on the current channel, so the same stored base value can read
            // differently after the channel changes.
            get { return CommonFunctions.Instance.ConvertToUserUnit(minValue, channel); }
            set
            {
                minValue = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                minValueSetDirectly = minValue;
                PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.MinValue));
            }
        }
        public double MaxValue
        {
            get { return CommonFunctions.Instance.ConvertToUserUnit(maxValue, channel); }
            set
            {
                maxValue = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                maxValueSetDirectly = maxValue;
                PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.MaxValue));
            }
        }
        public double ThresholdHigh
        {
            get { return CommonFunctions.Instance.ConvertToUserUnit(thresholdHigh, channel); }
            set
            {
                thresholdHigh = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.ThresholdHigh));
                // For example, with a directly set max of 100 (base units), setting ThresholdHigh
                // to 120 raises maxValue to 120; setting it back to 90 restores maxValue to 100.
                if (thresholdHigh > maxValueSetDirectly)
                {
                    maxValue = thresholdHigh;
                }
                else
                {
                    maxValue = maxValueSetDirectly;
                }
                PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.MaxValue));
            }
        }
        public double ThresholdLow
        {
            get { return CommonFunctions.Instance.ConvertToUserUnit(thresholdLow, channel); }
            set
            {
                thresholdLow = CommonFunctions.Instance.ConvertToBaseUnit(value, channel);
                PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.ThresholdLow));
                // For example, with a directly set min of 10, setting ThresholdLow to 5 lowers
                // minValue to 5; raising it to 15 restores minValue to 10.
                if (thresholdLow < minValueSetDirectly)
                {
                    minValue = thresholdLow;
                }
                else
                {
                    minValue = minValueSetDirectly;
                }
                PropertyChanged.Raise(this, MyHelper.GetPropertyName<PassCondition>(passCnd => passCnd.MinValue));
            }
        }
        /// <summary>
        /// Makes the current range, including any widening caused by thresholds, the new directly
        /// set range, so a later threshold change no longer shrinks it back.
        /// </summary>
        internal void FixThresholds()
        {
            this.minValueSetDirectly = minValue;
            this.maxValueSetDirectly = maxValue;
        }
        /// <summary>
        /// Runs after data-contract loading to rebuild the bounds that are not serialized, so
        /// threshold edits compare against the loaded range.
        /// </summary>
        [OnDeserialized]
        void OnDataContractDeserialized(StreamingContext context)
        {
            minValueSetDirectly = minValue;
            maxValueSetDirectly = maxValue;
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

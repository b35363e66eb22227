using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// A pass/fail rule of a test on a channel: a run passes while the channel stays above its low
    /// threshold and below its high one (or within its tolerance, for a tolerance condition),
    /// checked at any time in the run or at a gate (Mode). Values are kept in the channel's base
    /// unit; the channel may be smoothed first.
    /// </summary>
    [DataContract]
    public partial class PassCondition : INotifyPropertyChanged
    {
        [DataMember]
        private ChannelInfo channel;
        [DataMember]
        private PassConditionMode mode;
        [DataMember]
        private int smoothLevel;
        [DataMember]
        private double thresholdLowInBaseUnit;
        [DataMember]
        private double thresholdHighInBaseUnit;
        [DataMember]
        private double toleranceInBaseUnit;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The settings the condition belongs to.</summary>
        public SettingsBase Parent { get; set; }

        public ChannelInfo Channel
        {
            get => channel;
            set
            {
                channel = value;
                OnPropertyChanged(nameof(Channel));
            }
        }

        /// <summary>The channel whose values are checked: the condition's channel.</summary>
        public ChannelInfo ChannelToValidate => channel;

        /// <summary>When the rule is checked; null until chosen.</summary>
        public PassConditionMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        /// <summary>How many samples the channel is smoothed over before it is checked (0: not smoothed).</summary>
        public int SmoothLevel
        {
            get => smoothLevel;
            set
            {
                smoothLevel = value;
                OnPropertyChanged(nameof(SmoothLevel));
            }
        }

        public double ThresholdLowInBaseUnit
        {
            get => thresholdLowInBaseUnit;
            set
            {
                thresholdLowInBaseUnit = value;
                OnPropertyChanged(nameof(ThresholdLowInBaseUnit));
            }
        }

        public double ThresholdHighInBaseUnit
        {
            get => thresholdHighInBaseUnit;
            set
            {
                thresholdHighInBaseUnit = value;
                OnPropertyChanged(nameof(ThresholdHighInBaseUnit));
            }
        }

        public double ToleranceInBaseUnit
        {
            get => toleranceInBaseUnit;
            set
            {
                toleranceInBaseUnit = value;
                OnPropertyChanged(nameof(ToleranceInBaseUnit));
            }
        }

        /// <summary>True when the value is within the rule: above the low threshold and below the high one.</summary>
        public bool Passes(double valueInBaseUnit)
        {
            return valueInBaseUnit > thresholdLowInBaseUnit && valueInBaseUnit < thresholdHighInBaseUnit;
        }

        /// <summary>The values are shown again in the user's units.</summary>
        internal void RefreshUnit()
        {
            OnPropertyChanged(nameof(ThresholdLowInBaseUnit));
            OnPropertyChanged(nameof(ThresholdHighInBaseUnit));
            OnPropertyChanged(nameof(ToleranceInBaseUnit));
        }

        /// <summary>A rule checked at a gate that the settings no longer have has no mode left.</summary>
        internal void RefreshPassConditionModes()
        {
            if (mode != null && mode.AtGate && (Parent?.Gates == null || !Parent.Gates.Any(g => g.Key == mode.GateKey)))
            {
                Mode = null;
            }
        }

        internal void OnDeserialized(StreamingContext context)
        {
            RefreshPassConditionModes();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

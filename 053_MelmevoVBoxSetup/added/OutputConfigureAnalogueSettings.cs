using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The settings of one analogue output of the unit: the channel it puts out and the channel
    /// values at 0 V and at 5 V. The unit stores a scale and an offset (volts = value x scale +
    /// offset), from which the two values follow; older units store the speed range of the output
    /// in hundredths of a knot.
    /// </summary>
    public partial class OutputConfigureAnalogueSettings : BasePropertyChanged
    {
        /// <summary>The voltage at the top of the output's range.</summary>
        public const double FullScaleVolts = 5.0;

        private AvailableChannel channel;
        private double zeroVolts;
        private double fiveVolts;
        private double oldZeroVolts;
        private double oldFiveVolts;

        internal OutputConfigureAnalogueSettings(double processorFrequency, OutputConfigureFrequencyDefinition analogue)
        {
            ProcessorFrequency = processorFrequency;
            zeroVolts = analogue.NewFrequencyMinSpeed / 100.0;
            fiveVolts = analogue.NewFrequencyMaxSpeed / 100.0;
            ResetOnSave();
        }

        internal OutputConfigureAnalogueSettings(MelmevoGpsModule vbox, double processorFrequency, OutputConfigureAnalogueOutputDefinition analogue)
            : this(vbox, processorFrequency, analogue.Scale, analogue.Offset)
        {
        }

        internal OutputConfigureAnalogueSettings(MelmevoGpsModule vbox, IStandardChannels standardChannels, double processorFrequency, VBox3AnalogueOutputDefinition analogue, bool speedInKnots)
            : this(vbox, processorFrequency, analogue.Scale, analogue.Offset)
        {
            StandardChannels = standardChannels;
            SpeedInKnots = speedInKnots;
        }

        private OutputConfigureAnalogueSettings(MelmevoGpsModule vbox, double processorFrequency, float scale, float offset)
        {
            VBox = vbox;
            ProcessorFrequency = processorFrequency;
            if (scale != 0)
            {
                zeroVolts = -offset / scale;
                fiveVolts = (FullScaleVolts - offset) / scale;
            }

            ResetOnSave();
        }

        internal MelmevoGpsModule VBox { get; }

        internal IStandardChannels StandardChannels { get; }

        internal double ProcessorFrequency { get; }

        internal bool SpeedInKnots { get; }

        public AvailableChannel Channel
        {
            get => channel;
            set
            {
                channel = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        internal AvailableChannel OldChannel { get; private set; }

        /// <summary>The channel value put out as 0 V.</summary>
        public double ZeroVolts
        {
            get => zeroVolts;
            set
            {
                zeroVolts = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>The channel value put out as 5 V.</summary>
        public double FiveVolts
        {
            get => fiveVolts;
            set
            {
                fiveVolts = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>The scale the unit stores: volts per channel unit.</summary>
        public float Scale => FiveVolts == ZeroVolts ? 0 : (float)(FullScaleVolts / (FiveVolts - ZeroVolts));

        /// <summary>The offset the unit stores: the volts at a channel value of 0.</summary>
        public float Offset => -(float)(ZeroVolts * Scale);

        public bool IsModified => !Equals(Channel, OldChannel) || ZeroVolts != oldZeroVolts || FiveVolts != oldFiveVolts;

        /// <summary>Takes the current settings as those saved in the unit.</summary>
        public void ResetOnSave()
        {
            OldChannel = Channel;
            oldZeroVolts = ZeroVolts;
            oldFiveVolts = FiveVolts;
            RaisePropertyChanged(nameof(IsModified));
        }
    }
}

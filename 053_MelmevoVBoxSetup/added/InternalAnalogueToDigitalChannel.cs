using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of the unit's internal analogue to digital converter: its name, units, scale and
    /// offset, whether it is logged and sent over serial, and its live value while requested.
    /// </summary>
    public partial class InternalAnalogueToDigitalChannel : BasePropertyChanged, ILiveData
    {
        private string name;
        private string units;
        private double scale = 1;
        private double offset;
        private bool isBeingLogged;
        private bool isBeingSentOverSerial;
        private bool isSerialEnabled = true;
        private bool isLiveDataRequired;
        private double? liveData;
        private CanPassThroughUsage canPassThroughUsage;

        public InternalAnalogueToDigitalChannel(int channelIndex)
        {
            ChannelIndex = channelIndex;
        }

        public int ChannelIndex { get; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged();
            }
        }

        public string Units
        {
            get => units;
            set
            {
                units = value;
                RaisePropertyChanged();
            }
        }

        public double Scale
        {
            get => scale;
            set
            {
                scale = value;
                RaisePropertyChanged();
            }
        }

        public double Offset
        {
            get => offset;
            set
            {
                offset = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBeingLogged
        {
            get => isBeingLogged;
            set
            {
                isBeingLogged = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBeingSentOverSerial
        {
            get => isBeingSentOverSerial;
            set
            {
                isBeingSentOverSerial = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>Whether sending over serial may be switched on (the unit's limit is not reached).</summary>
        public bool IsSerialEnabled
        {
            get => isSerialEnabled;
            set
            {
                isSerialEnabled = value;
                RaisePropertyChanged();
            }
        }

        public CanPassThroughUsage CanPassThroughUsage
        {
            get => canPassThroughUsage;
            set
            {
                canPassThroughUsage = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLiveDataRequired
        {
            get => isLiveDataRequired;
            set
            {
                isLiveDataRequired = value;
                RaisePropertyChanged();
            }
        }

        public double? LiveData
        {
            get => liveData;
            set
            {
                liveData = value;
                RaisePropertyChanged();
            }
        }

        public double? OldScale { get; private set; }

        public double? OldOffset { get; private set; }

        public void UpdateOldScaleOffset(double scale, double offset)
        {
            OldScale = scale;
            OldOffset = offset;
        }
    }
}

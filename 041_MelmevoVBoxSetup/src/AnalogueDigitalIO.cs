namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Properties;
    using Melmevo.Utilities;

    /// <summary>
    /// Contains the settings of an analogue or digital input/output
    /// </summary>
    public class AnalogueDigitalIO : BasePropertyChanged
    {
        private AccelerationRange accelerationRange;
        private string description;
        private AnalogueDigitalIOMode mode;
        private uint pulseDuration;
        private bool pulsePolarity;
        private float voltsPerKmh;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogueDigitalIO" /> class.
        /// </summary>
        internal AnalogueDigitalIO(AnalogueDigitalIOMode[] availableModes, Model.DigitalInputDefinition digitalInput)
        {
            this.AvailableModes = new ReadOnlyCollection<AnalogueDigitalIOMode>(availableModes);
            this.mode = digitalInput.Mode;
            this.UpdateDescription();
            // This constructor and the analogue output one subscribe to unit changes, so that
            // bound views re-read VoltsPerKmh in the new units.
            FormatOptions.Instance.Speed.PropertyChanged += (s, e) =>
            {
                // User changed units
                if (e.PropertyName == "Units")
                {
                    this.RaisePropertyChanged("VoltsPerKmh");
                }
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogueDigitalIO" /> class.
        /// </summary>
        /// <param name="availableModes">The available modes.</param>
        /// <param name="digitalOutput">The digital output.</param>
        public AnalogueDigitalIO(AnalogueDigitalIOMode[] availableModes, Model.DigitalOutputDefinition digitalOutput)
        {
            this.AvailableModes = new ReadOnlyCollection<AnalogueDigitalIOMode>(availableModes);
            this.mode = digitalOutput.Mode;
            this.pulsePolarity = digitalOutput.Polarity == 1;
            this.pulseDuration = digitalOutput.PulseWidth;
            // For digital outputs this field holds pulses per metre rather than volts, and it is
            // written back unchanged.
            this.voltsPerKmh = digitalOutput.PulsesPerMetre;
            this.UpdateDescription();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogueDigitalIO" /> class.
        /// </summary>
        /// <param name="availableModes">The available modes.</param>
        /// <param name="analogueOutput">The analogue output.</param>
        internal AnalogueDigitalIO(AnalogueDigitalIOMode[] availableModes, Model.AnalogueOutputDefinition analogueOutput)
        {
            this.AvailableModes = new ReadOnlyCollection<AnalogueDigitalIOMode>(availableModes);
            this.mode = analogueOutput.Mode;
            this.pulsePolarity = analogueOutput.Polarity == 1;
            this.pulseDuration = analogueOutput.PulseWidth;
            // For analogue speed the stored value is derived from the scale, so a scale of 0.0125
            // gives 5 / 0.0125 = 400; a zero scale falls back to 400 rather than dividing by zero,
            // and every other mode also stores 400.
            this.voltsPerKmh = (this.mode == AnalogueDigitalIOMode.AnalogueSpeed) ? ((analogueOutput.Scale == 0) ? 400f : 5 / analogueOutput.Scale) : 400f;
            // The acceleration range is stored in tenths, so a scale of 1.25 gives 2.5 / 1.25 = 2,
            // times 10 = 20; a zero scale gives 10.
            int accelerationRange = (int)(((analogueOutput.Scale == 0) ? 1 : 2.5f / analogueOutput.Scale) * 10);
            // A computed value that is not a defined AccelerationRange member falls back to 10, so
            // the enum never holds an undefined number.
            this.accelerationRange = (AccelerationRange)(Enum.IsDefined(typeof(AccelerationRange), accelerationRange) ? accelerationRange : 10);
            FormatOptions.Instance.Speed.PropertyChanged += (s, e) =>
            {
                // User changed units
                if (e.PropertyName == "Units")
                {
                    this.RaisePropertyChanged("VoltsPerKmh");
                }
            };

            this.UpdateDescription();
        }

        /// <summary>
        /// Gets or sets the acceleration range.
        /// </summary>
        public AccelerationRange AccelerationRange
        {
            get
            {
                return this.accelerationRange;
            }

            set
            {
                this.accelerationRange = value;
                this.RaisePropertyChanged("AccelerationRange");
            }
        }

        /// <summary>
        /// Gets the available modes.
        /// </summary>
        /// <value>The available modes.</value>
        public ReadOnlyCollection<AnalogueDigitalIOMode> AvailableModes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        public AnalogueDigitalIOMode Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                this.mode = value;
                this.RaisePropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Gets or sets the pulse duration.
        /// </summary>
        public uint PulseDuration
        {
            get
            {
                return this.pulseDuration;
            }

            set
            {
                this.pulseDuration = value;
                this.RaisePropertyChanged("PulseDuration");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [pulse polarity].
        /// </summary>
        public bool PulsePolarity
        {
            get
            {
                return this.pulsePolarity;
            }

            set
            {
                this.pulsePolarity = value;
                this.RaisePropertyChanged("PulsePolarity");
            }
        }

        /// <summary>
        /// Gets or sets the volts per KMH or the pulses per metre. For the purpose of functional correctness, the property will remain the same
        /// when the unit is changed. The conversion will happen automatically in the getter/setter.
        /// </summary>
        /// <value>The volts per kilometer hour.</value>
        public float VoltsPerKmh
        {
            // The getter converts the stored km/h value into the user's units on every read and
            // rounds it to two places; the stored field itself never changes with units.
            get { return (float)(GpsUnitsConverter.SpeedKmhToUserUnits(this.voltsPerKmh, FormatOptions.Instance.Speed.Units).Round(2)); }
            set
            {
                // The value is converted back to km/h before it is stored, and clamped to 10..1000
                // for analogue speed or 10..400 otherwise, so a switch of units never changes the
                // stored setting.
                this.voltsPerKmh = (float)MelmevoModule.CheckValueInRange(10, this.mode == AnalogueDigitalIOMode.AnalogueSpeed ? 1000 : 400, GpsUnitsConverter.SpeedUserUnitsToKmh(value, FormatOptions.Instance.Speed.Units));
                this.RaisePropertyChanged("VoltsPerKmh");
            }
        }

        /// <summary>
        /// Only a Mode change is copied out; every other property name leaves the reference
        /// untouched.
        /// </summary>
        public void PropertyHasChanged(string propertyName, ref AnalogueDigitalIOMode mode)
        {
            if (string.Equals(propertyName, "Mode"))
            {
                mode = this.mode;
            }
        }

        public void PropertyHasChanged(string propertyName, ref Model.DigitalOutputDefinition digitalOutput)
        {
            if (string.Equals(propertyName, "Mode"))
            {
                digitalOutput.Mode = this.mode; 
            }
            else if (string.Equals(propertyName, "PulsePolarity"))
            {
                digitalOutput.Polarity = (uint)(this.pulsePolarity ? 1 : 0);
            }
            else if (string.Equals(propertyName, "PulseDuration"))
            {
                digitalOutput.PulseWidth = this.pulseDuration;
            }
            else if (string.Equals(propertyName, "VoltsPerKmh"))
            {
                digitalOutput.PulsesPerMetre = this.voltsPerKmh;
            }
        }

        public void PropertyHasChanged(string propertyName, ref Model.AnalogueOutputDefinition analogueOutput)
        {
            if (string.Equals(propertyName, "PulsePolarity"))
            {
                analogueOutput.Polarity = (uint)(this.pulsePolarity ? 1 : 0); 
            }
            else if (string.Equals(propertyName, "PulseDuration"))
            {
                analogueOutput.PulseWidth = this.pulseDuration;
            }
            else if (string.Equals(propertyName, "Mode"))
            {
                analogueOutput.Mode = this.mode;
            }

            // Scale and offset are rewritten on every call, whatever property changed, so they
            // always follow the current mode and value.
            switch (this.mode)
            {
                case AnalogueDigitalIOMode.AnalogueSpeed:
                    // This is the inverse of the constructor: 400 volts per km/h stored gives a
                    // scale of 5 / 400 = 0.0125. The setter keeps the stored value at 10 or more,
                    // so this never divides by zero.
                    analogueOutput.Scale = 5 / this.voltsPerKmh;
                    analogueOutput.Offset = 0;
                    break;
                case AnalogueDigitalIOMode.AnalogueStatus:
                case AnalogueDigitalIOMode.AnalogueVerticalAcceleration:
                    analogueOutput.Scale = 1;
                    analogueOutput.Offset = 0;
                    break;
                case AnalogueDigitalIOMode.AnalogueLateralAX:
                case AnalogueDigitalIOMode.AnalogueLongitudinalAY:
                case AnalogueDigitalIOMode.AnalogueCombined:
                    // The range is held in tenths, so a range of 20 gives 2.5 / 2 = 1.25; the 2.5
                    // offset centres the output so that negative and positive accelerations both
                    // fit.
                    analogueOutput.Scale = 2.5f / ((int)this.accelerationRange / 10f);
                    analogueOutput.Offset = 2.5f;
                    break;
            }
        }

        internal void UpdateDescription()
        {
            this.description = this.mode.LocalisedString();
            if (this.mode == AnalogueDigitalIOMode.AnalogueSpeed)
            {
                // Analogue speed descriptions show pulses per metre when digital speed is
                // available, and otherwise a maximum in the user's speed units at 5 volts.
                this.description = string.Format("{0} {1} {2}", this.description, this.VoltsPerKmh, this.AvailableModes.Contains(AnalogueDigitalIOMode.DigitalSpeed) ? VBox05_100HzSpeedSensorResources.PulsesPerMetre : string.Format("{0} {1} {2}", VBox05_100HzSpeedSensorResources.Max, FormatOptions.Instance.Speed.Units.LocalisedString(), VBox05_100HzSpeedSensorResources.At5v));
            }

            this.RaisePropertyChanged("Description");
        }
    }
}

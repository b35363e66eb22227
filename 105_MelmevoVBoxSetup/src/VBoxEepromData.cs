/*
 * Turns raw setup values into bindable objects for digital inputs, digital outputs and IMU
 * orientation. The raw values arrive as floats or ints and are byte-swapped before use. Input and
 * output setters raise their own property-changed notification and then pass the property name to
 * a callback handed in by the owner. The owner can call UpdateDescription to make bindings re-read
 * Description without changing the mode. ImuOrientation has no callback and raises only its own
 * notifications.
 */
using Melmevo.Core;
using Melmevo.Utilities;
using System;
using System.Collections.ObjectModel;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Shows a digital input
    /// </summary>
    public class DigitalInput : BasePropertyChanged
    {
        private DigitalInputMode mode;

        /// <summary>
        /// Constructor
        /// </summary>
        public DigitalInput(float mode, Action<string> propertyHasChanged)
        {
            PropertyHasChanged = propertyHasChanged;

            // After byte-swapping, zero selects the enum member with value 0 and any other value,
            // such as 3, selects the member with value 1. The result is therefore always one of
            // two modes.
            this.mode = (DigitalInputMode)(Maths.ByteSwap(mode) == 0 ? 0 : 1);
        }

        /// <summary>
        /// Input description
        /// </summary>
        public string Description => mode.LocalisedString();

        /// <summary>
        /// The digital input mode
        /// </summary>
        public DigitalInputMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                // Fires on every assignment, including one that repeats the current value, so the
                // owner's callback also runs each time.
                RaiseNewPropertyChangedEvent(nameof(Mode));
            }
        }

        private Action<string> PropertyHasChanged { get; }

        internal void UpdateDescription()
        {
            RaisePropertyChanged(nameof(Description));
        }

        /// <summary>
        /// Notifies local bindings first and then the owner; a null callback is skipped, so owners
        /// may pass none.
        /// </summary>
        private void RaiseNewPropertyChangedEvent(string propertyName)
        {
            RaisePropertyChanged(propertyName);
            PropertyHasChanged?.Invoke(propertyName);
        }
    }

    /// <summary>
    /// Shows a digital output
    /// </summary>
    public class DigitalOutput : Utilities.Win.BasePropertyChanged
    {
        private DigitalOutputMode mode;
        private uint ppm;
        private double pulseDuration;
        private bool pulsePolarity;

        /// <summary>
        /// Constructor
        /// </summary>
        public DigitalOutput(float mode, float ppm, float pulseDuration, int pulsePolarity, Action<string> propertyHasChanged)
        {
            PropertyHasChanged = propertyHasChanged;

            // Only a swapped value that converts to exactly 1 selects LapPulse. Every other value,
            // including 0, falls back to Speed.
            if (Convert.ToInt32(mode.ByteSwap()) == 1)
            {
                this.mode = DigitalOutputMode.LapPulse;
            }
            else
            {
                this.mode = DigitalOutputMode.Speed;
            }

            this.ppm = Convert.ToUInt32(ppm.ByteSwap());
            this.pulseDuration = Convert.ToDouble(pulseDuration.ByteSwap());
            // Convert.ToBoolean treats any non-zero number as true, so a swapped polarity of 2
            // also reads as true.
            this.pulsePolarity = Convert.ToBoolean(pulsePolarity.ByteSwap());
        }

        /// <summary>
        /// Output description
        /// </summary>
        public string Description => Mode.LocalisedString();

        /// <summary>
        /// The digital output mode
        /// </summary>
        public DigitalOutputMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                // Has no equality check, so reassigning the same mode still notifies and calls the
                // owner.
                RaiseNewPropertyChangedEvent(nameof(Mode));
            }
        }

        /// <summary>
        /// Pulses per metre if digital output mode is set to speed pulse
        /// </summary>
        public uint Ppm
        {
            get => ppm;
            set
            {
                ppm = value;
                RaiseNewPropertyChangedEvent(nameof(Ppm));
            }
        }

        /// <summary>
        /// Pulse duration if digital output mode is set to speed pulse
        /// </summary>
        public double PulseDuration
        {
            get => pulseDuration;
            set
            {
                pulseDuration = value;
                RaiseNewPropertyChangedEvent(nameof(PulseDuration));
            }
        }

        /// <summary>
        /// Pulse polarity if digital output mode is set to speed pulse
        /// </summary>
        public bool PulsePolarity
        {
            get => pulsePolarity;
            set
            {
                pulsePolarity = value;
                RaiseNewPropertyChangedEvent(nameof(PulsePolarity));
            }
        }

        private Action<string> PropertyHasChanged { get; }

        internal void UpdateDescription()
        {
            RaisePropertyChanged(nameof(Description));
        }

        private void RaiseNewPropertyChangedEvent(string propertyName)
        {
            RaisePropertyChanged(propertyName);
            PropertyHasChanged?.Invoke(propertyName);
        }
    }

    /// <summary>
    /// Shows the Imu Orientation
    /// </summary>
    public class ImuOrientation : BasePropertyChanged
    {
        private ObservableCollection<ImuSide> availableSides;
        private ImuSide selectedSide;

        internal ImuOrientation(ImuSide selectedSide, ObservableCollection<ImuSide> availableSides)
        {
            this.selectedSide = selectedSide;
            // Copies the caller's collection so that later changes to the original do not show up
            // in AvailableSides.
            this.availableSides = new ObservableCollection<ImuSide>(availableSides);
        }

        /// <summary>
        /// The available IMU orientations
        /// </summary>
        public ObservableCollection<ImuSide> AvailableSides
        {
            get => availableSides;
            internal set
            {
                // Stores the given collection as it is, without copying, unlike the constructor.
                availableSides = value;
                RaisePropertyChanged(nameof(AvailableSides));
            }
        }

        /// <summary>
        /// The selected IMU orientation
        /// </summary>
        public ImuSide SelectedSide
        {
            get => selectedSide;
            set
            {
                // Skips the notification when the same side is assigned again, which avoids
                // redundant binding updates.
                if (value != selectedSide)
                {
                    selectedSide = value;
                    RaisePropertyChanged(nameof(SelectedSide));
                }
            }
        }
    }
}

/*
 * Holds a GPS module's frequency-output settings and converts between two timer constants and the
 * user-facing pulses per metre, maximum speed, minimum value and maximum frequency. One
 * constructor decodes a frequency definition through LoadFromSettings. The other decodes a digital
 * output definition and builds a channel list. Later edits go through property setters. Changing
 * PulsesPerMeter runs UpdateMinimumValue, which recomputes Constant1, Constant2 and MinimumValue.
 * Speed, pulse and frequency changes run UpdateMaximumFrequency, which derives frequency from
 * pulses on the speed channel and pulses from frequency otherwise. The old* fields hold a snapshot
 * for IsModified, refreshed by ResetOnSave.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.ObjectModel;
    using Melmevo.Core;
    using Melmevo.Core.Win;
    using Melmevo.DataSource;
    using Melmevo.Maths;
    using Melmevo.Utilities;
    using Melmevo.VBox.Setup.Properties;

    /// <summary>
    /// Frequency settings for Output Configure.
    /// </summary>
    public class OutputConfigureFrequencySettings : BasePropertyChanged
    {
        private AvailableChannel channel;
        private uint constant1;
        private uint constant2;
        private double maximumFrequencyKHz;
        /// <summary>
        /// maximumSpeed and minimumValue are stored in km/h; their properties convert to and from
        /// the display units in FormatOptions.
        /// </summary>
        private double maximumSpeed;
        private double minimumValue;
        private AvailableChannel oldChannel;
        private double? oldMaximumFrequencyKHz;
        private double? oldMaximumSpeed;
        private double? oldMinimumValue;
        /// <summary>
        /// Used as the timer clock in every conversion between constants and frequency.
        /// </summary>
        private double oldProcessorFrequency;
        private int? oldPulsesPerMeter;
        private int pulsesPerMeter;

        internal OutputConfigureFrequencySettings(MelmevoGpsModule vbox, double processorFrequency, OutputConfigureFrequencyDefinition settings, bool speedInKnots)
        {
            this.VBox = vbox;
            this.oldProcessorFrequency = processorFrequency;
            // The channel is never set here and stays null, so IsSpeedChannel is true and
            // frequency is derived from pulses per metre.
            this.LoadFromSettings(settings.NewFrequencyConstant1, settings.NewFrequencyConstant2, settings.NewFrequencyMinSpeed, settings.NewFrequencyMaxSpeed, speedInKnots);
        }

        internal OutputConfigureFrequencySettings(MelmevoGpsModule vbox, double processorFrequency, OutputConfigureDigitalOutputDefinition settings)
        {
            this.VBox = vbox;
            this.oldProcessorFrequency = processorFrequency;
            this.constant1 = settings.Constant1;
            this.constant2 = settings.Constant2;

            // Each entry's position equals its Index, which the switch below and IsSpeedChannel
            // (Index 0) rely on.
            this.AvailableChannels = new ObservableCollection<AvailableChannel>
            {
                new AvailableChannel(0, ExternalOutputChannel.Speed, false, 0, 0, 0),
                new AvailableChannel(1, ExternalOutputChannel.GpsLateralAcceleration, false, 0, 0, 0),
                new AvailableChannel(2, ExternalOutputChannel.GpsLongitudinalAcceleration, false, 0, 0, 0),
                new AvailableChannel(3, ExternalOutputChannel.Slip, false, 0, 0, 0),
                new AvailableChannel(4, ExternalOutputChannel.Pitch, false, 0, 0, 0)
            };

            // The Roll entry at position 5 is offered only when UnitType is 58.
            if (this.VBox.UnitType == 58)
            {
                this.AvailableChannels.Add(new AvailableChannel(5, ExternalOutputChannel.Roll, false, 0, 0, 0));
            }

            // Any channel number not listed leaves Channel null, which IsSpeedChannel treats as
            // the speed channel.
            switch (settings.ChannelNumber)
            {
                case ExternalOutputChannel.Speed:
                    this.Channel = this.AvailableChannels[0];
                    break;
                case ExternalOutputChannel.GpsLateralAcceleration:
                    this.Channel = this.AvailableChannels[1];
                    break;
                case ExternalOutputChannel.GpsLongitudinalAcceleration:
                    this.Channel = this.AvailableChannels[2];
                    break;
                case ExternalOutputChannel.Slip:
                    this.Channel = this.AvailableChannels[3];
                    break;
                case ExternalOutputChannel.Pitch:
                    this.Channel = this.AvailableChannels[4];
                    break;
                case ExternalOutputChannel.Roll:
                    this.Channel = this.AvailableChannels[5];
                    break;
            }

            // These fields are written directly, so the setters' unit conversion, clamping and
            // recalculation do not run.
            this.minimumValue = settings.MinimumSpeed;
            this.maximumSpeed = settings.MaximumSpeed;

            // The divisor is the integer quotient of the constants, or 0 when Constant2 is 0. The
            // steps below give processorFrequency / (2 × divisor); for example, 20,000,000 with
            // divisor 10,000 gives 1,000, so pulsesPerMeter becomes 3,600.
            var divisor = (uint)(this.Constant2 != 0 ? (int)(this.Constant1 / this.Constant2) : 0);
            var frequencyKHz = (double)divisor;
            frequencyKHz = (int)frequencyKHz;
            frequencyKHz = frequencyKHz * (1d / this.oldProcessorFrequency);
            frequencyKHz = frequencyKHz * 2d;

            // A divisor of 0 skips the inversion, leaving 0 pulses and 0 maximum frequency.
            if (frequencyKHz != 0)
            {
                frequencyKHz = 1d / frequencyKHz;
            }

            frequencyKHz = frequencyKHz * 3.6;
            var frequencyHz = frequencyKHz / 3.6;

            this.pulsesPerMeter = (int)frequencyKHz;

            // Continuing the example, a displayed maximum speed of 100 gives 100,000 Hz, stored as
            // 100 kHz.
            frequencyHz = frequencyHz * this.MaximumSpeedKilometresPerHour;
            this.maximumFrequencyKHz = (frequencyHz / 1000).Round(3);
            this.oldMaximumFrequencyKHz = this.MaximumFrequencyKHz;
            this.oldMaximumSpeed = this.MaximumSpeedKilometresPerHour;
            this.oldMinimumValue = this.MinimumValue;
            this.oldPulsesPerMeter = this.PulsesPerMeter;
            this.oldChannel = this.Channel;
        }

        private MelmevoGpsModule VBox { get; set; }

        /// <summary>
        /// Gets or sets Available Channels for OutputConfigureFrequency.
        /// </summary>
        public ObservableCollection<AvailableChannel> AvailableChannels { get; private set; }

        /// <summary>
        /// Gets or sets Channel.
        /// </summary>
        public AvailableChannel Channel
        {
            get
            {
                return this.channel;
            }

            set
            {
                this.channel = value;
                this.RaisePropertyChanged("Channel");
                this.RaisePropertyChanged("Units");
            }
        }

        /// <summary>
        /// Gets a value indicating whether OutputConfigureFrequencySettings is Modified.
        /// </summary>
        public bool IsModified
        {
            get
            {
                // The comparison against the snapshot is exact, so setting a value back to its
                // snapshot value clears the change for that value.
                return this.oldPulsesPerMeter != this.PulsesPerMeter || this.oldMaximumFrequencyKHz != this.MaximumFrequencyKHz || this.oldMinimumValue != this.MinimumValue || this.oldMaximumSpeed != this.MaximumSpeedKilometresPerHour || this.oldChannel != this.Channel;
            }
        }

        /// <summary>
        /// Gets or sets the maximum frequency.
        /// </summary>
        public double MaximumFrequencyKHz
        {
            get
            {
                return this.maximumFrequencyKHz;
            }

            set
            {
                this.maximumFrequencyKHz = value.Round(3);
                this.RaisePropertyChanged("MaximumFrequencyKHz");

                // Recalculate Pulses Per Meter.
                if (!this.IsSpeedChannel)
                {
                    // On the speed channel, UpdateMaximumFrequency writes through this setter, so
                    // skipping the call there keeps the two from calling each other endlessly.
                    this.UpdateMaximumFrequency();
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum speed in kph.
        /// </summary>
        public double MaximumSpeedKilometresPerHour
        {
            get
            {
                return GpsUnitsConverter.SpeedKmhToUserUnits(this.maximumSpeed, FormatOptions.Instance.Speed.Units).Round(2);
            }

            set
            {
                var newSpeedKmh = GpsUnitsConverter.SpeedUserUnitsToKmh(value, FormatOptions.Instance.Speed.Units).Round(3);
                // Values within 1e-11 of the stored speed raise no notification and trigger no
                // recalculation.
                if (newSpeedKmh.Compare(this.maximumSpeed, 0.00000000001) != ValueIs.Equal)
                {
                    this.maximumSpeed = newSpeedKmh;
                    this.RaisePropertyChanged("MaximumSpeedKilometresPerHour");

                    // Recalculate MaximumFrequency and PulsesPerMeter.
                    this.UpdateMaximumFrequency();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum speed in kph.
        /// </summary>
        public double MinimumValue
        {
            get
            {
                return GpsUnitsConverter.SpeedKmhToUserUnits(this.minimumValue, FormatOptions.Instance.Speed.Units).Round(2);
            }

            private set
            {
                // Only LoadFromSettings and UpdateMinimumValue reach this setter. It reads the
                // value as display units and stores km/h rounded to three decimals.
                var newValue = GpsUnitsConverter.SpeedUserUnitsToKmh(value, FormatOptions.Instance.Speed.Units).Round(3);
                if (newValue < 0)
                {
                    // If newValue is negative set it to zero.
                    newValue = 0;
                }

                if (newValue.Compare(this.minimumValue, 0.00000000001) != ValueIs.Equal)
                {
                    this.minimumValue = newValue;
                    this.RaisePropertyChanged("MinimumValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of pulses per metre/second (kph, kts or mph).
        /// </summary>
        public int PulsesPerMeter
        {
            get
            {
                return this.pulsesPerMeter;
            }

            set
            {
                // Zero becomes 400. The equality check also ends the loop with
                // UpdateMaximumFrequency, which writes this property back.
                value = value == 0 ? 400 : value;
                if (this.pulsesPerMeter != value)
                {
                    this.pulsesPerMeter = value;
                    this.RaisePropertyChanged("PulsesPerMeter");

                    // Recalculate MinimumValue.
                    this.UpdateMinimumValue();

                    this.UpdateMaximumFrequency();
                }
            }
        }

        /// <summary>
        /// Gets the units of measurement selected.
        /// </summary>
        public string Units
        {
            get
            {
                return OutputConfigure.GetChannelUnits(this.channel);
            }
        }

        /// <summary>
        /// Gets the Constant1.
        /// </summary>
        public uint Constant1
        {
            get
            {
                return this.constant1;
            }

            private set
            {
                this.constant1 = value;
            }
        }

        /// <summary>
        /// Gets the Constant2.
        /// </summary>
        public uint Constant2
        {
            get
            {
                return this.constant2;
            }

            private set
            {
                this.constant2 = value;
            }
        }

        private bool IsSpeedChannel
        {
            get
            {
                return this.channel == null || this.channel.Index == 0;
            }
        }

        /// <summary>
        /// Loads the settings from the eeprom.
        /// </summary>
        /// <param name="c1">The value to set Constant1 to.</param>
        /// <param name="c2">The value to set Constant2 to.</param>
        /// <param name="minSpeed">The value to set MinimumValue to.</param>
        /// <param name="maxSpeed">The value to set MaximumSpeedKilometresPerHour to.</param>
        /// <param name="speedInKnots">If true, units will be treated as knots and converted to kph.</param>
        public void LoadFromSettings(uint c1, uint c2, ushort minSpeed, ushort maxSpeed, bool speedInKnots)
        {
            // Zero and all-ones values are read as unset storage and replaced with fixed defaults.
            this.Constant1 = c1 == 0 || c1 == uint.MaxValue ? 4283891712 : c1;
            this.Constant2 = c2 == 0 || c2 == uint.MaxValue ? 269 : c2;

            var eepromMinSpeed = minSpeed == 0 || minSpeed == ushort.MaxValue ? (ushort)21599 : minSpeed;
            // Stored speeds are in hundredths, and knots are divided by KilometresPerHourToKnots.
            // The result is truncated to two decimals; for example, 1999 gives 19.99.
            var doubleMinSpeed = speedInKnots ? (eepromMinSpeed / 100d) / SpeedConstants.KilometresPerHourToKnots : (eepromMinSpeed / 100d);
            doubleMinSpeed = (int)(doubleMinSpeed * 100);
            this.MinimumValue = doubleMinSpeed / 100d;
            
            var eepromMaxSpeed = maxSpeed == 0 || maxSpeed == ushort.MaxValue ? (ushort)15 /* 0.15 */ : maxSpeed;
            var doubleMaxSpeed = speedInKnots ? (eepromMaxSpeed / 100d) / SpeedConstants.KilometresPerHourToKnots : (eepromMaxSpeed / 100d);
            doubleMaxSpeed = (int)(doubleMaxSpeed * 100);
            // If the speed changes, this runs UpdateMaximumFrequency using the PulsesPerMeter held
            // before this load.
            this.MaximumSpeedKilometresPerHour = doubleMaxSpeed / 100d;

            // The divisor is trunc(Constant1 / (54 × Constant2)). For example, 5,400,000 and 10
            // give 10,000; at 20,000,000 this becomes 1,000, then 3,600 pulses per metre.
            var frequencyKHz = this.Constant2 == 0 ? 0 : ((double)this.Constant1 / (54 * this.Constant2));
            frequencyKHz = (int)frequencyKHz;

            if (this.oldProcessorFrequency != 0)
            {
                // Frequency = Constant1 / (54 * Constant2 * (1 / ProcessorFrequency))
                frequencyKHz = frequencyKHz * (1d / this.oldProcessorFrequency);
            }

            frequencyKHz = frequencyKHz * 2d;

            if (frequencyKHz != 0)
            {
                frequencyKHz = 1d / frequencyKHz;
            }

            // If this value changes, the setter recomputes Constant1, Constant2 and MinimumValue,
            // replacing the values just loaded.
            this.PulsesPerMeter = (int)(frequencyKHz * 3.6);
            // The snapshot is taken after that recalculation, so IsModified compares against the
            // recomputed values.
            this.oldMaximumFrequencyKHz = this.MaximumFrequencyKHz;
            this.oldMaximumSpeed = this.MaximumSpeedKilometresPerHour;
            this.oldMinimumValue = this.MinimumValue;
            this.oldPulsesPerMeter = this.PulsesPerMeter;
        }

        internal void ResetOnSave()
        {
            // Taking a new snapshot makes IsModified report false until the next edit.
            this.oldPulsesPerMeter = this.PulsesPerMeter;
            this.oldMaximumSpeed = this.MaximumSpeedKilometresPerHour;
            this.oldMaximumFrequencyKHz = this.MaximumFrequencyKHz;
            this.oldMinimumValue = this.MinimumValue;
            this.oldChannel = this.Channel;
        }

        // Recalculate Pulses Per Meter / Maximum Frequency - Either Pulses Per Meter or Maximum Frequency has changed
        private void UpdateMaximumFrequency()
        {
            if (this.IsSpeedChannel)
            {
                // Pulses / 3.6 × maximum speed gives Hz, which is truncated to three decimals and
                // converted to kHz. For example, 3,600 and 100 give 100,000 Hz, stored as 100 kHz.
                var frequencyKHz = this.PulsesPerMeter / 3.6;
                frequencyKHz = frequencyKHz * this.MaximumSpeedKilometresPerHour;
                frequencyKHz = (int)(frequencyKHz * 1000);
                frequencyKHz = frequencyKHz / 1000;
                this.MaximumFrequencyKHz = frequencyKHz / 1000;
            }
            else if (this.MaximumSpeedKilometresPerHour != 0)
            {
                // This divides by the maximum speed, so a maximum of 0 leaves pulses per metre as
                // it is.
                var frequencyHz = this.MaximumFrequencyKHz * 1000 / this.MaximumSpeedKilometresPerHour;
                frequencyHz = frequencyHz * 3.6;
                // Convert.ToInt32 rounds to nearest with halves to even; for example, 100 kHz at
                // 100 gives 3,600. The setter's equality check ends the mutual recursion.
                this.PulsesPerMeter = System.Convert.ToInt32(frequencyHz);
            }
        }

        // Recalculate Minimum Value - Speed changed in PulsesPerMeter.
        private void UpdateMinimumValue()
        {
            // For example, 3,600 pulses gives 1,000 per km/h, a width of 0.001 s, and 10,000 ticks
            // of half of a 20,000,000 clock.
            var pulsesPerKmh = this.PulsesPerMeter / 3.6;
            var pulseWidth = 1d / pulsesPerKmh; // Pulse width in seconds.
            pulseWidth = pulseWidth / (1d / (this.oldProcessorFrequency / 2d)); // Convert to processor ticks.

            // Constant and constant2 calculations.
            if (this.VBox.UnitType != 39 && this.VBox.UnitType != 41 && this.VBox.UnitType != 48 && this.VBox.UnitType != 62)
            {
                // Unit types other than 39, 41, 48 and 62 get the factor of 54 that
                // LoadFromSettings divides by.
                pulseWidth = pulseWidth * 54;
            }

            // Constant2 is the largest multiplier that keeps Constant1 within uint range while
            // preserving the tick ratio. For example, 540,000 ticks give 7,953 and 4,294,620,000.
            this.Constant2 = (uint)(4294967295.0 / pulseWidth);
            this.Constant1 = (uint)(pulseWidth * this.Constant2);

            // This is processorFrequency / (2 × 0xFFFFFF) divided by pulses per km/h, truncated to
            // two decimals.
            var minSpeed = 1d / ((double)0xFFFFFF * (1d / this.oldProcessorFrequency) * 2d);
            minSpeed = minSpeed / pulsesPerKmh;

            // Round minimum value to 2dp.
            minSpeed = (int)(minSpeed * 100);
            minSpeed = minSpeed / 100;

            if (this.IsSpeedChannel)
            {
                // On the speed channel, the minimum is raised to at least
                // MinimumGpsSpeedKilometresPerHour.
                minSpeed = minSpeed < SpeedConstants.MinimumGpsSpeedKilometresPerHour ? SpeedConstants.MinimumGpsSpeedKilometresPerHour : minSpeed;
            }

            this.MinimumValue = minSpeed;

            this.UpdateMaximumFrequency();
        }
    }
}

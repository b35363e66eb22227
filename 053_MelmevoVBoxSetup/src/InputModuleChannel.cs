/*
 * Adds settings to a CAN module channel that are stored in its ExtraInformation slots and apply
 * only to certain channel indices. Channels 10 and 11 keep a digital mode in slot 0. Slot 1 holds
 * an edge choice in Frequency mode or, on channel 10 only, an active state in State mode. Channel
 * 12 keeps a pulse count in slot 2. Each property reads null on channels it does not apply to, and
 * its setter writes nothing there. Equality and hashing combine the base result with the mode,
 * edge and pulse values.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class InputModuleChannel.
    /// </summary>
    public partial class InputModuleChannel : CanModuleChannel
    {
        #region Public Methods

        /// <summary>
        /// Sets the extra information.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetExtraInformation(short[] data)
        {
            // Copies element by element into the existing ExtraInformation array, so slots beyond
            // data.Length keep their previous values.
            for (int i = 0; i < data.Length; i++)
            {
                this.ExtraInformation[i] = data[i];
            }
        }

        #endregion

        #region Properties
        public Mim01DigitalIoMode? Mim01Mode
        {
            get
            {
                // Only channels 10 and 11 carry a mode, and the raw short in slot 0 is cast to the
                // enum as it is.
                switch (this.ChannelIndex)
                {
                    case 10:
                    case 11:
                        return (Mim01DigitalIoMode)this.ExtraInformation[0];
                    default:
                        return null;
                }
            }

            set
            {
                if (this.ChannelIndex == 10 || this.ChannelIndex == 11)
                {
                    // On channels 10 and 11 the value must not be null, because value.Value is
                    // read.
                    this.ExtraInformation[0] = (short)value.Value;
                }

                // Edge detection and Active both depend on the mode, so bindings must re-read them
                // after it changes.
                RaisePropertyChanged(nameof(Mim01EdgeDetection));
                RaisePropertyChanged(nameof(Active));
                // Scale and offset stay editable only in Frequency mode, or on channels with no
                // mode, where Mim01Mode is null. In any other mode they are forced back to 1.0 and
                // 0.0, so the raw reading passes through unchanged.
                this.CanEditScale = (this.Mim01Mode == null || this.Mim01Mode.Value == Mim01DigitalIoMode.Frequency);
                this.CanEditOffset = this.CanEditScale;
                if (!this.CanEditScale)
                {
                    this.Scale = 1.0;
                }

                if (!this.CanEditOffset)
                {
                    this.Offset = 0.0;
                }
            }
        }

        public Edge? Mim01EdgeDetection
        {
            get
            {
                switch (this.ChannelIndex)
                {
                    case 10:
                    case 11:
                        // Slot 1 is shared with Active, so it is read as an edge only while the
                        // mode is Frequency.
                        if (Mim01Mode is Mim01DigitalIoMode.Frequency)
                        {
                            return (Edge)this.ExtraInformation[1];
                        }

                        break;
                }

                return null;
            }

            set
            {
                if (this.ChannelIndex == 10 || this.ChannelIndex == 11)
                {
                    // Writes slot 1 whatever the current mode, so in State mode this overwrites
                    // the value that Active reads.
                    this.ExtraInformation[1] = (short)value.Value;
                }
            }
        }

        public ActiveState? Active
        {
            get
            {
                // Only channel 10 in State mode exposes an active state, and it takes it from the
                // same slot 1 that edge detection uses in Frequency mode.
                if (ChannelIndex == 10 && Mim01Mode == Mim01DigitalIoMode.State)
                {
                    return (ActiveState)ExtraInformation[1];
                }

                return null;
            }

            set
            {
                if (ChannelIndex == 10)
                {
                    ExtraInformation[1] = (short)value.Value;
                }
            }
        }

        public ushort? Mim01PulsesPerRevolution
        {
            get
            {
                switch (this.ChannelIndex)
                {
                    case 12:
                        // The stored short is reinterpreted as unsigned. For example, a setter
                        // value of 40000 is stored as -25536 and reads back as 40000.
                        return (ushort)this.ExtraInformation[2];
                    default:
                        return null;
                }
            }

            set
            {
                if (this.ChannelIndex == 12)
                {
                    this.ExtraInformation[2] = (short)value.Value;
                }
            }
        }

        public ReadOnlyCollection<Mim01DigitalIoMode> AvailableMim01Modes { get; private set; }

        #endregion

        public bool Equals(InputModuleChannel other)
        {
            return
                base.Equals(other) &&
                this.Mim01Mode == other.Mim01Mode &&
                this.Mim01EdgeDetection == other.Mim01EdgeDetection &&
                this.Mim01PulsesPerRevolution == other.Mim01PulsesPerRevolution;
        }

        public override bool Equals(object obj)
        {
            InputModuleChannel inputModuleChannel = obj as InputModuleChannel;
            // Any object that is not an InputModuleChannel, including null, compares unequal.
            return inputModuleChannel != null && this.Equals(inputModuleChannel);
        }

        public static bool operator ==(InputModuleChannel channel1, InputModuleChannel channel2)
        {
            // Reference equality handles the same instance and also two nulls.
            if (object.ReferenceEquals(channel1, channel2))
            {
                return true;
            }

            // Casting to object makes these null checks use reference comparison instead of
            // calling this operator recursively.
            if (((object)channel1 == null) || ((object)channel2 == null))
            {
                return false;
            }

            return channel1.Equals(channel2);
        }

        public static bool operator !=(InputModuleChannel channel1, InputModuleChannel channel2)
        {
            return !(channel1 == channel2);
        }

        public override int GetHashCode()
        {
            // A null nullable value hashes to 0, so it drops out of the XOR.
            return
                base.GetHashCode() ^
                this.Mim01Mode.GetHashCode() ^
                this.Mim01EdgeDetection.GetHashCode() ^
                this.Mim01PulsesPerRevolution.GetHashCode();
        }
        
        /// <summary>
        /// When Units changes, the channel's temperature data is recomputed through
        /// SetTemperatureChannelData.
        /// </summary>
        private void HandlePropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Units))
            {
                SetTemperatureChannelData(this);
            }
        }
    }
}

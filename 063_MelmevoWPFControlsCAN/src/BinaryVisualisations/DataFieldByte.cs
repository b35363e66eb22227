/*
 * Holds one byte of a data field as two bit masks, one for the active signal and one for the
 * reserved signal. Setting either mask recomputes IsValid before raising the mask's own change, so
 * IsValid is already current when listeners hear of the mask.
 */
using Melmevo.Utilities;

namespace Melmevo.WPF.Controls.CAN.BinaryVisualisations
{
    public class DataFieldByte : BasePropertyChanged
    {
        private byte signalValue;
        private byte reservedValue;
        private bool isValid;

        public byte SignalValue
        {
            get => signalValue;
            set
            {
                signalValue = value;
                UpdateIsValid();
                OnPropertyChanged(nameof(SignalValue));
            }
        }

        public byte ReservedValue
        {
            get => reservedValue;
            set
            {
                reservedValue = value;
                UpdateIsValid();
                OnPropertyChanged(nameof(ReservedValue));
            }
        }

        public bool IsValid
        {
            get => isValid;
            private set
            {
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        private void UpdateIsValid()
        {
            // Any shared bit fails the byte: for example, 0x0C & 0x04 = 0x04, so the byte is
            // invalid.
            IsValid = (SignalValue & ReservedValue) == 0;
        }
    }
}

using System;
using System.Windows.Input;
using Melmevo.Core.Win;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The custom CAN baud rate dialog: the user edits the two bus timing registers, the baud rate
    /// they give is shown, and closing reports the timing chosen (or null when cancelled) to the
    /// owner. Rates outside the allowed range cannot be applied.
    /// </summary>
    public class SetCanBaudRateViewModel : BasePropertyChanged
    {
        private readonly EventHandler<OnCloseEventArgs> onClose;
        private byte btr0;
        private byte btr1;

        public SetCanBaudRateViewModel(BitTimingSetting bitTimingSetting, CanChipType canChipType, double clockRateMhz, EventHandler<OnCloseEventArgs> onClose, double minimumBaudRateKHz = 0, double maximumBaudRateKHz = double.MaxValue)
        {
            this.onClose = onClose;
            CanChipType = canChipType;
            ClockRateMhz = clockRateMhz;
            MinimumBaudRateKHz = minimumBaudRateKHz;
            MaximumBaudRateKHz = maximumBaudRateKHz;
            btr0 = bitTimingSetting?.Btr[0] ?? 0;
            btr1 = bitTimingSetting?.Btr[1] ?? 0;
            ApplyCommand = new MelmevoCommand(_ => Close(BitTimingSetting), _ => IsBaudRateAllowed);
            CancelCommand = new MelmevoCommand(_ => Close(null));
        }

        /// <summary>The tolerance in percent within which a typed baud rate is matched.</summary>
        public static double Tolerance { get; set; } = DefaultTolerance;

        public const double DefaultTolerance = 1.0;

        /// <summary>Sets the matching tolerance back to its default.</summary>
        public static void ResetTolerance()
        {
            Tolerance = DefaultTolerance;
        }

        public CanChipType CanChipType { get; }

        public double ClockRateMhz { get; }

        public double MinimumBaudRateKHz { get; }

        public double MaximumBaudRateKHz { get; }

        public byte Btr0
        {
            get => btr0;
            set
            {
                btr0 = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(BitTimingSetting));
            }
        }

        public byte Btr1
        {
            get => btr1;
            set
            {
                btr1 = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(BitTimingSetting));
            }
        }

        public BitTimingSetting BitTimingSetting => CanBaudRateCalculator.GetBaudRateKhz(CanChipType, ClockRateMhz, btr0, btr1);

        public bool IsBaudRateAllowed => BitTimingSetting.BaudRateKHz >= MinimumBaudRateKHz && BitTimingSetting.BaudRateKHz <= MaximumBaudRateKHz;

        public ICommand ApplyCommand { get; }

        public ICommand CancelCommand { get; }

        private void Close(BitTimingSetting result)
        {
            onClose?.Invoke(this, new OnCloseEventArgs(result));
        }
    }
}

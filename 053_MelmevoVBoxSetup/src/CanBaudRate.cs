using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Recalculates the baud rate from the BTR0 and BTR1 bytes.
    /// </summary>
    public class CanBaudRate : BasePropertyChanged
    {
        /// <summary>
        /// Used when canChipType matches no case below. It holds the same bytes as the Intel
        /// setting (0x00, 0x76).
        /// </summary>
        private BitTimingSetting customBitTimingSetting = new BitTimingSetting(00, 118, 500);
        private byte btr0;
        private byte btr1;
        private byte oldBtr0;
        private byte oldBtr1;

        private CanChipType CanChipType;

        private double ClockRateMhz;

        private NumberOfSamples NumberOfSamples;

        private bool IsCanHub { get; set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="CanBaudRate" /> class.
        /// </summary>
        /// <param name="canChipType">The can chip type.</param>
        /// <param name="clockRateMhz">The clock rate MHz.</param>
        /// <param name="btr0">The BTR0.</param>
        /// <param name="btr1">The BTR1.</param>
        /// <param name="numberOfSamples">The number samples.</param>
        /// <param name="isCanHub">Can a hub with no btr0.</param>
        public CanBaudRate(CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, NumberOfSamples numberOfSamples, bool isCanHub = false)
        {
            IsCanHub = isCanHub;
            switch (canChipType)
            {
                case CanChipType.Intel:
                    // These fallback settings all give 500 kHz for their chip.
                    customBitTimingSetting = new BitTimingSetting(0x00, 0x76, 500.0);
                    break;
                case CanChipType.Str73:
                    customBitTimingSetting = new BitTimingSetting(0x67, 0x05, 500.0);
                    break;
                case CanChipType.Mpc5200MsCan:
                    customBitTimingSetting = new BitTimingSetting(0x15, 0x03, 500.0);
                    break;
            }

            CanChipType = canChipType;
            ClockRateMhz = clockRateMhz;
            this.btr0 = btr0;
            this.btr1 = btr1;
            this.oldBtr0 = btr0;
            this.oldBtr1 = btr1;
            NumberOfSamples = numberOfSamples;
            // BaudRate is computed on every read, so this assignment goes through the setter and
            // rewrites btr0 and btr1 from the result.
            BaudRate = VBoxCan.GetBaudRate(BitTimingSetting, CanChipType, IsCanHub);
        }

        /// <summary>
        /// Gets the baud rate or sets the baud rate and recalculates BTR0 and BTR1.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public DefaultBaudRate BaudRate
        {
            get
            {
                // Derived from btr0 and btr1 each time, so it always follows the current register
                // bytes.
                return VBoxCan.GetBaudRate(BitTimingSetting, CanChipType, IsCanHub);
            }

            set
            {
                // customBitTimingSetting is passed by ref, so ApplyBaudRate may replace the stored
                // custom setting.
                this.BitTimingSetting = VBoxCan.ApplyBaudRate(value, CanChipType, ref customBitTimingSetting);
                this.RaisePropertyChanged("BaudRate");
                this.RaisePropertyChanged("BaudRate");
            }
        }

        /// <summary>
        /// Gets the baud rate in kHz.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        public double BaudRateKHz
        {
            get
            {
                if (BaudRate != DefaultBaudRate.Custom)
                {
                    // For a named rate, the value is the enum's own numeric value.
                    return (double)BaudRate;
                }

                return customBitTimingSetting.BaudRateKHz;
            }
        }

        /// <summary>
        /// Gets or sets the bit timing setting.
        /// </summary>
        public BitTimingSetting BitTimingSetting
        {
            get
            {
                // Each read also overwrites NumberOfSamples through the out argument.
                return CanBaudRateCalculator.GetBaudRateKhz(CanChipType, ClockRateMhz, btr0, btr1, out NumberOfSamples);
            }

            set
            {
                // Btr must hold at least two bytes.
                btr0 = value.Btr[0];
                btr1 = value.Btr[1];
                this.RaisePropertyChanged("BitTimingSetting");
                this.RaisePropertyChanged("BaudRate");
            }
        }

        public bool IsModified
        {
            get
            {
                // Compared against the bytes given to the constructor, so a change that is set
                // back to the starting bytes no longer counts as modified.
                return (btr0 != oldBtr0) || (btr1 != oldBtr1);
            }
        }
    }
}

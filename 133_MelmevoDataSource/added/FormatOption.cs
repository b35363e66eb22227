using Melmevo.Utilities;

namespace Melmevo.DataSource
{
    /// <summary>
    /// How values of one kind are written as text: sign options and number of decimal places.
    /// </summary>
    public class FormatOption : BasePropertyChanged
    {
        private int decimalPlaces;
        private ToStringOptions options;

        public FormatOption(int decimalPlaces)
        {
            this.decimalPlaces = decimalPlaces;
        }

        public int DecimalPlaces
        {
            get => this.decimalPlaces;
            set
            {
                this.decimalPlaces = value < 0 ? 0 : value;
                this.RaisePropertyChanged(nameof(this.DecimalPlaces));
                this.RaisePropertyChanged(nameof(this.Format));
            }
        }

        public ToStringOptions Options
        {
            get => this.options;
            set
            {
                this.options = value;
                this.RaisePropertyChanged(nameof(this.Options));
            }
        }

        /// <summary>
        /// Gets the number format for the decimal places, e.g. "0.000" for 3.
        /// </summary>
        public string Format => this.DecimalPlaces == 0 ? "0" : "0." + new string('0', this.DecimalPlaces);

        /// <summary>
        /// Gets the number format used in VBO files, which always keep at least 6 decimal places.
        /// </summary>
        public string VboFormat => "0." + new string('0', this.DecimalPlaces < 6 ? 6 : this.DecimalPlaces);
    }

    /// <summary>
    /// A <see cref="FormatOption"/> of a kind of value that is shown in a unit of the user's choice.
    /// </summary>
    public class FormatOption<TUnit> : FormatOption
    {
        private TUnit units;

        public FormatOption(TUnit units, int decimalPlaces) : base(decimalPlaces)
        {
            this.units = units;
        }

        public TUnit Units
        {
            get => this.units;
            set
            {
                this.units = value;
                this.RaisePropertyChanged(nameof(this.Units));
            }
        }
    }
}

using System.Text;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// Represents a distance with a native unit of metres.
    /// </summary>
    public struct distance
    {
        /// <summary>
        /// The actual data held by the data type.
        /// </summary>
        private double data;

        /// <summary>
        /// Filters the negative value.
        /// </summary>
        private AllowNegativeValue AllowNegativeDistance;

        /// <summary>
        /// Sets the data and the settings with defaults
        /// </summary>
        /// <param name="value">Distance Value</param>
        public distance(double value)
        {
            this.data = value;
            // The implicit cast from double also goes through here. Cast values therefore print
            // with negatives clamped to zero unless a flag is passed when printing.
            this.AllowNegativeDistance = AllowNegativeValue.no;
        }

        /// <summary>
        /// This is the class' constructor.
        /// AllowNegativeDistance will default to false. If you want the distance to retain a sign
        /// then pass true as the class' second parameter.
        /// </summary>
        /// <param name="value">A distance value as a double</param>
        /// <param name="AllowNegativeDistance">Allow Negative values?</param>
        public distance(double value, AllowNegativeValue AllowNegativeDistance)
        {
            this.data = value;
            // This flag is only read when printing; the stored value keeps its sign either way.
            this.AllowNegativeDistance = AllowNegativeDistance;
        }

        /// <summary>
        /// Implicit cast for distance.
        /// </summary>
        /// <param name="value">A distance value to convert</param>
        /// <returns>A distance</returns>
        public static implicit operator distance(double value)
        {
            return new distance(value);
        }

        /// <summary>
        /// Implicit cast for distance.
        /// </summary>
        /// <param name="value">A distance</param>
        /// <returns>A double</returns>
        public static implicit operator double(distance value)
        {
            return value.data;
        }

        /// <summary>
        /// Display as string in specific format
        /// </summary>
        /// <param name="Format">The format required</param>
        /// <param name="allowNegativeDistance">NegativeValue allowed</param>
        /// <param name="Options">Output options used</param>
        /// <returns>A string in the required format</returns>
        public string ToString(DistanceFormat Format, AllowNegativeValue allowNegativeDistance, FormatOptions Options)
        {
            // Decide which units
            double localDistance;
            // Units are converted before the sign handling below, so clamping and the "+" apply to
            // the number actually shown. Any format other than Feet shows metres unchanged.
            switch (Format)
            {
                case DistanceFormat.Feet:
                    localDistance = Melmevo.Global.Constants.Distance.MetresToFeet(data);
                    break;
                default:
                    localDistance = data;
                    break;
            }

            // Generate output
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            switch (allowNegativeDistance)
            {
                case AllowNegativeValue.no:
                    // Clamping affects only the text, not the stored value. For example, -3.2
                    // prints "0.00".
                    if (localDistance < 0) localDistance = 0;
                    break;
                case AllowNegativeValue.yes:
                    // Zero and positive values get an explicit "+", and negatives get "-" from the
                    // format. For example, 12.5 prints "+12.50" and -12.5 prints "-12.50".
                    if (localDistance >= 0) result.Append('+');
                    break;
            }

            // Export pads to five integer digits with two decimals, e.g. 12.5 becomes "00012.50",
            // or "+00012.50" when signed. Display uses "0.00" and gives "12.50".
            string decimalPlaceFormat = (Options == FormatOptions.Export) ? "00000.00" : "0.00";
            result.Append(localDistance.ToString(decimalPlaceFormat));

            return result.ToString();
        }
        /// <summary>
        /// Display as string in specific format, using Current.Format from DisplayUnits
        /// </summary>
        /// <param name="Format">The format required</param>
        /// <returns>A string in the required format</returns>
        public string ToString(DistanceFormat Format)
        {
            // Overloads without a sign argument use the flag stored in this value. Overloads that
            // take one override it for that call only.
            return ToString(Format, this.AllowNegativeDistance, DisplayUnits.Current.Format);
        }

        /// <summary>
        /// Display as string in specific format, with specified ouput options
        /// </summary>
        /// <param name="Format">The format required</param>
        /// <param name="Options">Output options used</param>
        /// <returns>A string in the required format</returns>
        public string ToString(DistanceFormat Format, FormatOptions Options)
        {
            return ToString(Format, this.AllowNegativeDistance, Options);
        }

        /// <summary>
        /// Display as string in current format, use AllowNegativeValue specified in parameter
        /// for showing of +/- sign. 
        /// </summary>
        /// <param name="allowNegativeDistance">NegativeValue allowed</param>
        /// <returns>A string in the required format</returns>
        public string ToString(AllowNegativeValue allowNegativeDistance)
        {
            // Units and options come from the current settings; only the sign handling is chosen
            // by the caller.
            return ToString(DisplayUnits.Current.Distance, allowNegativeDistance, DisplayUnits.Current.Format);
        }

        /// <summary>
        /// Display as string in specific format
        /// </summary>
        /// <param name="allowNegativeDistance">NegativeValue allowed</param>
        /// <param name="Options">Output options used</param>
        /// <returns>A string in the required format</returns>
        public string ToString(AllowNegativeValue allowNegativeDistance, FormatOptions Options)
        {
            return ToString(DisplayUnits.Current.Distance, allowNegativeDistance, Options);
        }


        /// <summary>
        /// Overridden ToString. Display as string in specified format using default units
        /// </summary>
        /// <returns>A string in the required format</returns>
        public override string ToString()
        {
            // Units, stored sign flag and current options together decide the output.
            return ToString(DisplayUnits.Current.Distance, this.AllowNegativeDistance, DisplayUnits.Current.Format);
        }

        /// <summary>
        /// Display as string in current format, with specified ouput options
        /// </summary>
        /// <param name="Options">Output options used</param>
        /// <returns>A string in the required format</returns>
        public string ToString(FormatOptions Options)
        {
            return ToString(DisplayUnits.Current.Distance, this.AllowNegativeDistance, Options);
        }
    }
}

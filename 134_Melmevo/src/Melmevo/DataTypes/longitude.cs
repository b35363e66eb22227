using System;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// Representation of a longitude
    /// </summary>
    public struct longitude
    {
        /// <summary>
        /// The actual data held by the data type.
        /// </summary>
        private double data;

        /// <summary>
        /// This is the class' constructor
        /// </summary>
        /// <param name="value">A longitude value as a double</param>
        public longitude(double value)
        {
            // Any double is accepted; no range check or wrap-around is applied.
            this.data = value;
        }

        /// <summary>
        /// Implicit cast for longitudes
        /// </summary>
        /// <param name="value">A longitude value as double</param>
        /// <returns>A longitude value</returns>
        public static implicit operator longitude(double value)
        {
            return new longitude(value);
        }

        /// <summary>
        /// Implicit cast for longitudes
        /// </summary>
        /// <param name="value">A longitude</param>
        /// <returns>A double</returns>
        public static implicit operator Double(longitude value)
        {
            return value.data;
        }

        /// <summary>
        /// Display number as string in specific format
        /// </summary>
        /// <param name="Format">The format required</param>
        /// <param name="Options">Output options used</param>
        /// <param name="DecimalPlaces">Number of decimal places to display</param>
        /// <returns>String with longitude in specific format</returns>
        public string ToString(LatLongFormat Format, FormatOptions Options, int DecimalPlaces)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // Setup decimal format multiplier.
            result.Append('0');
            // DecimalPlaces of zero or less leaves the format as "0", so the value is rounded to a
            // whole number.
            if (DecimalPlaces > 0)
            {
                result.Append('.');
                for (int i = 0; i < DecimalPlaces; i++)
                    result.Append('0');
            }
            // Change mumber of decimal places if display option
            string decimalPlaceFormat = (Options == FormatOptions.Export) ? "000.000000" : result.ToString();

            // New string
            result = new System.Text.StringBuilder();
            switch (Format)
            {
                // The value is read as total minutes. For example, 7530 gives 7530 / 60 = 125.5,
                // truncated to 125 degrees, leaving 7530 - 7500 = 30 minutes. That prints
                // "125°30.000000 " and a compass letter.
                case LatLongFormat.dddmm:

                    // coerce value to integer
                    int litersDegrees = (int)Microsoft.JScript.MathObject.abs(data / 60);

                    // get minutes remaining after truncation
                    double minutes = Microsoft.JScript.MathObject.abs(data) - litersDegrees * 60;

                    // Together with the next check this pads degrees to three digits: 5 becomes
                    // "005" and 45 becomes "045".
                    if (litersDegrees < 100)
                        result.Append("0");
                    if (litersDegrees < 10)
                        result.Append('0');
                    result.Append(litersDegrees.ToString() + '°');
                    result.Append(minutes.ToString(decimalPlaceFormat));

                    // The East/West test uses the implicit conversion to double. Only values above
                    // zero print East, so zero prints West, while the decimal branch below gives
                    // zero a "+".
                    result.Append(" ");
                    // Positives mean East.
                    if (this > 0)
                        result.Append(Melmevo.DataTypes.Properties.Resources.East);
                    else
                        result.Append(Melmevo.DataTypes.Properties.Resources.West);

                    break;

                // ddddd.ddddd
                default:
                    // The case of values round zero should be the same as for absolute values, hence 0 is treated as a positve value.
                    if (data >= 0)
                        result.Append('+');
                    // Negative values take their "-" from the number format, so only the "+" is
                    // added by hand.
                    result.Append(data.ToString(decimalPlaceFormat));
                    break;
            }

            return result.ToString();
        }

        /// <summary>
        /// Display number using specific format (with no decimal places specified).
        /// </summary>
        /// <param name="Format">The format required</param>
        /// <returns>String with longitude</returns>
        public string ToString(LatLongFormat Format)
        {
            // Display or export comes from the current settings, always with six decimal places.
            return ToString(Format, DisplayUnits.Current.Format, 6);
        }

        /// <summary>
        /// Displays number using specified format for Options(with no decimal place specified).
        /// If options is FormatOptions.Display, then display will work.
        /// </summary>
        /// <param name="Options">The Format Options for Display or Export</param>
        /// <returns>A string with longitude</returns>
        public string ToString(FormatOptions Options)
        {
            // Display follows the configured latitude/longitude format. Any other option forces
            // mmmm, which prints the signed decimal form.
            switch (Options)
            {
                case FormatOptions.Display:
                    return ToString(DisplayUnits.Current.LatLong, Options, 6);
                default:
                    return ToString(LatLongFormat.mmmm, Options, 6);
            }
        }

        /// <summary>
        /// Displays number using specified format for Options with number of decimal places required
        /// If options is FormatOptions.Display, then display will work.
        /// </summary>
        /// <param name="Options">The Format Options for Display or Export</param>
        /// <param name="DecimalPlaces">Decimal Places Required</param>
        /// <returns>A string with longitude</returns>
        public string ToString(FormatOptions Options, int DecimalPlaces)
        {
            switch (Options)
            {
                case FormatOptions.Display:
                    return ToString(DisplayUnits.Current.LatLong, Options, DecimalPlaces);
                default:
                    return ToString(LatLongFormat.mmmm, Options, DecimalPlaces);
            }
        }

        /// <summary>
        /// Overridden ToString to use defaults
        /// </summary>
        /// <returns>A string</returns>
        public override string ToString()
        {
            return ToString(DisplayUnits.Current.LatLong, DisplayUnits.Current.Format, 6);
        }
    }
}

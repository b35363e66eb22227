using System;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// Representation of a latitude
    /// </summary>
    public struct latitude
    {
        /// <summary>
        /// The actual data held by the data type.
        /// </summary>
        private double data;

        /// <summary>
        /// This is the class' constructor
        /// </summary>
        /// <param name="value">A latitude value as a double</param>
        public latitude(double value) { this.data = value; }

        #region Operators

        /// <summary>
        /// Implicit cast for latitudes
        /// </summary>
        /// <param name="value">A latitude value as double</param>
        /// <returns>A latitude value</returns>
        public static implicit operator latitude(double value)
        {
            return new latitude(value);
        }

        /// <summary>
        /// Implicit cast for latitudes
        /// </summary>
        /// <param name="value">A latitude</param>
        /// <returns>A double</returns>
        public static implicit operator double(latitude value)
        {
            return value.data;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Display number as string in specific format
        /// </summary>
        /// <param name="Format">The format required</param>
        /// <param name="Options">Output options used</param>
        /// <param name="DecimalPlaces">Number of decimal places to display</param>
        /// <returns>String with latitude is specific format</returns>
        public string ToString(LatLongFormat Format, FormatOptions Options, int DecimalPlaces)
        {
            // Builds a custom numeric format: "0", then "." and one "0" per decimal place. For
            // example, 3 gives "0.000", and 0 or less gives "0" with no decimals.
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // Setup decimal format multiplier.
            result.Append('0');
            if (DecimalPlaces > 0)
            {
                result.Append('.');
                for (int i = 0; i < DecimalPlaces; i++)
                    result.Append('0');
            }

            // Change mumber of decimal places if display option
            string decimalPlaceFormat = (Options == FormatOptions.Export) ? "00.000000" : result.ToString();
            // New string
            result = new System.Text.StringBuilder();

            // Export ignores DecimalPlaces and always uses "00.000000" so exported values keep a
            // fixed width. For example, 5.5 becomes "05.500000".
            switch (Format)
            {
                // The stored value is read as total minutes. For example, -3345.5 gives 3345.5 /
                // 60 = 55.76, truncated to 55 degrees, leaving 3345.5 - 3300 = 45.5 minutes. That
                // prints "55°45.500000 " followed by the South text.
                case LatLongFormat.dddmm:

                    // coerce value to integer
                    int litersDegrees = (int)Microsoft.JScript.MathObject.abs(data / 60);

                    // get minutes remaining after truncation
                    double minutes = Microsoft.JScript.MathObject.abs(data) - litersDegrees * 60;

                    // Pads degrees to two digits, e.g. 7 becomes "07". The display minute format
                    // does not pad, so 5 minutes prints "5.000000", but export gives "05.000000".
                    if (litersDegrees < 10)
                        result.Append('0');

                    result.Append(litersDegrees.ToString() + '°');
                    result.Append(minutes.ToString(decimalPlaceFormat));

                    result.Append(" ");
                    // Negatives mean South.
                    if (data < 0)
                        result.Append(Melmevo.DataTypes.Properties.Resources.South);
                    else
                        result.Append(Melmevo.DataTypes.Properties.Resources.North);

                    // Every format other than dddmm, including the mmmm used for export, falls
                    // through to the signed decimal form below.
                    break;

                // ddddd.ddddd
                default:

                    // The case of values round zero should be the same as for absolute values, hence 0 is treated as a positve value.
                    if (data >= 0)
                        result.Append('+');
                    // Negative values take their "-" from the number format itself, so only the
                    // "+" is added by hand. For example, -3345.5 on export prints "-3345.500000".
                    result.Append(data.ToString(decimalPlaceFormat));
                    break;
            }

            return result.ToString();
        }

        /// <summary>
        /// Display number using specific format (with no decimals places specified).
        /// </summary>
        /// <param name="Format">The format required</param>
        /// <returns>String with latitude</returns>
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
        /// <returns>A string with latitude</returns>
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
        /// <returns>A string with latitude</returns>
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
        /// <returns>A string with latitude</returns>
        public override string ToString()
        {
            // Uses the current settings for both format and options, with six decimal places.
            return ToString(DisplayUnits.Current.LatLong, DisplayUnits.Current.Format, 6);
        }
        #endregion
    }
}

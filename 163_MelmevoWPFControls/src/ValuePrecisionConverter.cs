using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// ConvertBack reuses the precision, numeral system and spinner stored by the latest Convert,
    /// so an instance shared by several bindings would mix their settings.
    /// </summary>
    internal class ValuePrecisionConverter : IMultiValueConverter
    {
        private const string generalFormat = "{0:G}";

        /// <summary>
        /// -1 means no precision, which selects the general "G" format.
        /// </summary>
        private int precision = -1;
        private NumeralSystem numeralSystem;

        private NumericSpinner numericSpinner; 

        /// <summary>
        /// Formats the bound value using the given precision and numeral system.
        /// </summary>
        /// <param name="values">Binding value, value of precision, value of numeral system.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture used for formatting.</param>
        /// <returns>The formatted value.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than three bound values show "0".
            if (values == null || values.Length < 3)
            {
                return 0.ToString(culture);
            }

            // A non-double value shows as 0, and an unrecognised numeral system falls back to the
            // enum's zero value.
            double value = values[0] is double ? (double)values[0] : 0.0;
            precision = values[1] is int ? (int)values[1] : -1;
            numeralSystem = (NumeralSystem)(values[2] is NumeralSystem ? (int)((NumeralSystem)values[2]) : 0);
            if (values.Length >= 4)
                numericSpinner = values[3] as NumericSpinner;
            else numericSpinner = null;

            // While the user has typed text, that text is echoed back unchanged so reformatting
            // does not overwrite it mid-edit.
            if (numericSpinner != null && numericSpinner.UserTypedString != null)
            {
                return numericSpinner.UserTypedString;
            }

            if (numeralSystem == NumeralSystem.Hexadecimal)
            {
                // Precision is the minimum digit count in hex: 255 with precision 4 gives "00FF".
                string format = precision > 0 ? "{0:X" + precision.ToString() + "}" : "{0:X}";

                // The cast to ulong drops any fraction: 10.7 shows as "A".
                return String.Format(culture, format, (ulong)value);
            }

            // Format with precision.
            string generalFormat;
            if (precision > -1)
            {
                // Example: 3.14159 with precision 2 gives "3.14"; precision 0 gives "3".
                generalFormat = "{0:F" + precision.ToString() + "}";
            } 
            else
            {
                generalFormat = ValuePrecisionConverter.generalFormat;
            }

            return String.Format(culture, generalFormat, value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // value is string.
            string stringValue = value as string;

            // Hacky hacky. To signal that the textbox is empty. If it's
            // not double.NegativeInfinity then the viewmodel will think that is not empty.
            if (String.IsNullOrEmpty(stringValue))
            {
                return new object[] { double.NegativeInfinity, precision, numeralSystem };
            }

            if (numeralSystem == NumeralSystem.Hexadecimal)
            {
                ulong result;
                // HexNumber accepts bare hex digits with surrounding white space, so "FF" gives
                // 255 but "0xFF" fails.
                if (!UInt64.TryParse(stringValue, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result))
                {
                    // NaN marks text that could not be parsed.
                    return new object[] { Double.NaN, precision, numeralSystem };
                }

                return new object[] { (double)result, precision, numeralSystem, numericSpinner };
            }

            double doubleValue;
            // Parsing uses the binding culture, matching how Convert formats with the binding
            // culture.
            if (!Double.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, culture, out doubleValue))
            {
                return new object[] { Double.NaN, precision, numeralSystem, numericSpinner };
            }

            if (precision == 0)
            {
                // With precision 0, typed fractions are rounded to a whole number, halves to even
                // (2.5 gives 2). Other precisions keep every typed digit.
                doubleValue = Math.Round(doubleValue);
            }

            return new object[] { doubleValue, precision, numeralSystem };
        }
    }
}

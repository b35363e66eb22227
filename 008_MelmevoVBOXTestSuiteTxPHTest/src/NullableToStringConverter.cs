/*
 * Turns a sequence of nullable uints or nullable doubles into a list of strings for a one-way WPF
 * binding, with an empty string for each missing value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    internal class NullableToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> asStrings = new List<string>();
            IEnumerable<uint?> asUints = value as IEnumerable<uint?>;
            if (asUints != null)
            {
                foreach (uint? item in asUints)
                {
                    asStrings.Add(item.HasValue ? item.ToString() : string.Empty);
                }
            }
            else
            {
                IEnumerable<double?> asDoubles = value as IEnumerable<double?>;
                if (asDoubles != null)
                {
                    foreach (double? item in asDoubles)
                    {
                        // A present double is cast to uint, which drops the fraction, so 12.9
                        // shows as "12".
                        uint? converted = item.HasValue ? (uint)item.GetValueOrDefault() : new uint?();
                        asStrings.Add(converted.HasValue ? converted.ToString() : string.Empty);
                    }
                }
            }

            // Any other input, including null, falls through and yields an empty list rather than
            // null.
            return asStrings;
        }

        /// <summary>
        /// Converting back is not supported, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

namespace VDMSTouchCTS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using Melmevo.Comms.Serial;
    using System.Linq;
    using System.Text;
    using System.Windows.Data;
    using Melmevo.Core;

    /// <summary>
    /// Class that defines the BindingConverter
    /// </summary>
    internal class BindingConverters : IMultiValueConverter
    {
        /// <summary>
        /// Implementation of Convert
        /// </summary>
        /// <param name="values">Values in which to convert</param>
        /// <param name="targetType">The Target type</param>
        /// <param name="parameter">Parameter object</param>
        /// <param name="culture">Culture Info object</param>
        /// <returns>The string</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns empty text unless a second value exists and is a sequence. The first value
            // may be missing or of another type.
            if (values == null || values.Length < 2 || !(values[1] is IEnumerable))
            {
                return string.Empty;
            }

            // Null when the first value is not an engine sequence; the groups are then written
            // without engine headings.
            IEnumerable<GpsEngineNumber> engines = values[0] as IEnumerable<GpsEngineNumber>;
            // Only the inner sequences of strings are kept; other items in the second value are
            // ignored.
            IEnumerable<IEnumerable<string>> dtc = ((IEnumerable)values[1]).OfType<IEnumerable<string>>();

            StringBuilder builder = new StringBuilder();
            // A single group is written with no heading or separator. For example, one group of
            // "a" and "b" gives two lines.
            if (dtc.Count() == 1)
            {
                this.AddLines(builder, dtc.First());
            }
            else
            {
                // Groups after the first are preceded by a blank line. A heading is written only
                // where an engine exists at the same index, so extra groups get no heading.
                for (int i = 0; i < dtc.OfType<IEnumerable>().Count(); i++)
                {
                    if (i > 0)
                    {
                        builder.AppendLine();
                    }

                    if (engines != null && engines.Count() > i)
                    {
                        string conv = GlobalisedEnumConverter.ConvertToString(engines.ElementAt(i));
                        builder.AppendLine(conv);
                    }

                    this.AddLines(builder, dtc.ElementAt(i));
                }
            }

            return builder.ToString();
        }

        private void AddLines(StringBuilder builder, IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                builder.AppendLine(line);
            }
        }

        /// <summary>
        /// Convert back not implemented
        /// </summary>
        /// <param name="value">Value To convert back</param>
        /// <param name="targetTypes">System types that the value will be converted back to.</param>
        /// <param name="parameter">Any object parameter.</param>
        /// <param name="culture">Culture information. If no culture is available, the System.Windows.Data.IValueConverter.ConvertBack(System.Object,System.Type,System.Object,System.Globalization.CultureInfo) method receives a null reference (Nothing in Visual Basic).</param>
        /// <returns>The converted value of the target</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

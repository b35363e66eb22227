/*
 * Joins per-engine lists of GPS text lines into one multi-line string for display through a
 * multi-binding. The first bound value is the engine numbers, and the second is a collection of
 * string sequences. With one sequence the lines are printed as they are. With several, the groups
 * are separated by blank lines, and each group is headed by its matching engine number where one
 * exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Melmevo.Comms.Serial;
using Melmevo.Core;

namespace Melmevo.SetupUI.GalviVan
{
    internal class GpsInfosToStringConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Implementation

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If there are fewer than two bound values, or the second is not enumerable, the
            // result is an empty string.
            if (values == null ||
                values.Length < 2 ||
                !(values[1] is IEnumerable))
            {
                return string.Empty;
            }

            var engineNumbers = values[0] as IEnumerable<GpsEngineNumber>;
            // Items that are not string sequences are silently dropped. An empty result gives an
            // empty string, because the loop below never runs.
            var valuesAsStrings = ((IEnumerable)values[1]).OfType<IEnumerable<string>>();

            var builder = new StringBuilder();

            // A single group gets no header, even when engine numbers are present.
            if (valuesAsStrings.Count() == 1)
            {
                AddLines(builder, valuesAsStrings.First());
            }
            else
            {
                for (var i = 0; i < valuesAsStrings.OfType<IEnumerable>().Count(); i++)
                {
                    if (i > 0)
                    {
                        builder.AppendLine();
                    }

                    // Headers pair with groups by index. For example, with two engine numbers and
                    // three groups, the third group is printed without a header.
                    if ((engineNumbers != null) &&
                        (engineNumbers.Count() > i))
                    {
                        var header = GlobalisedEnumConverter.ConvertToString(engineNumbers.ElementAt(i));

                        builder.AppendLine(header);
                    }

                    AddLines(builder, valuesAsStrings.ElementAt(i));
                }
            }

            return builder.ToString();
        }

        private void AddLines(StringBuilder builder, IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                builder.AppendLine(line);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way display is supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}

/*
 * Flattens GPS text into one multi-line string for display. The first bound value is an optional
 * list of engine numbers and the second a collection of sections, each a sequence of lines. A
 * single section is written as plain lines. Several sections are separated by blank lines, and
 * each gets a localised header taken from the engine number at the same index when one exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Melmevo.Comms.Serial;
using Melmevo.Core;

namespace Melmevo.SetupUI.VBox
{
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    internal class GpsInfosToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a second value that is enumerable, the result is an empty string.
            if (values == null || values.Length < 2 || !(values[1] is IEnumerable))
            {
                return string.Empty;
            }

            var engineNumbers = values[0] as IEnumerable<GpsEngineNumber>;
            // Elements that are not string sequences are dropped, so they affect neither the
            // section count nor the indexing.
            var sections = ((IEnumerable)values[1]).OfType<IEnumerable<string>>();
            var builder = new StringBuilder();
            if (sections.Count() == 1)
            {
                AddLines(builder, sections.First());
                return builder.ToString();
            }

            for (var i = 0; i < sections.OfType<IEnumerable>().Count(); i++)
            {
                if (i > 0)
                {
                    builder.AppendLine();
                }

                // With sections ["a"], ["b"] and one engine number, the result is header, "a", a
                // blank line, then "b"; the second section has no header.
                if (engineNumbers != null && engineNumbers.Count() > i)
                {
                    var header = GlobalisedEnumConverter.ConvertToString(engineNumbers.ElementAt(i));
                    builder.AppendLine(header);
                }

                AddLines(builder, sections.ElementAt(i));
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
            throw new NotImplementedException();
        }
    }
}

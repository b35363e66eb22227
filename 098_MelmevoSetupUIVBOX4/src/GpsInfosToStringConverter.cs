/*
 * Turns a multi-binding into one block of text: values[1] holds one string sequence per GNSS
 * engine and values[0] optionally the engine numbers. A single sequence is written line by line.
 * With several, blocks are separated by a blank line and headed by the localised engine name when
 * an engine exists at the same position.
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

namespace Melmevo.SetupUI.VBOX4
{
    class GpsInfosToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array, fewer than two values, or a second value that is not enumerable yields
            // an empty string.
            if (values == null || values.Length < 2 || !(values[1] is IEnumerable))
            {
                return string.Empty;
            }

            var engines = values[0] as IEnumerable<GpsEngineNumber>;
            // Elements that are not string sequences are dropped, so positions below count only
            // the surviving blocks.
            var infos = ((IEnumerable)values[1]).OfType<IEnumerable<string>>();
            var builder = new StringBuilder();

            if (infos.Count() == 1)
            {
                AddLines(builder, infos.First());
            }
            else
            {
                for (int i = 0; i < infos.OfType<IEnumerable>().Count(); i++)
                {
                    if (i > 0)
                    {
                        builder.AppendLine();
                    }

                    // With two engines and three blocks, the third block is written without a
                    // heading.
                    if (engines != null && engines.Count() > i)
                    {
                        var engine = engines.ElementAt(i);
                        var line = GlobalisedEnumConverter.ConvertToString(engine);
                        builder.AppendLine(line);
                    }

                    AddLines(builder, infos.ElementAt(i));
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
            throw new NotImplementedException();
        }
    }
}

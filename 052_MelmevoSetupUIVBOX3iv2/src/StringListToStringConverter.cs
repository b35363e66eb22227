/*
 * Joins a bound collection of strings into one multi-line string, and splits text back into lines
 * on CR LF, CR or LF. Nested enumerables are flattened recursively; other items are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    [ValueConversion(typeof(IEnumerable<string>), typeof(string))]
    public class StringListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            StringBuilder builder = new StringBuilder();
            AddItemsToString(builder, value as IEnumerable);
            return builder.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;

            if (text == null) return null;

            // The alternation tries \r\n first, so a Windows line ending gives one break rather
            // than an extra empty line.
            return Regex.Split(text, "\r\n|\r|\n");
        }

        internal static void AddItemsToString(StringBuilder builder, IEnumerable list)
        {
            if (list == null) return;

            foreach (var item in list)
            {
                string data = item as string;
                if (data != null)
                {
                    // A break goes before each string except when the builder is still empty, so
                    // ["a", ["b", "c"]] gives a, b and c on three lines with no trailing newline.
                    if (builder.Length > 0) builder.AppendLine();
                    builder.Append(data);
                }
                else
                {
                    IEnumerable childList = item as IEnumerable;
                    if (childList != null) AddItemsToString(builder, childList);
                }
            }
        }
    }
}

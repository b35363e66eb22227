/*
 * Turns a two-string tuple into hyperlink parts, chosen by the converter parameter: "visibility"
 * shows the link only when the first item is not blank, "link" returns the first item, and
 * "texttodisplay" returns the second. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    internal class HyperlinkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string parameterString)
            {
                if (value is ValueTuple<string, string> tuple && parameterString == "visibility")
                {
                    return !string.IsNullOrWhiteSpace(tuple.Item1) ? Visibility.Visible : Visibility.Collapsed;
                }

                if (value is ValueTuple<string, string> linkTuple && parameterString == "link")
                {
                    return linkTuple.Item1;
                }

                if (value is ValueTuple<string, string> textTuple && parameterString == "texttodisplay")
                {
                    // The first item is the fallback for blank display text, so ("a", " ") gives
                    // "a".
                    return string.IsNullOrWhiteSpace(textTuple.Item2) ? textTuple.Item1 : textTuple.Item2;
                }

                // A "visibility" request whose value is not a two-string tuple hides the element
                // instead of returning null.
                if (string.Equals(parameter as string, "visibility"))
                {
                    return Visibility.Collapsed;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

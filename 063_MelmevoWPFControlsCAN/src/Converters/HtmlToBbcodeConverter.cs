/*
 * Turns angle-bracket markup into square-bracket markup and back for WPF bindings. It swaps each
 * bracket character one for one, so "<b>x</b>" shows as "[b]x[/b]" and converts back unchanged.
 */
using System;
using System.Windows.Data;

namespace Melmevo.WPF.Controls.CAN.Converters
{
    public class HtmlToBbcodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var text = value as string;
            // A value that is not a string and an empty string both come back as null, not as
            // empty text.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            text = text.Replace( '<', '[' );
            text = text.Replace( '>', ']' );

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Reverses Convert, but any square bracket already in the text also becomes an angle
            // bracket.
            text = text.Replace('[', '<');
            text = text.Replace(']', '>');

            return text;
        }
    }
}

using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Picks one of two objects given as parameter (an array of two): the first for false, the
    /// second for true.
    /// </summary>
    public class BoolToObjectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is IList choices) || choices.Count < 2)
            {
                return Binding.DoNothing;
            }
            return value is bool flag && flag ? choices[1] : choices[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter is IList choices && choices.Count >= 2 && Equals(value, choices[1]);
        }
    }
}

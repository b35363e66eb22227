using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Picks one of the objects given as parameter (an array one longer than the bound values) by
    /// a multi-binding of bools: the entry of the first value that is true, the last entry when
    /// none is. E.g. (mouse over, visible) with {highlight, white, transparent}.
    /// </summary>
    public class BoolsToObjectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is IList choices) || choices.Count == 0)
            {
                return Binding.DoNothing;
            }
            for (int i = 0; i < values.Length && i < choices.Count - 1; i++)
            {
                if (values[i] is bool flag && flag)
                {
                    return choices[i];
                }
            }
            return choices[choices.Count - 1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// False for null, an empty string or an empty collection; true for anything else.
    /// </summary>
    public class NullOrEmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case null:
                    return false;
                case string text:
                    return text.Length != 0;
                case IEnumerable items:
                    return items.GetEnumerator().MoveNext();
                default:
                    return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

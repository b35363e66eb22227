using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Picks a brush by a bool. The parameter is either two brushes (the first for true, the second
    /// for false) or one brush, given for true; false then gives a transparent brush.
    /// </summary>
    public class BoolToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool flag = value is bool b && b;
            if (parameter is IList brushes && brushes.Count >= 2)
            {
                return flag ? brushes[0] : brushes[1];
            }
            return flag && parameter is Brush brush ? brush : Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * A one-way multi-binding converter that returns Visible only when exactly two values are bound
 * and both are true. A wrong count, a null array or an unresolved binding gives Collapsed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.MVVM
{
    public class ConnectionDetailsVisibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility result = Visibility.Visible;
            if(values == null || values.Count() != 2)
            {
                result = Visibility.Collapsed;
            }
            else
            {
                // DependencyProperty.UnsetValue appears while a source binding has not resolved
                // yet, so the bool casts below run only when both values are real.
                foreach (var i in values.Where(i => i == DependencyProperty.UnsetValue))
                {
                    result = Visibility.Collapsed;
                    break;
                }

                if(result == Visibility.Visible)
                {
                    result = (bool)values[0] && (bool)values[1] ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

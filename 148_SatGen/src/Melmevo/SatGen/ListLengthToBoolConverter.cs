/*
 * Answers whether a bound list holds more items than the number given as the converter parameter,
 * and returns UnsetValue for non-list values or on any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;

namespace Melmevo.SatGen
{
    [ValueConversion(typeof(double), typeof(bool))]
    public class ListLengthToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is IList list)
                {
                    var param = Melmevo.WPF.Utilities.BindingHelper.ConvertToDouble(parameter);
                    // When the parameter yields no number, GetValueOrDefault uses 0, so any
                    // non-empty list gives true. With parameter 2, three items give true and two
                    // give false.
                    return list.Count > param.GetValueOrDefault();
                }

                return System.Windows.DependencyProperty.UnsetValue;
            }
            catch
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

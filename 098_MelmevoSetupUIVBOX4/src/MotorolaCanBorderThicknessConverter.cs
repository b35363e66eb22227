/*
 * Chooses a border thickness from a bool: true gives 2 on left, top and right with 1 at the
 * bottom, while false, null or any non-bool value gives 2 on every side.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    class MotorolaCanBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is bool isReadOnly && isReadOnly)
            {
                return new System.Windows.Thickness(2, 2, 2, 1);
            }
            else
            {
                return new System.Windows.Thickness(2, 2, 2, 2);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

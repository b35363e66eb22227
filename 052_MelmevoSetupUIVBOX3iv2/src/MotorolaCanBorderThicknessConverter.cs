/*
 * Converter that maps a flag to a border thickness: true gives 2 on the left, top and right with 1
 * at the bottom, and anything else gives a uniform 2.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class MotorolaCanBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool motorolaInHeader && motorolaInHeader)
            {
                // Thickness takes left, top, right, bottom in that order, so only the bottom edge
                // is thinner.
                return new Thickness(2, 2, 2, 1);
            }

            return new Thickness(2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

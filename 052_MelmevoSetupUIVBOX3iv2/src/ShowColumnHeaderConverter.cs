/*
 * Gives the visibility of a column header from a byte hardware version and two bool flags. When
 * both flags are true, hardware below version 2 shows the header and later hardware hides it while
 * keeping its layout space. If either flag is false, the header is collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class ShowColumnHeaderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if ((values[0] is byte hardwareVersion)
                && (values[1] is bool category)
                && (values[2] is bool rate))
            {
                // Versions 0 and 1 show the header; version 2 and above use Hidden, so the header
                // is invisible but still takes up space.
                if (hardwareVersion < 2)
                {
                    return category && rate ? Visibility.Visible : Visibility.Collapsed;
                }
                
                return category && rate ? Visibility.Hidden : Visibility.Collapsed; 
            }

            // A missing or wrongly typed value collapses the header until all three bindings resolve
            // to byte, bool and bool.
            return Visibility.Collapsed;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

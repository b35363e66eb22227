/*
 * Chooses the border thickness for one ADAS CAN group row so the rows form a single framed block:
 * inner rows get thin top and bottom edges, and the first and last rows get thick outer ones.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    class AdasModuleCanBorderThicknessConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness thickness = new Thickness(2, 1, 2, 1);
            // Expects the group in values[0] and its list in values[1]; any other input, or a
            // group not in the list, keeps the default 2,1,2,1.
            if (values[0] is AdasV2CanGroup && values[1] is Collection<AdasV2CanGroup> collection)
            {
                if (collection.Contains((AdasV2CanGroup)values[0]))
                {
                    // With a single item, index 0 is also Count - 1, so both edges become 2.
                    if (collection.IndexOf((AdasV2CanGroup)values[0]) == 0)
                        thickness.Top = 2;

                    if (collection.IndexOf((AdasV2CanGroup)values[0]) == collection.Count - 1)
                        thickness.Bottom = 2;
                }
            }
            return thickness;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

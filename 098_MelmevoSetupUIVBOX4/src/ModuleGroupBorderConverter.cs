/*
 * Multi-binding converter that returns a group's border: 0,1,2,1 by default, with the bottom edge
 * reduced to 0 for the last group in the list of groups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class ModuleGroupBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness border = new Thickness(0, 1, 2, 1);
            // The change applies only when the group is found in the list and the parameter is an
            // int. Otherwise the default border is returned unchanged.
            if (values[0] is List<IVBoxApiModule> can2Group && values[1] is List<List<IVBoxApiModule>> can1 && can1.Contains(can2Group)
                && parameter is int numberOfColumns)
            {
                if (can1.IndexOf(can2Group) == can1.Count - 1)
                {
                    border.Bottom -= 1;
                }
            }
            return border;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

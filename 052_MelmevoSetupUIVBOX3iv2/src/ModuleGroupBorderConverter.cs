/*
 * Gives a group of modules a border of left 0, top 1, right 2, bottom 1, dropping the bottom to 0
 * for the last group in the group list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class ModuleGroupBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var borderThickness = new System.Windows.Thickness(0, 1, 2, 1);

            var module = values[0] as List<IVBoxApiModule>;
            // Wrong input types, a non-int parameter or a group absent from the list give the
            // default thickness.
            if (module is not null && values[1] is List<List<IVBoxApiModule>> list && list.Contains(module) && parameter is int)
            {
                var level = (int)parameter;
                if (list.IndexOf(module) == list.Count - 1)
                {
                    borderThickness.Bottom -= 1;
                }
            }

            return borderThickness;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Bottom border for a collapsed expander. The values are IsExpanded, the element whose
    /// DataContext is the module, and the module list. An empty list makes IndexOf -1 equal Count -
    /// 1, so that case also gets a bottom border.
    /// </summary>
    class ChannelsExpanderBorderThicknessConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //Value One is the IsExpanded boolean.
            if (values[0] is bool expanded)
            {
                if (expanded)
                    return new Thickness(0);

                //Value Two is the FrameworkElement containing the ChannelsExpander.
                //The FrameworkElement's DataContext is the IVBoxApiModule which we need to check
                //for.
                if (values[1] is FrameworkElement element
                    && element.DataContext is IVBoxApiModule module
                    && values[2] is List<IVBoxApiModule> modules)
                {
                    //Only the last ChannelsExpander container gets a bottom border.
                    return modules.IndexOf(module) == modules.Count - 1 ? new Thickness(0, 0, 0, 1) : new Thickness(0);

                }

            }

            // Reached when values[0] is not a bool or the element, module or list doesn't match.
            return new Thickness(0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

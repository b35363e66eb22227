/*
 * Turns a list of standard CAN output channels into a Visibility, so the bound element is shown
 * only when at least one channel uses the ByteOrder given as the converter parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class CanSignalByteOrderCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IList<StandardCanOutputChannel> signals && parameter is DataSource.ByteOrder paramByteOrder)
            {
                // Example: two channels that both use the other byte order give Collapsed, and a
                // single match gives Visible.
                return signals.Where(c => c.ByteOrder == paramByteOrder).Any() ? Visibility.Visible : Visibility.Collapsed;
            }

            // Wrong input types also collapse, so a null or unbound list hides the element instead
            // of failing.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

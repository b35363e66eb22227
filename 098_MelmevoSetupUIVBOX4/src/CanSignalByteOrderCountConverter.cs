/*
 * Turns a bound list of standard CAN output channels into a Visibility: Visible if at least one
 * channel has the byte order passed as the converter parameter, otherwise Collapsed.
 */
using Melmevo.DataSource;
using Melmevo.VBox.Setup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Returns whether or not there are signals of the byte order passed as the converter parameter being output
    /// </summary>
    class CanSignalByteOrderCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ByteOrder byteOrder;
            // Wrong input types, including a null list or a parameter that is not a ByteOrder,
            // collapse the element instead of throwing.
            if(!(value is IList<StandardCanOutputChannel> channels && parameter is ByteOrder))
            {
                return Visibility.Collapsed;
            }
            else
            {
                byteOrder = (ByteOrder)parameter;
                // An empty list gives Collapsed.
                return channels.Where(c => c.ByteOrder == byteOrder).Any() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

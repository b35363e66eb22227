/*
 * Narrows a bound list of standard CAN output channels to those whose byte order equals the
 * ByteOrder given as the converter parameter, for one-way bindings only.
 */
using Melmevo.DataSource;
using Melmevo.VBox.Setup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Filters a collection of CAN Channels based on the byte order passed as the converter parameter
    /// </summary>
    class CanSignalByteOrderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ByteOrder byteOrder;
            // Any value that is not such a list, or a parameter that is not a ByteOrder, yields
            // null.
            if(!(value is IList<StandardCanOutputChannel> channels && parameter is ByteOrder))
            {
                return null;
            }
            else
            {
                byteOrder = (ByteOrder)parameter;
                // Returns a deferred query rather than a list, so the filter is re-evaluated each
                // time the target enumerates it.
                return channels.Where(c => c.ByteOrder == byteOrder);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

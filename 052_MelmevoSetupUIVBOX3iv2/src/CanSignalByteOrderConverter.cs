/*
 * WPF one-way value converter that narrows a list of standard CAN output channels to those whose
 * byte order equals the ByteOrder passed as the converter parameter; ConvertBack is not supported
 * and throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class CanSignalByteOrderConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IList<StandardCanOutputChannel> signals && parameter is DataSource.ByteOrder paramByteOrder)
            {
                // Where is deferred, so the filter runs over the same list when the binding target
                // enumerates it; for example, 3 channels with 2 matching yield 2 items.
                return signals.Where(c => c.ByteOrder == paramByteOrder);
            }
            // A value that is not such a list, or a parameter that is not a ByteOrder, yields null
            // rather than an empty sequence.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}

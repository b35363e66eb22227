/*
 * One-way converter that narrows a list of CAN output channels to those whose byte order equals
 * the converter parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Melmevo.DataSource;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iSS
{
  class CanSignalByteOrderConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Both the list type and a ByteOrder parameter must match, or null is returned; the filter
      // is lazy and rereads the list on each enumeration.
      if (value is IList<StandardCanOutputChannel> channels && parameter is ByteOrder byteOrder)
      {
        return channels.Where(c => c.ByteOrder == byteOrder);
      }
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}

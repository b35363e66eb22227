/*
 * Returns the Dsp03 setting of the first VBoxApiDsp03 in a bound list of modules. It returns null
 * when the value is not such a list or holds no such module, and works one way only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class GetDsp03Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as System.Collections.Generic.IEnumerable<IVBoxApiModule>)?.DefaultIfEmpty(null).FirstOrDefault(m => m is VBoxApiDsp03) is VBoxApiDsp03 api ? api.Dsp03 : default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

/*
 * Picks the label for a port's rate field. FD types, by the same IsCanFd test the summary
 * converter uses, get Resources.DataRate. Any other type, or a value that is not a CanPortType
 * such as null, gets Resources.OutputRate.
 */
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;
using System;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    internal class OutputRateOrDataRateTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is CanPortType portType && IsCanFdConverter.IsCanFd(portType)
                ? Resources.DataRate
                : Resources.OutputRate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Returns true if the type is a CAN-FD Port.
    /// </summary>
    [ValueConversion(typeof(CanPortType), typeof(bool))]
    internal class IsCanFdConverter : IValueConverter
    {
        /// <summary>
        /// Both CanFd and MelmevoCanFdPort count as FD. The label and summary converters use this
        /// test too, so changing it changes all three.
        /// </summary>
        internal static bool IsCanFd(CanPortType portType) => portType == CanPortType.CanFd || portType == CanPortType.MelmevoCanFdPort;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any value that is not a CanPortType gives false.
            return value is CanPortType portType && IsCanFd(portType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Ignores its input and returns a new array of the three AdasMode values TargetSettings,
 * VirtualObjects and ObjectsOverview, in that order, for use as a binding source; converting back
 * throws.
 */
using Melmevo.VBox.Setup;
using System;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    internal class AdasModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new AdasMode[] { AdasMode.TargetSettings, AdasMode.VirtualObjects, AdasMode.ObjectsOverview };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

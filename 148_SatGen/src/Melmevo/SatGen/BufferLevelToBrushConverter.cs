/*
 * Picks one of three XAML-set brushes for a buffer level, where higher is better: below 60 is bad,
 * below 100 is medium, and anything else is good.
 */
using Melmevo.Gnss;
using Melmevo.MapsLibrary;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.SatGen
{
    public class BufferLevelToBrushConverter : IValueConverter
    {
        public SolidColorBrush GoodStateBrush { get; set; }
        public SolidColorBrush MediumStateBrush { get; set; }
        public SolidColorBrush BadStateBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value's string form must parse as an integer, so a double such as 75.5 yields
            // UnsetValue instead of a brush.
            if (!int.TryParse(value.ToString(), out var bufferLevel))
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // Worked case: 59 returns BadStateBrush, 60 and 99 return MediumStateBrush, and 100
            // returns GoodStateBrush.
            if (bufferLevel < 60)
            {
                return BadStateBrush;
            }
            else if (bufferLevel < 100)
            {
                return MediumStateBrush;
            }
            else
            {
                return GoodStateBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

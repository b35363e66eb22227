/*
 * Picks one of three XAML-set brushes for a CPU usage figure, where lower is better: below 40 is
 * good, below 60 is medium, and anything else is bad.
 */
using Melmevo.Gnss;
using Melmevo.MapsLibrary;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.SatGen
{
    public class CpuUsageToBrushConverter : IValueConverter
    {
        public SolidColorBrush GoodStateBrush { get; set; }
        public SolidColorBrush MediumStateBrush { get; set; }
        public SolidColorBrush BadStateBrush { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only integer text parses, so a fractional value such as 45.2 yields UnsetValue.
            if (!int.TryParse(value.ToString(), out var cpuUsage))
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            // Worked case: 39 returns GoodStateBrush, 40 and 59 return MediumStateBrush, and 60
            // returns BadStateBrush. A brush property left unset returns null.
            if (cpuUsage < 40)
            {
                return GoodStateBrush;
            }
            else if (cpuUsage < 60)
            {
                return MediumStateBrush;
            }
            else
            {
                return BadStateBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

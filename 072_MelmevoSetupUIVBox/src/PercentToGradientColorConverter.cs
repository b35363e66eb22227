/*
 * Picks a colour from a gradient brush supplied as the converter parameter, at the position given
 * by a percentage value. The percentage is scaled to a 0–1 offset, the surrounding stops are
 * found, and their colours are blended in proportion.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBox
{
    [ValueConversion(typeof(double), typeof(Color))]
    public class PercentToGradientColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var gradient = parameter as GradientBrush;
            // A missing or non-gradient parameter yields gray.
            if (gradient == null)
            {
                return Colors.Gray;
            }

            // A null conversion result reads as 0%.
            var percent = BindingHelper.ConvertToDouble(value).GetValueOrDefault();
            var offset = percent * 0.01;
            // The stop search expects the stops in ascending offset order. Offsets below the first
            // stop or above the last resolve both neighbours to the same stop, so out-of-range
            // percentages clamp to the end colours.
            var prevStop = gradient.GradientStops.Reverse().FirstOrDefault(s => s.Offset <= offset) ?? gradient.GradientStops.First();
            var nextStop = gradient.GradientStops.FirstOrDefault(s => s.Offset > offset) ?? gradient.GradientStops.Last();

            if (prevStop == nextStop)
            {
                return prevStop.Color;
            }

            // With stops at 0 and 1 and a value of 25, the offset is 0.25, so the blend is 25% of
            // the way from the first colour to the second.
            var relOffset = (offset - prevStop.Offset) / (nextStop.Offset - prevStop.Offset);
            return ColorModelConverter.MixColors(prevStop.Color.ToWinFormsColour(), nextStop.Color.ToWinFormsColour(), relOffset).ToWpfColour();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

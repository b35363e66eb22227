/*
 * Maps a percentage to a colour by blending the two stops of the gradient brush, given as
 * converter parameter, that bracket the matching offset; without a gradient brush the result is
 * gray.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3iSS
{
  [ValueConversion(typeof(double), typeof(Color))]
  public class PercentToGradientColorConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var gradientBrush = parameter as GradientBrush;
      if (gradientBrush == null)
        return Colors.Gray;

      // Values that cannot be converted count as 0; the percent is scaled to the 0–1 stop range,
      // e.g. 45 becomes 0.45.
      double percent = BindingHelper.ConvertToDouble(value).GetValueOrDefault();
      double offset = percent * 0.01;

      // Takes the last stop at or below the offset and the first above it, relying on stops listed
      // in offset order; offsets outside every stop fall back to the first or last stop.
      var lowerStop = Enumerable.Reverse(gradientBrush.GradientStops).FirstOrDefault(s => s.Offset <= offset) ?? gradientBrush.GradientStops.First();
      var upperStop = gradientBrush.GradientStops.FirstOrDefault(s => s.Offset > offset) ?? gradientBrush.GradientStops.Last();

      // Both bounds are one stop when the offset lies before the first stop, at or beyond the
      // last, or the brush has one stop, so that edge colour is used unblended.
      if (lowerStop == upperStop)
        return lowerStop.Color;

      // E.g. stops at 0.2 and 0.6 with offset 0.45 give ratio 0.25 / 0.4 = 0.625.
      double ratio = (offset - lowerStop.Offset) / (upperStop.Offset - lowerStop.Offset);
      var mixed = Melmevo.Utilities.ColorModelConverter.MixColors(Melmevo.Utilities.Win.Extensions.ToWinFormsColour(lowerStop.Color),
                                                                    Melmevo.Utilities.Win.Extensions.ToWinFormsColour(upperStop.Color),
                                                                    ratio);
      return Melmevo.Utilities.Win.Extensions.ToWpfColour(mixed);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}

namespace Melmevo.SetupUI.VBOX4
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Media;
    using Melmevo.Utilities;
    using Melmevo.Utilities.Win;
    using WPF.Utilities;

    /// <summary>Converter to convert a percentage value into a color using a defined gradient</summary>
    [ValueConversion(typeof(double), typeof(Color))]
    public class PercentToGradientColorConverter : IValueConverter
    {
        /// <summary>Converts a double to a color</summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type, must be color</param>
        /// <param name="parameter">Gradient to be used for the conversion, must be of type <see cref="GradientBrush"/></param>
        /// <param name="culture">Culture information</param>
        /// <returns>A <see cref="Color"/> according to the percentage and gradient provided</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a gradient brush as the parameter, gray is returned.
            if (!(parameter is GradientBrush gradient))
            {
                return Colors.Gray;
            }

            // A value that cannot be converted counts as 0 percent.
            var percent = value.ConvertToDouble().GetValueOrDefault();
            // Percent maps to a stop offset: 75 becomes 0.75.
            double offset = percent * 0.01;
            // The last stop at or below the offset and the first above it bracket the value.
            // Outside the stops both fall back to one end, e.g. offset 1.2 gives Last twice, so
            // the end colour is returned.
            var previousStop = gradient.GradientStops.Reverse().FirstOrDefault(s => s.Offset <= offset) ?? gradient.GradientStops.First();
            var nextStop = gradient.GradientStops.FirstOrDefault(s => s.Offset > offset) ?? gradient.GradientStops.Last();

            if (previousStop == nextStop)
            {
                return previousStop.Color;
            }

            // Linear position between the stops: stops at 0.5 and 1.0 with offset 0.75 give 0.5.
            var mixRatio = (offset - previousStop.Offset) / (nextStop.Offset - previousStop.Offset);
            return (previousStop.Color.ToWinFormsColour()
                .MixColors(nextStop.Color.ToWinFormsColour(), mixRatio)).ToWpfColour();
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

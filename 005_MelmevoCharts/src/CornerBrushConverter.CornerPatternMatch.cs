/*
 * Turns a LinearGradientBrush into a frozen RadialGradientBrush with the same stops, centred on
 * one corner of the target's box. The corner comes from a CornerAlignment parameter or from a
 * string that parses to one. Values that are not linear gradient brushes pass through unchanged,
 * and a null parameter returns the input brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.Charts
{
    /// <summary>
    /// Converts a <see cref="LinearGradientBrush"/> and <see cref="CornerAlignment"/> to a <see cref="RadialGradientBrush"/> matching the corner alignment.
    /// </summary>
    [ValueConversion(typeof(Brush), typeof(Brush))]
    public class CornerBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check value is a brush
            if (!(value is LinearGradientBrush linearGradientBrush))
            {
                // Any other value, such as null or a SolidColorBrush, is handed back as is.
                return value;
            }

            //Check parameter is corner alignment or parse it
            if (parameter is CornerAlignment cornerAlignment == false)
            {
                if (parameter != null)
                {
                    // The TryParse result is ignored: a string that is neither a member name nor a
                    // number leaves cornerAlignment at the enum's zero value, and conversion goes
                    // on with that.
                    Enum.TryParse(parameter.ToString(), out cornerAlignment);
                }
                else
                {
                    return linearGradientBrush;
                }
            }

            RadialGradientBrush newBrush = new RadialGradientBrush();
            // Cloned so the new brush owns its stops and later edits to the source collection do
            // not reach it.
            newBrush.GradientStops = linearGradientBrush.GradientStops.Clone();
            newBrush.RadiusX = 1;
            newBrush.RadiusY = 1;
            switch (cornerAlignment)
            {
                case CornerAlignment.TopLeft:
                    // Center and origin sit at the opposite corner in relative units, so offset 0
                    // is at (1,1). With radius 1, the top-right and bottom-left corners sit at
                    // offset 1, and the top-left corner lies beyond the radius.
                    newBrush.GradientOrigin = new Point(1, 1);
                    newBrush.Center = new Point(1, 1);
                    break;
                case CornerAlignment.TopRight:
                    newBrush.GradientOrigin = new Point(0, 1);
                    newBrush.Center = new Point(0, 1);
                    break;
                case CornerAlignment.BottomLeft:
                    newBrush.GradientOrigin = new Point(1, 0);
                    newBrush.Center = new Point(1, 0);
                    break;
                case CornerAlignment.BottomRight:
                    newBrush.GradientOrigin = new Point(0, 0);
                    newBrush.Center = new Point(0, 0);
                    break;
            }

            //Freeze the newly created brush to improve performance
            newBrush.Freeze();
            return newBrush;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

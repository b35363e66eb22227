/*
 * Builds a frozen RadialGradientBrush from a LinearGradientBrush's stops, centred on the corner
 * opposite the requested CornerAlignment so stop offsets grow toward the named corner. Other
 * values pass through, and a null parameter returns the input brush unchanged.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    [ValueConversion(typeof(Brush), typeof(Brush))]
    public class CornerBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is LinearGradientBrush inputBrush))
            {
                return value;
            }

            // Left unassigned until one of the branches below; a failed parse in the middle branch
            // leaves it at the enum's zero value.
            CornerAlignment corner;

            if (parameter is CornerAlignment)
            {
                corner = (CornerAlignment)parameter;
            }
            else if (parameter != null)
            {
                // Accepts the enum name or a numeric string, which covers a ConverterParameter
                // written as text in XAML; for example "BottomRight" ends with center and origin
                // at (0,0).
                Enum.TryParse(parameter.ToString(), out corner);
            }
            else
            {
                return inputBrush;
            }

            RadialGradientBrush returnBrush = new RadialGradientBrush
            {
                GradientStops = inputBrush.GradientStops.Clone(),
                RadiusX = 1.0,
                RadiusY = 1.0,
            };

            switch (corner)
            {
                case CornerAlignment.TopLeft:
                    returnBrush.GradientOrigin = new Point(1, 1);
                    returnBrush.Center = new Point(1, 1);
                    break;

                case CornerAlignment.TopRight:
                    returnBrush.GradientOrigin = new Point(0, 1);
                    returnBrush.Center = new Point(0, 1);
                    break;

                case CornerAlignment.BottomLeft:
                    returnBrush.GradientOrigin = new Point(1, 0);
                    returnBrush.Center = new Point(1, 0);
                    break;

                case CornerAlignment.BottomRight:
                    returnBrush.GradientOrigin = new Point(0, 0);
                    returnBrush.Center = new Point(0, 0);
                    break;
            }

            // Once frozen, setting any property on the returned brush throws, so a consumer that
            // needs to change it must clone it first.
            returnBrush.Freeze();

            return returnBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter; any write-back ends in an exception.
            throw new NotImplementedException();
        }
    }
}

/*
 * Swaps an alignment between the horizontal and vertical enums with a fixed pairing: Center with
 * Center, Left with Bottom, Right with Top, Stretch with Stretch. Each direction first tries a
 * direct type match, then parses the value's text. Null or unreadable input gets
 * Binding.DoNothing, so the bound target keeps its current value. Because the pairing is
 * one-to-one, ConvertBack returns the original member for each of the four defined values.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converts the HorizontalAlignment used for Legend Placement to the relevant VerticalAlignment for Legend Layout. HorizontalAlignment should sit above placement.
    /// </summary>
    [ValueConversion(typeof(HorizontalAlignment), typeof(VerticalAlignment))]
    public class HorizontalToVerticalAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }

            // The direct match and the parsed branch below use identical tables, so a change to
            // the pairing must be made in both switches, and again in ConvertBack.
            if (value is HorizontalAlignment horizontal)
            {
                switch (horizontal)
                {
                    case HorizontalAlignment.Center: return VerticalAlignment.Center;
                    case HorizontalAlignment.Left: return VerticalAlignment.Bottom;
                    case HorizontalAlignment.Right: return VerticalAlignment.Top;
                    case HorizontalAlignment.Stretch:
                    default: return VerticalAlignment.Stretch;
                }
            }
            else if (Enum.TryParse(value.ToString(), out HorizontalAlignment result))
            {
                switch (result)
                {
                    case HorizontalAlignment.Center: return VerticalAlignment.Center;
                    case HorizontalAlignment.Left: return VerticalAlignment.Bottom;
                    case HorizontalAlignment.Right: return VerticalAlignment.Top;
                    case HorizontalAlignment.Stretch:
                    default: return VerticalAlignment.Stretch;
                }
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }

            if (value is VerticalAlignment vertical)
            {
                switch (vertical)
                {
                    case VerticalAlignment.Center: return HorizontalAlignment.Center;
                    case VerticalAlignment.Bottom: return HorizontalAlignment.Left;
                    case VerticalAlignment.Top: return HorizontalAlignment.Right;
                    case VerticalAlignment.Stretch:
                    default: return HorizontalAlignment.Stretch;
                }
            }
            else if (Enum.TryParse(value.ToString(), out VerticalAlignment result))
            {
                switch (result)
                {
                    case VerticalAlignment.Center: return HorizontalAlignment.Center;
                    case VerticalAlignment.Bottom: return HorizontalAlignment.Left;
                    case VerticalAlignment.Top: return HorizontalAlignment.Right;
                    case VerticalAlignment.Stretch:
                    default: return HorizontalAlignment.Stretch;
                }
            }

            return Binding.DoNothing;
        }
    }
}

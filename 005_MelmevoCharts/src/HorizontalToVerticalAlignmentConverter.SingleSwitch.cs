/*
 * Maps a HorizontalAlignment to a VerticalAlignment and back: Center stays Center, Left pairs with
 * Bottom, Right with Top, and Stretch with Stretch. The pairs form a one-to-one table, so
 * ConvertBack undoes Convert for each of the four defined members. Input that is null or cannot be
 * read as the enum yields Binding.DoNothing, which leaves the target value untouched.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.Charts
{
    /// <summary>
    /// Converts a <see cref="HorizontalAlignment"/> to a <see cref="VerticalAlignment"/>.
    /// </summary>
    [ValueConversion(typeof(HorizontalAlignment), typeof(VerticalAlignment))]
    public class HorizontalToVerticalAlignmentConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check value is valid
            if (value == null)
            {
                return Binding.DoNothing;
            }

            //Check value is a HorizontalAlignment
            HorizontalAlignment result;
            if (value is HorizontalAlignment == false)
            {
                // Non-enum values are parsed from their text, case-sensitively: "Right" gives Top,
                // and a numeric string such as "7" also parses even though no member has that
                // value, then falls to the default case.
                if (Enum.TryParse(value.ToString(), out result) == false)
                {
                    return Binding.DoNothing;
                }
            }
            else
            {
                result = (HorizontalAlignment)value;
            }

            switch (result)
            {
                case HorizontalAlignment.Center:
                    return VerticalAlignment.Center;
                case HorizontalAlignment.Left:
                    return VerticalAlignment.Bottom;
                case HorizontalAlignment.Right:
                    return VerticalAlignment.Top;
                case HorizontalAlignment.Stretch:
                default:
                    return VerticalAlignment.Stretch;
            }
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check value is valid
            if (value == null)
            {
                return Binding.DoNothing;
            }

            //Check value is a VerticalAlignment
            VerticalAlignment result;
            if (value is VerticalAlignment == false)
            {
                // The same parsing rules apply here: "Bottom" gives Left, and an unknown name
                // gives DoNothing.
                if (Enum.TryParse(value.ToString(), out result) == false)
                {
                    return Binding.DoNothing;
                }
            }
            else
            {
                result = (VerticalAlignment)value;
            }

            switch (result)
            {
                case VerticalAlignment.Center:
                    return HorizontalAlignment.Center;
                case VerticalAlignment.Bottom:
                    return HorizontalAlignment.Left;
                case VerticalAlignment.Top:
                    return HorizontalAlignment.Right;
                case VerticalAlignment.Stretch:
                // Undefined numeric values end here as HorizontalAlignment.Stretch, so they do not
                // round-trip.
                default:
                    return HorizontalAlignment.Stretch;
            }
        }
        #endregion
    }
}

/*
 * Rearranges a Thickness's sides for the Dock given as converter parameter, and ConvertBack undoes
 * it. Bottom, Top and any other dock keep the thickness as is; Left rotates the sides, and Right
 * swaps left with top and right with bottom. The parameter must be a Dock instance: a plain string
 * such as "Left" fails the type check and the binding gets Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;

namespace Melmevo.Charts
{
    /// <summary>
    /// Converts a <see cref="Thickness"/> to match a <see cref="Dock"/> value
    /// </summary>
    [ValueConversion(typeof(Thickness), typeof(Thickness))]
    public class ThicknessDockConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check value is a thickness and parameter is a dock
            if (value is Thickness == false || parameter is Dock == false)
            {
                return Binding.DoNothing;
            }

            Thickness thickness = (Thickness)value;
            switch ((Dock)parameter)
            {
                case Dock.Bottom:
                    return thickness;
                case Dock.Left:
                    // With sides given as left, top, right, bottom, (1,2,3,4) becomes (2,3,4,1).
                    return new Thickness(thickness.Top, thickness.Right, thickness.Bottom, thickness.Left);
                case Dock.Right:
                    // (1,2,3,4) becomes (2,1,4,3); applying the same swap twice restores the
                    // original, which is why ConvertBack repeats it.
                    return new Thickness(thickness.Top, thickness.Left, thickness.Bottom, thickness.Right);
                default:
                    return thickness;
            }
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check value is a thickness and parameter is a dock
            if (value is Thickness == false || parameter is Dock == false)
            {
                return Binding.DoNothing;
            }

            Thickness thickness = (Thickness)value;
            switch ((Dock)parameter)
            {
                case Dock.Bottom:
                    return thickness;
                case Dock.Left:
                    // Reverses the Left rotation: (2,3,4,1) comes back as (1,2,3,4).
                    return new Thickness(thickness.Bottom, thickness.Left, thickness.Top, thickness.Right);
                case Dock.Right:
                    return new Thickness(thickness.Top, thickness.Left, thickness.Bottom, thickness.Right);
                default:
                    return thickness;
            }
        }
        #endregion
    }
}

/*
 * Reorders the four sides of a Thickness so that a margin defined for a bottom-docked axis fits an
 * axis docked elsewhere, and ConvertBack undoes each mapping. The dock must come as a boxed Dock
 * in the converter parameter; a string parameter or a non-Thickness value yields
 * Binding.DoNothing.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    [ValueConversion(typeof(Thickness), typeof(Thickness))]
    public class ThicknessDockConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Thickness inputValue) || !(parameter is Dock))
            {
                return Binding.DoNothing;
            }

            switch ((Dock)parameter)
            {
                case Dock.Bottom:
                    return inputValue;

                // Rotates the sides: Thickness(1,2,3,4) becomes (2,3,4,1).
                case Dock.Left:
                    return new Thickness(inputValue.Top, inputValue.Right, inputValue.Bottom, inputValue.Left);

                case Dock.Right:
                    // Swaps left with top and right with bottom, so (1,2,3,4) becomes (2,1,4,3);
                    // the same swap undoes itself in ConvertBack.
                    return new Thickness(inputValue.Top, inputValue.Left, inputValue.Bottom, inputValue.Right);

                default:
                    return inputValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Thickness inputValue) || !(parameter is Dock))
            {
                return Binding.DoNothing;
            }

            switch ((Dock)parameter)
            {
                case Dock.Bottom:
                    return inputValue;

                case Dock.Left:
                    // This is the inverse of the Left rotation in Convert: (2,3,4,1) returns to
                    // (1,2,3,4).
                    return new Thickness(inputValue.Bottom, inputValue.Left, inputValue.Top, inputValue.Right);

                case Dock.Right:
                    return new Thickness(inputValue.Top, inputValue.Left, inputValue.Bottom, inputValue.Right);

                default:
                    return inputValue;
            }
        }
    }
}

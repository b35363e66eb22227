using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.Charts
{
    /// <summary>
    /// Provides a multi converter to get an updated TransformedBrush
    /// based on the supplied brush and Dock value.
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(Brush))]
    public class BrushDockConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        /// <summary>
        /// Returns Binding.DoNothing if the inputs are not valid; otherwise the brush transformed to match the dock.
        /// </summary>
        /// <param name="values">
        /// Values[0]   : A value of Brush.<br/>
        /// Values[1]   : A value of Dock.<br/>
        /// </param>
        /// <param name="targetType">This parameter is not used in this converter.</param>
        /// <param name="parameter">This parameter is not used in this converter.</param>
        /// <param name="culture">This parameter is not used in this converter.</param>
        /// <returns>An object of <see cref="Brush"/>.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Too few values leave the target unchanged, because Binding.DoNothing, unlike
            // UnsetValue, does not apply the fallback.
            if (values == null || values.Length < 2)
            {
                return Binding.DoNothing;
            }

            Brush brush = values[0] as Brush;

            // A solid brush looks the same under any rotation or flip, so it is returned as is,
            // without a clone.
            if (brush is SolidColorBrush)
            {
                return brush;
            }

            if (brush == null)
            {
                return Binding.DoNothing;
            }

            Dock dock;

            if (values[1] is Dock)
            {
                dock = (Dock)values[1];
            }
            else if (values[1] != null)
            {
                // A string such as "Top" is parsed by name, case-sensitively. A failed parse sets
                // dock to default(Dock), which is Dock.Left, so the brush is rotated by 90
                // degrees.
                Enum.TryParse(values[1].ToString(), out dock);
            }
            else
            {
                // A null dock is treated as Bottom, which applies no transform.
                dock = Dock.Bottom;
            }

            // Cloning leaves the source brush unchanged, even when it is shared or frozen.
            Brush newBrush = brush.Clone();
            newBrush.RelativeTransform = GetDockTransform(dock);

            // A frozen brush cannot be changed later and can be used from other threads. Freeze
            // throws if the clone cannot be frozen.
            newBrush.Freeze();

            return newBrush;
        }

        /// <summary>
        /// This method is not supported in this class. 
        /// </summary> 
        /// <param name="value">The target data being passed to the source.</param> 
        /// <param name="targetTypes">The <see cref="System.Type"/> of data expected by the source.</param> 
        /// <param name="parameter">An optional parameter to be passed.</param> 
        /// <param name="culture">The culture information of the conversion.</param> 
        /// <returns>This method never returns any value.</returns> 
        /// <exception cref="System.NotSupportedException">Always thrown when called. 
        /// Because this converter is a OneWay converter, this method is not needed.</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Based on the dock value, return a matching Transform
        /// </summary>
        /// <param name="dock">A <see cref="Dock"/> value</param>
        /// <returns>A <see cref="Transform"/>.</returns>
        private static Transform GetDockTransform(Dock dock)
        {
            // RelativeTransform works in 0 to 1 brush coordinates, so 0.5, 0.5 is the centre of
            // the painted area. Bottom is the reference orientation, Top mirrors it vertically,
            // and Left and Right turn it a quarter turn in opposite directions.
            switch (dock)
            {
                case Dock.Bottom:
                    return null;

                case Dock.Left:
                    return new RotateTransform(90.0, 0.5, 0.5);

                case Dock.Top:
                    return new ScaleTransform(1.0, -1.0, 0.5, 0.5);

                case Dock.Right:
                    return new RotateTransform(-90.0, 0.5, 0.5);

                default:
                    // Dock values outside the four named ones get no transform, like Bottom.
                    return null;
            }
        }
    }
}

#endregion

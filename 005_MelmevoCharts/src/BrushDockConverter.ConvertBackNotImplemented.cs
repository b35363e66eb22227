/*
 * Produces the brush for a docked element from a brush and a dock side. Solid brushes pass through
 * unchanged. Other brushes are copied, given a relative transform that turns or flips them to
 * match the dock, and frozen. Short or non-brush input returns Binding.DoNothing, which leaves the
 * target unchanged.
 */
namespace Melmevo.Charts
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    [ValueConversion(typeof(object[]), typeof(Brush))]
    public class BrushDockConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
            {
                return Binding.DoNothing;
            }

            var inputBrush = values[0] as Brush;

            if (inputBrush == null)
            {
                return Binding.DoNothing;
            }

            // A solid colour looks the same under any rotation or flip, so it is returned as is
            // with no copy.
            if (inputBrush is SolidColorBrush)
            {
                return inputBrush;
            }

            Dock dock;

            if (values[1] is Dock)
            {
                dock = (Dock)values[1];
            }
            else if (values[1] != null)
            {
                // A string such as "Left" is parsed here; if parsing fails, dock keeps
                // default(Dock), which is Dock.Left.
                Enum.TryParse(values[1].ToString(), out dock);
            }
            else
            {
                dock = Dock.Bottom;
            }

            // A null or non-brush first value has already returned DoNothing above, so only a
            // real brush reaches here.
            var returnBrush = inputBrush.Clone();
            // Setting the transform on the clone leaves the bound source brush untouched, and
            // Freeze then makes the result read-only.
            returnBrush.RelativeTransform = GetDockTransform(dock);
            returnBrush.Freeze();

            return returnBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each transform pivots about the brush centre (0.5, 0.5 in relative units): Left turns
        /// 90°, Right −90° and Top mirrors vertically. Bottom gets null, which means no transform.
        /// </summary>
        private static Transform GetDockTransform(Dock dock)
        {
            switch (dock)
            {
                case Dock.Left:
                    return new RotateTransform(90, 0.5, 0.5);

                case Dock.Right:
                    return new RotateTransform(-90, 0.5, 0.5);

                case Dock.Top:
                    return new ScaleTransform(1, -1, 0.5, 0.5);
            }

            return null;
        }
    }
}

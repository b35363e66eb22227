using System;
using System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Converter for drag ability to cursor
    /// </summary>
    [ValueConversion(typeof(bool), typeof(System.Windows.Input.Cursor))]
    public class DragabilityToCursorConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Value is cast directly, so a null or non-bool binding value throws instead of
            // converting.
            if ((bool)value)
            {
                // Draggable items show the grab cursor.
                return CustomCursors.Grab;
            }
            // Null leaves no cursor set by this binding, so the inherited cursor is used.
            return null;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way use only; a TwoWay binding that writes back will throw here.
            throw new NotImplementedException();
        }
    }
}

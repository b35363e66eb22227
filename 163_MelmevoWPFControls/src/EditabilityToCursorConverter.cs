/*
 * Converts a boolean editability value into a cursor: an I-beam text cursor when true, the
 * standard arrow when false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace Melmevo.WPF.Controls
{
    public class EditabilityToCursorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-boolean value makes this cast throw.
            bool isEditable = (bool)value;
            return isEditable ? Cursors.IBeam : Cursors.Arrow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

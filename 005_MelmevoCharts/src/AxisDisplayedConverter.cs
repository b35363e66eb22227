using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.Charts
{
    /// <summary> 
    /// Provides a multi converter 
    /// to convert an axis dock and its display flags to a visibility. 
    /// </summary> 
    [ValueConversion(typeof(object[]), typeof(Visibility))]
    public class AxisDisplayedConverter : IMultiValueConverter 
    { 
        #region IMultiValueConverter Members
        /// <summary> 
        /// Converts a <see cref="object"/> value to <see cref="Visibility"/>.
        /// </summary> 
        /// <param name="values">The source data being passed to the target.</param> 
        /// <param name="targetType">The <see cref="System.Type"/> of data expected by the target 
        ///  dependency property.</param> 
        /// <param name="parameter">An optional parameter to be passed.</param> 
        /// <param name="culture">The culture information of the conversion.</param> 
        /// <returns>This value is returned by the <see cref="IMultiValueConverter.Convert"/> method.</returns>
        /// Check <see href="http://msdn.microsoft.com/
        /// en-us/library/system.windows.data.ivalueconverter.convert.aspx">Convert</see> for more detail.
        public object Convert(object[] values, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture) 
        {
            IEnumerable<object> val = values;

            // Expects values[0] to be a Dock and values[1] and values[2] to be bools, and ignores
            // any extra values. Any other shape, including UnsetValue while a source binding is
            // unresolved, returns UnsetValue.
            if (val == null || val.Count() < 3 || !(val.ElementAt(0) is Dock) ||
                !(val.ElementAt(1) is bool) || !(val.ElementAt(2) is bool))
            {
                return DependencyProperty.UnsetValue;
            }

            Dock dock = (Dock)val.First();

            // Top and Bottom docks read the first flag and Left and Right the second, so the
            // binding order of the two flags must match.
            if (dock == Dock.Bottom || dock == Dock.Top)
            {
                // Collapsed rather than Hidden, so a hidden axis takes no layout space.
                return (bool)val.ElementAt(1) ? Visibility.Visible : Visibility.Collapsed;
            }
            else  // Left and Right
            {
                return (bool)val.ElementAt(2) ? Visibility.Visible : Visibility.Collapsed;
            }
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
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // Usable only in OneWay bindings, since a binding that writes back to its source
            // throws here.
            throw new NotSupportedException();
        } 
        #endregion
    }
}

/*
 * Labels an item by its position in a list, from bindings [list, item, optional int start,
 * optional Collection<string> of names]. A name at the item's index wins; otherwise the index
 * shifted by start is shown, prefixed by a non-blank string parameter. Example: list [a, b, c],
 * item c, start 1, parameter "Channel" gives "Channel 3".
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;

namespace Melmevo.SetupUI.VBOX4
{
    public class ItemIndexConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
                    object parameter, CultureInfo culture)
        {
            string returnVal = "";
            // Stays -1 when the item is not in the list, and start is not added in that case.
            int index = -1;          
            
            if (values[0] is IList && ((IList)values[0]).Contains(values[1]))
            {
                index = ((IList)values[0]).IndexOf(values[1]);
                int start = 0;

                if (values.Length >= 3 && values[2] is int )
                {
                    start = (int)values[2];
                }

                // A name is used only when the collection is long enough to hold this index;
                // otherwise the numeric label is built.
                if(values.Length >= 4 && values[3] is Collection<string> && ((Collection<string>)values[3]).Count > index)
                {
                   returnVal =  ((Collection<string>)values[3])[index];
                }
                else
                {
                    index += start;
                }
            }
            // The ternaries nest to the right: a found name, else "parameter index", else the bare
            // index.
            return returnVal != "" ? returnVal : parameter is string && !string.IsNullOrWhiteSpace((string)parameter) ? string.Format("{0} {1}", parameter, index) 
                                    : index.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}

/*
 * Turns an integer count into the byte list 1..n for use as an item source. A value that is not an
 * int yields null, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    internal class NumberOfTargetsItemSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<byte> result = null;
            if (value is int numberOfItems)
            {
                // A count of zero gives an empty list. A negative count makes the List constructor
                // throw ArgumentOutOfRangeException.
                result = new List<byte>(numberOfItems);
                for (var i = 1; i <= numberOfItems; i++)
                {
                    result.Add((byte)i);
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

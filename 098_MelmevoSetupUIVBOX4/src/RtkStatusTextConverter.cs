/*
 * One-way binding converter choosing between two resource strings: only a boxed true gives the
 * fixed text, and false, null or any non-bool value gives the not-fixed text.
 */
using Melmevo.SetupUI.VBOX4.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    class RtkStatusTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is bool isRtkFixed && isRtkFixed)
            {
                return Resources.RtkFixed;
            }
            else
            {
                return Resources.RtkNotFixed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

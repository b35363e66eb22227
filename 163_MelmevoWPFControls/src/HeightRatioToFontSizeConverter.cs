/*
 * Turns a height into a font size that grows with it, kept between 16.5 and 24.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    public class HeightRatioToFontSizeConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws unless the value is a boxed double.
            var height = (double) value;
            
            // Gives 16 units of font per 170 of height: 255 gives 24, 340 gives 32 and is capped
            // at 24, and 170 gives 16 and is raised to 16.5.
            var size = height*16.0/170;
            if (size > 24.0)
            {
                size = 24.0;
            }
            else if(size < 16.5)
            {
                size = 16.5;
            }
            return size;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

using System;
using System.Linq;
using System.Windows.Data;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A converter used to convert hours, minutes and seconds into a <see cref="TimeSpan"/>
    /// value instance.
    /// </summary>
    class HoursMinutesSecondsToTimeSpanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a set of values that values produced by the source binding of the <see cref="MultiBinding"/> into a single value to be passed to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="MultiBinding"/> produces.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// The <see cref="TimeSpan"/> built from the hours, minutes and seconds, or <see cref="TimeSpan.Zero"/> if fewer than three values are given.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null array, or fewer than three values, yields TimeSpan.Zero rather than an
            // exception.
            if (values == null || values.Length < 3)
            {
                return TimeSpan.Zero;
            }
            // Values are matched by position: index 0 is hours, 1 is minutes, 2 is seconds.
            int hours = ConvertToInt(values[0]);
            int minutes = ConvertToInt(values[1]);
            int seconds = ConvertToInt(values[2]);
            // No value is capped. For example, 1 h 75 m 15 s gives 3600 + 4500 + 15 = 8115
            // seconds, which is 02:15:15.
            double totalSeconds = 3600 * hours + 60 * minutes + seconds;
            return TimeSpan.FromSeconds(totalSeconds);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is TimeSpan))
            {
                return new object[] { 0.0, 0.0, 0.0 };
            }
            TimeSpan timeSpan = (TimeSpan)value;

            // Whole days are folded into hours, and milliseconds are dropped. For example,
            // 1.02:03:04.5 becomes 26, 3 and 4.
            double hours = 24 * timeSpan.Days + timeSpan.Hours;
            double minutes = timeSpan.Minutes;
            double seconds = timeSpan.Seconds;

            return new object[] { hours, minutes, seconds };
        }

        private static int ConvertToInt(object value)
        {
            int result = 0;
            // On a failed parse the result stays 0. Text such as "2.5" therefore counts as 0, not
            // 2.
            int.TryParse(value?.ToString(), out result);
            return result;
        }
    }
}

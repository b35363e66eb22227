using System;
using System.Globalization;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A VBOX sample's UTC time (seconds since midnight) as text in a time unit's form.
    /// </summary>
    public static class UtcTimeExtensions
    {
        public static string ToString(this double secondsSinceMidnight, TimeUnit unit)
        {
            TimeSpan time = TimeSpan.FromSeconds(secondsSinceMidnight);
            switch (unit)
            {
                case TimeUnit.HoursMinutesWholeSeconds:
                    return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
                case TimeUnit.HoursMinutesSecondsNoSeparator:
                    return $"{(int)time.TotalHours:00}{time.Minutes:00}{time.Seconds:00}.{time.Milliseconds:000}";
                case TimeUnit.HoursMinutes:
                    return $"{(int)time.TotalHours:00}:{time.Minutes:00}";
                case TimeUnit.SecondsSinceMidnight:
                    return secondsSinceMidnight.ToString("0.000", CultureInfo.CurrentCulture);
                case TimeUnit.Milliseconds:
                    return (secondsSinceMidnight * 1000).ToString("0", CultureInfo.CurrentCulture);
                default:
                    return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}.{time.Milliseconds:000}";
            }
        }
    }
}

using Melmevo.DataSource;
using System;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// UTC times of the sessions, which count whole days past midnight.
    /// </summary>
    public static class TimeSecondsExtension
    {
        /// <summary>
        /// The time of day, the whole days (86400 s each) taken off.
        /// </summary>
        public static TimeSeconds GetUtcTimeWithoutDay(this TimeSeconds time)
        {
            return (double)time % 86400d;
        }

        /// <summary>
        /// The time as hh:mm:ss.sss in the culture's number format.
        /// </summary>
        public static string ToString(this TimeSeconds time, IFormatProvider provider)
        {
            return time.ToString(provider, TimeUnit.HoursMinutesSeconds, ':', ToStringOptions.None, FormatOptions.Instance.Time.Format);
        }
    }
}

using System;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Immutable from outside: a time in seconds stored as a double, converting implicitly both
    /// ways, with equality and ordering on that double.
    /// </summary>
    public partial struct TimeSeconds : IEquatable<TimeSeconds>, IComparable<TimeSeconds>
    {
        private double _data;

        public TimeSeconds(double value)
        {
            _data = value;
        }

        public TimeSeconds(string value)
        {
            // Parses with the current culture. A null or unparsable string gives 0 rather than an
            // exception.
            _data = double.TryParse(value, out var result) ? result : 0;
        }

        /// <summary>
        /// Implicitly convert from <seealso cref="double"/> to <seealso cref="TimeSeconds"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static implicit operator TimeSeconds(double value)
        {
            return new TimeSeconds(value);
        }

        /// <summary>
        /// Implicitly convert from <seealso cref="TimeSeconds"/> to <seealso cref="double"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static implicit operator double(TimeSeconds value)
        {
            return value._data;
        }

        /// <summary>
        /// Returns a <seealso cref="string"/> representation of the time using the <seealso cref="CultureInfo.CurrentCulture"/> 
        /// and <seealso cref="FormatOptions.Instance"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture, FormatOptions.Instance.Time.Units,
                ':', FormatOptions.Instance.Time.Options, FormatOptions.Instance.Time.Format);
        }

        /// <summary>
        /// Returns a <seealso cref="string"/> that represents the time in the various units supported, 
        /// using the <seealso cref="CultureInfo.CurrentCulture"/>.
        /// </summary>
        /// <param name="units">One of the values from the enumeration.</param>
        /// <returns>Time expressed using the passed in format.</returns>
        public string ToString(TimeUnit units)
        {
            return ToString(CultureInfo.CurrentCulture, units, ':',
                FormatOptions.Instance.Time.Options, FormatOptions.Instance.Time.Format);
        }

        /// <summary>
        /// Returns a <seealso cref="string"/> that represents the time in the various units with an alternative separator supported, 
        /// using the <seealso cref="CultureInfo.CurrentCulture"/>.
        /// </summary>
        /// <param name="units">One of the values from the enumeration.</param>
        /// <param name="separator">A <seealso cref="char"/> used to separate hours, minutes and seconds.</param>
        /// <returns>Time expressed using the passed in format.</returns>
        public string ToString(TimeUnit units, char separator)
        {
            return ToString(CultureInfo.CurrentCulture, units, separator,
                FormatOptions.Instance.Time.Options, FormatOptions.Instance.Time.Format);
        }

        /// <summary>
        /// Returns a <seealso cref="string"/> that represents the time in the various units supported, 
        /// using the <seealso cref="CultureInfo.CurrentCulture"/>.
        /// Also adding extra options for formatting.
        /// </summary>
        /// <param name="units">One of the values from the enumeration.</param>
        /// <param name="options"></param>
        /// <returns>Time expressed using the passed in format.</returns>
        public string ToString(TimeUnit units, ToStringOptions options)
        {
            return ToString(CultureInfo.CurrentCulture, units, ':', options,
                FormatOptions.Instance.Time.Format);
        }

        /// <summary>
        /// Returns a <seealso cref="string"/> that represents the time in the various units supported, 
        /// using the <seealso cref="CultureInfo.CurrentCulture"/>.
        /// </summary>
        /// <param name="units">One of the values from the enumeration.</param>
        /// <param name="options"></param>
        /// <param name="separator"></param>
        /// <returns>Time expressed using the passed in format.</returns>
        public string ToString(TimeUnit units, char separator, ToStringOptions options)
        {
            return ToString(CultureInfo.CurrentCulture, units, separator, options,
                FormatOptions.Instance.Time.Format);
        }

        /// <summary>
        /// Returns a <seealso cref="string"/> that represents the time in the various units supported.
        /// </summary>
        /// <param name="provider">An object that provides culture-specific formatting rules.</param>
        /// <param name="units">The time unit preferences.</param>
        /// <param name="separator">The separator character.</param>
        /// <param name="options">Formatting options.</param>
        /// <param name="format">The formatting string.</param>
        /// <returns>Time expressed using the passed in format.</returns>
        public string ToString(IFormatProvider provider, TimeUnit units, char separator, ToStringOptions options, string format)
        {
            var timeString = string.Empty;
            var data = _data;

            // Only the value is made positive here. With AlwaysSigned also set, a negative time is
            // printed with a leading "+".
            if (data < 0 && (options & ToStringOptions.ReturnAbsolute) == ToStringOptions.ReturnAbsolute)
            {
                data *= -1;
            }

            switch (units)
            {
                case TimeUnit.SecondsSinceMidnight:
                    // Negative values already carry "-" from the number format, so "+" is added
                    // only for zero and above.
                    if ((options & ToStringOptions.AlwaysSigned) == ToStringOptions.AlwaysSigned && data >= 0)
                    {
                        timeString = "+";
                    }
                    timeString = string.Format(provider, "{0}{1}", timeString, data.ToString(format, provider));
                    break;

                case TimeUnit.Milliseconds:
                    if ((options & ToStringOptions.AlwaysSigned) == ToStringOptions.AlwaysSigned && data >= 0)
                    {
                        timeString = "+";
                    }
                    // The format is applied after scaling, so its decimal places count
                    // milliseconds, not seconds.
                    timeString = string.Format(provider, "{0}{1}", timeString, (data * 1000).ToString(format, provider));
                    break;

                case TimeUnit.HoursMinutesSeconds:
                case TimeUnit.HoursMinutesWholeSeconds:
                case TimeUnit.HoursMinutesSecondsNoSeparator:
                case TimeUnit.HoursMinutes:
                    // Each part is truncated, not rounded, e.g. 3725.5 gives 1 h, 2 min, 5 s and
                    // 500 ms. Hours are not capped, and the "00" pattern widens past 99.
                    var negative = data < 0;
                    if (negative)
                    {
                        data *= -1;
                    }
                    var hours = (int)(data / 3600.0);
                    var minutes = (int)((data - (hours * 3600)) / 60.0);
                    var seconds = (int)(data - ((hours * 3600) + (minutes * 60)));
                    var tempMilliseconds = (data - ((hours * 3600) + (minutes * 60) + seconds)) * 1000.0;

                    // Round of (.999 to 1000) is too high.  Actually, anything over 999.0
                    // is nominally too high, but only between 999.5 and 999.9 does it 
                    // matter when rounding off.
                    var rawMilliseconds = (int)decimal.Round((decimal)tempMilliseconds, MidpointRounding.AwayFromZero);
                    // The carries must run in this order, each feeding the next. Example:
                    // 3599.9996 splits to 0 h, 59 min, 59 s and 999.6 ms. That rounds to 1000,
                    // which cascades to 01:00:00.000.
                    if (rawMilliseconds > 999)
                    {
                        rawMilliseconds = 0;
                        seconds++;
                    }
                    if (seconds > 59)
                    {
                        seconds = 0;
                        minutes++;
                    }
                    if (minutes > 59)
                    {
                        minutes = 0;
                        hours++;
                    }
                    // Seconds are dropped rather than rounded, so 00:59:59 prints as "00:59". Only
                    // the millisecond carry above can move the minute.
                    if (units == TimeUnit.HoursMinutes)
                    {
                        timeString = string.Format(provider, "{0}{2}{1}", hours.ToString("00", provider),
                            minutes.ToString("00", provider), separator);
                    }
                    else if (units == TimeUnit.HoursMinutesWholeSeconds)
                    {
                        timeString = string.Format(provider, "{0}{3}{1}{3}{2}", hours.ToString("00", provider),
                            minutes.ToString("00", provider), seconds.ToString("00", provider), separator);
                    }
                    else if (units == TimeUnit.HoursMinutesSecondsNoSeparator)
                    {
                        // Seconds are rebuilt from the rounded milliseconds so the carry above is
                        // reflected. The "0" prefix adds a leading digit placeholder, so with a
                        // format of "0.000", 5.25 prints as "05.250".
                        data = seconds + rawMilliseconds / 1000.0;
                        timeString = string.Format(provider, "{0}{1}{2}", hours.ToString("00", provider),
                            minutes.ToString("00", provider), data.ToString("0" + format, provider));
                    }
                    else
                    {
                        // Same rebuild and padding as the no-separator form, with the separator
                        // between all three parts.
                        data = seconds + rawMilliseconds / 1000.0;
                        timeString = string.Format(provider, "{0}{3}{1}{3}{2}", hours.ToString("00", provider),
                            minutes.ToString("00", provider), data.ToString("0" + format, provider), separator);
                    }
                    if (negative)
                    {
                        timeString = NumberFormatInfo.GetInstance(provider).NegativeSign + timeString;
                    }
                    break;

                default:
                    // Any other TimeUnit value is rejected rather than formatted.
                    throw new ArgumentOutOfRangeException(nameof(units), string.Format(provider, "{0}{1}{2}",
                        "Time.ToString()", Environment.NewLine, "value passed in for time units is not recognised - " + units));
            }
            return timeString;
        }

        /// <summary>
        /// Returns a <seealso cref="string"/> representation of the time in format suitable for VBOX CSV file using the <seealso cref="CultureInfo.CurrentCulture"/>.
        /// </summary>
        /// <returns></returns>
        public string ToVboString()
        {
            // The logger form is hours, minutes and seconds run together with no separator and no
            // sign options. The ':' argument is not used by this unit.
            return ToString(CultureInfo.CurrentCulture, TimeUnit.HoursMinutesSecondsNoSeparator, ':', ToStringOptions.None,
                FormatOptions.Instance.Time.Format);
        }

        #region IEquatable
        public override int GetHashCode()
        {
            return _data.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is TimeSeconds)
            {
                return Equals((TimeSeconds)obj);
            }
            // A boxed value that is not a TimeSeconds is compared with double.Equals, so a boxed
            // double of the same value returns true.
            return _data.Equals(obj);
        }

        public bool Equals(TimeSeconds other)
        {
            // This uses double ==, so NaN never equals itself here, whereas CompareTo treats two
            // NaNs as equal.
            return _data == other._data;
        }

        public static bool operator ==(TimeSeconds time1, TimeSeconds time2)
        {
            if (ReferenceEquals(time1, time2)) return true;

            if (ReferenceEquals(time1, null) || ReferenceEquals(time2, null)) return false;

            return time1.Equals(time2);
        }

        public static bool operator !=(TimeSeconds time1, TimeSeconds time2)
        {
            return !(time1 == time2);
        }

        public static bool operator <(TimeSeconds time1, TimeSeconds time2)
        {
            return time1._data < time2._data;
        }

        public static bool operator >(TimeSeconds time1, TimeSeconds time2)
        {
            return time1._data > time2._data;
        }

        public static bool operator <=(TimeSeconds time1, TimeSeconds time2)
        {
            return time1._data <= time2._data;
        }

        public static bool operator >=(TimeSeconds time1, TimeSeconds time2)
        {
            return time1._data >= time2._data;
        }

        public int CompareTo(TimeSeconds other)
        {
            return _data.CompareTo(other._data);
        }
        #endregion
    }
}

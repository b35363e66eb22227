namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    using System;
    using Core;
    using DataSource;

    /// <summary>
    /// Negating Time Seconds
    /// </summary>
    public class NegatingTimeSeconds : IMelmevoData, IEquatable<IMelmevoData>, IComparable, IComparable<IMelmevoData>, IConvertible
    {
        /// <summary>
        /// The contained data.
        /// </summary>
        private readonly double data;

        /// <summary>
        /// Null when no time zone offset was supplied; ToUtc then subtracts nothing.
        /// </summary>
        private readonly double? timeZoneOffsetInSeconds;

        /// <summary>
        /// None leaves the hour count unwrapped when formatting; Twelve and TwentyFour wrap hours
        /// by that modulus.
        /// </summary>
        private readonly ClockType clockType;

        private const double SecondsInDay = 86400;

        /// <summary>
        /// Constructs negating time seconds instance from seconds given.
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        /// <param name="timeZoneOffsetInSeconds">The time zone offset in seconds.</param>
        /// <param name="clockType">Type of the clock.</param>
        public NegatingTimeSeconds(double seconds, double? timeZoneOffsetInSeconds, ClockType clockType)
            : this(seconds, clockType)
        {
            this.timeZoneOffsetInSeconds = timeZoneOffsetInSeconds;
            if (this.timeZoneOffsetInSeconds.HasValue)
            {
                // The offset is applied only when one is given; without it the raw seconds set by
                // the chained constructor stay as they are.
                double tmpData = seconds + this.timeZoneOffsetInSeconds ?? default(double);
                if (tmpData < 0)
                {
                    // Adds whole days until the value is no longer negative, e.g. -3600 becomes
                    // -3600 + 86400 = 82800; a value of exactly a multiple of a day below zero
                    // lands on zero.
                    tmpData += (double)SecondsInDay * Math.Ceiling(Math.Abs(tmpData / (double)SecondsInDay));
                }

                data = tmpData;
            }
        }

        /// <summary>
        /// Constructs negating time seconds instance from seconds given.
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        /// <param name="clockType">Type of the clock.</param>
        public NegatingTimeSeconds(double seconds, ClockType clockType)
            : this(seconds)
        {
            this.clockType = clockType;
        }

        /// <summary>
        /// Constructs a negating time seconds instance from a double.
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        public NegatingTimeSeconds(double seconds)
        {
            this.data = seconds;
        }

        /// <summary>
        /// Defines an implicit conversion of a double to a <see cref="NegatingTimeSeconds"/> instance.
        /// </summary>
        /// <param name="value">The double to convert.</param>
        public static implicit operator NegatingTimeSeconds(double value)
        {
            return new NegatingTimeSeconds(value);
        }

        /// <summary>
        /// Defines an implicit conversion of a <see cref="TimeSeconds"/> instance to a <see cref="NegatingTimeSeconds"/> instance.
        /// </summary>
        /// <param name="value">The <see cref="TimeSeconds"/> to convert.</param>
        public static implicit operator NegatingTimeSeconds(TimeSeconds value)
        {
            return new NegatingTimeSeconds(value.ToDouble(UnitsGlobal.CurrentCulture));
        }

        /// <summary>
        /// Defines an implicit conversion of a <see cref="NegatingTimeSeconds"/> instance to a double.
        /// </summary>
        /// <param name="value">The <see cref="NegatingTimeSeconds"/> to convert to a double.</param>
        public static implicit operator double(NegatingTimeSeconds value)
        {
            // A null instance converts to zero rather than throwing.
            return value == null ? 0 : value.data;
        }

        /// <summary>
        /// Equals the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>Whether the are equal or not</returns>
        public bool Equals(IMelmevoData other)
        {
            double? otherData = other == null ? (double?)null : other.ToDouble(UnitsGlobal.CurrentCulture);
            // Values within 1e-11 of each other count as equal; a null argument is never equal.
            return otherData != null && Maths.Compare(this.data, otherData.Value, 0.00000000001) == ValueIs.Equal;
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>A 32-bit signed integer whose sign indicates the relative order of the values being compared. The return value has these meanings: <br />Less than zero - This instance precedes value in the sort order. <br />Zero - This instance occurs in the same position in the sort order as value. <br />Greater than zero - This instance follows value in the sort order. <br />This instance is not a number and value is a number. <br />Zero- Both this instance and value are not a number </returns>
        public int CompareTo(object obj)
        {
            // Any IMelmevoData is accepted, not only this type, and is compared through its
            // double value.
            if (!(obj is IMelmevoData))
            {
                throw new ArgumentException("The argument does not implement IMelmevoData interface");
            }

            return this.data.CompareTo(((IMelmevoData)obj).ToDouble(UnitsGlobal.CurrentCulture));
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>A 32-bit signed integer whose sign indicates the relative order of the values being compared. The return value has these meanings: <br />Less than zero - This instance precedes value in the sort order. <br />Zero - This instance occurs in the same position in the sort order as value. <br />Greater than zero - This instance follows value in the sort order. <br />This instance is not a number and value is a number. <br />Zero- Both this instance and value are not a number </returns>
        public int CompareTo(IMelmevoData other)
        {
            // Throws on a null argument, unlike Equals which returns false.
            return this.data.CompareTo(other.ToDouble(UnitsGlobal.CurrentCulture));
        }

        /// <summary>
        /// Gets the type code.
        /// </summary>
        /// <returns>Type Code</returns>
        public TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        /// <summary>
        /// Converts to boolean.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public bool ToBoolean(IFormatProvider provider)
        {
            return Convert.ToBoolean(this.data);
        }

        /// <summary>
        /// Converts to byte.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public byte ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(this.data);
        }

        /// <summary>
        /// Converts to char.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public char ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(this.data);
        }

        /// <summary>
        /// Converts to date time.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            return Convert.ToDateTime(this.data);
        }

        /// <summary>
        /// Converts to decimal.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public decimal ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(this.data);
        }

        /// <summary>
        /// Converts to double.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public double ToDouble(IFormatProvider provider)
        {
            return this.data;
        }

        /// <summary>
        /// Converts to int16.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public short ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(this.data);
        }

        /// <summary>
        /// Converts to iint32.
        /// </summary>
        /// <param name="provider">The format provider.</param>
        /// <returns> The converted value.</returns>
        public int ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(this.data);
        }

        /// <summary>
        /// Converts to iint64.
        /// </summary>
        /// <param name="provider">The format provider.</param>
        /// <returns> The converted value.</returns>
        public long ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(this.data);
        }

        /// <summary>
        /// Converts to iisbyte.
        /// </summary>
        /// <param name="provider">The format provider.</param>
        /// <returns> The converted value.</returns>
        public sbyte ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(this.data);
        }

        /// <summary>
        /// Converts to single.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public float ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(this.data);
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public string ToString(IFormatProvider provider)
        {
            // All formatting arguments are ignored by the overload called, so this gives the same
            // text as ToString().
            return this.ToString(provider, FormatOptions.Instance.Time.Units, ':', FormatOptions.Instance.Time.Options, FormatOptions.Instance.Time.Format);
        }

        /// <summary>
        /// Converts to type.
        /// </summary>
        /// <param name="conversionType">type to convert.</param>
        /// <param name="provider">format provider.</param>
        /// <returns>The converted value.</returns>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType == typeof(bool))
            {
                return this.ToBoolean(provider);
            }

            if (conversionType == typeof(byte))
            {
                return this.ToByte(provider);
            }

            if (conversionType == typeof(char))
            {
                return this.ToChar(provider);
            }

            if (conversionType == typeof(DateTime))
            {
                return this.ToDateTime(provider);
            }

            if (conversionType == typeof(decimal))
            {
                return this.ToDecimal(provider);
            }

            if (conversionType == typeof(double))
            {
                return this.ToDouble(provider);
            }

            if (conversionType == typeof(short))
            {
                return this.ToInt16(provider);
            }

            if (conversionType == typeof(int))
            {
                return this.ToInt32(provider);
            }

            if (conversionType == typeof(long))
            {
                return this.ToInt64(provider);
            }

            if (conversionType == typeof(sbyte))
            {
                return this.ToSByte(provider);
            }

            if (conversionType == typeof(float))
            {
                return this.ToSingle(provider);
            }

            if (conversionType == typeof(string))
            {
                return this.ToString(provider);
            }

            if (conversionType == typeof(ushort))
            {
                return this.ToUInt16(provider);
            }

            if (conversionType == typeof(uint))
            {
                return this.ToUInt32(provider);
            }

            if (conversionType == typeof(ulong))
            {
                return this.ToUInt64(provider);
            }

            // Types outside the listed ones, such as object, are rejected rather than converted.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Converts to uint16.
        /// </summary>
        /// <param name="provider">The format provider.</param>
        /// <returns> The converted value.</returns>
        public ushort ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(this.data);
        }

        /// <summary>
        /// Converts to uint32.
        /// </summary>
        /// <param name="provider">The format provider.</param>
        /// <returns> The converted value.</returns>
        public uint ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(this.data);
        }

        /// <summary>
        /// Converts to uint64.
        /// </summary>
        /// <param name="provider">The format provider.</param>
        /// <returns> The converted value.</returns>
        public ulong ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(this.data);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // TimeSpan components carry the sign of the value, so each part below is made positive
            // with Math.Abs and the sign is written once at the front.
            TimeSpan timeSpan = TimeSpan.FromSeconds(this.data);

            // Only the Hours component is used, so whole days are dropped: 90000 seconds formats
            // as 01:00:00.000.
            int hours = timeSpan.Hours;
            if (this.clockType != ClockType.None)
            {
                hours %= (int)this.clockType;
                if (hours == 0 && timeSpan.Hours != 0)
                {
                    hours = (int)this.clockType;
                }
            }

            // Near-zero values print as a bare "0" with no fractional part.
            if (Maths.Compare(this.data, 0, 0.00000000001) == ValueIs.Equal)
            {
                return "0";
            }

            // Leading units are left out while they are zero; once a higher unit is printed, the
            // lower ones are padded to two digits. For example 75.5 gives "1:15.500", 3725.25
            // gives "01:02:05.250" and -4.2 gives "-4.200".
            var result = (this.data < 0 ? "-" : string.Empty) + (Math.Abs(hours) == 0 ? string.Empty : string.Format("{0:00}:", Math.Abs(hours)));
            var result2 = result + (result.EndsWith(":") ? string.Format("{0:00}:", Math.Abs(timeSpan.Minutes)) : timeSpan.Minutes == 0 ? string.Empty : string.Format("{0:0}:", Math.Abs(timeSpan.Minutes)));
            return result2 + (result2.EndsWith(":") ? string.Format("{0:00}", Math.Abs(timeSpan.Seconds)) : string.Format("{0:0}", Math.Abs(timeSpan.Seconds))) + string.Format(".{0:000}", Math.Abs(timeSpan.Milliseconds));
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>A <see cref="string" /> that represents this instance</returns>
        public string ToString(string format)
        {
            return this.ToString();
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="provider">format provider.</param>
        /// <param name="units">The units.</param>
        /// <param name="separator">The separator character.</param>
        /// <param name="options">The options.</param>
        /// <param name="format">The format.</param>
        /// <returns>The converted value.</returns>
        public string ToString(IFormatProvider provider, TimeUnit units, char separator, ToStringOptions options, string format)
        {
            return this.ToString();
        }

        /// <summary>
        /// Converts to UTC.
        /// </summary>
        /// <returns>The converted value.</returns>
        public double ToUtc()
        {
            // The null-coalescing applies to the offset only, so with no offset the result
            // is the stored value unchanged.
            return this.data - (this.timeZoneOffsetInSeconds ?? default(double));
        }

        /// <summary>
        /// Parse a value from a string.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <returns>The converted value.</returns>
        public static NegatingTimeSeconds Parse(string s)
        {
            // Parses using the current culture's number format and throws on text that is not a
            // number.
            return (NegatingTimeSeconds)double.Parse(s);
        }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>Determines whether the specified <see cref="NegatingTimeSeconds"/> is equal to this instance.</returns>
        public bool Equals(NegatingTimeSeconds other)
        {
            return this.Equals((IMelmevoData)other);
        }

        /// <summary>
        /// Tries to parse a string to a <see cref="NegatingTimeSeconds"/> instance.
        /// </summary>
        /// <param name="s">The double value to parse.</param>
        /// <param name="result">The parsed value.</param>
        /// <returns>A value indicating whether the parse was successful.</returns>
        public static bool TryParse(string s, out NegatingTimeSeconds result)
        {
            bool success = double.TryParse(s, out var parsed);
            // On failure the result is zero, not null, so callers must check the return value.
            result = (NegatingTimeSeconds)(success ? parsed : 0);
            return success;
        }

        /// <summary>
        /// Defines the clock types.
        /// </summary>
        public enum ClockType
        {
            /// <summary>
            /// The non-zero values are used directly as the modulus for hours.
            /// </summary>
            None = 0,

            Twelve = 12,

            TwentyFour = 24
        }
    }
}

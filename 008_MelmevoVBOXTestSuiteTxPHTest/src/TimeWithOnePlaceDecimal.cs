namespace Melmevo.VBOXTestSuite.TxPHTest
{
    using Melmevo.DataSource;
    using System;

    public class TimeWithOnePlaceDecimal : IMelmevoData, IEquatable<IMelmevoData>, IComparable, IComparable<IMelmevoData>, IConvertible
    {
        /// <summary>
        /// Seconds, stored unrounded; only the text output is cut to a tenth.
        /// </summary>
        private readonly double _data;

        public TimeWithOnePlaceDecimal(double value)
        {
            _data = value;
        }

        public bool Equals(IMelmevoData other)
        {
            return _data == other.ToDouble(UnitsGlobal.CurrentCulture);
        }

        /// <summary>
        /// Non-generic path; anything that is not IMelmevoData, null included, is rejected with
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is IMelmevoData))
            {
                throw new ArgumentException("The argument does not implement IMelmevoData interface");
            }

            return _data.CompareTo(((IMelmevoData)obj).ToDouble(UnitsGlobal.CurrentCulture));
        }

        public int CompareTo(IMelmevoData other)
        {
            return _data.CompareTo(other.ToDouble(UnitsGlobal.CurrentCulture));
        }

        public TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        /// <summary>
        /// Any non-zero value, NaN included, is true.
        /// </summary>
        public bool ToBoolean(IFormatProvider provider)
        {
            return _data == 0 ? false : true;
        }

        /// <summary>
        /// The integer conversions here and below cast directly, truncating toward zero, so 59.9
        /// seconds gives 59.
        /// </summary>
        public byte ToByte(IFormatProvider provider)
        {
            return (byte)_data;
        }

        public char ToChar(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return (decimal)_data;
        }

        public double ToDouble(IFormatProvider provider)
        {
            return _data;
        }

        public short ToInt16(IFormatProvider provider)
        {
            return (short)_data;
        }

        public int ToInt32(IFormatProvider provider)
        {
            return (int)_data;
        }

        public long ToInt64(IFormatProvider provider)
        {
            return (long)_data;
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return (sbyte)_data;
        }

        public float ToSingle(IFormatProvider provider)
        {
            return (float)_data;
        }

        /// <summary>
        /// The time format settings are read and passed on, but the overload they reach returns the
        /// fixed form from ToString().
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return this.ToString(provider, FormatOptions.Instance.Time.Units, ':', FormatOptions.Instance.Time.Options, FormatOptions.Instance.Time.Format);
        }

        /// <summary>
        /// Dispatches on the exact Type to the matching To* method. Types not listed, such as
        /// object or any nullable type, throw NotSupportedException.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType == typeof(Boolean))
            {
                return this.ToBoolean(provider);
            }
            else if (conversionType == typeof(byte))
            {
                return this.ToByte(provider);
            }
            else if (conversionType == typeof(char))
            {
                return this.ToChar(provider);
            }
            else if (conversionType == typeof(DateTime))
            {
                return this.ToDateTime(provider);
            }
            else if (conversionType == typeof(decimal))
            {
                return this.ToDecimal(provider);
            }
            else if (conversionType == typeof(double))
            {
                return this.ToDouble(provider);
            }
            else if (conversionType == typeof(short))
            {
                return this.ToInt16(provider);
            }
            else if (conversionType == typeof(int))
            {
                return this.ToInt32(provider);
            }
            else if (conversionType == typeof(long))
            {
                return this.ToInt64(provider);
            }
            else if (conversionType == typeof(sbyte))
            {
                return this.ToSByte(provider);
            }
            else if (conversionType == typeof(float))
            {
                return this.ToSingle(provider);
            }
            else if (conversionType == typeof(string))
            {
                return this.ToString(provider);
            }
            else if (conversionType == typeof(ushort))
            {
                return this.ToUInt16(provider);
            }
            else if (conversionType == typeof(uint))
            {
                return this.ToUInt32(provider);
            }
            else if (conversionType == typeof(ulong))
            {
                return this.ToUInt64(provider);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return (ushort)_data;
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return (uint)_data;
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return (ulong)_data;
        }

        public override string ToString()
        {
            // Example: 3725.47 s becomes a TimeSpan of 1 h 2 min 5 s 470 ms. 470 / 100 gives 4 by
            // integer division, so the text is "01:02:05.4".
            TimeSpan timeSpan = TimeSpan.FromSeconds(_data);
            return string.Format(UnitsGlobal.CurrentCulture, "{0}:{1}:{2}.{3}", timeSpan.Hours.ToString("00", UnitsGlobal.CurrentCulture), timeSpan.Minutes.ToString("00", UnitsGlobal.CurrentCulture), timeSpan.Seconds.ToString("00", UnitsGlobal.CurrentCulture), (timeSpan.Milliseconds / 100).ToString(UnitsGlobal.CurrentCulture));
        }

        /// <summary>
        /// The format argument is ignored.
        /// </summary>
        public string ToString(string format)
        {
            return this.ToString();
        }

        public string ToString(IFormatProvider provider, TimeUnit units, char separator, ToStringOptions options, string format)
        {
            return this.ToString();
        }

        /// <summary>
        /// Parses with double.Parse and the current thread culture, then wraps the result through
        /// the implicit operator. Invalid text throws whatever double.Parse throws.
        /// </summary>
        public static TimeWithOnePlaceDecimal Parse(string s)
        {
            return (TimeWithOnePlaceDecimal)double.Parse(s);
        }

        /// <summary>
        /// On failure the result is zero seconds, not null, and false is returned.
        /// </summary>
        public static bool TryParse(string s, out TimeWithOnePlaceDecimal result)
        {
            double temp;
            bool success = double.TryParse(s, out temp);
            result = (TimeWithOnePlaceDecimal)(success ? temp : 0);
            return success;
        }

        public static implicit operator TimeWithOnePlaceDecimal(double value)
        {
            return new TimeWithOnePlaceDecimal(value);
        }

        /// <summary>
        /// Takes the TimeSeconds value as a double read in UnitsGlobal.CurrentCulture.
        /// </summary>
        public static implicit operator TimeWithOnePlaceDecimal(TimeSeconds value)
        {
            return new TimeWithOnePlaceDecimal(value.ToDouble(UnitsGlobal.CurrentCulture));
        }

        /// <summary>
        /// A null value throws NullReferenceException here.
        /// </summary>
        public static implicit operator double(TimeWithOnePlaceDecimal value)
        {
            return value._data;
        }

        /// <summary>
        /// Typed overload that goes through the IMelmevoData comparison above.
        /// </summary>
        public bool Equals(TimeWithOnePlaceDecimal other)
        {
            return this.Equals((IMelmevoData)other);
        }
    }
}

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
	using System;
	using DataSource;

	/// <summary>
	/// Data type for seconds converts to string hh:mm:ss
	/// </summary>
	public class NegatingTimeSeconds : IMelmevoData
	{
		#region Fields

		/// <summary>
		/// Number of seconds in a day
		/// </summary>
		private const double SecondsInDay = 86400;

		/// <summary>
		/// Stores the original value supplied to the constructor
		/// </summary>
		private readonly double _data;

		/// <summary>
		/// Stores the supplied timezone offset
		/// </summary>
		private readonly double? _timeZoneOffsetSeconds;

		private readonly ClockType _clockType;

		#endregion

		#region Constructors

		/// <summary>
		///  Constructor  
		/// </summary>
		/// <param name="seconds">valid double value </param>
		/// <param name="timeZoneOffsetSeconds">time offset to GMT</param>
		/// <param name="clockType">clock used when formatting the hours</param>
		public NegatingTimeSeconds(double seconds, double? timeZoneOffsetSeconds, ClockType clockType) : this(seconds, clockType)
		{
			this._timeZoneOffsetSeconds = timeZoneOffsetSeconds;
			// The chained constructors have already stored the raw seconds and the clock type. An
			// offset replaces the stored seconds with the shifted value, and a null offset leaves
			// the raw seconds in place.
			if (this._timeZoneOffsetSeconds.HasValue)
			{
				// Convert Local to UTC time
				var newResult = (seconds + this._timeZoneOffsetSeconds);
				// The sum is a nullable double, but inside this branch it always has a value.
				var results = newResult ?? 0;

				// The time has rolled past midnight to the previous day, lets add 24 hours each time this occurs
				if (results < 0)
				{
					// Only negative sums are wrapped, by whole days. Example: 3600 with offset
					// -7200 gives -3600; the ceiling of 3600/86400 is 1, so 86400 is added, giving
					// 82800. A sum of exactly -86400 becomes 0. Sums of a day or more are kept as
					// they are.
					results += SecondsInDay * Math.Ceiling(Math.Abs(results / SecondsInDay));
				}

				this._data = results;
			}
		}

		public NegatingTimeSeconds(double seconds, ClockType clockType) : this(seconds)
        {
			_clockType = clockType;
		}

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="seconds">valid double data</param>
		public NegatingTimeSeconds(double seconds)
		{
			this._data = seconds;
		}

		#endregion

		#region Implicit Operators

		/// <summary>
		/// Convert double Implicit
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static implicit operator NegatingTimeSeconds(double value)
		{
			return new NegatingTimeSeconds(value);
		}

		/// <summary>
		/// Convert a TimeSeconds value
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static implicit operator NegatingTimeSeconds(TimeSeconds value)
		{
			// Built from the plain double, so no offset or clock type is carried over.
			return new NegatingTimeSeconds(value.ToDouble(UnitsGlobal.CurrentCulture));
		}

		/// <summary>
		/// Convert to double
		/// </summary>
		/// <param name="value"></param>
		/// <returns>returns data value</returns>
		public static implicit operator double(NegatingTimeSeconds value)
		{
			// A null instance converts to 0.0, so it compares and adds as zero.
			if (value == null)
			{
				return 0.0;
			}

			return value._data;
		}

		#endregion

		#region IMelmevoData Members

		/// <summary>
		/// Check value is equal to supplied parameter
		/// </summary>
		/// <param name="other">valid value to compare against</param>
		/// <returns>true if equal</returns>
		public bool Equals(IMelmevoData other)
		{
			// Exact double comparison against the stored value, which already includes any offset.
			// A null argument throws.
			return _data == other.ToDouble(UnitsGlobal.CurrentCulture);
		}

		/// <summary>
		/// Compare object against this value
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			if (obj is IMelmevoData melmevoData)
			{
				return _data.CompareTo(melmevoData.ToDouble(UnitsGlobal.CurrentCulture));
			}

			// A null argument also lands here, since the pattern match fails for null.
			throw new ArgumentException("The argument does not implement IMelmevoData interface");
		}

		/// <summary>
		/// Compare Melmevo data against this value
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo(IMelmevoData other)
		{
			return _data.CompareTo(other.ToDouble(UnitsGlobal.CurrentCulture));
		}

		/// <summary>
		/// Return this type code
		/// </summary>
		/// <returns>TypeCode of Double</returns>
		public TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		#endregion

		#region IConvertible Members

		/// <summary>
		/// Convert to Boolean
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as Boolean value</returns>
		public bool ToBoolean(IFormatProvider provider)
		{
			return Convert.ToBoolean(_data);
		}

		/// <summary>
		/// Convert to Byte
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as byte value</returns>
		public byte ToByte(IFormatProvider provider)
		{
			return Convert.ToByte(_data);
		}

		/// <summary>
		/// Convert to Char
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as Char value</returns>
		public char ToChar(IFormatProvider provider)
		{
			return Convert.ToChar(_data);
		}

		/// <summary>
		/// Convert to Datetime 
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as datetime value</returns>
		public DateTime ToDateTime(IFormatProvider provider)
		{
			return Convert.ToDateTime(_data);
		}

		/// <summary>
		/// Convert to Decimal
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as Decimal value</returns>
		public decimal ToDecimal(IFormatProvider provider)
		{
			return Convert.ToDecimal(_data);
		}

		/// <summary>
		/// Convert to Double
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as double value</returns>
		public double ToDouble(IFormatProvider provider)
		{
			return _data;
		}

		/// <summary>
		/// Convert to Int16
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as Int16 value</returns>
		public short ToInt16(IFormatProvider provider)
		{
			return Convert.ToInt16(_data);
		}

		/// <summary>
		/// Convert to Int32
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as Int32 value</returns>
		public int ToInt32(IFormatProvider provider)
		{
			// Convert rounds to the nearest integer with halves going to even, so 2.5 gives 2. It
			// throws OverflowException when the value is out of range.
			return Convert.ToInt32(_data);
		}

		/// <summary>
		/// Convert to  Int64 
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as Int64 value</returns>
		public long ToInt64(IFormatProvider provider)
		{
			return Convert.ToInt64(_data);
		}

		/// <summary>
		/// Convert to SByte
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as SByte value</returns>
		public sbyte ToSByte(IFormatProvider provider)
		{
			return Convert.ToSByte(_data);
		}

		/// <summary>
		/// Convert to Single
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as Single value</returns>
		public float ToSingle(IFormatProvider provider)
		{
			return Convert.ToSingle(_data);
		}

		/// <summary>
		/// Convert to string value
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as string value</returns>
		public string ToString(IFormatProvider provider)
		{
			// Every overload ends at the parameterless ToString, so format options, separator and
			// provider do not change the text.
			return ToString(
				provider,
				FormatOptions.Instance.Time.Units,
				':',
				FormatOptions.Instance.Time.Options,
				FormatOptions.Instance.Time.Format);
		}

		/// <summary>
		/// Convert to Type along with format 
		/// </summary>
		/// <param name="conversionType"></param>
		/// <param name="provider"></param>
		/// <returns>data as specific type value</returns>
		public object ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType == typeof(bool))
			{
				return ToBoolean(provider);
			}
			if (conversionType == typeof(byte))
			{
				return ToByte(provider);
			}
			if (conversionType == typeof(char))
			{
				return ToChar(provider);
			}
			if (conversionType == typeof(DateTime))
			{
				return ToDateTime(provider);
			}
			if (conversionType == typeof(decimal))
			{
				return ToDecimal(provider);
			}
			if (conversionType == typeof(double))
			{
				return ToDouble(provider);
			}
			if (conversionType == typeof(short))
			{
				return ToInt16(provider);
			}
			if (conversionType == typeof(int))
			{
				return ToInt32(provider);
			}
			if (conversionType == typeof(long))
			{
				return ToInt64(provider);
			}
			if (conversionType == typeof(sbyte))
			{
				return ToSByte(provider);
			}
			if (conversionType == typeof(float))
			{
				return ToSingle(provider);
			}
			if (conversionType == typeof(string))
			{
				return ToString(provider);
			}
			if (conversionType == typeof(ushort))
			{
				return ToUInt16(provider);
			}
			if (conversionType == typeof(uint))
			{
				return ToUInt32(provider);
			}
			if (conversionType == typeof(ulong))
			{
				return ToUInt64(provider);
			}
			// Any type not listed above, including object, throws.
			throw new InvalidCastException();
		}

		/// <summary>
		/// Convert to UInt16
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as UInt16 value</returns>
		public ushort ToUInt16(IFormatProvider provider)
		{
			return Convert.ToUInt16(_data);
		}

		/// <summary>
		/// Convert to UInt32
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as UInt32 value</returns>
		public uint ToUInt32(IFormatProvider provider)
		{
			return Convert.ToUInt32(_data);
		}

		/// <summary>
		/// Convert to UInt64
		/// </summary>
		/// <param name="provider"></param>
		/// <returns>data as UInt64 value</returns>
		public ulong ToUInt64(IFormatProvider provider)
		{
			return Convert.ToUInt64(_data);
		}


		/// <summary>
		/// Convert to string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// FromSeconds rounds to the millisecond and throws for NaN, infinity or values beyond
			// the TimeSpan range.
			TimeSpan timeSpan = TimeSpan.FromSeconds(this._data);

			double hours = timeSpan.Hours;

			if (_clockType != ClockType.None)
			{
				// TimeSpan.Hours is 0 to 23 in magnitude with whole days dropped, so values over a
				// day have already wrapped here. The enum value is the modulus, and a nonzero hour
				// that wraps to zero prints as the modulus: on Twelve, 45296 seconds (12:34:56)
				// prints 12:34:56. None is skipped because a double modulo zero
				// gives NaN.
				hours %= (int)_clockType;
				if (hours == 0 && timeSpan.Hours != 0)
				{
					hours = (int)_clockType;
				}
			}

			// For negative input every TimeSpan part is negative, so the sign is taken once from
			// _data and each part is printed as an absolute value: -90 prints -00:01:30.
			return $"{(_data < 0 ? "-" : string.Empty)}{Math.Abs(hours):00}:{Math.Abs(timeSpan.Minutes):00}:{Math.Abs(timeSpan.Seconds):00}";
		}

		/// <summary>
		/// Convert to string 
		/// </summary>
		/// <param name="format">conversion format</param>
		/// <returns>string value</returns>
		public string ToString(string format)
		{
			return ToString();
		}

		/// <summary>
		/// Convert to string
		/// </summary>
		/// <param name="provider"></param>
		/// <param name="units"></param>
		/// <param name="separator"></param>
		/// <param name="options"></param>
		/// <param name="format"></param>
		/// <returns></returns>
		public string ToString(IFormatProvider provider, TimeUnit units, char separator, ToStringOptions options, string format)
		{
			return ToString();
		}

		#endregion

		/// <summary>
		/// Converts to UTC time in seconds by removing the timezone offset
		/// </summary>
		/// <returns>Number of seconds</returns>
		public double ToUtc()
		{
			// A null offset subtracts nothing, so the stored seconds are returned.
			return this._data - (this._timeZoneOffsetSeconds ?? 0);
		}

		/// <summary>
		/// Parse specified string
		/// </summary>
		/// <param name="s">string value</param>
		/// <returns></returns>
		public static NegatingTimeSeconds Parse(string s)
		{
			// Parses with the current culture and throws FormatException on bad input. The result
			// has no offset and clock None.
			return double.Parse(s);
		}

		/// <summary>
		/// Try parse 
		/// </summary>
		/// <param name="s">string value</param>
		/// <param name="result">valid Seconds value</param>
		/// <returns></returns>
		public static bool TryParse(string s, out NegatingTimeSeconds result)
		{
			bool ret = double.TryParse(s, out double j);
			// On failure the result is a zero value, never null.
			result = ret ? j : 0.0;
			return ret;
		}

		public bool Equals(NegatingTimeSeconds other) => Equals((IMelmevoData)other);

		/// <summary>
		/// The numeric values are the hour modulus in ToString, so Twelve and TwentyFour must stay
		/// 12 and 24, and None must stay 0.
		/// </summary>
		public enum ClockType
		{
			None = 0 ,
			Twelve = 12,
			TwentyFour = 24
		}
	}
}

/*
 * Wraps a signed number of seconds as an IMelmevoData value so it can be compared, converted and
 * shown like other data values. Every numeric conversion works from the stored double. Every
 * string overload ends in the parameterless ToString, which writes an optional sign, hours and
 * minutes only when they are non-zero, the whole seconds, and one digit after the decimal
 * separator. Implicit conversions from double and TimeSeconds, and back to double, let instances
 * stand in for plain numbers, and Parse and TryParse rely on them.
 */
using System;
using System.Globalization;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    public class NegatingShortTimeSeconds : IMelmevoData
	{
		private readonly double _data;

		public NegatingShortTimeSeconds(double seconds)
        {
            _data = seconds;
		}

		#region IMelmevoData Members
		/// <summary>
		/// Exact floating-point equality against the other value's double, read with
		/// UnitsGlobal.CurrentCulture, so 1.0 and 1.0000001 are unequal; there is no tolerance.
		/// </summary>
		public bool Equals(IMelmevoData other)
		{
			return _data == other.ToDouble(UnitsGlobal.CurrentCulture);
		}
		#endregion
		#region IComparable Members

		/// <summary>
		/// Accepts any IMelmevoData and orders by the two doubles; anything else, null included,
		/// raises ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (!(obj is IMelmevoData))
			{
				throw new ArgumentException("The argument does not implement IMelmevoData interface");
			}
		    return _data.CompareTo(((IMelmevoData)obj).ToDouble(UnitsGlobal.CurrentCulture));
		}
		#endregion
		#region IConvertible Members

		public int CompareTo(IMelmevoData other)
		{
		    return _data.CompareTo(other.ToDouble(UnitsGlobal.CurrentCulture));
		}

	    public TypeCode GetTypeCode()
	    {
	        return TypeCode.Double;
		}
		
		public bool ToBoolean(IFormatProvider provider)
		{
			return Convert.ToBoolean(_data);
		}

		public byte ToByte(IFormatProvider provider)
		{
			return Convert.ToByte(_data);
		}

		public char ToChar(IFormatProvider provider)
		{
			return Convert.ToChar(_data);
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			return Convert.ToDateTime(_data);
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			return Convert.ToDecimal(_data);
		}

	    public double ToDouble(IFormatProvider provider)
	    {
	        return _data;
		}

		public short ToInt16(IFormatProvider provider)
		{
			return Convert.ToInt16(_data);
		}

		public int ToInt32(IFormatProvider provider)
		{
			return Convert.ToInt32(_data);
		}

		public long ToInt64(IFormatProvider provider)
		{
			return Convert.ToInt64(_data);
		}

		public sbyte ToSByte(IFormatProvider provider)
		{
			return Convert.ToSByte(_data);
		}

		public float ToSingle(IFormatProvider provider)
		{
			return Convert.ToSingle(_data);
		}

	    /// <summary>
	    /// The format settings from FormatOptions are passed on, but the five-argument overload
	    /// ignores them, so this returns the same text as ToString().
	    /// </summary>
	    public string ToString(IFormatProvider provider)
	    {
	        return ToString(provider, FormatOptions.Instance.Time.Units, ':',
	            FormatOptions.Instance.Time.Options, FormatOptions.Instance.Time.Format);
		}

		/// <summary>
		/// Maps each supported target type to its matching To method; any other type, for example
		/// TimeSpan, raises NotImplementedException.
		/// </summary>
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
		    throw new NotImplementedException();
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			return Convert.ToUInt16(_data);
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			return Convert.ToUInt32(_data);
		}

		public ulong ToUInt64(IFormatProvider provider)
		{
			return Convert.ToUInt64(_data);
		}

	    /// <summary>
	    /// Example for 75.34: TimeSpan gives 0 h, 1 min, 15 s and 340 ms. The zero hours write
	    /// nothing, the minutes give "01:" and switch seconds to two digits, and 340 ms rounds up
	    /// to 4. The result is "01:15.4", using the current UI culture's decimal separator.
	    /// </summary>
	    public override string ToString()
	    {
            const string div = ":";
	        var ts = TimeSpan.FromSeconds(_data);

	        var sign = _data < 0 ? "-" : string.Empty;
	        sign = sign ?? "";


	        // Hours are written only when non-zero; once any larger unit is written, each
	        // following unit uses two digits.
	        var unitValue = ts.Hours;
	        var hasLargerUnit = Math.Abs(unitValue) != 0;
	        var result = sign + (hasLargerUnit ? string.Format("{0:00}" + div, Math.Abs(unitValue)) : string.Empty);

	        unitValue = ts.Minutes;
	        if (Math.Abs(unitValue) != 0)
	        {
	            hasLargerUnit = true;
	        }
	        var upToMinutes = result + (hasLargerUnit ? string.Format("{0:00}" + div, Math.Abs(unitValue)) : string.Empty);
            // Tenths of a second, rounded up, so 40 ms becomes 1 and 960 ms becomes 10.
            int hundredths = Convert.ToInt32(Math.Ceiling(Math.Abs(ts.Milliseconds) / 100d));
	        unitValue = ts.Seconds;
            // A rounded value of 10 carries into the seconds, away from zero for negative values:
            // 9.96 gives 10 seconds and 0 tenths, shown as "10.0".
            if (hundredths > 9)
            {
                unitValue += _data < 0 ? -1 : 1;
                hundredths %= 10;
            }
	        // With no larger unit, seconds drop the leading zero ("5." rather than "05.") and are
	        // left out when zero, which leaves the sub-second case to the next step.
	        var upToSeconds = upToMinutes + ((hasLargerUnit || Math.Abs(unitValue) != 0)
	            ? (hasLargerUnit ? string.Format("{0:00}", Math.Abs(unitValue)) : string.Format("{0:0}", Math.Abs(unitValue))) + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator
	            : string.Empty);
	        // Values under one second get a leading "0", so 0.3 shows as "0.3" and -0.3 as "-0.3". A value
	        // of 0 gives an empty string.
	        var upToDecimalPoint = upToSeconds + ((upToSeconds == sign && Math.Abs(hundredths) != 0) ? "0" + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator : string.Empty);
	        // The tenths digit is added only when some text comes before it, so a whole value such
	        // as 2 ends as "2.0".
	        return upToDecimalPoint + (string.IsNullOrEmpty(upToDecimalPoint) ? string.Empty : string.Format("{0:0}", hundredths));
        }

	    public string ToString(string format)
	    {
            return ToString();
		}

		public string ToString(
			IFormatProvider provider, TimeUnit units, char separator, ToStringOptions options, string format)
		{
            return ToString();
		}
		#endregion

		/// <summary>
		/// Parses with double.Parse under the current culture and converts through the implicit
		/// operator; text that does not parse throws as double.Parse does.
		/// </summary>
		public static NegatingShortTimeSeconds Parse(string s)
		{
			return double.Parse(s);
		}

		/// <summary>
		/// On failure the result is an instance holding 0, not null, so callers must check the
		/// return value.
		/// </summary>
		public static bool TryParse(string s, out NegatingShortTimeSeconds result)
		{
			double value;
			var success = double.TryParse(s, out value);
			result = success ? value : 0;
			return success;
		}

		#region Implicit double to NegatingShortTimeSeconds Conversion

		public static implicit operator NegatingShortTimeSeconds(double value)
		{
			return new NegatingShortTimeSeconds(value);
		}
		#endregion	
		#region Implicit TimeSeconds to NegatingShortTimeSeconds Conversion

		public static implicit operator NegatingShortTimeSeconds(TimeSeconds value)
		{
			return new NegatingShortTimeSeconds(value.ToDouble(UnitsGlobal.CurrentCulture));
		}
		#endregion
		#region Implicit NegatingShortTimeSeconds to double Conversion

		public static implicit operator double(NegatingShortTimeSeconds value)
		{
			return value._data;
		}
		#endregion
		#region IEquatable<NegatingShortTimeSeconds> Members
		/// <summary>
		/// Delegates to the IMelmevoData overload, so the same exact double comparison applies.
		/// </summary>
		public bool Equals(NegatingShortTimeSeconds other)
		{
			return Equals((IMelmevoData)other);
		}
		#endregion
	}    
}

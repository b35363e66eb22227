namespace Melmevo.DataSource
{
    using System;
    using System.Globalization;
    using Melmevo.DataSource.Properties;

    ///<summary>Longitude in Minutes</summary>
    public partial struct LongitudeMinutes : IEquatable<LongitudeMinutes>, IComparable<LongitudeMinutes>
    {
        /// <summary>
        /// Stores the Longitude value
        /// </summary>
        private double _data;

        /// <summary>
        /// Initializes a new instance of the <see cref = "LongitudeMinutes" /> structure.
        /// </summary>
        /// <param name = "value">The value.</param>
        public LongitudeMinutes(double value)
        {
            // No range check: any double is stored as given, including values past 180 degrees
            // (10800 minutes).
            _data = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref = "LongitudeMinutes" /> struct.
        /// </summary>
        /// <param name = "value">The text to parse; if it is not a valid number the value is zero.</param>
        public LongitudeMinutes(String value)
        {
            // Parsing uses the current culture, so the decimal separator accepted depends on the
            // thread's settings. Null, empty or malformed text yields zero instead of an
            // exception, which cannot be told apart from a real zero.
            var tempValue = default(double);

            if (double.TryParse(value, out tempValue))
            {
                _data = tempValue;
            }
            else
            {
                _data = 0;
            }
        }

        /// <summary>
        /// Performs an implicit conversion from a <see cref = "Double" /> to a <see cref = "LongitudeMinutes" />.
        /// </summary>
        /// <param name = "value">The value.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator LongitudeMinutes(Double value)
        {
            return (new LongitudeMinutes(value));
        }

        /// <summary>
        /// Performs an implicit conversion from a <see cref = "LongitudeMinutes" /> to a <see cref = "Double" />.
        /// </summary>
        /// <param name = "value">The value.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Double(LongitudeMinutes value)
        {
            return (value._data);
        }

        /// <summary>
        /// Returns the value as a string formatted using default values
        /// </summary>
        /// <returns>The value as a string</returns>
        public override string ToString()
        {
            // Units, options and number format come from the shared FormatOptions instance, and
            // the culture is the current one, so this output changes whenever those settings
            // change.
            return ToString(CultureInfo.CurrentCulture, FormatOptions.Instance.LatLong.Units, FormatOptions.Instance.LatLong.Options, FormatOptions.Instance.LatLong.Format);
        }

        public string ToString(LatLongUnit units)
        {
            return ToString(CultureInfo.CurrentCulture, units, FormatOptions.Instance.LatLong.Options, FormatOptions.Instance.LatLong.Format);
        }
        
        public string ToString(LatLongUnit units, ToStringOptions options)
        {
            return ToString(CultureInfo.CurrentCulture, units, options, FormatOptions.Instance.LatLong.Format);
        }

        ///<summary>Converts value to a <see cref="String" /> formatted based on the passed in formatting parameters</summary>
        ///<param name="units">Units to return degrees as</param>
        ///<param name="options">Gives some control on how the value is created</param>
        ///<param name="format">Accepts any valid .NET numeric format string</param>
        public string ToString(IFormatProvider provider, LatLongUnit units, ToStringOptions options, string format)
        {
            string displayValue = string.Empty;

            // Despite the name, this keeps its sign unless ReturnAbsolute is set; the Minutes
            // branch relies on that to print negative values.
            double absoluteValue = _data;

            // Default is to negate the result, so if the user says they do no want this, then return the absolute value
            if (absoluteValue < 0 && (options & ToStringOptions.ReturnAbsolute) == ToStringOptions.ReturnAbsolute)
            {
                absoluteValue *= -1;
            }

            switch (units)
            {
                case LatLongUnit.DegreesDecimalMinutes:
                    // Degrees are truncated toward zero from the absolute value, and the remainder
                    // becomes minutes. Example: -7385.5 gives 123 degrees (7385.5 / 60 = 123.09)
                    // and 5.5 minutes.
                    int longitudeHours = (int)Math.Abs(absoluteValue / 60);
                    double longitudeMinutes = Math.Abs(absoluteValue) - (longitudeHours * 60);

                    string directionIndicator = string.Empty;

                    // The compass letter takes the place of a sign and is chosen from the stored
                    // value, so zero counts as east. With ReturnAbsolute set, no letter is
                    // written.
                    if ((options & ToStringOptions.ReturnAbsolute) != ToStringOptions.ReturnAbsolute)
                    {
                        directionIndicator = _data < 0 ? Resources.West : Resources.East;
                    }

                    // Only the minutes go through the numeric format; degrees are always written
                    // as a plain integer.
                    displayValue = string.Format(provider, "{0}\u00B0{1} {2}", longitudeHours, longitudeMinutes.ToString(format, provider), directionIndicator);
                    
                    break;

                case LatLongUnit.Minutes:
                    string sign = string.Empty;
                    // A negative value already carries its minus from number formatting, so only a
                    // plus is ever added, and zero gets one too. With ReturnAbsolute set the value
                    // is non-negative, so AlwaysSigned then always yields a plus.
                    if ((options & ToStringOptions.AlwaysSigned) == ToStringOptions.AlwaysSigned)
                    {
                        if (absoluteValue >= 0)
                        {
                            sign = "+";
                        }
                    }

                    displayValue = string.Format(provider, "{0}{1}", sign, absoluteValue.ToString(format, provider));
                    break;

                case LatLongUnit.DegreesDp5:
                    displayValue = (absoluteValue / 60.0).ToString("0.00000", provider);
                    break;

                default:
                    // Any LatLongUnit other than these three throws instead of falling back to a
                    // default.
                    throw new ArgumentOutOfRangeException("units", string.Format(provider, "{0}{1}{2}", "Longitude.ToString()", Environment.NewLine, "value passed in for longitude units is not recognised - " + units.ToString()));
            }

            return displayValue;
        }
        
        ///<summary>Converts the string representation of a number to its <see cref="LongitudeMinutes" /> equivalent.</summary>
        ///<param name="s">The string to parse.</param>
        ///<returns>The <see cref="LongitudeMinutes" /></returns>
        public static LongitudeMinutes Parse(String s)
        {
            // Unlike TryParse and the string constructor, this throws on null or malformed text.
            // The double result becomes a LongitudeMinutes through the implicit operator.
            return (double.Parse(s));
        }

        /// <summary>Converts the string representation of a number to its <see cref="LongitudeMinutes" /> equivalent.</summary>
        /// <param name="s">The string.</param>
        /// <param name="result">The result.</param>
        /// <returns><see langword="true" /> if successful; otherwise, <see langword="false" />.</returns>
        public static bool TryParse(String s, out LongitudeMinutes result)
        {
            double doubleResult;
            bool isDouble = double.TryParse(s, out doubleResult);

            // On failure the result is zero, matching the string constructor.
            result = (isDouble ? doubleResult : 0);
            return isDouble;
        }

        ///<summary>Returns a string representation of the value formatted for a VB Telemetry system</summary>
        ///<returns><see cref="String" /> representation of the value converted for VB Telemetry systems</returns>
        public string ToVboString()
        {
            // Logger file form: signed minutes with at least three integer digits and six
            // decimals. For example, 5.5 gives "+005.500000" and -7385.5 gives "-7385.500000". The
            // current culture is used, so the decimal separator follows the machine settings.
            return ToString(CultureInfo.CurrentCulture, LatLongUnit.Minutes, ToStringOptions.AlwaysSigned, "000.000000");
        }

        /// <summary>Returns the hash code for the value.</summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // The hash is that of the wrapped double, so equal values hash alike.
            return _data.GetHashCode();
        }

        /// <summary>Determines whether the specified <see cref="Object" /> is equal to the current <see cref="Object" />.</summary>
        /// <param name="obj">The <see cref="Object" /> to compare with the current <see cref="Object" />.</param>
        /// <returns><see langword="true" /> if the specified <see cref="Object" /> is equal to the current <see cref="Object" />; otherwise, <see langword="false" />.</returns>
        public override bool Equals(Object obj)
        {
            return obj is LongitudeMinutes ? _data.Equals(((LongitudeMinutes)obj)._data) : _data.Equals(obj);
        }

        /// <summary>Indicates whether the current value is equal to another value of the same type.</summary>
        /// <param name="other">The value to compare with the current value.</param>
        /// <returns><see langword="true" /> if the current value is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false" />.</returns>
        public bool Equals(LongitudeMinutes other)
        {
            // Uses the raw double comparison, so a NaN value is not equal to anything, itself
            // included.
            return _data == other._data;
        }

        /// <summary>Equalitys the operator.</summary>
        /// <param name="longitude1">The longitude1.</param>
        /// <param name="longitude2">The longitude2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(LongitudeMinutes longitude1, LongitudeMinutes longitude2)
        {
            if (ReferenceEquals(longitude1, longitude2))
            {
                return true;
            }

            if (ReferenceEquals(longitude1, null) || ReferenceEquals(longitude2, null))
            {
                return false;
            }

            return longitude1.Equals(longitude2);
        }

        /// <summary>Inequalitys the operator.</summary>
        /// <param name="longitude1">The longitude1.</param>
        /// <param name="longitude2">The longitude2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(LongitudeMinutes longitude1, LongitudeMinutes longitude2)
        {
            return !(longitude1 == longitude2);
        }

        /// <summary>Determines whether the first value is less than the other value.</summary>
        /// <param name="longitude1">The value to compare.</param>
        /// <param name="longitude2">The value to compare to.</param>
        /// <returns><see langword="true" /> if longitude1 is less than longitude2; otherwise, <see langword="false" />.</returns>
        public static bool operator <(LongitudeMinutes longitude1, LongitudeMinutes longitude2)
        {
            // The ordering operators use raw double comparison, so every comparison involving NaN
            // is false.
            return (longitude1._data < longitude2._data);
        }

        /// <summary>Determines whether the first value is greater than the other value.</summary>
        /// <param name="longitude1">The value to compare.</param>
        /// <param name="longitude2">The value to compare to.</param>
        /// <returns><see langword="true" /> if longitude1 is greater than longitude2; otherwise, <see langword="false" />.</returns>
        public static bool operator >(LongitudeMinutes longitude1, LongitudeMinutes longitude2)
        {
            return (longitude1._data > longitude2._data);
        }

        /// <summary>Determines whether the first value is less than or equal to the other value.</summary>
        /// <param name="longitude1">The value to compare.</param>
        /// <param name="longitude2">The value to compare to.</param>
        /// <returns><see langword="true" /> if longitude1 is less than or equal to longitude2; otherwise, <see langword="false" />.</returns>
        public static bool operator <=(LongitudeMinutes longitude1, LongitudeMinutes longitude2)
        {
            return (longitude1._data <= longitude2._data);
        }

        /// <summary>Determines whether the first value is greater than or equal to the other value.</summary>
        /// <param name="longitude1">The value to compare.</param>
        /// <param name="longitude2">The value to compare to.</param>
        /// <returns><see langword="true" /> if longitude1 is greater than or equal to longitude2; otherwise, <see langword="false" />.</returns>
        public static bool operator >=(LongitudeMinutes longitude1, LongitudeMinutes longitude2)
        {
            return (longitude1._data >= longitude2._data);
        }

        /// <summary>Compares the current <see cref="LongitudeMinutes" /> instance to another LongitudeMinutes value.</summary>
        /// <param name="other">The other <see cref="LongitudeMinutes" /> instance to compare.</param>
        /// <returns>
        /// 	<list type="bullet">
        /// 		<item>
        /// 			<description>-1 if the current instance is less than the specified instance</description>
        /// 		</item>
        /// 		<item>
        /// 			<description>0 if the current instance is equal to the specified instance</description>
        /// 		</item>
        /// 		<item>
        /// 			<description>+1 if the current instance is greater than the specified instance</description>
        /// 		</item>
        /// 	</list>
        /// </returns>
        public int CompareTo(LongitudeMinutes other)
        {
            // Unlike the operators, double.CompareTo treats NaN as equal to itself and less than
            // every number, which keeps sorting consistent.
            return _data.CompareTo(other._data);
        }
    }
}

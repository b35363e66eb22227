using System;
using System.Globalization;
using Melmevo.Core;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Struct used as a wrapper class for a double for handling Accleration
    /// </summary>
    public partial struct AccelerationG : IEquatable<AccelerationG>, IComparable<AccelerationG>
    {
        #region Private fields
        /// <summary>
        /// Actual value in G.
        /// </summary>
        private double _data;
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="AccelerationG"/> struct.
        /// </summary>
        /// <param name="value">The value of this instance.</param>
        public AccelerationG(double value)
        {
            _data = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccelerationG"/> struct.
        /// </summary>
        /// <param name="value">The value in G.</param>
        public AccelerationG(string value)
        {
            // A null or unparseable string yields 0 rather than an exception. Parsing uses the
            // current culture, so the decimal separator depends on the thread's culture.
            double dParsedVal;
            _data = double.TryParse(value, out dParsedVal) ? dParsedVal : 0;
        }
        #endregion Constructor

        #region Conversion Operators
        /// <summary>
        /// Converts a double value to the Strongly Typed AccelerationG.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The converted AccelerationG.
        /// </returns>
        public static implicit operator AccelerationG(double value)
        {
            return new AccelerationG(value);
        }

        /// <summary>
        /// Converts a AccelerationG to double by exposing the private value of _data.
        /// </summary>
        /// <param name="value">
        /// The AccelerationG to convert.
        /// </param>
        /// <returns>
        /// The converted struct as a double.</returns>
        public static implicit operator double(AccelerationG value)
        {
            return value._data;
        }
        #endregion Conversion Operators

        #region ToString Overloads
        /// <summary>
        /// Return the acceleration based on the Format Options set up in Melmevo Common Resources and the current culture
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture,
                FormatOptions.Instance.Acceleration.Units, 
                FormatOptions.Instance.Acceleration.Options,
                FormatOptions.Instance.Acceleration.Format);
            
        }

        /// <summary>
        /// Return the String Representation of acceleration in the given units
        /// </summary>
        /// <param name="units">The units.</param>
        /// <returns>The String value in the given units, based on the Format Options set up in Melmevo Common Resources and the current culture</returns>
        public string ToString(AccelerationUnit units)
        {
            return ToString(CultureInfo.CurrentCulture, units, FormatOptions.Instance.Acceleration.Options, FormatOptions.Instance.Acceleration.Format);
        }

        /// <summary>
        /// Return the String Representation of acceleration in the given units
        /// </summary>
        /// <param name="units">The units.</param>
        /// <param name="options">The options.</param>
        /// <returns>The String value in the given units, based on the Format Options set up in Melmevo Common Resources and the current culture</returns>
        public string ToString(AccelerationUnit units, ToStringOptions options)
        {
            return ToString(CultureInfo.CurrentCulture, units, options, FormatOptions.Instance.Acceleration.Format);
        }

        /// <summary>
        /// Return the String Representation of acceleration in the given units
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="units">The units.</param>
        /// <param name="options">The options.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// The String value in the given units.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public string ToString(IFormatProvider provider, AccelerationUnit units, ToStringOptions options, string format)
        {
            // The stored value is always in G. Other units are derived from it below and never
            // written back.
            double value = _data; //Just G

            // The absolute value is taken before unit conversion and before the sign check. With
            // ReturnAbsolute and AlwaysSigned both set, a negative value is therefore shown with
            // "+".
            if (value < 0 && (options & ToStringOptions.ReturnAbsolute) == ToStringOptions.ReturnAbsolute)
            {
                value *= -1;
            }

            // Each unit case scales the value and then jumps to the G case. Sign handling and
            // number formatting are written once and applied in the requested unit.
            switch (units)
            {
                case AccelerationUnit.MetresPerSecondSquared:
                    // For example, 0.5 G becomes half of GToMetresPerSecondSquared in m/s².
                    value = value * AccelerationConstants.GToMetresPerSecondSquared;
                    goto case AccelerationUnit.G;
                case AccelerationUnit.FeetPerSecondSquared:
                    value = value * AccelerationConstants.GToFeetPerSecondSquared;
                    goto case AccelerationUnit.G;
                // At this point value is already in the requested unit.
                case AccelerationUnit.G:
                    string s = string.Empty;
                    // Negative numbers already carry a minus sign from double formatting, so only
                    // zero and positive values get an explicit "+".
                    if ((options & ToStringOptions.AlwaysSigned) == ToStringOptions.AlwaysSigned && value >= 0)
                    {
                        s = "+";
                    }
                    // The same provider formats both the number and the composite string, so
                    // culture-specific separators follow the caller's provider.
                    return string.Format(provider, "{0}{1}", s, value.ToString(format, provider));
                default:
                    // This is reached only for AccelerationUnit values that are not handled above,
                    // such as a cast integer outside the defined members.
                    throw new ArgumentOutOfRangeException("units", string.Format(provider,
                        "{0}{1}{2}",
                        "Speed.ToString()",
                        Environment.NewLine,
                        "value passed in for acceleration units is not recognised - " + units.ToString()));
            }
        }
        #endregion ToString Overloads

        #region Parsing

        /// <summary>
        /// Parses the specified string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>The parsed acceleration</returns>
        public static AccelerationG Parse(string s)
        {
            // This throws on null, on empty input or on text that is not a number in the current
            // culture. Use TryParse when input may be invalid.
            AccelerationG value = double.Parse(s);

            return value;
        }

        /// <summary>
        /// Tries to parse the string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="result">The result.</param>
        /// <returns>true if the string is parsed correctly.</returns>
        public static bool TryParse(string s, out AccelerationG result)
        {
            double doubleResult;
            // The current culture is used, the same as in Parse and the string constructor.
            bool success = double.TryParse(s, out doubleResult);
            if (success)
            {
                result = (AccelerationG)doubleResult;
            }
            else
            {
                // The out parameter must be assigned on every path. On failure the result is 0 G,
                // the same value the string constructor uses for bad input.
                result = (AccelerationG)0;
            }

            return success;
        }
        #endregion Parsing

        #region Equality Members
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash comes from the stored double, so values that are equal under
            // Equals(AccelerationG) produce the same hash. 0.0 and -0.0 compare equal here.
            return _data.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj is AccelerationG)
            {
                return Equals((AccelerationG)obj);
            }

            return _data.Equals(obj);
        }

        /// <summary>
        /// Indicates whether this acceleration is equal to another one.
        /// </summary>
        /// <param name="other">The acceleration to compare with.</param>
        /// <returns>True if both values are equal.</returns>
        public bool Equals(AccelerationG other)
        {
            // This uses double ==, so NaN is never equal to itself, while 0.0 equals -0.0.
            return _data == other._data;
        }

        /// <summary>
        /// Implementation of the equals operator (==).
        /// </summary>
        /// <param name="acceleration1">The first acceleration.</param>
        /// <param name="acceleration2">The second acceleration.</param>
        /// <returns>True if both supplied accelerations are equal.</returns>
        public static bool operator ==(AccelerationG acceleration1, AccelerationG acceleration2)
        {
            if (ReferenceEquals(acceleration1, acceleration2))
            {
                return true;
            }

            if (ReferenceEquals(acceleration1, null) || ReferenceEquals(acceleration2, null))
            {
                return false;
            }

            return acceleration1.Equals(acceleration2);
        }

        /// <summary>
        /// Implementation of the not equals operator (!=).
        /// </summary>
        /// <param name="acceleration1">The first acceleration.</param>
        /// <param name="acceleration2">The second acceleration.</param>
        /// <returns>True if both supplied accelerations are NOT equal.</returns>
        public static bool operator !=(AccelerationG acceleration1, AccelerationG acceleration2)
        {
            // Defined as the negation of ==, so a NaN compared with anything reports "not equal".
            return !(acceleration1 == acceleration2);
        }
        #endregion Equality Members

        #region Comparison Members
        /// <summary>
        /// Implements the less than comparison operator.
        /// </summary>
        /// <param name="acceleration1">The first acceleration.</param>
        /// <param name="acceleration2">The second acceleration.</param>
        /// <returns>True if the left acceleration is smaller.</returns>
        public static bool operator <(AccelerationG acceleration1, AccelerationG acceleration2)
        {
            // For the ordering operators, any NaN operand makes the result false.
            return acceleration1._data < acceleration2._data;
        }

        /// <summary>
        /// Implements the greater than comparison operator.
        /// </summary>
        /// <param name="acceleration1">The first acceleration.</param>
        /// <param name="acceleration2">The second acceleration.</param>
        /// <returns>True if the left acceleration is greater.</returns>
        public static bool operator >(AccelerationG acceleration1, AccelerationG acceleration2)
        {
            return acceleration1._data > acceleration2._data;
        }

        /// <summary>
        /// Implements the less than equal to comparison operator.
        /// </summary>
        /// <param name="acceleration1">The first acceleration.</param>
        /// <param name="acceleration2">The second acceleration.</param>
        /// <returns>True if either less than or equal to.</returns>
        public static bool operator <=(AccelerationG acceleration1, AccelerationG acceleration2)
        {
            return acceleration1._data <= acceleration2._data;
        }

        /// <summary>
        /// Implements the greater than equal to comparison operator.
        /// </summary>
        /// <param name="acceleration1">The first acceleration.</param>
        /// <param name="acceleration2">The second acceleration.</param>
        /// <returns>True if either greater than or equal to.</returns>
        public static bool operator >=(AccelerationG acceleration1, AccelerationG acceleration2)
        {
            return acceleration1._data >= acceleration2._data;
        }

        /// <summary>
        /// Compares this acceleration with another one.
        /// </summary>
        /// <param name="other">The acceleration to compare with.</param>
        /// <returns>The relative order of the two values.</returns>
        public int CompareTo(AccelerationG other)
        {
            // Unlike the operators, double.CompareTo treats NaN as equal to NaN and orders it
            // before every other value. A sort therefore places NaN first.
            return _data.CompareTo(other._data);
        }
        #endregion Comparison Members
    }
}

using System;
using System.Text;
using Melmevo.Core;
using System.Globalization;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Struct used as a wrapper class for a double for handling pure CAN data (without conversion)
    /// </summary>
    public struct CanData : IEquatable<CanData>, IComparable<CanData>
    {
        #region Private fields
        /// <summary>
        /// Actual CAN value.
        /// </summary>
        private double _data;
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CanData"/> struct.
        /// </summary>
        /// <param name="value">The value of this instance.</param>
        public CanData(double value)
        {
            _data = value;
        }
        #endregion Constructor

        #region Conversion Operators
        /// <summary>
        /// Converts a double value to the Strongly Typed CanData.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The converted CAN data.
        /// </returns>
        public static implicit operator CanData(double value)
        {
            return new CanData(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanData"/> struct.
        /// </summary>
        /// <param name="value">The CAN value as text.</param>
        public CanData(string value)
        {
            double dParsedVal;
            // A null or unparseable string yields 0 rather than an exception. Parsing uses the
            // current culture.
            _data = double.TryParse(value, out dParsedVal) ? dParsedVal : 0;
        }

        /// <summary>
        /// Converts a CanData to double by exposing the private value of _data.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The converted struct as a double.
        /// </returns>
        public static implicit operator double(CanData value)
        {
            return value._data;
        }
        #endregion Conversion Operators

        #region ToString Overloads
        /// <summary>
        /// Return the CAN value based on the Format Options set up in Melmevo Common Resources and the current culture
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture,
                    FormatOptions.Instance.Can.Options,
                    FormatOptions.Instance.Can.Format);
            
        }

        /// <summary>
        /// Returns the string representation, using the VBO format if requested.
        /// </summary>
        /// <param name="vboOutput">if set to <c>true</c> [VBO output].</param>
        /// <returns>The formatted value.</returns>
        public string ToString(bool vboOutput)
        {
            //If not VBO, just return as though we are not passing in VBO flag
            if (!vboOutput) 
            {
                return ToString();
            }

            // VBO text is always signed and uses the VBO format from the format options instead of
            // the normal CAN format.
            return ToString(CultureInfo.CurrentCulture,
                    ToStringOptions.AlwaysSigned,
                    FormatOptions.Instance.Can.VboFormat);
        }

        /// <summary>
        /// Returns to string with the specified decimal places.
        /// </summary>
        /// <param name="decimalPlaces">The decimal places.</param>
        /// <returns>The formatted value.</returns>
        public string ToString(uint decimalPlaces)
        {
            //Create the string of format, then just call the main ToString with that format
            string format = string.Empty;
            // Zero decimal places gives the format "0", which rounds to a whole number with no
            // decimal separator.
            if (decimalPlaces == 0)
            {
                format = "0";
            }
            else
            {
                // The seed already holds one decimal place. The loop adds the remaining
                // decimalPlaces - 1 zeros.
                string start = "0.0";

                // The post-decrement compares before decrementing. For 3 the body runs twice,
                // giving "0.000". For 1 it does not run, leaving "0.0".
                while (decimalPlaces-- > 1)
                {
                    start += "0";
                }

                format = start;
            }

            //Return in CAN device units
            return ToString(CultureInfo.CurrentCulture, ToStringOptions.AlwaysSigned, format);
        }

        /// <summary>
        /// Return the String Representation of the CAN value
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="options">The options.</param>
        /// <param name="format">The format.</param>
        /// <returns>The formatted value</returns>
        private string ToString(IFormatProvider provider, ToStringOptions options, string format)
        {
            //start with actual value
            double value = _data;

            // The absolute value is taken before the sign check. With ReturnAbsolute and
            // AlwaysSigned both set, a negative value is shown with "+".
            if (value < 0 && (options & ToStringOptions.ReturnAbsolute) == ToStringOptions.ReturnAbsolute)
            {
                value *= -1;
            }

            string s = string.Empty;
            // Negative numbers already carry a minus sign from double formatting, so only zero and
            // positive values get an explicit "+".
            if ((options & ToStringOptions.AlwaysSigned) == ToStringOptions.AlwaysSigned && value >= 0)
            {
                s = "+";
            }
            return string.Format(provider, "{0}{1}", s, value.ToString(format, provider));
        }

        /// <summary>
        /// Converts to VBO string.
        /// </summary>
        /// <returns>The value in VBO format.</returns>
        public string ToVboString()
        {
            // Append sign manually, as the required VBO format always carries a sign.

            var vboString = new StringBuilder();
            // The scientific format prints a minus sign for negatives but never a plus, so "+" is
            // added for zero and positive values.
            if (_data >= 0) vboString.Append('+');
            // This gives six significant digits and a signed exponent of at least two digits. For
            // example, 12.5 gives "1.25000E+01" (with the "+" above, "+1.25000E+01"), and -0.5
            // gives "-5.00000E-01". No provider is passed, so the decimal separator follows the
            // current culture.
            vboString.Append(_data.ToString("0.00000E+00"));
            return vboString.ToString();
        }
        #endregion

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
            // Equals(CanData) produce the same hash.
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
            // A null argument is never equal to a value type.
            if (obj == null) return false;
            if (obj is CanData) return Equals((CanData)obj);
            return _data.Equals(obj);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(CanData other)
        {
            // This uses double ==, so NaN is never equal to itself, while 0.0 equals -0.0.
            return _data == other._data;
        }

        /// <summary>
        /// Implementation of the equals operator (==).
        /// </summary>
        /// <param name="can1">The first value.</param>
        /// <param name="can2">The second value.</param>
        /// <returns>True if both supplied values are equal.</returns>
        public static bool operator ==(CanData can1, CanData can2)
        {
            if (ReferenceEquals(can1, can2))
            {
                return true;
            }

            if (ReferenceEquals(can1, null) || ReferenceEquals(can2, null))
            {
                return false;
            }

            return can1.Equals(can2);
        }

        /// <summary>
        /// Implementation of the not equals operator (!=).
        /// </summary>
        /// <param name="can1">The first value.</param>
        /// <param name="can2">The second value.</param>
        /// <returns>True if both supplied values are NOT equal.</returns>
        public static bool operator !=(CanData can1, CanData can2)
        {
            // Defined as the negation of ==, so a NaN compared with anything reports "not equal".
            return !(can1 == can2);
        }
        #endregion Equality Members

        #region Comparison Members
        /// <summary>
        /// Implements the less than comparison operator.
        /// </summary>
        /// <param name="can1">The first value.</param>
        /// <param name="can2">The second value.</param>
        /// <returns>True if the left value is smaller.</returns>
        public static bool operator <(CanData can1, CanData can2)
        {
            // For the ordering operators, any NaN operand makes the result false.
            return can1._data < can2._data;
        }

        /// <summary>
        /// Implements the greater than comparison operator.
        /// </summary>
        /// <param name="can1">The first value.</param>
        /// <param name="can2">The second value.</param>
        /// <returns>True if the left value is greater.</returns>
        public static bool operator >(CanData can1, CanData can2)
        {
            return can1._data > can2._data;
        }

        /// <summary>
        /// Implements the less than equal to comparison operator.
        /// </summary>
        /// <param name="can1">The first value.</param>
        /// <param name="can2">The second value.</param>
        /// <returns>True if either less than or equal to.</returns>
        public static bool operator <=(CanData can1, CanData can2)
        {
            return can1._data <= can2._data;
        }

        /// <summary>
        /// Implements the greater than equal to comparison operator.
        /// </summary>
        /// <param name="can1">The first value.</param>
        /// <param name="can2">The second value.</param>
        /// <returns>True if either greater than or equal to.</returns>
        public static bool operator >=(CanData can1, CanData can2)
        {
            return can1._data >= can2._data;
        }

        /// <summary>
        /// Compares this value with another one.
        /// </summary>
        /// <param name="other">The value to compare with.</param>
        /// <returns>The relative order of the two values.</returns>
        public int CompareTo(CanData other)
        {
            // double.CompareTo treats NaN as equal to NaN and orders it before every other value,
            // unlike the comparison operators.
            return _data.CompareTo(other._data);
        }
        #endregion Comparison Members
    }
}

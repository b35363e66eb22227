using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Defines a Melmevo data element that holds a value.
    /// </summary>
    public class MelmevoData : IEquatable<MelmevoData>, IComparable<MelmevoData>
    {
        /// <summary>
        /// Local data
        /// </summary>
        protected double _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="MelmevoData"/> class.
        /// </summary>
        public MelmevoData() { _data = 0; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MelmevoData"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public MelmevoData(double value) { _data = value; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MelmevoData"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public MelmevoData(string value) { _data = double.TryParse(value, out double val) ? val : 0; }

        /// <summary>
        /// Performs an implicit conversion from <see cref="double"/> to <see cref="MelmevoData"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator MelmevoData(double value) => new MelmevoData(value);

        /// <summary>
        /// Performs an implicit conversion from <see cref="MelmevoData"/> to double.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator double(MelmevoData value) => value._data;

        /// <summary>
        /// Performs an implicit conversion from <see cref="int"/> to <see cref="MelmevoData"/>
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator MelmevoData(int value) => new MelmevoData(value);

        /// <summary>
        /// Determines whether the specified <see cref="object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) => obj is MelmevoData other ? Equals(other) : _data.Equals(obj);

        /// <summary>
        /// Determines whether the specified <see cref="MelmevoData"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="MelmevoData"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="MelmevoData"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MelmevoData other) => other != null && _data == other._data;

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="value1">The first value to compare.</param>
        /// <param name="value2">The second value to compare.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(MelmevoData value1, MelmevoData value2)
        {
            // ReferenceEquals is used here and on the next check because == on two MelmevoData
            // operands would call back into this operator and recurse without end. This check also
            // makes null == null true.
            if (ReferenceEquals(value1, value2))
            {
                // The same instance always counts as equal, even when it holds NaN, although
                // Equals(this) returns false for NaN because it compares with double ==.
                return true;
            }

            // After the check above, at most one side can be null. A null and a non-null value are
            // never equal, and the instance Equals is never called on a null receiver.
            if (ReferenceEquals(value1, null) || ReferenceEquals(value2, null))
            {
                return false;
            }

            // Both sides are non-null here. The values are compared with double ==, so 0.0 and
            // -0.0 are equal, and two different instances that both hold NaN are not.
            return value1.Equals(value2);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="value1">The first value to compare.</param>
        /// <param name="value2">The second value to compare.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(MelmevoData value1, MelmevoData value2) => !(value1 == value2);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode() => _data.GetHashCode();

        /// <summary>
        /// Implementation of the operator &lt;.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <returns>True if value 1 is less than the second value.</returns>
        public static bool operator <(MelmevoData value1, MelmevoData value2) => value1._data < value2._data;

        /// <summary>
        /// Implementation of the operator &gt;.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <returns>True if value 1 is greater than the second value.</returns>
        public static bool operator >(MelmevoData value1, MelmevoData value2) => value1._data > value2._data;

        /// <summary>
        /// Implementation of the operator &lt;=.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <returns>True if value 1 is less than or equal to the second value.</returns>
        public static bool operator <=(MelmevoData value1, MelmevoData value2) => value1._data <= value2._data;

        /// <summary>
        /// Implementation of the operator &gt;=.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <returns>True if value 1 is greater than or equal to the second value.</returns>
        public static bool operator >=(MelmevoData value1, MelmevoData value2) => value1._data >= value2._data;

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>CompareTo result.</returns>
        public int CompareTo(MelmevoData other) => _data.CompareTo(other._data);

        /// <summary>
        /// Parses the specified string.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <returns>MelmevoData from string.</returns>
        public static MelmevoData Parse(string s) => (MelmevoData)double.Parse(s);

        /// <summary>
        /// Tries the parse.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <param name="result">The data result.</param>
        /// <returns>Try parse result.</returns>
        public static bool TryParse(string s, out MelmevoData result)
        {
            // double.TryParse reads the text with the current culture, so whether a comma or a dot
            // is the decimal separator depends on the machine. Null or empty input returns false
            // instead of throwing.
            bool ret = double.TryParse(s, out double value);
            // On failure the result is a new instance holding 0 rather than null, so callers can
            // use it without a null check. This matches the string constructor's fallback. Because
            // a failed parse and the text "0" give the same value, only the return value tells
            // them apart.
            result = ret ? value : 0d;
            // Callers must test this flag before trusting the result.
            return ret;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString() => _data.ToString();
    }
}

using System;
using System.Linq;
using Melmevo;
using Melmevo.DataSource;
using Melmevo.DataSource.Properties;

namespace Melmevo.DataSource
{
    /// <summary>Solution Type for GPS refinement</summary>
    public partial struct SolutionType : IEquatable<SolutionType>, IComparable<SolutionType>
    {
        /// <summary>
        /// Stores the Solution Type value as a integer
        /// </summary>
        private int _data;

        /// <summary>
        /// Initializes a new instance of the <see cref = "SolutionType" /> structure.
        /// </summary>
        /// <param name = "value">The value.</param>
        public SolutionType(int value)
        {
            // Any int is accepted. Codes outside -1 to 5 are kept as given and display as Unknown.
            _data = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref = "SolutionType" /> structure.
        /// </summary>
        /// <param name = "value">The value.</param>
        public SolutionType(String value)
        {
            var tempValue = default(int);

            // Null, empty or non-numeric text becomes 0, which displays as NoSolution rather than
            // NoData.
            if (int.TryParse(value, out tempValue))
            {
                _data = tempValue;
            }
            else
            {
                _data = 0;
            }
        }

        /// <summary>
        /// Performs an implicit conversion from a <see cref = "Int32" /> to a <see cref = "SolutionType" />.
        /// </summary>
        /// <param name = "value">The value.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator SolutionType(Int32 value)
        {
            return (new SolutionType(value));
        }

        /// <summary>
        /// Performs an implicit conversion from a <see cref = "SolutionType" /> to a <see cref = "Int32" />.
        /// </summary>
        /// <param name = "value">The value.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator Int32(SolutionType value)
        {
            // Exposes the raw code, including values that ToString shows as Unknown.
            return (value._data);
        }

        /// <summary>
        /// Returns the value as a string formatted using defualt values
        /// </summary>
        /// <returns>The value as a string</returns>
        public override string ToString()
        {
            // Code-to-text table for display. The texts come from resources, so adding a code
            // means adding both a case here and a resource string.
            switch (_data)
            {
                case -1:
                    return Resources.NoData;
                case 0:
                    return Resources.NoSolution;
                case 1:
                    return Resources.StandAlone;
                case 2:
                    return Resources.CodeDiff;
                case 3:
                    return Resources.RTKFloat;
                case 4:
                    return Resources.RTKFixed;
                case 5:
                    return Resources.FixedPos;
                default:
                    return Resources.Unknown;
            }
        }

        /// <summary>Returns the hash code for the value.</summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // An Int32 hash is the value itself, so it agrees with the code-based equality.
            return _data.GetHashCode();
        }

        /// <summary>Determines whether the specified <see cref="Object" /> is equal to the current <see cref="Object" />.</summary>
        /// <param name="obj">The <see cref="Object" /> to compare with the current <see cref="Object" />.</param>
        /// <returns><see langword="true" /> if the specified <see cref="Object" /> is equal to the current <see cref="Object" />; otherwise, <see langword="false" />.</returns>
        public override bool Equals(Object obj)
        {
            return obj is SolutionType && Equals((SolutionType)obj);
        }

        /// <summary>Indicates whether the current value is equal to another value of the same type.</summary>
        /// <param name="other">The value to compare with the current value.</param>
        /// <returns><see langword="true" /> if the current value is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false" />.</returns>
        public bool Equals(SolutionType other)
        {
            // Equality compares codes only. A value built from "abc" equals one built from "0",
            // because both hold 0.
            return (_data == other._data);
        }

        /// <summary>Equalitys the operator.</summary>
        /// <param name="solutionType1">The solutionType1.</param>
        /// <param name="solutionType2">The solutionType2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(SolutionType solutionType1, SolutionType solutionType2)
        {
            // Both equality operators go through Equals(SolutionType), so they always agree with
            // it.
            return solutionType1.Equals(solutionType2);
        }

        /// <summary>Inequalitys the operator.</summary>
        /// <param name="solutionType1">The solutionType1.</param>
        /// <param name="solutionType2">The solutionType2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(SolutionType solutionType1, SolutionType solutionType2)
        {
            return !solutionType1.Equals(solutionType2);
        }

        /// <summary>Determines whether the first value is less than the other value.</summary>
        /// <param name="solutionType1">The value to compare.</param>
        /// <param name="solutionType2">The value to compare to.</param>
        /// <returns><see langword="true" /> if solutionType1 is less than solutionType2; otherwise, <see langword="false" />.</returns>
        public static bool operator <(SolutionType solutionType1, SolutionType solutionType2)
        {
            // Ordering uses the raw code, so NoData (-1) sorts before NoSolution (0), and codes
            // shown as Unknown sort by their number.
            return (solutionType1._data < solutionType2._data);
        }

        /// <summary>Determines whether the first value is greater than the other value.</summary>
        /// <param name="solutionType1">The value to compare.</param>
        /// <param name="solutionType2">The value to compare to.</param>
        /// <returns><see langword="true" /> if solutionType1 is greater than solutionType2; otherwise, <see langword="false" />.</returns>
        public static bool operator >(SolutionType solutionType1, SolutionType solutionType2)
        {
            return (solutionType1._data > solutionType2._data);
        }

        /// <summary>Determines whether the first value is less than or equal to the other value.</summary>
        /// <param name="solutionType1">The value to compare.</param>
        /// <param name="solutionType2">The value to compare to.</param>
        /// <returns><see langword="true" /> if solutionType1 is less than or equal to solutionType2; otherwise, <see langword="false" />.</returns>
        public static bool operator <=(SolutionType solutionType1, SolutionType solutionType2)
        {
            return (solutionType1._data <= solutionType2._data);
        }

        /// <summary>Determines whether the first value is greater than or equal to the other value.</summary>
        /// <param name="solutionType1">The value to compare.</param>
        /// <param name="solutionType2">The value to compare to.</param>
        /// <returns><see langword="true" /> if solutionType1 is greater than or equal to solutionType2; otherwise, <see langword="false" />.</returns>
        public static bool operator >=(SolutionType solutionType1, SolutionType solutionType2)
        {
            return (solutionType1._data >= solutionType2._data);
        }

        /// <summary>Compares the current <see cref="SolutionType" /> instance to another SolutionType value.</summary>
        /// <param name="other">The other <see cref="SolutionType" /> instance to compare.</param>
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
        public int CompareTo(SolutionType other)
        {
            // Gives the same ordering as the comparison operators.
            return _data.CompareTo(other._data);
        }
    }
}

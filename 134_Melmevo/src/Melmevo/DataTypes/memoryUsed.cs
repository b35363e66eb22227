namespace Melmevo.DataTypes
{
    /// <summary>
    /// Represents a memory used value
    /// </summary>
    public struct memoryUsed
    {
        /// <summary>
        /// The actual data held by the data type.
        /// </summary>
        private double data;

        /// <summary>
        /// This is the class' constructor.
        /// </summary>
        /// <param name="value">A memory used value as a double</param>
        public memoryUsed(double value) { this.data = value; }

        /// <summary>
        /// Implicit cast for memory used.
        /// </summary>
        /// <param name="value">A memory used value to convert</param>
        /// <returns>A memoryUsed value</returns>
        public static implicit operator memoryUsed(double value)
        {
            // Any double is accepted, including negative values; nothing is checked.
            return new memoryUsed(value);
        }

        /// <summary>
        /// Implicit cast for memory used.
        /// </summary>
        /// <param name="value">A memoryUsed</param>
        /// <returns>A double</returns>
        public static implicit operator double(memoryUsed value)
        {
            return value.data;
        }

        /// <summary>
        /// A straight forward ToString Overridden ToString. Display as string in specified format using default units
        /// </summary>
        /// <returns>A string in the required format</returns>
        public override string ToString()
        {
            // Always two decimals, with no unit, padding or thousands separators. For example,
            // 1234.5 prints "1234.50". The decimal separator follows the current culture.
            return data.ToString("0.00");
        }
    }
}

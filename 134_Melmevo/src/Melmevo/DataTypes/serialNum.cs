namespace Melmevo.DataTypes
{
    /// <summary>
    /// Represents a serial number data type
    /// </summary>
    public struct serialNum
    {
        /// <summary>
        /// The actual data held by the data type.
        /// </summary>
        private int data;

        /// <summary>
        /// This is the class' constructor.
        /// </summary>
        /// <param name="value">A serial number value as an int</param>
        public serialNum(int value) { this.data = value; }

        /// <summary>
        /// Implicit cast for serial number.
        /// </summary>
        /// <param name="value">A serial number value to convert</param>
        /// <returns>A serialNum value</returns>
        public static implicit operator serialNum(int value)
        {
            // Any int is accepted, including zero and negative values.
            return new serialNum(value);
        }

        /// <summary>
        /// Implicit cast for serial number.
        /// </summary>
        /// <param name="value">A serialNum</param>
        /// <returns>An int</returns>
        public static implicit operator int(serialNum value)
        {
            return value.data;
        }

        /// <summary>
        /// A straight forward ToString Overridden ToString. Display as string in specified format using default units
        /// </summary>
        /// <returns>A string in the required format</returns>
        public override string ToString()
        {
            // Pads to at least six digits and never truncates. For example, 42 prints "000042",
            // 1234567 prints "1234567", and -42 prints "-000042".
            return data.ToString("000000");
        }
    }
}

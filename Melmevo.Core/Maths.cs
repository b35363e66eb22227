namespace Melmevo.Core
{
    /// <summary>
    /// Number helpers shared by the suite.
    /// </summary>
    public static class Maths
    {
        /// <summary>
        /// The value with its bytes in reverse order (0x1234 gives 0x3412).
        /// </summary>
        public static short ByteSwap(short value) => (short)ByteSwap((ushort)value);

        public static ushort ByteSwap(ushort value) => (ushort)((value << 8) | (value >> 8));

        public static int ByteSwap(int value) => (int)ByteSwap((uint)value);

        public static uint ByteSwap(uint value) =>
            (value << 24) | ((value & 0xFF00) << 8) | ((value >> 8) & 0xFF00) | (value >> 24);
    }
}

using Melmevo.Core;

namespace Melmevo.VBox.Setup.DataTypes
{
    /// <summary>
    /// This class stores all the byte swapped versions of the normal data types so that they can be
    /// allocated in structures where they must follow the same size and alignment as the unmanaged version.
    /// Note that floating point types are also byte swapped (+ve values only). Managed and unmanaged versions
    /// treat floating point data differently.
    /// </summary>
    public class ByteSwapped
    {
        #region Internal Data Types



        /// <summary>
        /// Byte swapped double
        /// </summary>
        public struct Double
        {
            /// <summary>
            /// The constructor is private so a value can only enter through the implicit
            /// conversion, which swaps first; this keeps the stored field always in swapped order.
            /// </summary>
            private Double(double value)
            {
                this.data = value;
            }

            /// <summary>
            /// Reading swaps back, so code using the field sees a normal double while the struct's
            /// memory holds the reversed byte order.
            /// </summary>
            public static implicit operator double(Double value)
            {
                return value.data.ByteSwap();
            }

            /// <summary>
            /// For example, the bytes 01 02 03 04 05 06 07 08 are stored as 08 07 06 05 04 03 02
            /// 01.
            /// </summary>
            public static implicit operator Double(double value)
            {
                return new Double(value.ByteSwap());
            }

            /// <summary>
            /// Formats the unswapped value so debugging output shows the real number rather than
            /// the raw stored bits.
            /// </summary>
            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            /// <summary>
            /// This single field is the whole struct, so its size and alignment match a plain
            /// double inside a sequential layout.
            /// </summary>
            private double data;
        }

        /// <summary>
        /// Byte swapped sigle precision float
        /// </summary>
        public struct Single
        {
            /// <summary>
            /// Private for the same reason as Double: the stored float is always already byte
            /// swapped.
            /// </summary>
            private Single(float value)
            {
                this.data = value;
            }

            public static implicit operator float(Single value)
            {
                return value.data.ByteSwap();
            }

            /// <summary>
            /// A swapped float can read as a different or non-finite number if used directly, so
            /// always convert through these operators.
            /// </summary>
            public static implicit operator Single(float value)
            {
                return new Single(value.ByteSwap());
            }

            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            private float data;
        }

        /// <summary>
        /// Byte swapped 64 bit signed integer 
        /// </summary>
        public struct Int64
        {
            /// <summary>
            /// Same pattern for 64 bit integers: eight bytes stored reversed, for example 1 is
            /// stored with the 01 byte last.
            /// </summary>
            private Int64(long value)
            {
                this.data = value;
            }

            public static implicit operator long(Int64 value)
            {
                return value.data.ByteSwap();
            }

            public static implicit operator Int64(long value)
            {
                return new Int64(value.ByteSwap());
            }

            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            private long data;
        }

        /// <summary>
        /// Byte swapped 64 bit unsigned integer 
        /// </summary>
        public struct UInt64
        {
            private UInt64(ulong value)
            {
                this.data = value;
            }

            public static implicit operator ulong(UInt64 value)
            {
                return value.data.ByteSwap();
            }

            public static implicit operator UInt64(ulong value)
            {
                return new UInt64(value.ByteSwap());
            }

            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            private ulong data;
        }

        /// <summary>
        /// Byte swapped 32 bit signed integer 
        /// </summary>
        public struct Int32
        {
            /// <summary>
            /// For a 32 bit value, 1 is held as the bytes 00 00 00 01 reversed from the native
            /// little-endian order.
            /// </summary>
            private Int32(int value)
            {
                this.data = value;
            }

            public static implicit operator int(Int32 value)
            {
                return value.data.ByteSwap();
            }

            public static implicit operator Int32(int value)
            {
                return new Int32(value.ByteSwap());
            }

            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            private int data;
        }

        /// <summary>
        /// Byte swapped 32 bit unsigned integer 
        /// </summary>
        public struct UInt32
        {
            private UInt32(uint value)
            {
                this.data = value;
            }

            public static implicit operator uint(UInt32 value)
            {
                return value.data.ByteSwap();
            }

            public static implicit operator UInt32(uint value)
            {
                return new UInt32(value.ByteSwap());
            }

            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            private uint data;
        }

        /// <summary>
        /// Byte swapped 16 bit signed integer 
        /// </summary>
        public struct Int16
        {
            /// <summary>
            /// For a 16 bit value, 0x1234 is held internally as 0x3412.
            /// </summary>
            private Int16(short value)
            {
                this.data = value;
            }

            public static implicit operator short(Int16 value)
            {
                return value.data.ByteSwap();
            }

            public static implicit operator Int16(short value)
            {
                return new Int16(value.ByteSwap());
            }

            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            private short data;
        }

        /// <summary>
        /// Byte swapped 16 bit unsigned integer 
        /// </summary>
        public struct UInt16
        {
            private UInt16(ushort value)
            {
                this.data = value;
            }

            public static implicit operator ushort(UInt16 value)
            {
                return value.data.ByteSwap();
            }

            public static implicit operator UInt16(ushort value)
            {
                return new UInt16(value.ByteSwap());
            }

            public override string ToString()
            {
                return data.ByteSwap().ToString();
            }

            private ushort data;
        }

        #endregion Internal Data Types
    }
}

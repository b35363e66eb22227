/*
 * Wraps each built-in numeric type in a struct whose single private field holds the value after
 * Maths.ByteSwap has been applied. Assigning a plain number to a wrapper goes through the implicit
 * conversion, which swaps before storing. Reading it back as the plain type swaps again, and
 * ToString formats that read-back form. Together the two conversions let these fields be used as
 * ordinary numbers in code while their stored bytes stay in swapped order.
 */
using System;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup.DataTypes
{
    /// <summary>
    /// Inside this class the nested names Double, Single, Int32 and the rest hide the System types
    /// of the same name, which is why every member below spells its primitive with the C# keyword.
    /// </summary>
    public class _ByteSwapped
    {
        public struct Double
        {
            /// <summary>
            /// Stores its argument unchanged; it is private so callers can only build a value
            /// through the conversion below, which swaps first and so keeps data in swapped form.
            /// </summary>
            Double(double value) => data = value;
            static public implicit operator double(Double value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator Double(double value) => new Double(Melmevo.Core.Maths.ByteSwap(value));
            /// <summary>
            /// Formats the swapped-back value, so the text matches what converting to double gives
            /// rather than the raw stored field.
            /// </summary>
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            double data;
        };        
        public struct Single
        {
            Single(float value) => data = value;
            static public implicit operator float(Single value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator Single(float value) => new Single(Melmevo.Core.Maths.ByteSwap(value));
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            float data;
        };
        

        //Signed
        public struct Int64
        {
            Int64(long value) => data = value;
            static public implicit operator long(Int64 value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator Int64(long value) => new Int64(Melmevo.Core.Maths.ByteSwap(value));
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            long data;
        };
        //Unsigned
        public struct UInt64
        {
            UInt64(ulong value) => data = value;
            static public implicit operator ulong(UInt64 value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator UInt64(ulong value) => new UInt64(Melmevo.Core.Maths.ByteSwap(value));
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            ulong data;
        };
        //Signed
        public struct Int32
        {
            Int32(int value) => data = value;
            static public implicit operator int(Int32 value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator Int32(int value) => new Int32(Melmevo.Core.Maths.ByteSwap(value));
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            int data;
        };
        //Unsigned
        public struct UInt32 
        {
            UInt32(uint value) => data = value;
            static public implicit operator uint(UInt32 value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator UInt32(uint value) => new UInt32(Melmevo.Core.Maths.ByteSwap(value));
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            uint data;
        };
        //Signed
        public struct Int16
        {
            Int16(short value) => data = value;
            static public implicit operator short(Int16 value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator Int16(short value) => new Int16(Melmevo.Core.Maths.ByteSwap(value));
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            short data;
        };
        //Unsigned
        public struct UInt16
        {
            /// <summary>
            /// Signed and unsigned wrappers of the same width are separate types with no conversion
            /// between them, so going from UInt16 to Int16 means reading out a ushort and casting
            /// it.
            /// </summary>
            UInt16(ushort value) => data = value;
            static public implicit operator ushort(UInt16 value) => Melmevo.Core.Maths.ByteSwap(value.data);
            static public implicit operator UInt16(ushort value) => new UInt16(Melmevo.Core.Maths.ByteSwap(value));
            public override string ToString() => Melmevo.Core.Maths.ByteSwap(data).ToString();
            ushort data;
        };
    };    
}

/*
 * Serialises values into, and reads text out of, a flat byte buffer at offsets given by the
 * caller; the settings loaders use it to build a device configuration image. Numeric writers store
 * the least significant byte first. The integer writers can first pass the value through
 * Maths.ByteSwap. The float and double writers take their bytes from the Union and doubleUnion
 * types after setting their data field. The float, double and integer writers do nothing for a
 * negative address, so an address lookup that returns -1 becomes a no-op.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using System.Text;

namespace Melmevo.SetupApi
{
    using System;

    internal static partial class Helper
    {
        /// <summary>
        /// Reads length bytes from address and maps each byte to the char with the same code
        /// (0–255). A zero-padded field therefore keeps its trailing '\0' characters instead of
        /// being trimmed.
        /// </summary>
        internal static string GetStringData(int length, byte[] data, int address)
        {
            StringBuilder builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(Convert.ToChar(data[address + i]));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Stores the eight bytes of value at address..address+7, least significant first, as read
        /// from the doubleUnion byte fields.
        /// </summary>
        internal static void SetDouble64Data(double value, ref byte[] data, int address)
        {
            if (address >= 0)
            {
                doubleUnion union = new doubleUnion { data = value };
                data[address++] = union.b0_LSB;
                data[address++] = union.b1;
                data[address++] = union.b2;
                data[address++] = union.b3;
                data[address++] = union.b4;
                data[address++] = union.b5;
                data[address++] = union.b6;
                data[address++] = union.b7_MSB;
            }
        }

        /// <summary>
        /// Same scheme as SetDouble64Data with four bytes, at address..address+3.
        /// </summary>
        internal static void SetFloat32Data(float value, ref byte[] data, int address)
        {
            if (address >= 0)
            {
                Union union = new Union { data = value };
                data[address++] = union.b0_LSB;
                data[address++] = union.b1;
                data[address++] = union.b2;
                data[address++] = union.b3_MSB;
            }
        }

        /// <summary>
        /// Writes two bytes, low byte first: 0x1234 is stored as 0x34 then 0x12. With swapBytes the
        /// value goes through Maths.ByteSwap before that.
        /// </summary>
        internal static void SetInt16Data(short value, ref byte[] data, int address, bool swapBytes = false)
        {
            if (address >= 0)
            {
                if (swapBytes)
                {
                    value = Maths.ByteSwap(value);
                }

                for (int i = 0; i < 2; i++)
                {
                    data[address++] = (byte)value;
                    value >>= 8;
                }
            }
        }

        /// <summary>
        /// Read-modify-write of one bit in the four-byte word at address. The bytes are loaded into
        /// the Union, bit bitPosition of temp is set or cleared, and all four bytes are written
        /// back. C# masks an int shift count to five bits, so bitPosition 32 acts as 0 and 33 as 1.
        /// </summary>
        internal static void SetInt32BitFlag(bool value, int bitPosition, ref byte[] data, int address)
        {
            Union union = new Union
            {
                b0_LSB = data[address],
                b1 = data[address + 1],
                b2 = data[address + 2],
                b3_MSB = data[address + 3]
            };
            union.temp = value ? union.temp | (1 << bitPosition) : union.temp & ~(1 << bitPosition);
            data[address++] = union.b0_LSB;
            data[address++] = union.b1;
            data[address++] = union.b2;
            data[address++] = union.b3_MSB;
        }

        /// <summary>
        /// Same layout as SetInt16Data with four bytes: 0x11223344 is written as 44 33 22 11.
        /// </summary>
        internal static void SetInt32Data(int value, ref byte[] data, int address, bool swapBytes = false)
        {
            if (address >= 0)
            {
                if (swapBytes)
                {
                    value = Maths.ByteSwap(value);
                }

                for (int i = 0; i < 4; i++)
                {
                    data[address++] = (byte)value;
                    value >>= 8;
                }
            }
        }

        /// <summary>
        /// Always writes exactly length bytes. Each char is truncated to its low 8 bits. Once value
        /// runs out, the rest of the field is zero-filled, and a longer value is cut off at length.
        /// </summary>
        internal static void SetStringData(string value, int length, ref byte[] data, int address)
        {
            for (int i = 0; i < length; i++)
            {
                data[address++] = i < value.Length ? (byte)value[i] : Convert.ToByte(0);
            }
        }
    }
}

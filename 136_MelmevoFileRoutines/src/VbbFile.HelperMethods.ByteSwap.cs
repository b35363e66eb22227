using System;
using System.Runtime.CompilerServices;
using System.IO.MemoryMappedFiles;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Class to encapsulate routines to load and save data from .dvbbin files.
    /// </summary>
    namespace MelmevoDataFile
    {
        /// <summary>
        /// Class to encapsulate a .vbb file.
        /// </summary>
        public partial class VbbFile
        {
            internal partial class HelperMethods
            {
                /// <summary>
                /// Reads a DateTime at Index and moves Index past the bytes it consumed, because
                /// the index is passed by ref.
                /// </summary>
                internal delegate DateTime GetEndianCorrectDateTimeV2(MemoryMappedViewAccessor accessor, ref long Index);

                /// <summary>
                /// This delegate is used to point to the correct endian version when
                /// using a byte array
                /// </summary>
                /// <param name="data"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                internal delegate double GetEndianCorrectedChannelValueAsDoubleFromByteArray(byte[] data, int index, DataType dataType);

                /// <summary>
                /// This delegate is used to point to the correct endian version when
                /// dealing with a Group Record.
                /// </summary>
                /// <param name="data"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                internal delegate double GetEndianCorrectedChannelValueAsDoubleFromGroupRecord(GroupRecord data, int index, DataType dataType);

                /// <summary>
                /// This delegate is used to point to the correct endian version when
                /// using the memory mapped view accessor
                /// </summary>
                /// <param name="accessor"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                internal delegate double GetEndianCorrectedChannelValueAsDoubleFromMemoryMappedViewAccessor(MemoryMappedViewAccessor accessor, long index, DataType dataType);

                /// <summary>
                /// This routine gets the data value of a variable type from the data byte
                /// array at the required index ByteSwaping it in the process if required.
                /// </summary>
                /// <param name="data"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                private static double GetChannelValueAsDoubleFromByteArrayByteSwap(byte[] data, int index, DataType dataType)
                {
                    // NaN is the result for None, String and any type with no case here, such as
                    // ByteArray. Callers must test for NaN, since zero is a valid reading.
                    double returnValue = double.NaN;

                    // BitConverter reads in the machine's own byte order, so each case reads the
                    // raw value first and then reverses its bytes.
                    switch (dataType)
                    {
                        case DataType.None:
                        case DataType.String:
                            break;
                        case DataType.Byte:
                            returnValue = data[index++];
                            break;
                        case DataType.UInt16:
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToUInt16(data, index));
                            index += 2;
                            break;
                        case DataType.Int16:
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToInt16(data, index));
                            index += 2;
                            break;
                        case DataType.UInt32:
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToUInt32(data, index));
                            index += 4;
                            break;
                        case DataType.Int32:
                        // Time has the same four-byte layout as Int32. It is returned as the raw
                        // millisecond count, not scaled to seconds.
                        case DataType.Time:
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToInt32(data, index));
                            index += 4;
                            break;
                        case DataType.DateTime:
                            // A DateTime has no double form here, so callers must read it through
                            // the DateTime reader instead.
                            throw new ArgumentException(string.Format("GetChannelValueAsDoubleFromGroupRecordByteSwap : {0} not supported", dataType));
                        case DataType.UInt64:
                            // 64-bit integers are widened to double. Values above 2^53 lose their
                            // low digits.
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToUInt64(data, index));
                            index += 8;
                            break;
                        case DataType.Int64:
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToInt64(data, index));
                            index += 8;
                            break;
                        case DataType.Single:
                            // Floats are reversed through Core.Maths.ByteSwap after BitConverter
                            // has read the raw bytes.
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToSingle(data, index));
                            index += 4;
                            break;
                        case DataType.Double:
                            returnValue = Core.Maths.ByteSwap(BitConverter.ToDouble(data, index));
                            index += 8;
                            break;
                        default:
                            break;
                    }
                    return returnValue;
                }

                /// <summary>
                /// This routine gets the data value of a variable type from the data byte
                /// array at the required index NOT ByteSwaping it in the process if required.
                /// </summary>
                /// <param name="data"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                private static double GetChannelValueAsDoubleFromGroupRecordNoByteSwap(GroupRecord data, int index, DataType dataType)
                {
                    // The index is an offset into the group record's FileData array, not into the
                    // file.
                    return GetChannelValueAsDoubleFromByteArrayNoByteSwap(data.FileData, index, dataType);
                }

                /// <summary>
                /// This routine gets the data value of a variable type from the data byte
                /// array at the required index NOT ByteSwaping it in the process.
                /// </summary>
                /// <param name="data"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                private static double GetChannelValueAsDoubleFromByteArrayNoByteSwap(byte[] data, int index, DataType dataType)
                {
                    // NaN marks a type that cannot be read as a number, which matches the
                    // byte-swapping reader.
                    double returnValue = double.NaN;

                    // The bytes are taken in machine order unchanged, so this reader only suits
                    // files whose byte order matches the machine's.
                    switch (dataType)
                    {
                        case DataType.None:
                        case DataType.String:
                            break;
                        case DataType.Byte:
                            returnValue = data[index++];
                            break;
                        case DataType.UInt16:
                            returnValue = BitConverter.ToUInt16(data, index);
                            index += 2;
                            break;
                        case DataType.Int16:
                            returnValue = BitConverter.ToInt16(data, index);
                            index += 2;
                            break;
                        case DataType.UInt32:
                            returnValue = BitConverter.ToUInt32(data, index);
                            index += 4;
                            break;
                        case DataType.Int32:
                        case DataType.Time:
                            returnValue = BitConverter.ToInt32(data, index);
                            index += 4;
                            break;
                        case DataType.DateTime:
                            throw new ArgumentException(string.Format("GetChannelValueAsDoubleFromGroupRecordNoByteSwap : {0} not supported", dataType));
                        case DataType.UInt64:
                            returnValue = BitConverter.ToUInt64(data, index);
                            index += 8;
                            break;
                        case DataType.Int64:
                            returnValue = BitConverter.ToInt64(data, index);
                            index += 8;
                            break;
                        case DataType.Single:
                            returnValue = BitConverter.ToSingle(data, index);
                            index += 4;
                            break;
                        case DataType.Double:
                            returnValue = BitConverter.ToDouble(data, index);
                            index += 8;
                            break;
                        default:
                            break;
                    }
                    return returnValue;
                }

                /// <summary>
                /// This delegate is used to point to the correct endian version when
                /// using a byte array
                /// </summary>
                /// <param name="data"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                internal delegate object GetEndianCorrectedChannelValueFromByteArray(byte[] data, ref int index, DataType dataType);

                /// <summary>
                /// This delegate is used to point to the correct endian version when
                /// using the memory mapped view accessor
                /// </summary>
                /// <param name="accessor"></param>
                /// <param name="index"></param>
                /// <param name="dataType"></param>
                /// <returns></returns>
                internal delegate object GetEndianCorrectedChannelValueFromMemoryMappedViewAccessor(MemoryMappedViewAccessor accessor, ref long index, DataType dataType);

                /// <summary>
                /// These static delegates choose the byte order for every caller at once and start
                /// on the non-swapping readers. Changing one affects every file read through it.
                /// </summary>
                internal static GetEndianCorrectedChannelValueAsDoubleFromByteArray GetCurrentChannelValueAsDoubleFromByteArray = new GetEndianCorrectedChannelValueAsDoubleFromByteArray(GetChannelValueAsDoubleFromByteArrayNoByteSwap);

                /// <summary>
                /// Group record reads have their own delegate, so it must be set to the same byte
                /// order as the byte-array delegate.
                /// </summary>
                internal static GetEndianCorrectedChannelValueAsDoubleFromGroupRecord GetCurrentChannelValueAsDouble = new GetEndianCorrectedChannelValueAsDoubleFromGroupRecord(GetChannelValueAsDoubleFromGroupRecordNoByteSwap);

                /// <summary>
                /// This routine reverses the bytes of the two byte unsigned integer passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static UInt16 ReverseBytes(UInt16 input) => (ushort)(((input & 0x00FF) << 8) | ((input & 0xFF00) >> 8));

                /// <summary>
                /// This routine reverses the bytes of the two byte signed integer passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static Int16 ReverseBytes(Int16 input) => (short)(((input & 0x00FF) << 8) | ((input & 0xFF00) >> 8));

                /// <summary>
                /// This routine reverses the bytes of the four byte unsigned integer passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static UInt32 ReverseBytes(UInt32 input) => ((input & 0x000000FF) << 24) |
                                          ((input & 0x0000FF00) << 8) |
                                          ((input & 0x00FF0000) >> 8) |
                                          ((input & 0xFF000000) >> 24);

                /// <summary>
                /// This routine reverses the bytes of the four byte signed integer passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static int ReverseBytes(int input) => (int)(((input & 0x000000FF) << 24) |
                                         ((input & 0x0000FF00) << 8) |
                                         ((input & 0x00FF0000) >> 8) |
                                         ((input & 0xFF000000) >> 24));

                /// <summary>
                /// This routine reverses the bytes of the eight byte unsigned integer passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static UInt64 ReverseBytes(ulong input) => ((input & 0x00000000000000FF) << 56) |
                                          ((input & 0x000000000000FF00) << 40) |
                                          ((input & 0x0000000000FF0000) << 24) |
                                          ((input & 0x00000000FF000000) << 8) |
                                          ((input & 0x000000FF00000000) >> 8) |
                                          ((input & 0x0000FF0000000000) >> 24) |
                                          ((input & 0x00FF000000000000) >> 40) |
                                          ((input & 0xFF00000000000000) >> 56);

                /// <summary>
                /// This routine reverses the bytes of the eight byte signed integer passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static long ReverseBytes(long input)
                {
                    // Reversing the whole eight-byte array turns 0x0102030405060708 into
                    // 0x0807060504030201.
                    byte[] data = BitConverter.GetBytes(input);
                    Array.Reverse(data);
                    return BitConverter.ToInt64(data, 0);
                }

                /// <summary>
                /// This routine reverses the bytes of the four byte float passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static float ReverseBytes(float input) => (float)Core.Maths.ByteSwap(input);

                /// <summary>
                /// This routine reverses the bytes of the eight byte double passed to it
                /// </summary>
                /// <param name="input"></param>
                /// <returns></returns>
                private static double ReverseBytes(double input) => Core.Maths.ByteSwap(input);

                /// <summary>
                /// Decodes a LEB128 integer, where the low seven-bit group comes first and a set
                /// top bit means another byte follows. For example, E5 8E 26 gives 101 + 14·128 +
                /// 38·16384 = 624485. Index is left just past the last byte.
                /// </summary>
                private static int LEB128ToInteger(MemoryMappedViewAccessor accessor, ref long index)
                {
                    int result = 0, read = 0, count = 0;
                    do
                    {
                        read = accessor.ReadByte(index++);
                        // Multiplication binds tighter than the shift, so each group is shifted by
                        // 7·count bits.
                        result += (read & 0x7f) << 7 * count++;
                    } while ((read & 0x80) == 0x80);
                    return result;
                }

                /// <summary>
                /// Decodes a VLQ integer, where the high seven-bit group comes first. For example,
                /// 81 00 gives 1·128 + 0 = 128. Index is left just past the last byte.
                /// </summary>
                private static int VLQToInteger(MemoryMappedViewAccessor accessor, ref long index)
                {
                    int Value = 0;
                    int Data = 0;
                    do
                    {
                        // Shifting before adding each byte leaves the first byte read in the
                        // highest position.
                        Value = Value << 7;
                        Data = accessor.ReadByte(index++);
                        Value += Data & 0x7F;
                    } while ((Data & 0x80) == 0x80);
                    return Value;
                }
            }
        }
    }
}

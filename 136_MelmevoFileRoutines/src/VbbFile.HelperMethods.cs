/*
 * Decodes numbers, strings, byte arrays and timestamps from a memory-mapped view or a byte array,
 * either in stored order or with bytes reversed. A HelperMethods instance holds delegate fields
 * that start at the non-swapping readers. The constructor repoints them to the swapping ones when
 * byteSwapRequired is set, so callers choose byte order once rather than on every read. Readers
 * that take index by ref advance it past what they consumed, so repeated calls walk through a
 * record field by field. Strings and byte arrays carry a variable-length size prefix: VLQ for
 * byte-swapped files and LEB128 otherwise.
 */
using System;
using System.Text;
using System.IO.MemoryMappedFiles;
using Melmevo.Setup.Eeprom;
using Melmevo.FileRoutines;
using Melmevo.Core;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.Utilities;

namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {    
    public partial class VbbFile : IDisposable
    {

      internal partial class HelperMethods
      {
        /// <summary>
        /// All five delegates default to non-swapping readers and keep them unless the constructor
        /// asks for swapping.
        /// </summary>
        internal GetEndianCorrectedChannelValueAsDoubleFromGroupRecord GetChannelValueAsDouble = GetChannelValueAsDoubleFromGroupRecordNoByteSwap;
        internal GetEndianCorrectedChannelValueAsDoubleFromMemoryMappedViewAccessor GetChannelValueAsDoubleFromAccessor = GetChannelValueAsDoubleFromAccessorNoByteSwap;
        internal GetEndianCorrectedChannelValueFromByteArray GetChannelValue = GetChannelValueFromByteArrayNoByteSwap;
        internal GetEndianCorrectedChannelValueFromMemoryMappedViewAccessor GetChannelValueFromAccessor = GetChannelValueFromAccessorNoByteSwap;
        internal GetEndianCorrectDateTimeV2 GetDateTimeV2 = GetDateTimeV2NoByteSwap;

        internal HelperMethods(bool byteSwapRequired, byte fileFormat)
        {
          // Besides the five delegates above, this also switches the two current-value readers to
          // their swapping versions.
          if (byteSwapRequired)
          {
            GetChannelValue = GetChannelValueFromByteArrayByteSwap;
            GetChannelValueFromAccessor = GetChannelValueFromAccessorByteSwap;
            GetChannelValueAsDouble = GetChannelValueAsDoubleFromGroupRecordByteSwap;
            GetChannelValueAsDoubleFromAccessor = GetChannelValueAsDoubleFromAccessorByteSwap;
            GetDateTimeV2 = GetDateTimeV2ByteSwap;

            GetCurrentChannelValueAsDouble = GetChannelValueAsDoubleFromGroupRecordByteSwap;
            GetCurrentChannelValueAsDoubleFromByteArray = GetChannelValueAsDoubleFromByteArrayByteSwap;

          }
        }

        /// <summary>
        /// Reads length bytes at index and advances index by length.
        /// </summary>
        internal static byte[] ReadByteArray(MemoryMappedViewAccessor accessor, int length, ref long index)
        {
          // With Capacity 100 and index 96, length 4 passes and length 5 throws. Because of the
          // length > 0 guard, a zero length always passes and returns an empty array with index
          // unchanged.
          if (length < 0 || (length > 0 && length > accessor.Capacity - index))
          {
            throw new ArgumentOutOfRangeException(nameof(length));
          }
          var byteArray = new byte[length];
          if (length > 0)
          {
            accessor.ReadArray(index, byteArray, 0, length);
            index += length;
          }
          return byteArray;
        }

        /// <summary>
        /// Reads a 7-byte timestamp, a 16-bit year followed by month, day, hour, minute and second
        /// as single bytes. index is passed by value, so callers must skip the 7 bytes themselves.
        /// </summary>
        internal static DateTime ReadDateTimeV1(MemoryMappedViewAccessor accessor, long index)
        {
          var fileVers = accessor.ReadInt16(index);
          // The year's byte order is detected from its sign. For example 0x07E5 stored reversed
          // reads as 0xE507, which is negative as Int16 and swaps back to 0x07E5. A reversed year
          // whose low byte is below 0x80 stays positive and is not corrected.
          if (fileVers < 0)
          {
            fileVers = Maths.ByteSwap(fileVers);
          }
          return new DateTime(fileVers,
                              accessor.ReadByte(index + 2),
                              accessor.ReadByte(index + 3),
                              accessor.ReadByte(index + 4),
                              accessor.ReadByte(index + 5),
                              accessor.ReadByte(index + 6));
        }

        internal static string ReadString(MemoryMappedViewAccessor accessor, bool isByteSwapped, ref long index)
        {
          // Byte-swapped files encode the string length as VLQ, the others as LEB128.
          var stringLength = isByteSwapped ?
                                VLQToInteger(accessor, ref index) :
                                LEB128ToInteger(accessor, ref index);
          // A zero or negative length returns an empty string, with index left just past the
          // prefix. Only trailing CR and LF are trimmed; other whitespace is kept.
          if (stringLength > 0)
          {
            byte[] byteArray = ReadByteArray(accessor, stringLength, ref index);
            return Encoding.UTF8.GetString(byteArray).TrimEnd(new[] { '\r', '\n' });
          }
          return "";
        }

        /// <summary>
        /// Reads one variable-length integer with the same byte-order rule as the ReadString length
        /// prefix, and advances index past it.
        /// </summary>
        internal static int UTF7ToInt(MemoryMappedViewAccessor accessor, bool isByteSwapped, ref long index)
        {
          return isByteSwapped ?
                      VLQToInteger(accessor, ref index) :
                      LEB128ToInteger(accessor, ref index);
        }

        /// <summary>
        /// Fixes the flag to true so the method fits the GetEndianCorrectDateTimeV2 delegate.
        /// </summary>
        private static DateTime GetDateTimeV2ByteSwap(MemoryMappedViewAccessor accessor, ref long index)
        {
          return EndianCorrectDateTimeV2(accessor, ref index, true);
        }

        /// <summary>
        /// Fixes the flag to false so the method fits the same delegate.
        /// </summary>
        private static DateTime GetDateTimeV2NoByteSwap(MemoryMappedViewAccessor accessor, ref long index)
        {
          return EndianCorrectDateTimeV2(accessor, ref index, false);
        }

        /// <summary>
        /// Reads 8 bytes and advances index by 8. The top two bits hold the DateTimeKind and the
        /// low 62 bits hold the ticks.
        /// </summary>
        private static DateTime EndianCorrectDateTimeV2(MemoryMappedViewAccessor accessor, ref long index, bool isByteSwapped)
        {
          var ticks = isByteSwapped ? Convert.ToUInt64(Maths.ByteSwap(accessor.ReadUInt64(index))) : accessor.ReadUInt64(index);
          index += 8;
          var timeZoneValue = (int)(ticks >> 62);
          // The top two bits give 0 to 3. Values 0, 1 and 2 are Unspecified, Utc and Local; 3 is
          // not a DateTimeKind and falls back to Unspecified.
          var allowabletimeZones = Enum.IsDefined(typeof(DateTimeKind), timeZoneValue);
          var kind = allowabletimeZones ? (DateTimeKind)timeZoneValue : DateTimeKind.Unspecified; // Binary filtering
          // The mask keeps only 62 bits, so ticks are never negative. Ticks above
          // DateTime.MaxValue.Ticks still make the DateTime constructor throw.
          return new DateTime((long) (ticks & 0x3FFFFFFFFFFFFFFF), kind);
        }

        /// <summary>
        /// Reads one value of dataType at index, reverses its bytes and widens it to double. index
        /// is passed by value, so its increments stay local and callers must advance their own
        /// position. None and any type not listed return NaN. DateTime throws ArgumentException.
        /// 64-bit integers above 2^53 lose precision once widened.
        /// </summary>
        private static double GetChannelValueAsDoubleFromAccessorByteSwap(MemoryMappedViewAccessor accessor, long index, DataType dataType)
        {
          double returnValue = double.NaN;
          switch (dataType)
          {
            case DataType.None:
              {
                break;
              }
            case DataType.Byte:
              {
                // A single byte has no order to reverse.
                returnValue = accessor.ReadByte(index++);
                break;
              }
            case DataType.UInt16:
              {
                returnValue = Maths.ByteSwap(accessor.ReadUInt16(index));
                index += 2;
                break;
              }
            case DataType.Int16:
              {
                returnValue = Maths.ByteSwap(accessor.ReadInt16(index));
                index += 2;
                break;
              }
            case DataType.UInt32:
              {
                returnValue = Maths.ByteSwap(accessor.ReadUInt32(index));
                index += 4;
                break;
              }
            // Time is stored like Int32, as a signed 32-bit integer.
            case DataType.Int32:
            case DataType.Time:
              {
                returnValue = Maths.ByteSwap(accessor.ReadInt32(index));
                index += 4;
                break;
              }
            case DataType.DateTime:
              {
                throw new ArgumentException(string.Format("GetChannelValueAsDoubleFromAccessorByteSwap : {0} not supported", dataType.ToString()));
              }
            case DataType.UInt64:
              {
                returnValue = Maths.ByteSwap(accessor.ReadUInt64(index));
                index += 8;
                break;
              }
            case DataType.Int64:
              {
                returnValue = Maths.ByteSwap(accessor.ReadInt64(index));
                index += 8;
                break;
              }
            case DataType.Single:
              {
                returnValue = Maths.ByteSwap(accessor.ReadSingle(index));
                index += 4;
                break;
              }
            case DataType.Double:
              {
                returnValue = Maths.ByteSwap(accessor.ReadDouble(index));
                index += 8;
                break;
              }
          }
          return returnValue;
        }

        /// <summary>
        /// Same dispatch as the swapping reader, but values are taken as read, without reversal.
        /// index is again by value, and unlisted types give NaN.
        /// </summary>
        private static double GetChannelValueAsDoubleFromAccessorNoByteSwap(MemoryMappedViewAccessor accessor, long index, DataType dataType)
        {
          double returnValue = double.NaN;
          switch (dataType)
          {
            case DataType.None:
              {
                break;
              }
            case DataType.Byte:
              {
                returnValue = accessor.ReadByte(index++);
                break;
              }
            case DataType.UInt16:
              {
                returnValue = accessor.ReadUInt16(index);
                index += 2;
                break;
              }
            case DataType.Int16:
              {
                returnValue = accessor.ReadInt16(index);
                index += 2;
                break;
              }
            case DataType.UInt32:
              {
                returnValue = accessor.ReadUInt32(index);
                index += 4;
                break;
              }
            case DataType.Int32:
            case DataType.Time:
              {
                returnValue = accessor.ReadInt32(index);
                index += 4;
                break;
              }
            case DataType.DateTime:
              {
                throw new ArgumentException(string.Format("GetChannelValueAsDoubleFromAccessorNoByteSwap : {0} not supported", dataType.ToString()));
              }
            case DataType.UInt64:
              {
                returnValue = accessor.ReadUInt64(index);
                index += 8;
                break;
              }
            case DataType.Int64:
              {
                returnValue = accessor.ReadInt64(index);
                index += 8;
                break;
              }
            case DataType.Single:
              {
                returnValue = accessor.ReadSingle(index);
                index += 4;
                break;
              }
            case DataType.Double:
              {
                returnValue = accessor.ReadDouble(index);
                index += 8;
                break;
              }
          }
          return returnValue;
        }

        /// <summary>
        /// Returns the value boxed in its own type rather than widened, and advances index by ref
        /// so consecutive calls read consecutive fields. Unlike the double readers, it also handles
        /// DateTime (the 7-byte V1 form), String and ByteArray. None and unlisted types return null
        /// and leave index where it was.
        /// </summary>
        private static object GetChannelValueFromAccessorByteSwap(MemoryMappedViewAccessor accessor, ref long index, DataType dataType)
        {
          object returnValue = null;
          switch (dataType)
          {
            case DataType.None:
              {
                break;
              }
            case DataType.Byte:
              {
                returnValue = accessor.ReadByte(index++);
                break;
              }
            case DataType.UInt16:
              {
                returnValue = Maths.ByteSwap(accessor.ReadUInt16(index));
                index += 2;
                break;
              }
            case DataType.Int16:
              {
                returnValue = Maths.ByteSwap(accessor.ReadInt16(index));
                index += 2;
                break;
              }
            case DataType.UInt32:
              {
                returnValue = Maths.ByteSwap(accessor.ReadUInt32(index));
                index += 4;
                break;
              }
            case DataType.Int32:
            case DataType.Time:
              {
                returnValue = Maths.ByteSwap(accessor.ReadInt32(index));
                index += 4;
                break;
              }
            case DataType.DateTime:
              {
                // ReadDateTimeV1 does not move index, so the 7 bytes are skipped here. The year's
                // byte order is corrected inside that method.
                returnValue = ReadDateTimeV1(accessor, index);
                index += 7;
                break;
              }
            case DataType.UInt64:
              {
                returnValue = Maths.ByteSwap(accessor.ReadUInt64(index));
                index += 8;
                break;
              }
            case DataType.Int64:
              {
                returnValue = Maths.ByteSwap(accessor.ReadInt64(index));
                index += 8;
                break;
              }
            case DataType.Single:
              {
                returnValue = Maths.ByteSwap(accessor.ReadSingle(index));
                index += 4;
                break;
              }
            case DataType.Double:
              {
                returnValue = Maths.ByteSwap(accessor.ReadDouble(index));
                index += 8;
                break;
              }
            case DataType.String:
              {
                // true selects the VLQ length prefix for byte-swapped files.
                returnValue = ReadString(accessor, true, ref index);
                break;
              }
            case DataType.ByteArray:
              {
                // The length prefix is read first, moving index, and then the bytes. A one-byte
                // prefix of 3 followed by 0A 0B 0C yields a 3-byte array and moves index by 4 in
                // total.
                returnValue = ReadByteArray(accessor, VLQToInteger(accessor, ref index), ref index);
                break;
              }
          }
          return returnValue;
        }

        /// <summary>
        /// Mirror of the swapping reader without byte reversal. Strings and byte arrays here use a
        /// LEB128 length prefix.
        /// </summary>
        private static object GetChannelValueFromAccessorNoByteSwap(MemoryMappedViewAccessor accessor, ref long index, DataType dataType)
        {
          object returnValue = null;
          switch (dataType)
          {
            case DataType.None:
              {
                break;
              }
            case DataType.Byte:
              {
                returnValue = accessor.ReadByte(index++);
                break;
              }
            case DataType.UInt16:
              {
                returnValue = accessor.ReadUInt16(index);
                index += 2;
                break;
              }
            case DataType.Int16:
              {
                returnValue = accessor.ReadInt16(index);
                index += 2;
                break;
              }
            case DataType.UInt32:
              {
                returnValue = accessor.ReadUInt32(index);
                index += 4;
                break;
              }
            case DataType.Int32:
            case DataType.Time:
              {
                returnValue = accessor.ReadInt32(index);
                index += 4;
                break;
              }
            case DataType.DateTime:
              {
                // Uses the same V1 reader as the swapped path, because its fields are single bytes
                // apart from the year, which it checks itself.
                returnValue = ReadDateTimeV1(accessor, index);
                index += 7;
                break;
              }
            case DataType.UInt64:
              {
                returnValue = accessor.ReadUInt64(index);
                index += 8;
                break;
              }
            case DataType.Int64:
              {
                returnValue = accessor.ReadInt64(index);
                index += 8;
                break;
              }
            case DataType.Single:
              {
                returnValue = accessor.ReadSingle(index);
                index += 4;
                break;
              }
            case DataType.Double:
              {
                returnValue = accessor.ReadDouble(index);
                index += 8;
                break;
              }
            case DataType.String:
              {
                returnValue = ReadString(accessor, false, ref index);
                break;
              }
            case DataType.ByteArray:
              {
                returnValue = ReadByteArray(accessor, LEB128ToInteger(accessor, ref index), ref index);
                break;
              }
          }
          return returnValue;
        }

        /// <summary>
        /// Byte-array counterpart of the accessor reader. It decodes at index in data and advances
        /// index by ref. Only fixed-size numeric types are supported: DateTime throws, and String,
        /// ByteArray and unlisted types return null with index unchanged. BitConverter throws if
        /// fewer bytes remain than the type needs.
        /// </summary>
        private static object GetChannelValueFromByteArrayByteSwap(byte[] data, ref int index, DataType dataType)
        {
          object returnValue = null;
          switch (dataType)
          {
            case DataType.None:
              {
                break;
              }
            case DataType.Byte:
              {
                returnValue = data[index++];
                break;
              }
            case DataType.UInt16:
              {
                // BitConverter decodes in the machine's byte order, and ByteSwap then reverses the
                // result.
                returnValue = Maths.ByteSwap(BitConverter.ToUInt16(data, index));
                index += 2;
                break;
              }
            case DataType.Int16:
              {
                returnValue = Maths.ByteSwap(BitConverter.ToInt16(data, index));
                index += 2;
                break;
              }
            case DataType.UInt32:
              {
                returnValue = Maths.ByteSwap(BitConverter.ToUInt32(data, index));
                index += 4;
                break;
              }
            case DataType.Int32:
            case DataType.Time:
              {
                returnValue = Maths.ByteSwap(BitConverter.ToInt32(data, index));
                index += 4;
                break;
              }
            case DataType.DateTime:
              {
                throw new ArgumentException(string.Format("GetChannelValueFromByteArrayByteSwap : {0} not supported", dataType.ToString()));
              }
            case DataType.UInt64:
              {
                returnValue = Maths.ByteSwap(BitConverter.ToUInt64(data, index));
                index += 8;
                break;
              }
            case DataType.Int64:
              {
                returnValue = Maths.ByteSwap(BitConverter.ToInt64(data, index));
                index += 8;
                break;
              }
            case DataType.Single:
              {
                returnValue = Maths.ByteSwap(BitConverter.ToSingle(data, index));
                index += 4;
                break;
              }
            case DataType.Double:
              {
                returnValue = Maths.ByteSwap(BitConverter.ToDouble(data, index));
                index += 8;
                break;
              }
          }
          return returnValue;
        }

        /// <summary>
        /// Same as the swapping byte-array reader, but keeps BitConverter's result as decoded.
        /// Index advances the same way, and the same types throw or return null.
        /// </summary>
        private static object GetChannelValueFromByteArrayNoByteSwap(byte[] data, ref int index, DataType dataType)
        {
          object returnValue = null;
          switch (dataType)
          {
            case DataType.None:
              {
                break;
              }
            case DataType.Byte:
              {
                returnValue = data[index++];
                break;
              }
            case DataType.UInt16:
              {
                returnValue = BitConverter.ToUInt16(data, index);
                index += 2;
                break;
              }
            case DataType.Int16:
              {
                returnValue = BitConverter.ToInt16(data, index);
                index += 2;
                break;
              }
            case DataType.UInt32:
              {
                returnValue = BitConverter.ToUInt32(data, index);
                index += 4;
                break;
              }
            case DataType.Int32:
            case DataType.Time:
              {
                returnValue = BitConverter.ToInt32(data, index);
                index += 4;
                break;
              }
            case DataType.DateTime:
              {
                throw new ArgumentException(string.Format("GetChannelValueFromByteArrayNoByteSwap : {0} not supported", dataType.ToString()));
              }
            case DataType.UInt64:
              {
                returnValue = BitConverter.ToUInt64(data, index);
                index += 8;
                break;
              }
            case DataType.Int64:
              {
                returnValue = BitConverter.ToInt64(data, index);
                index += 8;
                break;
              }
            case DataType.Single:
              {
                returnValue = BitConverter.ToSingle(data, index);
                index += 4;
                break;
              }
            case DataType.Double:
              {
                returnValue = BitConverter.ToDouble(data, index);
                index += 8;
                break;
              }
          }
          return returnValue;
        }


        /// <summary>
        /// Reads from the record's FileData at index, so offsets count from the start of that
        /// array. AdditionalData is not used, and index is passed by value.
        /// </summary>
        private static double GetChannelValueAsDoubleFromGroupRecordByteSwap(GroupRecord data, int index, DataType dataType)
        {
          return GetChannelValueAsDoubleFromByteArrayByteSwap(data.FileData, index, dataType);
        }
      }
    }
  }
}

/*
 * Reads one group-tagged key/value item from a memory-mapped view, or builds one directly. The
 * reading constructor consumes fields in order and advances the caller's index by ref, so items
 * can be read back to back. Three DateTime keys also report to the caller through ref and list
 * arguments: Date and Append replace tempDate, and WAV appends a derived file name to wavFiles.
 * ValueAsString renders the stored value as text, with byte arrays shown as hex.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace Melmevo.FileRoutines
{
  namespace MelmevoDataFile
  {
    public partial class VbbFile
    {

      public struct DictionaryItemDefinition
      {
        #region Properties

        public readonly byte GroupId;
        public readonly string Key;
        public readonly object Value;
        public readonly DataType ValueType;

        #endregion

        #region Constructors

        public DictionaryItemDefinition(VbbFile vbbFile, MemoryMappedViewAccessor accessor, ref (DateTime dateTime, DateTimeType dateTimeType, long recordId, (int, long) gnssInfo)? tempDate, List<(DateTime dateTime, long recordId, string wavFilename)> wavFiles, long gnssRecordIndex, ref long index, byte fileFormat)
        {
          this = default(DictionaryItemDefinition);
          // Read order is one group byte, a length-prefixed key string, one DataType byte, then
          // the value. Each read advances index.
          GroupId = accessor.ReadByte(index++);
          Key = HelperMethods.ReadString(accessor, vbbFile.IsByteSwapped, ref index);
          ValueType = (DataType)accessor.ReadByte(index++);

          if (ValueType == DataType.DateTime)
          {
            // Format 1 stores dates as 7 bytes, a 16-bit year followed by six single-byte fields,
            // read through the general value reader. Other formats store 8 bytes of ticks with the
            // kind in the top two bits.
            var value = fileFormat == 1
                                ? (DateTime)vbbFile.Helper.GetChannelValueFromAccessor(accessor, ref index, ValueType)
                                : vbbFile.Helper.GetDateTimeV2(accessor, ref index);
            Value = value;
            // Other DateTime keys only keep Value. Date and Append record the current
            // gnssRecordIndex as the record id, with a zero GNSS pair.
            switch (Key)
            {
              case "Date":
                {
                  tempDate = (value, DateTimeType.Date, gnssRecordIndex, (0, 0L));
                } break;
              case "Append":
                {
                  tempDate = (value, DateTimeType.Append, gnssRecordIndex, (0, 0L));
                } break;
              case "WAV":
                {
                  // The name is FileName, an underscore, the year, then two-digit month, day,
                  // hour, minute and second, a dot, three-digit milliseconds and ".WAV".
                  wavFiles.Add((value, gnssRecordIndex, vbbFile.FileName + "_" + value.Year.ToString("00") + value.Month.ToString("00") + value.Day.ToString("00") + value.Hour.ToString("00") + value.Minute.ToString("00") + value.Second.ToString("00") + "." + value.Millisecond.ToString("000") + ".WAV"));
                } break;
            }
          }
          else
          {
            Value = vbbFile.Helper.GetChannelValueFromAccessor(accessor, ref index, ValueType);
          }
        }

        public DictionaryItemDefinition(byte groupId, string key, DataType valueType, object value)
        {
          GroupId = groupId;
          Key = key;
          ValueType = valueType;
          Value = value;
        }
        #endregion

        public string ValueAsString
        {
          get
          {
            var returnValue = "";
            switch (ValueType)
            {
              case DataType.ByteArray:
                {
                  // Produces upper-case hex pairs separated by spaces, so {0x0A, 0xFF} gives "0A
                  // FF" once the trailing space is trimmed.
                  foreach (var aByte in (Value as byte[]))
                  {
                    returnValue += aByte.ToString("X2") + " ";
                  }
                  returnValue = returnValue.TrimEnd(' ');
                } break;
              default:
                // A null Value gives an empty string.
                returnValue = Value?.ToString() ?? string.Empty;
                break;
            }
            return returnValue;
          }
        }
      }

    }
  }
}

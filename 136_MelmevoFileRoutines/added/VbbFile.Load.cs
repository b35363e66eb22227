using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Melmevo.Core;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>Record times count tenths of a millisecond (a day is 10000 * 86400).</summary>
        private const double TimeScale = 10000.0;

        private const int InitialRecordIndexSize = 65536;

        /// <summary>How long a check that the mapped file is still there is trusted.</summary>
        private const int ProbeValidForMilliseconds = 1000;

        /// <summary>Size of the file header: "VBB", format, 3 reserved bytes, byte order flag, creation and written times.</summary>
        private const int HeaderLength = 24;

        /// <summary>Index into RecordsInOrder; -1 is before the first record.</summary>
        private int position = -1;

        private List<(DateTime, DateTimeType, long, (int, long))> datesIgnored = new List<(DateTime, DateTimeType, long, (int, long))>();

        private int GetFileLogRate() => GetEepromLogRate();

        /// <summary>A date item is trusted only when the GNSS record it follows has a satellite solution.</summary>
        private bool CheckIsTimeValid(MemoryMappedViewAccessor accessor, int gnssRecordIndex) => HasSatelliteSolution(accessor, gnssRecordIndex);

        /// <summary>
        /// Maps the file, reads the header and the definition records (channels, channel groups, group
        /// names, dictionary items and binary blocks) up to the first sample record, then indexes the
        /// sample records unless only the dictionaries are wanted.
        /// </summary>
        private void LoadFile(string fileName, Action<double> loadProgress, Action<List<ChannelDefinition>> availableChannels, bool dictionariesOnly)
        {
            FileName = fileName;
            FileSize = new FileInfo(fileName).Length;
            Mmf = MemoryMappedFile.CreateFromFile(System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read),
                null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, false);

            var channels = new List<ChannelDefinition>();
            var groups = new List<GroupDefinition>();
            var dates = new List<(DateTime, DateTimeType, long, (int, long))>();
            var wavFiles = new List<(DateTime, long, string)>();
            (DateTime, DateTimeType, long, (int, long))? tempDate = null;

            using (var accessor = Mmf.CreateViewAccessor(0, FileSize, MemoryMappedFileAccess.Read))
            {
                if (FileSize < HeaderLength || accessor.ReadByte(0) != 'V' || accessor.ReadByte(1) != 'B' || accessor.ReadByte(2) != 'B')
                {
                    throw new InvalidDataException($"{fileName} is not a VBB file.");
                }

                FileFormatVersion = accessor.ReadByte(3);
                FileFormat = FileFormatVersion;
                IsByteSwapped = accessor.ReadByte(7) == 1;
                Helper = new HelperMethods(IsByteSwapped, FileFormat);

                long index = 8;
                CreationDate = Helper.GetDateTimeV2(accessor, ref index);
                ModifiedDate = Helper.GetDateTimeV2(accessor, ref index);

                var endOfDefinitions = false;
                while (!endOfDefinitions && index < FileSize)
                {
                    var recordStart = index;
                    switch ((RecordType)accessor.ReadByte(index++))
                    {
                        case RecordType.ChannelInformation:
                            ReadChannelDefinition(accessor, IsByteSwapped, channels, ref index);
                            break;
                        case RecordType.ChannelGroup:
                            ReadChannelGroupDefinition(accessor, IsByteSwapped, groups, ChannelGroups, channels, ref index);
                            break;
                        case RecordType.GroupInformation:
                            groups.Add(new GroupDefinition(accessor, IsByteSwapped, ChannelGroups, ref index));
                            break;
                        case RecordType.DictionaryItem:
                            ReadDictionaryItem(this, accessor, Dictionaries, ref tempDate, wavFiles, 0, ref index, FileFormat);
                            break;
                        case RecordType.BinaryDataBlock:
                            // name, data length (Int32) and the data itself
                            var name = HelperMethods.ReadString(accessor, IsByteSwapped, ref index);
                            var dataLength = IsByteSwapped ? accessor.ReadInt32(index).ByteSwap() : accessor.ReadInt32(index);
                            index += 4 + dataLength;
                            BinaryDataBlocks.Add(new BinaryDataBlock(recordStart, name, dataLength, (int)(index - recordStart)));
                            break;
                        case RecordType.SampleGroup:
                            index = recordStart;
                            endOfDefinitions = true;
                            break;
                        default:
                            Errors.Add($"The file contains an unexpected RecordType number of {accessor.ReadByte(recordStart)} at index {recordStart}.");
                            index = FileSize;
                            break;
                    }
                }

                StartOfData = Math.Min(index, FileSize);
            }

            if (tempDate.HasValue)
            {
                dates.Add(tempDate.Value);
                tempDate = null;
            }

            LengthOfData = FileSize - StartOfData;
            GpsGroup = ChannelGroups.FirstOrDefault(g => g.Id == GpsGroupIdentifier);
            availableChannels?.Invoke(channels);

            if (!dictionariesOnly && LengthOfData > 0 && GpsGroup != null)
            {
                RecordsInOrder = GetRecordIndices(StartOfData, LengthOfData, ChannelGroups, IsByteSwapped, dates, ref tempDate, wavFiles, loadProgress);
            }
            else
            {
                RecordsInOrder = new List<List<byte>>();
            }

            // a file read on its own has details naming it and no unit (none is named in its records)
            Details = Details ?? new File.Details { TheFile = new FileInfo(fileName), VBoxType = Melmevo.DataSource.VBoxType.NotAvailable, UnitInformation = new Melmevo.DataSource.UnitInformation() };
            Dates = dates.AsReadOnly();
            DatesIgnored = datesIgnored.AsReadOnly();
            WavFiles = wavFiles.AsReadOnly();
            position = -1;
            loadProgress?.Invoke(100);
        }
    }
}

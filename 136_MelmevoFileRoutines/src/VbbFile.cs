using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melmevo.Compression;
using Melmevo.Core;
using Melmevo.Core.File;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using static Melmevo.VBox.Setup.Eeprom.VBox3iv3;
using Melmevo.Setup.Eeprom;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.CodeDom.Compiler;

namespace Melmevo.FileRoutines
{
    namespace MelmevoDataFile
    {
        public partial class VbbFile : IDisposable
        {
            /// <summary>
            /// All data.
            /// </summary>
            public VbbFile()
            {
            }

            /// <summary>
            /// Faster because it does not calculate the channels.
            /// </summary>
            /// <param name="details"></param>
            internal VbbFile(File.Details details)
            {
                Details = details;
            }

            /// <summary>
            /// How many days the logger has been on for, as part of the time record.
            /// </summary>
            public int CurrentDayCount { get; private set; }

            /// <summary>
            /// What set of can records were in that second of data.
            /// </summary>
            public List<(int timeMilliseconds, List<GroupRecord> canData)> CurrentCanRecords { get; private set; }
            public GroupRecord CurrentGpsRecord { get; private set; }

            /// <summary>
            /// List of channels that are required to be read from the file. Will reduce reading time if only a small set of channels is required.
            /// </summary>
            public List<ChannelGroupDefinition> RequiredGroups { get; private set; }

            /// <summary>
            /// List of channels that are required from the ascs . Will reduce reading time if only a small set of channels is required.
            /// </summary>
            public List<AscChannelDefinition> RequiredAscChannelDefinitions { get; private set; }
            public List<BinaryDataBlock> BinaryDataBlocks { get; private set; } = new List<BinaryDataBlock>();
            public List<ChannelGroupDefinition> ChannelGroups { get; private set; } = new List<ChannelGroupDefinition>();
            public ChannelGroupDefinition GpsGroup { get; private set; } = null;
            public List<DictionaryItemDefinition> Dictionaries { get; private set; } = new List<DictionaryItemDefinition>();
            public List<GroupDefinition> Groups = new List<GroupDefinition>();
            private byte FileFormatVersion { get; set; } = 0;
            private string FileName { get; set; } = string.Empty;
            private long FileSize { get; set; } = 0;

            public List<string> Errors { get; private set; } = new List<string>();
            public bool IsByteSwapped { get; private set; } = false;
            public long LengthOfData { get; private set; } = 0;
            private MemoryMappedFile Mmf { get; set; } = null;
            public FileTime TimeBase { get; private set; } = FileTime.Utc;

            private DateTime CreationDate { get; set; }
            public File.Details Details { get; private set; }
            private byte FileFormat { get; set; }
            private HelperMethods Helper { get; set; }
            private DateTime ModifiedDate { get; set; }

            /// <summary>
            /// The column #, Column format.
            /// </summary>
            public List<List<byte>> RecordsInOrder { get; private set; }

            /// <summary>
            /// A list of the dates/times that have been ignored. Explains why not all the data has been shown.
            /// </summary>
            public ReadOnlyCollection<(DateTime DateTime, DateTimeType Type, long GNSSRecord, (int DayCount, long RecordIndex) DataRecord)> DatesIgnored { get; private set; }

            /// <summary>
            /// A list of the dates/times that have been noted for simulation of the dates, for when the logger was on when the file was created.
            /// </summary>
            public ReadOnlyCollection<(DateTime Date, DateTimeType Type, long Index, (int DayCount, long RecordIndex) DataRecord)> Dates { get; private set; }

            /// <summary>
            /// A list of the WAV files that were simulated as part of the df4 format.
            /// </summary>
            public ReadOnlyCollection<(DateTime DateTime, long RecordIndex, string Filename)> WavFiles { get; private set; }

            public long StartOfData { get; private set; } = 0;
            private (double TimeStart, double TimeEnd)? startEndTime = null;
            private int? fileLogRate = null;

            /// <summary>
            /// Property to get a registered accessor.
            /// </summary>
            /// <returns></returns>
            public MemoryMappedViewAccessor GetAccessor() => Mmf.CreateViewAccessor(StartOfData, 0, MemoryMappedFileAccess.Read);

            /// <summary>
            /// Property to get the accessor from the start of the file to the start of data - useful for reading different record sizes and test EEPROM data blocks.
            /// </summary>
            /// <returns></returns>
            internal MemoryMappedViewAccessor GetAccessorFromStartOfFiletoStartOfData() => Mmf.CreateViewAccessor(0, StartOfData, MemoryMappedFileAccess.Read);

            /// <summary>
            /// Calculate the start and end times of the opened file or bsv file included the specified number of days.
            /// </summary>
            /// <returns></returns>
            public (double TimeStart, double TimeEnd) GetStartAndEndTimeIncludingDayCount()
            {
                if (startEndTime != null)
                    return startEndTime.Value;

                var timeStart = ChannelGroups.Min(gp => gp.RecordIndices.Count == 0 ? double.MaxValue : GetSampleTime(gp.RecordIndices[0], gp.GetDayCount(gp.RecordIndices[0].Item1)));
                var timeEnd = ChannelGroups.Max(gp => gp.RecordIndices.Count == 0 ? double.MinValue : GetSampleTime(gp.RecordIndices[gp.RecordIndices.Count - 1], gp.GetDayCount(gp.RecordIndices[gp.RecordIndices.Count - 1].Item1)));
                startEndTime = (timeStart, timeEnd);
                return startEndTime.Value;
            }

            /// <summary>
            /// Extract time in milliseconds from a data record.
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public int GetRecordTimeInMilliseconds(GroupRecord data)
            {
                var position = 1;
                return (int)Helper.GetChannelValue(data.FileData, ref position, DataType.Time);
            }

            /// <summary>
            /// Calculates the expected log rate, based upon the records in the file.
            /// </summary>
            /// <param name="vbb"></param>
            /// <param name="startOfData"></param>
            /// <param name="lengthOfData"></param>
            /// <param name="accessor"></param>
            /// <returns></returns>
            private static double CalculateLogRateHz(VbbFile vbb, long startOfData, long lengthOfData, MemoryMappedViewAccessor accessor)
            {
                // We use either 99 records, or if the number of records is fewer, the total minus 20%.
                // Work out the average sample time, and round to 5 digits - 100kHz max.
                // if two digits different we pick a new base record and re-run the calculation.
                // Nov 2019: none of this would work if there was no gps data in the file. Use the first channel group to work out log rate instead.

                var logRateHz = 0.0;
                if ((vbb.GpsGroup?.RecordCount ?? 0) > 0)
                {
                    bool foundValidDataInTheLoggedFile = false;

                    var requiredCount = 99;
                    if (vbb.ChannelGroups[0].RecordCount < (requiredCount * 2))
                    {
						requiredCount = vbb.ChannelGroups[0].RecordCount * 80 / 100; // 80% of the channel group values.
					}
                    logRateHz = CalculateLogRateHz(vbb, accessor, requiredCount, false, ref foundValidDataInTheLoggedFile);
                }
                else
                {
                    logRateHz = 0.0;
                }
                return Math.Round(logRateHz, 2);
            }

            /// <summary>
            /// Uses the first channel group only.
            /// </summary>
            /// <param name="vbb"></param>
            /// <param name="accessor"></param>
            /// <param name="requiredCount"></param>
            /// <param name="checkSatellites"></param>
            /// <param name="validSatellitesInFile"></param>
            /// <returns></returns>
            private static double CalculateLogRateHz(VbbFile vbb, MemoryMappedViewAccessor accessor, int requiredCount, bool checkSatellites, ref bool validSatellitesInFile)
            {
                var sampleRate = 0.0;
                var previousSampleDividerTime = 0.0;
                var validCount = 0;
                var baseTime = GetSampleTime(vbb.ChannelGroups[0].RecordIndices[0], vbb.ChannelGroups[0].GetDayCount(vbb.ChannelGroups[0].RecordIndices[0].Item1));

                double nextTimeStamp;
                double sampleDividerTime;
                byte satellitesInView = 0;
                bool satelliteCountsHaveBeenFound = false;
                var divisorCount = new Dictionary<double, int>();
                var satellitesChannel = vbb.ChannelGroups[0].Channels.FirstOrDefault(c => c.Channel.Id == 0x100)?.Channel;
                checkSatellites = satellitesChannel is null ? false : checkSatellites;
                for (int i = 0; i < vbb.ChannelGroups[0].RecordCount; i++)
                {
                    var record = vbb.ChannelGroups[0].GetGroupRecord(vbb.ChannelGroups[0].RecordIndices[i], accessor, i);
                    nextTimeStamp = GetSampleTime(vbb.ChannelGroups[0].RecordIndices[i], vbb.ChannelGroups[0].GetDayCount(vbb.ChannelGroups[0].RecordIndices[i].Item1));
                    if (checkSatellites)
                    {
                        satellitesInView = (byte)vbb.ChannelGroups[0].GetChannelValueAsDouble(vbb, record, satellitesChannel);
                        if (satellitesInView >= 4)
                        {
                            validSatellitesInFile = true;
                        }
                    }
                    else
                    {
                        validSatellitesInFile = true;
                        satellitesInView = 4;
                    }
                    // Only count valid GPS packets that have a valid GPS solution without NMEA checksum errors.
                    if (satellitesInView >= 4)
                    {
                        // Bug in log files caused by packets being lost and the solution taking time to recover when the GPS era changes.
                        // This is no longer an issue when logging from a VB4i /or VBOX HD2/ RCM6+.
                        if (!satelliteCountsHaveBeenFound && satellitesInView > 4)
                        {
                            satelliteCountsHaveBeenFound = true;
                            validCount = 0;
                        }
                        sampleDividerTime = Math.Round(nextTimeStamp - baseTime, 10);
                        // Register that we have seen this value a number of times.
                        if (divisorCount.ContainsKey(sampleDividerTime))
                            divisorCount[sampleDividerTime]++;
                        else
                            divisorCount.Add(sampleDividerTime, 1);

                        baseTime = nextTimeStamp;

                        if (!sampleDividerTime.Equals(0.0) && Maths.Compare(sampleDividerTime, previousSampleDividerTime, 0.00001) == ValueIs.Equal)
                        {
                            validCount++;
                        }
                        else
                        {
                            validCount = 0;
                        }
                        previousSampleDividerTime = sampleDividerTime;
                    }

                    // Exit if we have enough records with a matching time difference.
                    if (validCount > requiredCount)
                    {
                        sampleRate = previousSampleDividerTime;
                        break;
                    }
                }

                // If we break out without finding a good log rate or invalid satellite values. For example because the log file was recorded without a GNSS solution, then try again without checking the satellites.
                if (divisorCount.Count == 0)
                {
                    if (checkSatellites)
                    {
                        return CalculateLogRateHz(vbb, accessor, requiredCount, false, ref validSatellitesInFile);
                    }
                    else
                    {
                        throw new Exception("Unable to determine log rate");
                    }
                }
                // Find the log rate, to 5dp and return it.
                return Math.Round(1 / (sampleRate == 0 ? divisorCount.Aggregate((l, r) => l.Value > r.Value ? l : r).Key : sampleRate), 5, MidpointRounding.AwayFromZero);
            }

            private static double GetSampleTime(double timeMilliseconds) => timeMilliseconds / TimeScale;

            public static double GetSampleTime((long absoluteTime, uint time) record, int dayCount) => GetSampleTime(GetSampleTimeAsLong(record, dayCount));

            private static long GetSampleTimeAsLong((long absoluteTime, uint time) record, int dayCount) => record.time + dayCount * (10000 * 60 * 60 * 24L);

            /// <summary>
            /// Identify the time in seconds for a logged data record. Counts the days.
            /// </summary>
            /// <param name="time"></param>
            /// <returns></returns>
            private static double GetSampleTime((uint days, uint time) time) => GetSampleTime(time.time + time.days * (10000 * 60 * 60 * 24UL));

            /// <summary>
            /// Get the sample time value at which some data was recorded. Does not include days.
            /// </summary>
            /// <param name="creationDate"></param>
            /// <param name="dateTime"></param>
            /// <returns></returns>
            private static double GetSampleTime(DateTime creationDate, DateTime dateTime) => GetSampleTime(dateTime.TimeOfDay.TotalSeconds * 10000 + ((dateTime.Date - creationDate.Date).TotalDays * (10000 * 60 * 60 * 24)));

            /// <summary>
            /// Read the header of an EEPROM, DFL or Lane block
            /// </summary>
            /// <param name="accessor"></param>
            /// <param name="isByteSwapRequired"></param>
            /// <param name="index"></param>
            /// <returns></returns>
            private BinaryDataBlock ReadBinaryDataBlock(MemoryMappedViewAccessor accessor, bool isByteSwapRequired, ref Int64 index)
            {
                var address = index - 1;
                index += 2;
                var name = HelperMethods.ReadString(accessor, isByteSwapRequired, ref index);
                index++;
                var dataLength = HelperMethods.UTF7ToInt(accessor, isByteSwapRequired, ref index);
                index += dataLength;

                return new BinaryDataBlock(address, name, dataLength, (int)(index - address));
            }

            private void ReadChannelDefinition(MemoryMappedViewAccessor accessor, bool isByteSwapRequired, List<ChannelDefinition> channels, ref Int64 index) => channels.Add(new ChannelDefinition(accessor, isByteSwapRequired, ref index));

            private void ReadChannelGroupDefinition(MemoryMappedViewAccessor accessor, bool isByteSwapRequired, List<GroupDefinition> groups, List<ChannelGroupDefinition> channelGroups, List<ChannelDefinition> channels, ref Int64 index) => channelGroups.Add(new ChannelGroupDefinition(accessor, isByteSwapRequired, groups, channels, ref index));

            private void ReadDictionaryItem(VbbFile vbbFile, MemoryMappedViewAccessor accessor, List<DictionaryItemDefinition> dictionary, ref (DateTime DateTime, DateTimeType Type, long GNSSRecord, (int DayCount, long RecordIndex) DataRecord)? tempDate, List<(DateTime DateTime, long GNSSRecord, string Filename)> wavFiles, long gnssRecordIndex, ref long index, byte fileFormat) => dictionary.Add(new DictionaryItemDefinition(vbbFile, accessor, ref tempDate, wavFiles, gnssRecordIndex, ref index, fileFormat));

            public bool IsMappingStillValid()
            {
                if (disposed || string.IsNullOrEmpty(FileName))
                    return false;

                var now = Environment.TickCount;
                if (hasProbed && (now - lastProbeTickCount) < ProbeValidForMilliseconds)
                    return lastProbeResult;

                hasProbed = true;
                lastProbeTickCount = now;
                try
                {
                    if (mappingSentinel == null)
                    {
                        mappingSentinel = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1, FileOptions.None);
                    }

                    mappingSentinel.Seek(0, SeekOrigin.Begin);
                    lastProbeResult = mappingSentinel.ReadByte() >= 0;
                    return lastProbeResult;
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is UnauthorizedAccessException || ex is NotSupportedException)
                {
                    lastProbeResult = false;
                    return false;
                }
            }

            public bool RemapFile()
            {
                if (disposed || string.IsNullOrEmpty(FileName))
                    return false;

                var oldMmf = Mmf;
                var oldSentinel = mappingSentinel;

                mappingSentinel = null;
                try
                {
                    Mmf = MemoryMappedFile.CreateFromFile(
                        System.IO.File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read),
                        mapName: null, capacity: 0,
                        MemoryMappedFileAccess.Read,
                        HandleInheritability.None,
                        leaveOpen: false);

                    oldMmf?.Dispose();
                    try { oldSentinel?.Dispose(); } catch (IOException) { }
                    hasProbed = false;
                    lastProbeResult = true;
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
                {
                    // Nothing was released; the old mapping stays in use.
                    mappingSentinel = oldSentinel;
                    return false;
                }
            }

            #region IDisposable

            private bool disposed = false;
            private FileStream mappingSentinel = null;
            private int lastProbeTickCount = 0;
            private bool hasProbed = false;
            private bool lastProbeResult = true;

            ~VbbFile() => Dispose(false);

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        Mmf?.Dispose();
                        try { mappingSentinel?.Dispose(); } catch (IOException) { }
                        mappingSentinel = null;
                    }
                    disposed = true;
                }
            }

            #endregion IDisposable

            public static int GpsGroupIdentifier = 1;

            /// <summary>
            /// Reads the logger rate from the EEPROM block, when the 500Hz ADC option is not set.
            /// </summary>
            /// <returns></returns>
            private int GetEepromLogRate()
            {
                var logRate = 0;
                if (BinaryDataBlocks.Count > 0)
                {
                    var blockData = VbbExtensionMethods.GetBinaryBlockData(this, BinaryDataBlocks.DefaultIfEmpty(default(BinaryDataBlock)).FirstOrDefault(b => b.BlockType == BinaryDataBlock.BinaryDataBlockType.Eeprom));
                    if (blockData.Item1 == BinaryDataBlock.BinaryDataBlockType.Eeprom)
                    {
                        var eeprom = (Melmevo.VBox.Setup.Eeprom.VBox3iv3.EepromDefinition)StructureFunctions.Create(blockData.Item2, typeof(Melmevo.VBox.Setup.Eeprom.VBox3iv3.EepromDefinition));
                        if (eeprom.Adc500Hz == 0)
                        {
                            logRate = (int)eeprom.LoggerSettings.Rate;
                        }
                    }
                }
                return logRate;
            }

            private bool HasSatelliteSolution(MemoryMappedViewAccessor accessor, int gnssRecordIndex)
            {
                var satellites = (GpsGroup?.RecordCount ?? 0) > 0
                    ? GpsGroup.GetChannelValueAsDouble(this, GpsGroup.GetGroupRecord(GpsGroup.RecordIndices[gnssRecordIndex], accessor), GpsGroup.Channels.First(c => c.Channel.Id == 0x100).Channel)
                    : 0.0;
                Console.WriteLine($"sats = {satellites}");
                return satellites >= 4;
            }

            private bool IsChannelKeyValid(ChannelDefinition channel, string errorString, StringBuilder error)
            {
                var isValid = !string.IsNullOrWhiteSpace(channel?.Key);
                if (!isValid && !string.IsNullOrWhiteSpace(errorString))
                    error.AppendLine(errorString);
                return isValid;
            }

            private ChannelDefinition GetGpsChannel(ushort id) => GpsGroup.Channels.FirstOrDefault(c => c.Channel.Id == id).Channel;

            #region Enumerable

            /// <summary>
            /// Gets the element at the current position of the enumerator.
            /// </summary>
            public List<byte> Current
            {
                get
                {
                    try { return RecordsInOrder[position]; }
                    catch (IndexOutOfRangeException) { throw new InvalidOperationException(); }
                }
            }

            /// <summary>
            /// Advance the enumerator to the next element.
            /// </summary>
            /// <returns>True if the enumerator was successfully advanced to the next element, false if the enumerator has passed the end.</returns>
            public bool MoveNext()
            {
                bool result = true;

                if (++position < RecordsInOrder.Count)
                {
                    Current.ForEach(id => result &= ChannelGroups.First(cg => cg.Id == id).MoveNext());
                }
                else
                    result = false;

                return result;
            }

            /// <summary>
            /// Sets the enumerator to its initial position, which is before the first element in the collection.
            /// </summary>
            public void Reset()
            {
                position = -1;
                foreach (var cg in ChannelGroups)
                    cg.Reset();
            }

            #endregion Enumerable

            public class AscChannelDefinition : IChannelDefinition
            {
                private string busid;
                private List<AscFile2> ascFiles;
                private CanFullSignal signal;

                public AscChannelDefinition(List<AscFile2> ascFiles, CanFullSignal signal, string busid)
                {
                    this.ascFiles = ascFiles;
                    this.signal = signal;
                    this.busid = busid;
                }

                public string Name => signal.Name;

                public string BusId => busid;

                public CanFullSignal Signal => signal;

                /// <summary>
                /// Gets the value of the Channel at a particular second of time. This will return NaN, if there is no valid data. Assumes a 1:1 mapping. Should always get the latest.
                /// </summary>
                /// <param name="utctime"></param>
                public double? GetValueAt(double utctime)
                {
                    var ascfile = ascFiles[0];
                    var time = utctime - ascfile.SyncTime / TimeScale; // Offset the sync ago.

                    return ascfile.GetValueAt(busid, signal, time);
                }

                public double? GetAjustedCorrectTime(double approximateTime,double atValue)
                {
                    var ascfile = ascFiles[0];
                    var approxTime = approximateTime - ascfile.SyncTime / TimeScale;

                    var val = ascfile.GetAjustedCorrectTime(busid,signal, approxTime,atValue);

                    return val == null ? null: val + ascfile.SyncTime / TimeScale;
                }
            }

            public struct BinaryDataBlock
            {
                public enum BinaryDataBlockType
                {
                    Unknown,
                    Eeprom,
                    EepromExtra,
                    Lane,
                    // the names the session manager gives them
                    EepromData = Eeprom,
                    DataBlockForCustomData = EepromExtra,
                    DataBlockForCalibData = Lane,
                }

                public static readonly Dictionary<string, BinaryDataBlockType> KnownBlocks = new Dictionary<string, BinaryDataBlockType>(5);

                static BinaryDataBlock()
                {
                    KnownBlocks.Add("EEPROM", BinaryDataBlockType.Eeprom);
                    KnownBlocks.Add("EEPROM Extra", BinaryDataBlockType.EepromExtra);
                    KnownBlocks.Add("Lane #1", BinaryDataBlockType.Lane);
                    KnownBlocks.Add("Lane #2", BinaryDataBlockType.Lane);
                    KnownBlocks.Add("Lane #3", BinaryDataBlockType.Lane);
                }

                public readonly Int64 Address;
                public readonly int DataLength;
                public readonly string Name;
                public readonly int RecordLength;
                public readonly BinaryDataBlockType BlockType;

                public Int64 StartOfData => Address + RecordLength - DataLength;

                internal BinaryDataBlock(long address, string name, int dataLength, int recordLength)
                {
                    Address = address;
                    Name = name;
                    DataLength = dataLength;
                    RecordLength = recordLength;
                    BlockType = KnownBlocks.ContainsKey(name) ? KnownBlocks[name] : BinaryDataBlockType.Unknown;
                }

                public override string ToString() => $"{Name} Address {Address}, Data length {DataLength}";
            }

            public class ChannelDefinition : IChannelDefinition
            {
                public byte ChannelId => (byte)Id;
                public readonly DataType DataType;
                public readonly byte DataLength;
                public readonly byte GroupId;
                public ushort Id { get; private set; }
                public readonly string Key;
                public readonly string MetaData;
                private readonly string name;
                public double Offset { get; set; }
                public int RecordOffset { get; internal set; }
                public double Scale { get; set; }
                public readonly string Units;

                internal ChannelDefinition(ChannelDefinition channel, int recordOffset = 0)
                {
                    Id = channel.Id;
                    GroupId = channel.GroupId;
                    Key = channel.Key;
                    name = channel.Name;
                    Units = channel.Units;
                    DataType = channel.DataType;
                    DataLength = channel.DataLength;
                    Scale = channel.Scale;
                    Offset = channel.Offset;
                    MetaData = channel.MetaData;

                    RecordOffset = recordOffset;
                }

                internal ChannelDefinition(MemoryMappedViewAccessor accessor, bool isByteSwapRequired, ref long index)
                {
                    Id = accessor.ReadUInt16(index);
                    index += 2;
                    GroupId = accessor.ReadByte(index++);
                    Key = HelperMethods.ReadString(accessor, isByteSwapRequired, ref index);
                    name = HelperMethods.ReadString(accessor, isByteSwapRequired, ref index);
                    Units = HelperMethods.ReadString(accessor, isByteSwapRequired, ref index);
                    DataType = (DataType)accessor.ReadByte(index++);
                    DataLength = GetDataTypeLength(DataType);
                    Scale = accessor.ReadDouble(index);
                    index += 8;
                    Offset = accessor.ReadDouble(index);
                    index += 8;
                    MetaData = HelperMethods.ReadString(accessor, isByteSwapRequired, ref index);

                    RecordOffset = 0;
                    if (isByteSwapRequired)
                    {
                        Id = Maths.ByteSwap(Id);
                        Scale = Maths.ByteSwap(Scale);
                        Offset = Maths.ByteSwap(Offset);
                    }
                }

                /// <summary>
                /// For custom Log Reports
                /// </summary>
                /// <param name="groupId"></param>
                /// <param name="name"></param>
                /// <param name="units"></param>
                /// <param name="key"></param>
                /// <param name="id"></param>
                /// <param name="metaData"></param>
                /// <param name="dataType"></param>
                internal ChannelDefinition(byte groupId, string name, string units, string key, ushort id, string metaData, DataType dataType)
                {
                    GroupId = groupId;
                    Id = id;
                    this.name = name;
                    Units = units;
                    Key = key;
                    MetaData = metaData;
                    DataType = dataType;
                    DataLength = GetDataTypeLength(dataType);
                    Offset = 0;
                    Scale = 1;
                    RecordOffset = -1;
                }

                internal void ChangeId(ushort newId)
                {
                    if ((Id & ChannelGroupDefinition.AdditionalChannelOffset) != ChannelGroupDefinition.AdditionalChannelOffset)
                        throw new NotSupportedException("ChangeId is only valid for additional channels.");

                    if ((newId & ChannelGroupDefinition.AdditionalChannelOffset) != ChannelGroupDefinition.AdditionalChannelOffset)
                        throw new ArgumentException("ChangeId : newId must be greater than or equal to AdditionalChannelOffset");

                    Id = newId;
                }

                private static byte GetDataTypeLength(DataType dataType)
                {
                    switch (dataType)
                    {
                        case DataType.Byte:
                            return sizeof(byte);

                        case DataType.UInt64:
                        case DataType.Int64:
                        case DataType.Double:
                            return sizeof(ulong);

                        case DataType.UInt16:
                        case DataType.Int16:
                            return sizeof(ushort);

                        case DataType.UInt32:
                        case DataType.Int32:
                        case DataType.Single:
                        case DataType.Time:
                        case DataType.DateTime:
                            return sizeof(uint);

                        case DataType.None:
                        case DataType.String:
                        case DataType.ByteArray:
                        default:
                            return 0;
                    }
                }

                public string Name => name;
            }

            public struct GroupDefinition
            {
                public readonly byte Id;
                public readonly string Name;

                public GroupDefinition(MemoryMappedViewAccessor accessor, bool isByteSwapped, List<ChannelGroupDefinition> channelGroups, ref long index)
                {
                    var id = accessor.ReadByte(index++);
                    var name = HelperMethods.ReadString(accessor, isByteSwapped, ref index);

                    Id = id;
                    Name = name;

                    var groupDefinition = channelGroups.FirstOrDefault(g => g.Id == id);
                    if (groupDefinition != null)
                        groupDefinition.Name = name;
                }
            }

            public partial class ChannelGroupDefinition
            {
                /// <summary>
                /// The higher byte of a channel Id
                /// </summary>
                public readonly byte Id;

                public readonly ChannelInformationDefinition[] Channels;
                public readonly int RecordLength;

                /// <summary>
                /// The flag for an additional channels offset
                /// </summary>
                internal const ushort AdditionalChannelOffset = 32768;

                internal List<(long absoluteTime, uint timeInDay)> RecordIndices;
                internal List<(long recordIndex, int dayCount)> DayCount { get; set; }
                private int position;
            }
        }
    }
}

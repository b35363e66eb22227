using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.MemoryMappedFiles;
using System.Text;
using Melmevo.Core;

namespace Melmevo.FileRoutines
{
    namespace MelmevoDataFile
    {
        public partial class VbbFile : IDisposable
        {
            /// <summary> Defines a channel group </summary>
            public partial class ChannelGroupDefinition
            {
                /// <summary>Additional channels associated with this group definition. </summary>
                public List<ChannelInformationDefinition> AdditionalChannels { get; private set; } = null;
                /// <summary>Name of this group.</summary>
                public string Name { get; internal set; } = null;

                /// <summary>Time of the last valid data to be recorded.</summary>
                internal uint LastTime { get; set; } = 0;
                /// <summary>Update rate of the data in this group.</summary>
                public uint UpdateRate { get; internal set; } = 0;

                /// <summary>A list of record indices of time errors</summary>
                internal List<int> TimeErrorsRecordIndex { get; set; } = new List<int>();

                /// <summary>Last day count recorded.</summary>
                internal int lastDayCount = -1;
                /// <summary>Pending day count values with their file index.</summary>
                internal Queue<(int, long)> newDayCount = new Queue<(int, long)>();
                /// <summary>Pending day file indices.</summary>
                internal Queue<long> newDayIndex = new Queue<long>();

                /// <summary>Constructor</summary>
                /// <param name="accessor"></param>
                /// <param name="isByteSwapRequired"></param>
                /// <param name="groups"></param>
                /// <param name="availableChannels"></param>
                /// <param name="index"></param>
                public ChannelGroupDefinition(MemoryMappedViewAccessor accessor, bool isByteSwapRequired,
                    List<GroupDefinition> groups, List<ChannelDefinition> availableChannels, ref long index)
                {
                    Id = accessor.ReadByte(index++);
                    // The channel count is a 16-bit value. It is byte swapped when the file's byte
                    // order differs.
                    Channels = new ChannelInformationDefinition[isByteSwapRequired ? Maths.ByteSwap(accessor.ReadUInt16(index)) : accessor.ReadUInt16(index)];
                    index += 2;

                    ushort[] definedChannels = new ushort[Channels.Length];

                    for (int i = 0; i < Channels.Length; i++)
                    {
                        definedChannels[i] = isByteSwapRequired ? Maths.ByteSwap(accessor.ReadUInt16(index)) : accessor.ReadUInt16(index);
                        index += 2;
                    }

                    int offset = 0;

                    int found = 0;
                    bool isFound = false;

                    // Channels That are defined in the group and cannot be found
                    List<ushort> channelNotDefined = new List<ushort>(Channels.Length);

                    // Check that the channels defined for this group actually exist.
                    for (int i = 0; i < Channels.Length; i++)
                    {
                        // The search resumes just after the previous match. Channels in
                        // availableChannels must therefore appear in the same order as the group
                        // lists them. A channel listed earlier than the last match is treated as
                        // not defined.
                        for (var j = found; j < availableChannels.Count; j++)
                        {
                            if (availableChannels[j].GroupId == Id && availableChannels[j].Id == definedChannels[i])
                            {
                                Channels[i] = new ChannelInformationDefinition(availableChannels[j], offset);
                                // Offsets are packed in definition order. For example, with data
                                // lengths 2, 4 and 1 the offsets are 0, 2 and 6.
                                offset += availableChannels[j].DataLength;
                                found = j + 1;
                                isFound = true;
                                break;
                            }
                        }

                        if (!isFound)
                        {
                            if (!channelNotDefined.Contains(definedChannels[i]))
                            {
                                channelNotDefined.Add(definedChannels[i]);
                            }

                        }
                        isFound = false;
                    }
                    // try to detect multiple channels with the same id or not all channels allocated
                    var groupIds = definedChannels.GroupBy(x => x).ToList();
                    // When GroupBy yields fewer keys than there are ids, some id is repeated.
                    // Either a repeat or a missing channel stops construction with an exception.
                    if (channelNotDefined.Count > 0 || !(groupIds.Count == definedChannels.Length))
                    {
                        var sb = new StringBuilder()
                            .AppendLine($"Error creating Channel Group : {(RecordId)Id} ({Id}).")
                            .AppendLine($"Group definition states there are {Channels.Length} channels in this group.");

                        if (!(groupIds.Count == definedChannels.Length))
                        {
                            sb.AppendLine().AppendLine("The following channels have been added to the group multiple times : ");
                            groupIds.Where(g => g.Count() > 1).ToList().ForEach(g => sb.AppendLine($"0x{g.Key} {g.Count()} times"));
                        }

                        if (channelNotDefined.Count > 0)
                        {
                            sb.AppendLine().AppendLine("The following channels are required for the group but have not been defined :");
                            channelNotDefined.ForEach(c => sb.AppendLine("0x" + c.ToString("X2")));
                        }

                        sb.AppendLine();
                        sb.AppendLine();

                        throw new Exception(sb.ToString());
                    }



                    var groupdef = groups.FirstOrDefault(g => g.Id == Id);
                    if (groupdef.Id == Id)
                    {
                        Name = groupdef.Name;
                    }

                    // The record length comes from the last channel's offset plus its length. This
                    // relies on the offsets assigned in the loop above, which increase in
                    // definition order.
                    RecordLength = Channels.Length > 0 ? Channels[Channels.Length - 1].Offset + Channels[Channels.Length - 1].Channel.DataLength : 0;

                    // Six bytes are added on top of the channel data: 1 + 4 + 1. Channel values
                    // are always read at RecordOffset + 6, so this covers the bytes in front of
                    // the channel data. For example, channels totalling 10 bytes give a
                    // RecordLength of 16. The record views and byte reads below depend on this
                    // length.
                    RecordLength += 1 + 4 + 1;
                    RecordIndices = new List<(long, uint)>(0);
                    // DayCount is seeded with (0, 0), so GetDayCount finds an entry for any
                    // non-negative file position.
                    DayCount = new List<(long FileIndex, int LogFileDay)>() { (0, 0) };
                }

                /// <summary> Constructor. Only Use for dummy records. </summary>
                /// <param name="channelGroup"> Channel Group to clone </param>
                public ChannelGroupDefinition(ChannelGroupDefinition channelGroup)
                {
                    Id = channelGroup.Id;
                    Name = channelGroup.Name;
                    Channels = new ChannelInformationDefinition[channelGroup.Channels.Length];
                    for (var i = 0; i < channelGroup.Channels.Length; i++)
                    {
                        // The clone reuses each channel's existing RecordOffset rather than
                        // repacking the offsets.
                        Channels[i] = new ChannelInformationDefinition(channelGroup.Channels[i].Channel, channelGroup.Channels[i].Channel.RecordOffset);
                    }
                }

                public ChannelGroupDefinition(byte id, string name, List<ChannelInformationDefinition> channels)
                {
                    Id = id;
                    Name = name;
                    Channels = new ChannelInformationDefinition[channels.Count];
                    // Offsets are packed in list order, starting at zero.
                    int dataOffset = 0;
                    int j = 0;
                    foreach (var channel in channels)
                    {
                        Channels[j++] = new ChannelInformationDefinition(channel.Channel, dataOffset);
                        dataOffset += channel.Channel.DataLength;
                    }
                }
                /// <summary>
                /// Gets the current position of the data within this group.
                /// </summary>
                public int CurrentPosition => position;
                /// <summary>
                /// Gets the count of records for this group, or -1 when there are none recorded.
                /// </summary>
                public int RecordCount => RecordIndices?.Count ?? -1;
                /// <summary>Gets a list of timer errors with the associated day time.  If no time errors are present then an empty list is returned.</summary>
                public List<(uint, int)> TimeErrors => TimeErrorsRecordIndex?.Count == 0
                    ? new List<(uint, int)>()
                    : TimeErrorsRecordIndex.Select(te => (RecordIndices[te].Item2, GetDayCount(RecordIndices[te].Item1))).ToList();
                /// <summary>
                /// Values of the additional channels, one array per channel.
                /// </summary>
                private List<double[]> AdditionalChannelData { get; set; }
                public void AddChannel(string name,
                                        string units,
                                        double? initialValue = null,
                                        string key = "",
                                        string metadata = "")
                {
                    if (AdditionalChannels == null)
                    {
                        AdditionalChannels = new List<ChannelInformationDefinition>();
                        AdditionalChannelData = new List<double[]>();
                    }

                    switch (key)
                    {
                        case "{C9BA6564-57B7-4F8A-983C-10DAECA2E3DB}":
                        case "{C2A1E130-1599-479E-A95F-53281F8045BC}":
                            // The count of existing keys with this prefix becomes the suffix. The
                            // first channel gets "_0", the next "_1", and so on, so repeated adds
                            // of these keys stay distinct.
                            key = $"{ key }_{ AdditionalChannels.Where(c => c.Channel.Key.StartsWith(key)).Select(c => 1).DefaultIfEmpty(0).Sum() }";
                            break;
                    }

                    AdditionalChannels.Add(new ChannelInformationDefinition(new ChannelDefinition(Id,
                        name,
                        units,
                        string.IsNullOrWhiteSpace(key) ? name : key,
                        (ushort)(AdditionalChannels.Count + 0x8000),
                        metadata,
                        DataType.UInt32),
                        -1));

                    // The value array is sized to the record count at the time of the add, one
                    // slot per record. If initialValue is set, only slot 0 is written.
                    AdditionalChannelData.Add(new double[RecordIndices.Count]);
                    if (initialValue.HasValue)
                        AdditionalChannelData[AdditionalChannelData.Count - 1][0] = initialValue.Value;
                }
                public object GetChannelValue(VbbFile vbbFile, ChannelDefinition channel, (long, uint) record, Action<double> reportProgress = null) => GetChannelValue(vbbFile, channel, record, null, reportProgress);
                internal object GetChannelValue(VbbFile vbbFile, ChannelDefinition channel, (long, uint) record, MemoryMappedViewAccessor accessor, Action<double> reportProgress = null)
                {
                    object rtnValue = null;
                    // Bit 15 marks an additional channel. Its value comes from memory by record
                    // index, not from the file.
                    if ((channel.Id & 0x8000) == 0x8000)
                    {
                        // The record is looked up by (file offset, time) equality. A record not in
                        // RecordIndices gives NaN instead of an exception.
                        var index = RecordIndices.IndexOf(record);
                        if (index == -1)
                            return double.NaN;

                        rtnValue = GetAdditionalChannelValue(channel, index);
                    }
                    else
                    {
                        // Skips the six bytes that come before channel data in each record.
                        long offset = channel.RecordOffset + 6;

                        if (accessor == null)
                        {
                            // A temporary view covers exactly one record from its file offset, so
                            // the offset stays relative to the record.
                            using (MemoryMappedViewAccessor a = vbbFile.Mmf.CreateViewAccessor(vbbFile.StartOfData + record.Item1, RecordLength, MemoryMappedFileAccess.Read))
                            { rtnValue = vbbFile.Helper.GetChannelValueFromAccessor(a, ref offset, channel.DataType); }
                        }
                        else
                        {
                            // The caller's accessor is addressed from its own start, so the
                            // record's file offset is added. This assumes that view begins at
                            // StartOfData.
                            offset += record.Item1;
                            rtnValue = vbbFile.Helper.GetChannelValueFromAccessor(accessor, ref offset, channel.DataType);
                        }
                    }
                    return rtnValue;
                }
                /// <summary>
                /// Gets one data value at the time of the data being retrieved as a double.
                /// </summary>
                /// <param name="vbbFile">Source vbb file which contains the channel group being requested from.</param>
                /// <param name="data">Single line of data as a Group Record</param>
                /// <param name="channel">Channel being requested, the value will be the real value (any scale and offset will be added).</param>
                /// <returns>Value of the data as a double</returns>
                public double GetChannelValueAsDouble(VbbFile vbbFile, GroupRecord data, ChannelDefinition channel) => (channel.Id & 0x8000) == 0x8000
                    ? GetAdditionalChannelValue(channel, data.AdditionalData)
                    : vbbFile.Helper.GetChannelValueAsDouble(data, channel.RecordOffset + 6, channel.DataType) * channel.Scale + channel.Offset;

                /// <summary>
                /// Retrieves the Day Count which is used to make a full time value.
                /// </summary>
                /// <param name="filePosition">File position of the channel record.</param>
                /// <returns>Day Count value in effect at the file position</returns>
                public int GetDayCount(long filePosition) => DayCount.Last(d => d.Item1 <= filePosition).Item2;
                /// <summary>
                /// Gets the group record.
                /// </summary>
                /// <param name="record">The record (file offset, time).</param>
                /// <param name="accessor"> Memory-mapped view accessor</param>
                /// <returns> Group record object containing the group data and additional data. </returns>
                public GroupRecord GetGroupRecord((long, uint) record, MemoryMappedViewAccessor accessor)
                {
                    // Looks up the record's list position to fetch matching additional values. A
                    // record that is not found passes -1, which makes the additional-value lookup
                    // throw.
                    return GetGroupRecord(record, accessor, RecordIndices.IndexOf(record));
                }

                /// <summary>
                /// Gets the group record.
                /// </summary>
                /// <param name="record">The record (file offset, time).</param>
                /// <param name="accessor"> Memory-mapped view accessor</param>
                /// <param name="gpsRecordIndex"> The GPS record index.</param>
                /// <returns> Group record object containing the group data and additional data. </returns>
                public GroupRecord GetGroupRecord((long, uint) record, MemoryMappedViewAccessor accessor, int gpsRecordIndex)
                {
                    long offset = record.Item1;
                    // Reads RecordLength bytes starting at the record's file offset within the
                    // given accessor.
                    return new GroupRecord(HelperMethods.ReadByteArray(accessor, RecordLength, ref offset), GetAdditionalChannelsRecord(gpsRecordIndex), record.Item2);
                }


                public void RemoveChannel(ChannelDefinition channelToRemove)
                {
                    if ((channelToRemove.Id & 0x8000) != 0x8000)
                    {
                        throw new NotSupportedException("RemoveChannel is only valid for additional channels.");
                    }
                    else
                    {
                        ushort additionalArrayIndex = (ushort)(channelToRemove.Id - 0x8000);
                        if (!(additionalArrayIndex < (AdditionalChannelData?.Count ?? 0)))
                            throw new IndexOutOfRangeException("RemoveChannel channel is outside of valid range");

                        // Ids above the removed one shift down by one, so Id - 0x8000 keeps
                        // matching the list index after RemoveAt. This must happen before
                        // RemoveAt.
                        foreach (var channel in AdditionalChannels.Where(c => c.Channel.Id > channelToRemove.Id))
                            channel.Channel.ChangeId((ushort)(channel.Channel.Id - 1));
                        AdditionalChannels.RemoveAt(additionalArrayIndex);
                        AdditionalChannelData.RemoveAt(additionalArrayIndex);
                    }
                }

                internal void AddSingleFileChannel(string name,
                                                string units,
                                                double? initialValue = null,
                                                string key = "",
                                                string metadata = "")
                {
                    if (AdditionalChannels == null)
                    {
                        AdditionalChannels = new List<ChannelInformationDefinition>();
                        AdditionalChannelData = new List<double[]>();
                    }

                    switch (key)
                    {
                        case "{C9BA6564-57B7-4F8A-983C-10DAECA2E3DB}":
                        case "{C2A1E130-1599-479E-A95F-53281F8045BC}":
                            key = $"{ key }_{ AdditionalChannels.Where(c => c.Channel.Key.StartsWith(key)).Select(c => 1).DefaultIfEmpty(0).Sum() }";
                            break;
                    }

                    AdditionalChannels.Add(new ChannelInformationDefinition(new ChannelDefinition(Id,
                        name,
                        units,
                        string.IsNullOrWhiteSpace(key) ? name : key,
                        (ushort)(AdditionalChannels.Count + 0x8000),
                        metadata,
                        DataType.UInt32),
                        -1));

                    AdditionalChannelData.Add(new double[RecordIndices.Count]);
                    if (initialValue.HasValue)
                        AdditionalChannelData[AdditionalChannelData.Count - 1][0] = initialValue.Value;
                }

                public void SetAdditionalChannelValue(ChannelDefinition channel, double value, int offset = 0)
                {
                    // offset is relative to the current position. Targets outside the record
                    // range, or an unknown channel, are ignored silently.
                    offset += position;
                    if (offset >= 0 && offset < RecordIndices.Count)
                    {
                        ushort additionalArrayIndex = (ushort)(channel.Id - 0x8000);
                        if (additionalArrayIndex < (AdditionalChannelData?.Count ?? 0))
                            AdditionalChannelData[additionalArrayIndex][offset] = value;
                    }
                }

                /// <summary>
                /// Gets the value at the specified position for specified additional channel.
                /// For additional channels this is a direct array access.
                /// </summary>
                /// <param name="channel">The additional channel to access.</param>
                /// <param name="position">Index in the file, defaults to the current position.</param>
                internal double GetAdditionalChannelValue(ChannelDefinition channel, int? position = null)
                {
                    ushort additionalArrayIndex = (ushort)(channel.Id - 0x8000);
                    if (!(additionalArrayIndex < (AdditionalChannelData?.Count ?? 0)))
                        throw new IndexOutOfRangeException("GetChannelValueAsDouble channel is outside of valid range");

                    // With no position given, the group's current position is used.
                    var indexAccess = position ?? this.position;
                    // Indices are checked against RecordIndices, not the array length. Channels
                    // added before records existed may hold shorter arrays.
                    if (indexAccess < 0 || indexAccess >= RecordIndices.Count)
                        throw new IndexOutOfRangeException($"GetChannelValueAsDouble position is outside of valid range for RecordIndices");


                    return AdditionalChannelData[additionalArrayIndex][indexAccess];
                }

                /// <summary>
                /// Gets a value of a channel at a specific time.  This will use the exact value if available, if not then it
                /// will use the linear interpolation.
                /// </summary>
                /// <param name="vbbFile">Instance of the current vbb file</param>
                /// <param name="channel">channel requested</param>
                /// <param name="time">Time requested, day count as first value, time in day count as second value</param>
                /// <returns>Value at the time requested, or null if none could be found</returns>
                internal object GetChannelValue(VbbFile vbbFile, ChannelDefinition channel, (uint, uint) time)
                {
                    // Records are scanned in order. The scan stops at the first record at or after
                    // the requested time. It returns null if no later record exists, or if either
                    // neighbour is not a double.
                    object rtnValue = null;
                    (long, uint) IndexBefore = RecordIndices[0];
                    foreach (var record in RecordIndices)
                    {
                        var dayCount = GetDayCount(record.Item1);
                        if (record.Item2 == time.Item2 && dayCount == time.Item1)
                        {
                            rtnValue = GetChannelValue(vbbFile, channel, record);
                            break;
                        }
                        else if (dayCount < time.Item1 || (dayCount == time.Item1 && record.Item2 < time.Item2))
                            IndexBefore = record; //need to store this as early as possible so that we can interpolate

                        else
                        {
                            var Y1o = GetChannelValue(vbbFile, channel, IndexBefore);
                            var Y1a = GetChannelValue(vbbFile, channel, record);
                            //if these are doubles then we'll work out a value for this
                            if (Y1o is double Y1 && Y1a is double Y2)
                            {
                                // Linear interpolation between the last earlier record and this
                                // one. Each sample time uses its own record's day count.
                                rtnValue = Maths.FindExactValue(GetSampleTime(record, dayCount), /*X2*/
                                                                GetSampleTime(IndexBefore, GetDayCount(IndexBefore.Item1)),  /*X1*/
                                                                GetSampleTime(time),              /*Xr*/
                                                                Y2,                               /*Y2*/
                                                                Y1);                              /*Y1*/
                                break;
                            }
                        }
                    }
                    return rtnValue;
                }

                internal List<(ChannelDefinition, object)> GetChannelValue(VbbFile vbbFile, List<ChannelDefinition> channels, (uint, uint) time)
                {
                    var rtnValue = new List<(ChannelDefinition, object)>();
                    // Only the first record matching both day count and time is read, because the
                    // loop breaks after it.
                    foreach (var record in RecordIndices.Where(r => r.Item2 == time.Item2 && GetDayCount(r.Item1) == time.Item1))
                    {
                        using (MemoryMappedViewAccessor accessor = vbbFile.Mmf.CreateViewAccessor(vbbFile.StartOfData + record.Item1, RecordLength, MemoryMappedFileAccess.Read))
                        {
                            foreach (var channel in channels)
                            {
                                if ((channel.Id & 0x8000) == 0x8000)
                                    rtnValue.Add((channel, GetAdditionalChannelValue(channel, RecordIndices.IndexOf(record))));
                                else
                                {
                                    // Offset is relative to the one-record view opened above.
                                    long offset = channel.RecordOffset + 6;
                                    rtnValue.Add((channel, vbbFile.Helper.GetChannelValueFromAccessor(accessor, ref offset, channel.DataType)));
                                }
                            }
                        }
                        break;
                    }

                    return rtnValue;
                }

                /// <summary>
                /// Gets the channel values between a start and end index as doubles, with scale and offset applied.
                ///
                /// The return value is a list of sample times, each with the values of every channel requested.
                /// </summary>
                /// <param name="vbbFile">vbb instance to load channel values from</param>
                /// <param name="channels">channels selected to and applied to the data</param>
                /// <param name="startIndex">index of the section to read from (0 based index)</param>
                /// <param name="endIndex">index of the last item to read (0 based index)</param>
                /// <param name="reportProgress">Callback to report progress</param>
                /// <param name="startResult">Optional, pre-calculated start result placed before the values read.</param>
                /// <param name="endResult">Optional, pre-calculated end result placed after the values read.</param>
                /// <returns></returns>
                internal (List<ChannelDefinition>, List<(double, List<double>)>) GetChannelValue(VbbFile vbbFile, List<ChannelDefinition> channels, int startIndex, int endIndex, Action<double> reportProgress = null,
                    (List<ChannelDefinition>, (double, List<double>))? startResult = null, (List<ChannelDefinition>, (double, List<double>))? endResult = null)
                {
                // Both indices are inclusive. A range with endIndex equal to startIndex still
                // reads one record.
                if (endIndex < startIndex) throw new ArgumentException("endIndex cannot be less than startIndex", nameof(endIndex));

                double progess = 0;
                int progressLast = 0;

                int indexDelta = endIndex - startIndex;
                //values read from the file
                (double, List<double>)[] values = null;

                // If endIndex is past the last record, nothing is read and the value list returned
                // is null.
                if (RecordIndices.Count > endIndex)
                {
                    //open the whole section of the file and buffer it into memory for speed
                    using (MemoryMappedViewAccessor accessor = vbbFile.Mmf.CreateViewAccessor(vbbFile.StartOfData + RecordIndices[startIndex].Item1, RecordIndices[endIndex].Item1 - RecordIndices[startIndex].Item1 + RecordLength, MemoryMappedFileAccess.Read))
                    {
                        endIndex++;
                        int addStart = startResult.HasValue ? (int)1 : 0;
                        int addEnd = endResult.HasValue ? (int)1 : 0;

                        // Example: startIndex 2 and endIndex 5 (6 after the increment), with both
                        // extra results, give 6 + 1 + 1 - 2 = 6 slots.
                        values = new (double, List<double>)[endIndex + addStart + addEnd - startIndex];

                        // This buffer is reused for every record. ToList copies each row before
                        // the next record overwrites it.
                        double[] rtnValues = new double[channels.Count];
                        if (startResult.HasValue)
                        {
                            values[0] = startResult.Value.Item2;
                        }
                        for (int x = startIndex; x < endIndex; x++)
                        {
                            for (int i = 0; i < channels.Count; i++)
                            {
                                if ((channels[i].Id & 0x8000) == 0x8000)
                                    rtnValues[i] = GetAdditionalChannelValue(channels[i], x);
                                else
                                {
                                    // The record's distance from the first record, plus the
                                    // channel offset, plus the six leading bytes.
                                    long offset = RecordIndices[x].Item1 - RecordIndices[startIndex].Item1 + channels[i].RecordOffset + 6;
                                    rtnValues[i] = Convert.ToDouble(vbbFile.Helper.GetChannelValueFromAccessor(accessor, ref offset, channels[i].DataType)) * channels[i].Scale + channels[i].Offset;
                                }
                            }
                            values[x + addStart - startIndex] = (GetSampleTime(RecordIndices[x], GetDayCount(RecordIndices[x].Item1)), rtnValues.ToList());

                            // Integer division yields whole percents. The callback fires only when
                            // the whole percent rises, so it runs at most about 100 times.
                            progess = (indexDelta == 0) ? 100: ((x - startIndex) * 100 / indexDelta);
                            if ((int)progess > progressLast) { progressLast = (int)progess; reportProgress?.Invoke(progess); }
                        }
                        if (endResult.HasValue)
                        {
                            values[values.Length - 1] = endResult.Value.Item2;
                        }
                    }
                }
                return (channels, values?.ToList());
                }

                public List<double> GetCurrentChannelValuesRaw(VbbFile vbbFile, MemoryMappedViewAccessor accessor)
                {
                    if (accessor == null)
                        throw new ArgumentNullException(nameof(accessor));

                    var data = GetGroupRecord(Current, accessor);
                    // Values are raw, with no scale or offset, in the group's channel order.
                    return Channels.Select(c => HelperMethods.GetCurrentChannelValueAsDouble(data, c.Channel.RecordOffset + 6, c.Channel.DataType)).ToList();
                }

                public void GetCurrentChannelValuesRaw(MemoryMappedViewAccessor accessor, ref double[] values)
                {
                    if (accessor == null)
                        throw new ArgumentNullException(nameof(accessor));

                    var data = GetGroupRecord(Current, accessor);
                    for (int i = 0; i < Channels.Length; i++)
                    {
                        // values must hold at least one slot per channel.
                        values[i] = HelperMethods.GetCurrentChannelValueAsDouble(data, Channels[i].Channel.RecordOffset + 6, Channels[i].Channel.DataType);
                    }
                }

                public void GetCurrentChannelValuesRaw(ref byte[] fileData, ref double[] values)
                {
                    for (var i = 0; i < Channels.Length; i++)
                    {
                        // fileData is indexed by the current record's file offset. It must cover
                        // the whole record, including the six leading bytes.
                        values[i] = HelperMethods.GetCurrentChannelValueAsDoubleFromByteArray(fileData, (int)(Current.Item1 + Channels[i].Channel.RecordOffset + 6), Channels[i].Channel.DataType);
                    }
                }
                /// <summary>
                /// Determine start and end file indices for the specified time range.
                /// </summary>
                internal (int, int) GetStartAndEndIndices(double startTimeIncludingDayCount, double endTimeIncludingDayCount)
                {
                    if (RecordIndices == null)
                        return (-1, -1);

                    int startIndex = 0; // Index of first time to import
                    // Math.Max keeps endIndex at 0 when there are no records.
                    int endIndex = Math.Max(RecordIndices.Count - 1, 0); // Index of last time to import

                    // double.MaxValue on either bound means that side is unbounded. With both
                    // unbounded, every record is selected.
                    if (startTimeIncludingDayCount != double.MaxValue || endTimeIncludingDayCount != double.MaxValue)
                    {
                        for (startIndex = 0; startIndex < RecordIndices.Count; startIndex++)
                        {
                            // Linear scan for the first sample at or after the start time. If none
                            // qualifies, startIndex ends equal to RecordIndices.Count.
                            if (startTimeIncludingDayCount == double.MaxValue || GetSampleTime(RecordIndices[startIndex], GetDayCount(RecordIndices[startIndex].Item1)) >= startTimeIncludingDayCount)
                            {
                                // This is the first index to include
                                for (endIndex = RecordIndices.Count - 1; endIndex > startIndex; endIndex--)
                                {
                                    if (endTimeIncludingDayCount == double.MaxValue || GetSampleTime(RecordIndices[endIndex], GetDayCount(RecordIndices[endIndex].Item1)) <= endTimeIncludingDayCount)
                                    {
                                        //Keep iterating backwards until we find our last value
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    return (startIndex, endIndex);
                }


                internal void RemoveSingleFileChannel(ChannelDefinition channelToRemove)
                {
                    if ((channelToRemove.Id & 0x8000) != 0x8000)
                    {
                        throw new NotSupportedException("RemoveChannel is only valid for additional channels.");
                    }
                    else
                    {
                        ushort additionalArrayIndex = (ushort)(channelToRemove.Id - 0x8000);
                        if (!(additionalArrayIndex < (AdditionalChannelData?.Count ?? 0)))
                            throw new IndexOutOfRangeException("RemoveChannel channel is outside of valid range");

                        // Same renumbering as RemoveChannel. It keeps id and list index in step.
                        foreach (var channel in AdditionalChannels.Where(c => c.Channel.Id > channelToRemove.Id))
                            channel.Channel.ChangeId((ushort)(channel.Channel.Id - 1));
                        AdditionalChannels.RemoveAt(additionalArrayIndex);
                        AdditionalChannelData.RemoveAt(additionalArrayIndex);
                    }
                }

                internal void SetSingleFileAdditionalChannelValue(ChannelDefinition channel, double value, int offset)
                {
                    offset += position;
                    if (offset >= 0 && offset < RecordIndices.Count)
                    {
                        ushort additionalArrayIndex = (ushort)(channel.Id - 0x8000);
                        if (additionalArrayIndex < (AdditionalChannelData?.Count ?? 0))
                            AdditionalChannelData[additionalArrayIndex][offset] = value;
                    }
                }

                private double[] GetAdditionalChannelsRecord(int recordIndex)
                {
                    if (AdditionalChannels != null && AdditionalChannels.Count > 0)
                    {
                        // Returns one value per additional channel, in channel order, so Id -
                        // 0x8000 indexes it the same way as AdditionalChannelData.
                        var rtnValue = AdditionalChannels?.Count == 0 ? null : new double[AdditionalChannels.Count];
                        for (int i = 0; i < AdditionalChannels.Count; i++)
                        {
                            rtnValue[i] = GetAdditionalChannelValue(AdditionalChannels[i].Channel, recordIndex);
                        }
                        return rtnValue;
                    }
                    else
                        return null;
                }

                private double GetAdditionalChannelValue(ChannelDefinition channel, double[] additionalData)
                {
                    ushort additionalArrayIndex = (ushort)(channel.Id - 0x8000);
                    if (!(additionalArrayIndex < (AdditionalChannelData?.Count ?? 0)))
                        throw new IndexOutOfRangeException("GetChannelValueAsDouble channel is outside of valid range");

                    // additionalData must carry a value for this channel. A null array throws,
                    // just as an out-of-range index does.
                    if (additionalData == null || !(additionalArrayIndex < additionalData.Length))
                        throw new IndexOutOfRangeException($"GetChannelValueAsDouble channel is outside of valid range for additionalData");

                    return additionalData[additionalArrayIndex];
                }
            }
        }
    }
}

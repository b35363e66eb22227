/*
 * Indexes the records of a VBB data file and orders them in time around the GPS group's records.
 * ReadSampleGroups walks a read-only memory-mapped view of the data region.
 * GetSampleGroupIdentifier reads each record header and consumes dictionary items on the way. Each
 * sample record's file position and time go onto its channel group, along with date changes, day
 * counts and update-rate errors. GetRecordIndices runs that scan, then cuts the timeline into
 * slices bounded by consecutive GPS records and fills each slice through AddCanRecordsToList,
 * whose per-group cursor array carries over between slices. Progress runs 0–50 during the scan and
 * 50–100 during ordering.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading.Tasks;

namespace Melmevo.FileRoutines {
    /// <summary>
    /// Class for storing a data file
    /// </summary>
    namespace MelmevoDataFile {
        /// <summary>
        /// Parses a Melmevo VBB data file, giving access to all of the individual channel groups and provides a way to extract channel data from them.
        /// </summary>
        public partial class VbbFile : IDisposable {
            /// <summary>
            /// Full-range overload: passes double.MinValue and double.MaxValue as the bounds, so no
            /// value is excluded by time.
            /// </summary>
            public List<(List<ChannelDefinition> ChannelDefinition, List<(double, List<double>)> ChannelValues)> GetChannelValue(
                List<ChannelDefinition> channels,
                Action<double> reportProgress = null) => GetChannelValue(channels, double.MinValue, double.MaxValue, reportProgress);

            /// <summary>
            /// Async full-range variant; it awaits the bounded async overload with the same extreme
            /// limits as the synchronous version.
            /// </summary>
            public async Task<List<(List<ChannelDefinition>, List<(double, List<double>)>)>> GetChannelValueAsync(List<ChannelDefinition> channels) {
                return await GetChannelValueAsync(channels, double.MinValue, double.MaxValue);
            }

            /// <summary>
            /// Runs one group's extraction on the thread pool, so several groups can be awaited
            /// together; startIndex and endIndex are passed through unchanged.
            /// </summary>
            private async Task<(List<ChannelDefinition>, List<(double, List<double>)>)> GetChannelValueAsync(VbbFile vbb,
                ChannelGroupDefinition group,
                List<ChannelDefinition> channels, int startIndex, int endIndex,
                Action<double> reportProgress = null) {
                return await Task.Run(() => group.GetChannelValue(vbb, channels, startIndex, endIndex, reportProgress));
            }

            /// <summary>
            /// Splits the requested channels by GroupId; each list keeps the channels in the order
            /// they were passed, and a group appears only if at least one channel names it.
            /// </summary>
            Dictionary<byte, List<ChannelDefinition>> GetGroups(List<ChannelDefinition> channels) {
                var result = new Dictionary<byte, List<ChannelDefinition>>();

                foreach (ChannelDefinition channel in channels) {
                    if (!result.ContainsKey(channel.GroupId)) result.Add(channel.GroupId, new List<ChannelDefinition>());
                    result[channel.GroupId].Add(channel);
                }

                return result;
            }

            /// <summary>
            /// Computed once on first read and cached in the nullable fileLogRate, so
            /// GetFileLogRate runs at most once per instance while the cache is unset.
            /// </summary>
            int FileLogRate {
                get {
                    if (fileLogRate == null) fileLogRate = GetFileLogRate();

                    return fileLogRate.Value;
                }
            }


            /// <summary>
            /// Returns one list of group IDs per time slice: channel records before the first GPS
            /// record, then each GPS record followed by the records up to the next one, then the
            /// last GPS record and everything after it. It requires a group with GpsGroupIdentifier
            /// holding at least one record.
            /// </summary>
            List<List<byte>> GetRecordIndices(long start, long lengthOfData, List<ChannelGroupDefinition> channelGroups, bool isByteSwapRequired, List<(DateTime, DateTimeType, long, (int, long))> dates,
                ref(DateTime, DateTimeType, long, (int, long))? tempDate, List<(DateTime, long, string)> wavFiles, Action<double> loadProgress) {

                // The start date is taken from the first date entry, or from the second one when
                // its offset (Item3) is zero; with no dates it stays null and ReadSampleGroups may
                // set it later.
                DateTime? dateTimeAtStartOfData = null;
                if (dates.Count > 0)
                    dateTimeAtStartOfData = dates[0].Item1;

                //Sometimes the first time is 0, so we use the second value
                if (dates.Count > 1 && dates[1].Item3 == 0)
                    dateTimeAtStartOfData = dates[1].Item1;

                // First pass (progress 0–50): fills every group's RecordIndices and day-count
                // queues; the ordering below depends on those lists being complete.
                ReadSampleGroups(start, lengthOfData, isByteSwapRequired, channelGroups, dateTimeAtStartOfData, dates, ref tempDate, wavFiles, loadProgress);

                //Trim over-allocated memory, we won't be adding any more records now
                channelGroups.ForEach(cg => cg.RecordIndices.TrimExcess());

                //Order the various groups to see how they relate to each other in time
                var recordsInOrder = new List<List<byte>>();
                // Shared buffer of IDs for the slice being built; AddCanRecordsToList copies it
                // into recordsInOrder and clears it whenever it is not empty.
                var order = new List<byte>();
                // Per-group read cursor into RecordIndices; because it is passed by ref to every
                // slice, each group resumes where the previous slice stopped and no record is
                // listed twice.
                var currentIndex = new int[ChannelGroups.Count];
                double progress = 0;
                double oldProgress = 0;

                var gpsGroup = channelGroups.Find((c) => c.Id == GpsGroupIdentifier);
                long prevSampleTimeTotalMs = 0;
                // Time of the first GPS record, used as the upper bound of the leading slice that
                // starts at 0.
                long thisSampleTimeTotalMs = GetSampleTimeAsLong(gpsGroup.RecordIndices[0], gpsGroup.GetDayCount(gpsGroup.RecordIndices[0].Item1));

                // Leading slice [0, first GPS time): records of other groups that come before any
                // GPS record.
                AddCanRecordsToList(channelGroups, prevSampleTimeTotalMs, thisSampleTimeTotalMs, ref currentIndex, ref recordsInOrder, ref order);

                // Fills the slices between consecutive GPS records and reports the 50–100 progress
                // range; it stops one short of the last GPS record, which is handled next.
                AddAllGnssAlignedData(channelGroups, gpsGroup, loadProgress, ref progress, ref oldProgress, ref currentIndex, ref recordsInOrder);

                order.Add(gpsGroup.Id);
                // Trailing slice: from the last GPS record's time up to uint.MaxValue, collecting
                // whatever remains after it.
                AddCanRecordsToList(channelGroups, GetSampleTimeAsLong(gpsGroup.RecordIndices.Last(), gpsGroup.GetDayCount(gpsGroup.RecordIndices.Last().Item1)), uint.MaxValue, ref currentIndex, ref recordsInOrder, ref order);
                // Day starts still queued after the scan had no matching day count; each gets the
                // next day number after the group's last entry. Example: last entry day 2 and two
                // queued positions give days 3 and 4.
                foreach (var cg in channelGroups.Where(cg => cg.newDayIndex.Count > 0)) {
                    var lastDayCount = cg.DayCount.Count > 0 ? cg.DayCount.Last().Item2 : 0;
                    while (cg.newDayIndex.Count > 0) {
                        cg.DayCount.Add((cg.newDayIndex.Dequeue(), ++lastDayCount));
                    }
                }

                // Day changes that never met a zero-time record are added with their own file
                // position; the queue holds (day, position) while DayCount stores (position, day),
                // hence the swap.
                foreach (var cg1 in channelGroups.Where(cg => cg.newDayCount.Count > 0)) {
                    while (cg1.newDayCount.Count > 0) {
                        (int i, long L) = cg1.newDayCount.Dequeue();
                        cg1.DayCount.Add((L, i));
                    }
                }

                return recordsInOrder;
            }

            /// <summary>
            /// Scans records from the start of data. Each sample record's position and time is
            /// appended to its group, and pending dates from dictionary items are applied at GPS
            /// records. The scan stops at the end of the view, at an unknown record type or when a
            /// record runs past the end, and throws when a sample record names an undefined group.
            /// </summary>
            void ReadSampleGroups(long start, long lengthOfData, bool isByteSwapRequired, List<ChannelGroupDefinition> channelGroups, DateTime? dateTimeAtStartOfData, List<(DateTime, DateTimeType, long, (int, long))> dates, ref(DateTime, DateTimeType, long, (int, long))? tempDate, List<(DateTime, long, string)> wavFiles, Action<double> loadProgress) {
                var oldIdPositions = new long[channelGroups.Count];

                for (int i = 0; i < oldIdPositions.Length; i++) {
                    oldIdPositions[i] = long.MaxValue;
                }

                double progress = 0;
                double oldProgress = 0;

                long position = 0;
                long oldPosition = 0;
                int dayCount = 0;
                // GpsGroup must exist before the loop, since its RecordCount is passed on each
                // header read.
                GpsGroup = ChannelGroups.FirstOrDefault(g => g.Id == GpsGroupIdentifier);

                using (var accessor = Mmf.CreateViewAccessor(start, lengthOfData, MemoryMappedFileAccess.Read)) {
                    while (position < lengthOfData) {
                        // Maps the scan onto 0–50 and reports only in 2.5-point steps. Example:
                        // position 30 of 100 bytes gives 15, reported once progress since the last
                        // report reaches 2.5.
                        progress = (double)position * 100 / lengthOfData;
                        progress = progress / 2;
                        if (progress - oldProgress >= 2.5) {
                            oldProgress = progress;
                            loadProgress?.Invoke(progress);
                        }

                        // Kept so the error message can show the offset of the record header
                        // rather than a position already moved past it.
                        oldPosition = position;
                        if (GetSampleGroupIdentifier(accessor, ref position, lengthOfData, isByteSwapRequired, ref dateTimeAtStartOfData, dates, ref tempDate, wavFiles, GpsGroup.RecordCount, ref dayCount, out byte sampleGroupId, out uint recordTime)) {
                            //Group ID gives the group to save in.  Data in VbbChannelGroup is basically a list of pointers to its position in the file.
                            ChannelGroupDefinition di = channelGroups.Find((c) => c.Id == sampleGroupId);

                            // Capacity is set on the first record of a group so the index list
                            // starts with InitialRecordIndexSize slots instead of growing from
                            // zero.
                            if (di?.Id == sampleGroupId) {
                                uint timeDifference = 0;

                                if (di.RecordIndices.Capacity == 0) {
                                    //Reserve memory for a record
                                    di.RecordIndices.Capacity = InitialRecordIndexSize;
                                }

                                // A record is indexed only when all of its RecordLength bytes lie
                                // inside the view; a truncated final record is skipped and the
                                // position advance below ends the loop.
                                if (position + di.RecordLength <= lengthOfData) {
                                    //Add byte position of record in file to our own list
                                    di.RecordIndices.Add((position, recordTime));
                                    // When the log rate is 100 and a group other than 100 steps
                                    // backwards by exactly 3100, the new time is rewritten as
                                    // previous + 100. Example: previous 5000, new 1900 gives 5000
                                    // - 1900 = 3100, so the stored time becomes 5100.
                                    if (di.RecordIndices.Count > 1) {
                                        uint oldTime = di.RecordIndices[di.RecordIndices.Count - 1].Item2 - di.RecordIndices[di.RecordIndices.Count - 2].Item2;
                                        if (di.Id != 100) {
                                            if (oldTime != 100) {
                                                if (FileLogRate == 100) {
                                                    if (di.RecordIndices[di.RecordIndices.Count - 2].Item2 - di.RecordIndices[di.RecordIndices.Count - 1].Item2 == 3100) {
                                                        di.RecordIndices[di.RecordIndices.Count - 1] = (di.RecordIndices[di.RecordIndices.Count - 1].Item1, di.RecordIndices[di.RecordIndices.Count - 2].Item2 + 100);
                                                        timeDifference = di.RecordIndices[di.RecordIndices.Count - 1].Item2 - di.RecordIndices[di.RecordIndices.Count - 2].Item2;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // A date read from a dictionary item is applied only at the
                                    // next GPS record. Item3 is treated as an index into the GPS
                                    // records. Valid dates are added to dates, invalid ones to
                                    // datesIgnored, and tempDate is cleared either way so each
                                    // date is handled once.
                                    if (sampleGroupId == GpsGroupIdentifier && tempDate.HasValue) {
                                        int off = (int)tempDate.Value.Item3;
                                        bool validTime = CheckIsTimeValid(accessor, off);

                                        if (validTime) {
                                            if (!dateTimeAtStartOfData.HasValue) {
                                                // With no start date yet, a GPS time lower than the
                                                // one before the date's index means the date already
                                                // belongs to the next day. The start is set one day
                                                // earlier and recorded at offset 0.
                                                if (off > 0) {
                                                    if (GpsGroup.RecordIndices[off].Item2 < GpsGroup.RecordIndices[off - 1].Item2) {
                                                        dateTimeAtStartOfData = tempDate.Value.Item1.AddDays(-1);
                                                        dates.Add((dateTimeAtStartOfData.Value, DateTimeType.Date, 0, (0, 0)));
                                                    }
                                                }
                                            }
                                            dates.Add(tempDate.Value);
                                            if (!dateTimeAtStartOfData.HasValue) dateTimeAtStartOfData = tempDate.Value.Item1;
                                            // Day number relative to the start date's calendar
                                            // day. Example: start on the 10th and a date on the
                                            // 12th give dayCount 2.
                                            dayCount = (tempDate.Value.Item1.Date - dateTimeAtStartOfData.Value.Date).Days;
                                        } else datesIgnored.Add(tempDate.Value);
                                        tempDate = null;
                                    }

                                    // Uses DayCount.Last(), so each group's DayCount must already
                                    // hold an entry. A new day number is queued once with this
                                    // position, and lastDayCount stops repeats at later records.
                                    if (dayCount != di.DayCount.Last().Item2) {
                                        if (dayCount != di.lastDayCount) {
                                            di.newDayCount.Enqueue((dayCount, position));
                                            di.lastDayCount = dayCount;
                                        }
                                    }

                                    // A record time of zero marks the start of a day in this
                                    // group's data; its position is queued until a day number is
                                    // available.
                                    if (recordTime == 0) {
                                        di.newDayIndex.Enqueue(position);
                                    }


                                    // Pairs the oldest queued day start with the oldest queued day
                                    // number into a (position, day) entry; leftovers are flushed
                                    // in GetRecordIndices.
                                    if (di.newDayCount.Count > 0 && di.newDayIndex.Count > 0) {
                                        di.DayCount.Add((di.newDayIndex.Dequeue(), di.newDayCount.Dequeue().Item1));
                                    }
                                    //Check update rate for reporting errors
                                    if (di.UpdateRate == 0) {
                                        //Not got an update rate yet
                                        if (di.LastTime != 0)
                                            di.UpdateRate = recordTime - di.LastTime;
                                    } else {
                                        // The first gap between records with a non-zero previous
                                        // time sets UpdateRate. Any later gap that differs records
                                        // RecordCount - 1 as a time error.
                                        if (di.UpdateRate != recordTime - di.LastTime)
                                            //Time Error
                                            di.TimeErrorsRecordIndex.Add(di.RecordCount - 1);
                                    }

                                    di.LastTime = recordTime;
                                }



                                // Moves past the whole record; RecordLength covers the header too,
                                // because the header reader leaves the position at the record type
                                // byte.
                                position += di.RecordLength;
                            } else {
                                // The message gives the group ID, the RecordId name when the value
                                // is defined in that enum, and the file offset in hex.
                                throw new Exception(String.Format("Record found for undefined channel group ID = {0} {1}{2}File index = 0x{3}",
                                                                  sampleGroupId,
                                                                  Enum.IsDefined(typeof(RecordId), sampleGroupId) ? String.Format("({0})", (RecordId)sampleGroupId) : "(Unknown ID)",
                                                                  Environment.NewLine,
                                                                  (start + oldPosition).ToString("X")));
                            }
                        } else {
                            break;
                        }
                    }
                }
            }
            /// <summary>
            /// Reads the record header at index without moving past a sample record's header. It
            /// returns true with id and time for a sample record and skips any dictionary items
            /// first. It returns false once index reaches fileSize, setting index to fileSize when
            /// the data cannot be read further.
            /// </summary>
            bool GetSampleGroupIdentifier(System.IO.MemoryMappedFiles.MemoryMappedViewAccessor accessor, ref long index, long fileSize, bool isByteSwapRequired, ref DateTime? dateTimeAtStartOfData, List<(DateTime, DateTimeType, long, (int, long))> dates, ref(DateTime, DateTimeType, long, (int, long))? tempDate, List<(DateTime, long, string)> wavFiles, long gnssRecordIndex, ref int dayCount, out byte id, out uint time) {
                bool retVal = false;
                id = 0;
                time = 0;

                if (index < fileSize) {
                    byte recordType = accessor.ReadByte(index);
                    switch ((RecordType)recordType) {
                        case RecordType.SampleGroup:
                            // Requires more than five bytes from the type byte onward: four time
                            // bytes and one ID byte follow it.
                            if ((fileSize - index) > 5) {
                                byte[] recordTimeBytes = new byte[5];
                                accessor.ReadArray(index + 1, recordTimeBytes, 0, 5);

                                retVal = true;

                                // Byte swap builds the time big-endian from bytes 0–3, otherwise
                                // little-endian. Example: bytes 01 02 03 04 give 0x01020304 when
                                // swapped and 0x04030201 when not.
                                if (isByteSwapRequired) {
                                    for (int i = 0; i < 4; ++i) {
                                        time <<= 8;
                                        time |= (uint)recordTimeBytes[i];
                                    }
                                } else {
                                    for (int i = 3; i >= 0; --i) {
                                        time <<= 8;
                                        time |= (uint)recordTimeBytes[i];
                                    }
                                }
                                id = recordTimeBytes[4];
                            } else index = fileSize;
                            break;

                        case RecordType.DictionaryItem:
                            // Skips the type byte; ReadDictionaryItem then advances index past the
                            // item and may set tempDate. The call recurses to reach the next
                            // record, one level per consecutive dictionary item.
                            ++index;
                            ReadDictionaryItem(this, accessor, Dictionaries, ref tempDate, wavFiles, gnssRecordIndex, ref index, FileFormat);

                            return GetSampleGroupIdentifier(accessor, ref index, fileSize, isByteSwapRequired, ref dateTimeAtStartOfData, dates, ref tempDate, wavFiles, gnssRecordIndex, ref dayCount, out id, out time);

                        default:
                            // An unknown record type stops loading: the error is recorded for the
                            // caller, and index is set to fileSize so the scan loop ends.
                            Errors.Add($"The file contains an unexpected RecordType number of {recordType}.  No data will be loaded past this point.");
                            Console.WriteLine("---------------------------------------------------------------------------------------------");
                            Console.WriteLine($"Unhandled value in GetSampleGroupIdentifier : {recordType} @ index {index}  Start of data = {StartOfData}");
                            Console.WriteLine("---------------------------------------------------------------------------------------------");
                            index = fileSize;
                            break;
                    }
                }

                return retVal;
            }

            /// <summary>
            /// Builds one slice per consecutive GPS pair j and j + 1. Each slice starts with the
            /// GPS ID, followed by the records timed in [time j, time j + 1). Progress here maps
            /// onto 50–100. Example: 400 GPS records at j = 20 give 2.5, reported as 52.5.
            /// </summary>
            private void AddAllGnssAlignedData(List<ChannelGroupDefinition> channelGroups, ChannelGroupDefinition gpsGroup, Action<double> loadProgress, ref double progress, ref double oldProgress, ref int[] currentIndex, ref List<List<byte>> recordsInOrder) {
                var order = new List<byte>();

                for (int j = 0; j < gpsGroup.RecordIndices.Count - 1; ++j) {
                    progress = (double)j * 100 / gpsGroup.RecordIndices.Count;
                    progress = progress / 2;
                    if (progress - oldProgress >= 2.5) {
                        oldProgress = progress;
                        loadProgress?.Invoke(progress + 50);
                    }
                    order.Add(gpsGroup.Id);

                    AddCanRecordsToList(channelGroups,
                                        GetSampleTimeAsLong(gpsGroup.RecordIndices[j], gpsGroup.GetDayCount(gpsGroup.RecordIndices[j].Item1)),
                                        GetSampleTimeAsLong(gpsGroup.RecordIndices[j + 1], gpsGroup.GetDayCount(gpsGroup.RecordIndices[j + 1].Item1)),
                                        ref currentIndex,
                                        ref recordsInOrder,
                                        ref order);
                }
            }

            /// <summary>
            /// Gathers records from every group except ID 1 whose time falls in [minimumTime,
            /// maximumTime), starting at and advancing each group's cursor. The IDs are appended to
            /// order sorted by time, then by file position. A non-empty order is copied into
            /// recordsInOrder as one slice.
            /// </summary>
            private void AddCanRecordsToList(List<ChannelGroupDefinition> channelGroups, long minimumTime, long maximumTime, ref int[] currentIndex, ref List<List<byte>> recordsInOrder, ref List<byte> order) {
                var data = new Dictionary<double, List<(byte, long)>>();
                for (int i = 0; i < channelGroups.Count; ++i) {
                    if (channelGroups[i].Id != 1 && currentIndex[i] < channelGroups[i].RecordIndices.Count) {
                        //Increment until we are at the start of the time slice
                        var dayCount = channelGroups[i].GetDayCount(channelGroups[i].RecordIndices[currentIndex[i]].Item1);
                        // Skips records earlier than the slice. If the cursor reaches the end, the
                        // group contributes nothing here and the next loop's bound check stops it.
                        while (GetSampleTimeAsLong(channelGroups[i].RecordIndices[currentIndex[i]], dayCount) < minimumTime) {
                            currentIndex[i]++;
                            //Last entry finished before the end of time slice so exit
                            if (currentIndex[i] == channelGroups[i].RecordIndices.Count) {
                                break;
                            }
                        }

                        //Add the group to the dictionary
                        while (currentIndex[i] < channelGroups[i].RecordIndices.Count && GetSampleTimeAsLong(channelGroups[i].RecordIndices[currentIndex[i]], dayCount) < maximumTime) {
                            long newTime = GetSampleTimeAsLong(channelGroups[i].RecordIndices[currentIndex[i]], dayCount);
                            // A time lower than the previous record's ends this group's slice. The
                            // cursor stays on that record, so a later slice takes it up or skips
                            // it when it is below that slice's minimum.
                            if (currentIndex[i] > 0 && newTime < GetSampleTimeAsLong(channelGroups[i].RecordIndices[currentIndex[i] - 1], channelGroups[i].GetDayCount(channelGroups[i].RecordIndices[currentIndex[i] - 1].Item1))) {
                                break;
                            }
                            // Records from different groups with the same time share one key, and
                            // the position sort below puts them in file order.
                            if (data.ContainsKey(newTime))
                                data[newTime].Add((channelGroups[i].Id, channelGroups[i].RecordIndices[currentIndex[i]].Item1));
                            else data.Add(newTime, new List<(byte, long)> { (channelGroups[i].Id, channelGroups[i].RecordIndices[currentIndex[i]].Item1) });
                            currentIndex[i]++;
                        }
                    }
                }

                if (data.Count > 0) {
                    foreach (var d in data.OrderBy(x => x.Key)) {
                        foreach (var i in d.Value.OrderBy(r => r.Item2)) {
                            order.Add(i.Item1);
                        }
                    }
                    data = null;
                }

                if (order.Count > 0) {
                    recordsInOrder.Add(new List<byte>(order));
                    order.Clear();
                }
            }              

            /// <summary>
            /// Load a file
            /// </summary>
            /// <param name="fileName">The data file to load</param>
            /// <param name="loadProgress">Reports progress to the called. This will be in the range of 0-100, but could be 100+, this feature is suppressed during dictionary loading and will still report the real progress.</param>
            /// <param name="availableChannels">After the dictionaries are loaded a populated list of available Channels is populated</param>
            public void Load(string fileName, Action<double> loadProgress, Action<List<ChannelDefinition>> availableChannels) => LoadFile(fileName, loadProgress, availableChannels, false);



            /// <summary>
            /// Runs the same full load as Load on a thread-pool thread, so the callbacks are
            /// invoked from that thread.
            /// </summary>
            public async Task LoadAsync(string fileName, Action<double> loadProgress, Action<List<ChannelDefinition>> availableChannels) => await Task.Run(() => LoadFile(fileName, loadProgress, availableChannels, false));

            /// <summary>
            /// Just load the dictionaries
            /// </summary>
            ///<param name="fileName">The data file to load</param>
            public void LoadDictionaries(string fileName) => LoadFile(fileName, null, null, true);

            /// <summary>
            /// Dictionary-only load on a thread pool thread; like LoadDictionaries, it passes no
            /// progress or channel callbacks.
            /// </summary>
            public async Task LoadDictionariesAsync(string fileName) => await Task.Run(() => LoadFile(fileName, null, null, true));
        }
    }
}

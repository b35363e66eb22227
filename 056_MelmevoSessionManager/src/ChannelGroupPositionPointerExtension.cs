using Melmevo.FileRoutines.MelmevoDataFile;
using System;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// A Static class which provides <see cref="ChannelGroupPositionPointer"/> specific extension methods that can be applied to instances
    /// of <see cref="ChannelGroupPositionPointer"/>.
    /// </summary>
    internal static class ChannelGroupPositionPointerExtension
    {
        /// <summary>
        /// Times are stored in ten-thousandths of a second; with a day count, e.g. day 1 with
        /// offset 123450 gives 86400 + 12.345 = 86412.345 s.
        /// </summary>
        private const double SecondsPerDay = 86400d;
        private const double TimeCountsPerSecond = 10000d;

        /// <summary>
        /// Resets the current position of the channel group.
        /// </summary>
        /// <param name="definition">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        internal static void Reset(this ChannelGroupPositionPointer definition)
        {
            // -1 places the pointer before the first record so the first MoveNext lands on
            // position 0.
            definition.CurrentPosition = -1;
        }

        /// <summary>
        /// Attempts to move to a specific data point in the group by passing the time at which the data point was recorded.
        /// </summary>
        /// <param name="definition">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <param name="session">The <see cref="VbbSession"/> the channel group pointer is moving</param>
        /// <param name="utcTimeIncludingDay">The time at which the data point attempting to be reached was recorded.</param>
        /// <param name="prevPosition">The channel row and row offset of the preceding data point if the exact time is not found
        /// in the data set; null otherwise.</param>
        /// <returns>True if the position was found; false otherwise.</returns>
        internal static bool MoveNextTo(this ChannelGroupPositionPointer definition, VbbSession session, double utcTimeIncludingDay,
                                                out (long Position, uint StartTime)? prevPosition)
        {
            // Raw indices below this start are erroneous leading data and are never searched;
            // returned positions are relative to it.
            int erroneousDataStartIndex = session.ErroneousData[(int)definition.GroupId].StartIndex;

            // Find beginning & end of valid data not counting erroneous start data.
            int minIndex = erroneousDataStartIndex;
            // RecordCount counts raw indices, including the erroneous start data.
            int maxIndex = definition.RecordCount - 1;
            // Outer bounds of the latest bracket that contained the target, used to widen the
            // window again after overshooting.
            int previousGlobalMinIndex = minIndex;
            int previousGlobalMaxIndex = maxIndex;
            bool indexingStuck = false;

            // For as long as are indexing bigger chunks and the data is not found, binary search.
            while (maxIndex - minIndex > 0)
            {
                // In the GPS group an end that falls inside a skip range is moved to that range's
                // edge so only valid samples are compared. A range starting at 0 gives the same
                // result as no match, so it is never applied.
                if (definition.GroupId == VbbFile.GpsGroupIdentifier)
                {
                    (int StartIndex, int EndIndex) ind = session.IndicesToSkipInGNSSGroup.Find(c => minIndex >= c.Item1 && minIndex < c.Item2);
                    if (ind.Item1 != 0)
                    { minIndex = ind.Item2; }
                    ind = session.IndicesToSkipInGNSSGroup.Find(c => maxIndex >= c.Item1 && maxIndex < c.Item2);
                    if (ind.Item1 != 0)
                    { maxIndex = ind.Item1; }
                }
                double firstTimeIncludingDay = GetTimeIncludingDayAtIndex(definition, minIndex);
                double secondTimeIncludingDay = GetTimeIncludingDayAtIndex(definition, maxIndex);
                int internalRange = maxIndex - minIndex;

                if (internalRange < 1) //No data lies in between indexes
                {
                    break;
                }
                // Adjacent indices are allowed one further pass; a second pass at range 1 ends the
                // search so the loop cannot spin forever.
                if (internalRange == 1 && secondTimeIncludingDay == utcTimeIncludingDay || indexingStuck)
                {
                    break;
                }
                if (internalRange == 1)
                    indexingStuck = true;

                // Target lies inside the bracket: the window is narrowed from both ends by a
                // quarter, e.g. 0..100 becomes 25..75.
                if (firstTimeIncludingDay < utcTimeIncludingDay && utcTimeIncludingDay <= secondTimeIncludingDay)
                {
                    previousGlobalMinIndex = minIndex;
                    previousGlobalMaxIndex = maxIndex;
                    // Case 1: When PreviousIndexValue < found time <= PostIndexValue
                    if (internalRange > 2)
                    {
                        minIndex = minIndex + (int)Math.Round((internalRange / 4.0), MidpointRounding.AwayFromZero);
                        maxIndex = maxIndex - (int)Math.Round((internalRange / 4.0), MidpointRounding.AwayFromZero);
                    }
                    // If the indexes are already adjacent, set the closest index as the local max or the local min and increment or decrement accordingly
                    else if (internalRange == 2)
                    {
                        // With three indices left, the end farther from the target is dropped; a
                        // tie drops the lower end.
                        if (utcTimeIncludingDay - firstTimeIncludingDay < secondTimeIncludingDay - utcTimeIncludingDay)
                        { maxIndex--; }
                        else
                        { minIndex++; }
                    }
                }
                else if (firstTimeIncludingDay < utcTimeIncludingDay && secondTimeIncludingDay < utcTimeIncludingDay)
                {
                    // Case 2: When PreviousIndexValue < PostIndexValue < found time
                    minIndex = maxIndex;                            //Set the min index as the max recent index
                    maxIndex = previousGlobalMaxIndex;     //Increase it from recent point to maximum
                }
                else if (firstTimeIncludingDay >= utcTimeIncludingDay && secondTimeIncludingDay > utcTimeIncludingDay)
                {
                    // Case 3: When utcTimeIncludingDay >= PreviousIndexValue < PostIndexValue
                    maxIndex = minIndex;                            //Set the max index as the minimum recent index
                    minIndex = previousGlobalMinIndex;     //Decrease the min index from recent point to minimum point
                }
            }

            // Set before each return so the out parameter is always assigned; it is only non-null
            // when the exact time was not hit.
            prevPosition = null;

            // We've reached the last data point in the data set, so return it.
            if (maxIndex == minIndex && GetTimeIncludingDayAtIndex(definition, minIndex) == utcTimeIncludingDay)
            {
                definition.CurrentPosition = minIndex - erroneousDataStartIndex;
                return true;
            }
            // Time Is either in between 2 positions or outside of the spectrum.
            else if (minIndex == maxIndex)
            {
                // A single remaining index that is not an exact hit means the time is outside the
                // data, so the pointer is reset.
                definition.CurrentPosition = -1;
                return false;
            }
            else
            {
                // Between two samples the later one becomes current and the earlier one is
                // returned so the caller can interpolate.
                definition.CurrentPosition = maxIndex - erroneousDataStartIndex;
                prevPosition = GetPositionAtIndex(definition, minIndex);
                return true;
            }
        }

        /// <summary>
        /// Increments the current position in the group.
        /// </summary>
        /// <param name="definition">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <returns>True if the last position has not been reached; false otherwise.</returns>
        internal static bool MoveNext(this ChannelGroupPositionPointer definition)
        {
            // Result reflects the position before skipping, so a skip that jumps past the end can
            // still return true.
            bool returnValue = ++definition.CurrentPosition < definition.RecordCount - definition.ErroneousDataStartIndex;

            // Skip over dummy points in the GPS group, i.e. where the fix type or satellite count is 0.
            if (definition.IsGpsGroup())
            {
                (int StartIndex, int EndIndex) wrapTo = definition.IndicesToSkipInGNSSGroup.Find(c => c.Item1 <= definition.CurrentPosition && c.Item2 > definition.CurrentPosition);

                // A range starting at index 0 is treated as no match, so such a range is never
                // skipped.
                if (wrapTo.StartIndex != 0)
                {
                    definition.CurrentPosition = wrapTo.EndIndex;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Decrements the current position in the group.
        /// </summary>
        /// <param name="definition">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <returns>True if the first position has not been reached; false otherwise.</returns>
        internal static bool MovePrevious(this ChannelGroupPositionPointer definition)
        {
            // Unlike MoveNext, no GPS skip ranges are applied when stepping backwards.
            return --definition.CurrentPosition >= 0;
        }

        /// <summary>
        /// Gets the group channel definition for the overall session.
        /// </summary>
        /// <param name="groupPointer">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <param name="session">The <see cref="VbbSession"/> the channel group pointer is part of.</param>
        /// <returns>The channel group definition with the pointer's group identifier.</returns>
        internal static VbbFile.ChannelGroupDefinition GetGroupDefinition(this ChannelGroupPositionPointer groupPointer, VbbSession session)
        {
            return session.VbbFileAccess.ChannelGroups.Find(c => c.Id == groupPointer.GroupId);
        }

        /// <summary>
        /// Gets the current group indicies and row offset for a specified position.
        /// </summary>
        /// <param name="groupPointer">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <param name="position">The position of the channel pointer.</param>
        /// <returns>The current group and row index at the specified position in the channel group.</returns>
        internal static (long ChannelRow, uint RowOffset) GetPositionAtIndex(this ChannelGroupPositionPointer groupPointer, int position)
        {
            // AtOffset is relative to the group definition's own current position, so the absolute
            // index is turned into a delta first.
            return groupPointer.GroupDefinition.AtOffset(position - groupPointer.GroupDefinition.CurrentPosition);
        }

        internal static double GetTimeIncludingDayAtIndex(this ChannelGroupPositionPointer groupPointer, int index)
        {
            (long ChannelRow, uint RowOffset) = GetPositionAtIndex(groupPointer, index);
            int daysOffset = groupPointer.GroupDefinition.GetDayCount(ChannelRow);
            // Rounded to five decimals so values read from the file compare reliably for equality
            // in the time search.
            return Math.Round(daysOffset * SecondsPerDay + RowOffset / TimeCountsPerSecond, 5);
        }


        /// <summary>
        /// Gets the current position in the<see cref="ChannelGroupPositionPointer"/> group.
        /// </summary>
        /// <param name="groupPointer">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <returns>The current row in the <see cref="ChannelGroupPositionPointer"/> group; RowOffset(0, 0) if the current group position is out of bounds.</returns>
        internal static (long ChannelRow, uint RowOffset) GetCurrentPosition(this ChannelGroupPositionPointer groupPointer)
        {
            // Out of range, including after Reset, yields (0, 0) rather than throwing.
            if (groupPointer.CurrentPosition < 0 ||
                groupPointer.CurrentPosition >= groupPointer.RecordCount - groupPointer.ErroneousDataStartIndex)
                return default;

            return groupPointer.GetPositionAtIndex(groupPointer.CurrentPosition + groupPointer.ErroneousDataStartIndex);
        }

        /// <summary>
        /// Determines whether the <see cref="ChannelGroupPositionPointer"/> defines GPS data.
        /// </summary>
        /// <param name="groupPointer">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <returns>True if the <see cref="ChannelGroupPositionPointer"/> is for GPS data; false otherwise.</returns>
        internal static bool IsGpsGroup(this ChannelGroupPositionPointer groupPointer) => groupPointer.GroupId == VbbFile.GpsGroupIdentifier;

        /// <summary>
        /// Gets the time including day value at the current group channel position pointer location.
        /// </summary>
        /// <param name="groupPointer">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <param name="session">The <see cref="VbbSession"/> the channel group pointer is moving</param>
        /// <returns>The current time in seconds for the current group at the current position.</returns>
        internal static double GetTimeIncludingDay(this ChannelGroupPositionPointer groupPointer, VbbSession session)
        {
            // No bounds check here, unlike GetCurrentPosition; the pointer must be on a valid
            // record.
            return groupPointer.GetTimeIncludingDayAtIndex(groupPointer.CurrentPosition + groupPointer.ErroneousDataStartIndex);
        }

        /// <summary>
        /// Gets the time value (excluding day) at the current group position.
        /// </summary>
        /// <param name="groupPointer">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <returns>The current time in seconds for the current group at the current position.</returns>
        internal static double GetTime(this ChannelGroupPositionPointer groupPointer)
        {
            // Time within the day only; the day count is ignored, so values wrap at midnight.
            return groupPointer.GetPositionAtIndex(groupPointer.CurrentPosition + groupPointer.ErroneousDataStartIndex).GetTime();
        }

        /// <summary>
        /// Gets the numerical value for a given channel at the current location in the channel group.
        /// </summary>
        /// <param name="groupPointer">The <see cref="ChannelGroupPositionPointer"/> that is the subject of the method</param>
        /// <param name="session">The <see cref="VbbSession"/> the channel belongs to</param>
        /// <param name="group">The group definition of the group.</param>
        /// <param name="channel">The channel definition of the channel to.</param>
        /// <returns>The value for the specified channel at the current group position.</returns>
        internal static object GetChannelValue(this ChannelGroupPositionPointer groupPointer, VbbSession session, VbbFile.ChannelGroupDefinition group, VbbFile.ChannelDefinition channel)
        {
            return group.GetChannelValue(session.VbbFileAccess, channel, groupPointer.GetPositionAtIndex(groupPointer.CurrentPosition + groupPointer.ErroneousDataStartIndex));
        }

        /// <summary>
        /// Gets the time including day value at the current group channel position pointer location.
        /// </summary>
        /// <param name="position">The <see cref="ValueTuple"/> of current group and row offset pointing to the channels values </param>
        /// <param name="grp">The <see cref="VbbFile.ChannelGroupDefinition"/> that is the subject of the method</param>
        /// <returns>The current time in seconds for the current group at the current position.</returns>
        internal static double GetTimeIncludingDay(this (long ChannelRow, uint RowOffset) position, VbbFile.ChannelGroupDefinition grp)
        {
            int daysOffset = grp.GetDayCount(position.ChannelRow);
            return Math.Round(daysOffset * SecondsPerDay + position.RowOffset / TimeCountsPerSecond, 5);
        }

        /// <summary>
        /// Gets the numerical value for a given channel at the current location in the channel group.
        /// </summary>
        /// <param name="group">The <see cref="VbbFile.ChannelGroupDefinition"/> that is the subject of the method</param>
        /// <param name="vbbfile">The <see cref="VbbFile"/> the channel group belongs to</param>
        /// <param name="channel">The channel definition of the channel to.</param>
        /// <param name="position">The group position pointer with Current Group scales and row offsets</param>
        /// <returns>The value for the specified channel at the position given.</returns>
        internal static object GetChannelValue(this VbbFile.ChannelGroupDefinition group, VbbFile vbbfile, VbbFile.ChannelDefinition channel, (int, long ChannelRow, uint RowOffset) position)
        {
            return group.GetChannelValue(vbbfile, channel, (position.ChannelRow, position.RowOffset));
        }

        /// <summary>
        /// Gets the time value (excluding day) at the current group position.
        /// </summary>
        /// <param name="definition">The <see cref="ValueTuple"/> group and row offset pointing to the channel </param>
        /// <returns>The current time in seconds for the current group at the current position.</returns>
        internal static double GetTime(this (long ChannelRow, uint RowOffset) definition)
        {
            // RowOffset 123450 gives 12.345 s.
            return Math.Round(definition.RowOffset / TimeCountsPerSecond, 5);
        }
    }
}

/*
 * Builds a pyramid of min/max reductions of one data series. Level 0 is the raw data, and each
 * further level merges about seven points of the level below into one MinMaxDataPoint holding the
 * average, minimum and maximum Y. Levels are added until one has no more points than
 * subsampleThreshold. SubsampleMultilevelAllData builds every level from scratch.
 * SubsampleMultilevelNewDataOnly reuses the previous pyramid and resubsamples only each level's
 * last bucket together with the appended points. Each level records where its last bucket starts
 * so that the next append can resume there, and the Y range is passed by ref through every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Melmevo.DataTypes;

namespace Melmevo.Charts
{
    internal static class Subsampling
    {
        /// <summary>
        /// When true, each output level is a List&lt;MinMaxDataPoint&gt; whatever its size. When
        /// false, levels whose backing array would reach the large object heap size become
        /// List&lt;IDataPoint&gt;, and SubsampleMultilevelNewDataOnly never extends such a level
        /// incrementally.
        /// </summary>
        public static bool UseLargeObjectHeap { get => useLargeObjectHeap; set => useLargeObjectHeap = value; }

        /// <summary>
        /// Refills subsampleLibrary with the original data at index 0, followed by each coarser
        /// level. minMaxY is scanned directly for small data; for larger data it stays Empty here
        /// and is filled by the first Subsample call.
        /// </summary>
        public static void SubsampleMultilevelAllData(IList<ISubsampledDataInfo> subsampleLibrary, IDataInfo dataToSubsample, out Range<double> minMaxY)
        {
            subsampleLibrary.Clear();
            // Only data at or below the threshold is scanned; for larger data the range comes out
            // of building level 1, which avoids a separate pass over every point.
            minMaxY = dataToSubsample.Data.Count <= subsampleThreshold ? GetMinMaxY(dataToSubsample) : Range<double>.Empty;
            IDataInfo previousSubsampledDataInfo = DataInfoFactory.Create(dataToSubsample.DataSeries, new List<IDataPoint>(0));
            // Both bucket indices of level 0 are set to the data count and its previous data is
            // empty.
            ISubsampledDataInfo originalIntervalInfo = SubsampledDataInfoFactory.Create(dataToSubsample.DataSeries, dataToSubsample.Data, minMaxY, dataToSubsample.Data.Count, dataToSubsample.Data.Count, previousSubsampledDataInfo);
            subsampleLibrary.Add(originalIntervalInfo);
            // Each level has about a seventh of the points of the one below, so the loop ends
            // after a few levels. For example, with a threshold of 13440, 1,000,000 points give
            // levels of 142858, 20409 and 2916 points. A null result also stops the loop.
            if (originalIntervalInfo.Data.Count > subsampleThreshold)
            {
                ISubsampledDataInfo subsampledIntervalInfo = SubsampleData(originalIntervalInfo, ref minMaxY);
                if (subsampledIntervalInfo != null)
                {
                    subsampleLibrary.Add(subsampledIntervalInfo);
                    while (subsampledIntervalInfo != null && subsampledIntervalInfo.Data.Count > subsampleThreshold)
                    {
                        subsampledIntervalInfo = SubsampleData(subsampledIntervalInfo, ref minMaxY);
                        if (subsampledIntervalInfo != null)
                        {
                            subsampleLibrary.Add(subsampledIntervalInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the pyramid after points have been appended. dataToSubsampleInfo is the full
        /// data, newDataPointsInfo holds only the appended points, and oldOriginalDataInfo is the
        /// old level 0. The old levels are copied aside before the library is cleared, so each can
        /// still be reused as the matching new level is built.
        /// </summary>
        public static void SubsampleMultilevelNewDataOnly(IList<ISubsampledDataInfo> subsampleLibrary, IDataInfo dataToSubsampleInfo, IDataInfo newDataPointsInfo, ISubsampledDataInfo oldOriginalDataInfo, out Range<double> minMaxY)
        {
            ISubsampledDataInfo[] oldSubsampledDataInfos = subsampleLibrary.ToArray();
            subsampleLibrary.Clear();
            IList combinedData;
            // The old level 0 tail is joined with the new points, after GetDataPoint has turned
            // each stored item into an IDataPoint. The result covers the old last bucket plus
            // everything appended.
            if (oldOriginalDataInfo.LastSubsampleData != null && oldOriginalDataInfo.LastSubsampleData.Data != null)
            {
                IEnumerable<IDataPoint> newDataPoints = newDataPointsInfo.Data.Cast<object>().Select(p => newDataPointsInfo.GetDataPoint(p));
                combinedData = oldOriginalDataInfo.LastSubsampleData.Data.Cast<object>().Select(p => oldOriginalDataInfo.LastSubsampleData.GetDataPoint(p)).Concat(newDataPoints).ToArray();
            }
            else
            {
                combinedData = newDataPointsInfo.Data;
            }

            IDataInfo previousSubsampledDataInfo = DataInfoFactory.Create(dataToSubsampleInfo.DataSeries, combinedData);
            // As in SubsampleMultilevelAllData, only small data takes its range directly from the
            // new points. For larger data the old range is kept and widened below by the
            // subsampled levels.
            minMaxY = dataToSubsampleInfo.Data.Count <= subsampleThreshold ? oldOriginalDataInfo.MinMaxY.Merge(GetMinMaxY(newDataPointsInfo)) : oldOriginalDataInfo.MinMaxY;
            // Level 0 inherits the old level 0 bucket positions, which SubsampleDataIncrementally
            // reads to find where the old last bucket began.
            ISubsampledDataInfo originalIntervalInfo = SubsampledDataInfoFactory.Create(dataToSubsampleInfo.DataSeries, dataToSubsampleInfo.Data, minMaxY, oldOriginalDataInfo.LastSubsampleIndex, oldOriginalDataInfo.FirstSampleOfLastSubsampleIndex, previousSubsampledDataInfo);
            subsampleLibrary.Add(originalIntervalInfo);
            if (originalIntervalInfo.Data.Count > subsampleThreshold)
            {
                ISubsampledDataInfo secondSubsampleInfo = oldSubsampledDataInfos.ElementAtOrDefault(1);
                ISubsampledDataInfo subsampledIntervalInfo;
                bool rebuiltFully = false;
                // Reuse needs an old level 1 with a recorded last-bucket index whose data is a
                // List<MinMaxDataPoint>, because SubsampleDataIncrementally extends that list in
                // place. Otherwise level 1 is built again from the whole of level 0.
                if (secondSubsampleInfo != null && secondSubsampleInfo.LastSubsampleIndex > 0.0 && secondSubsampleInfo.Data is List<MinMaxDataPoint>)
                {
                    subsampledIntervalInfo = SubsampleDataIncrementally(originalIntervalInfo, secondSubsampleInfo, ref minMaxY);
                }
                else
                {
                    // A fresh range is collected so that Subsample computes it from this level. It
                    // is then merged into the running range and stored on level 0.
                    Range<double> subsampledMinMaxY = Range<double>.Empty;
                    subsampledIntervalInfo = SubsampleData(originalIntervalInfo, ref subsampledMinMaxY);
                    if (!subsampledMinMaxY.IsEmpty)
                    {
                        minMaxY = minMaxY.Merge(subsampledMinMaxY);
                        originalIntervalInfo.MinMaxY = minMaxY;
                    }

                    // Once a level has been rebuilt in full, the old deeper levels no longer match
                    // it, so every later level is rebuilt as well.
                    rebuiltFully = true;
                }

                if (subsampledIntervalInfo != null)
                {
                    subsampleLibrary.Add(subsampledIntervalInfo);
                    // Index of the old level that matches the next level to build, so the old and
                    // new pyramids are walked in step.
                    int iSubsample = 2;
                    while (subsampledIntervalInfo != null && subsampledIntervalInfo.Data.Count > subsampleThreshold)
                    {
                        // May be null when the new pyramid is deeper than the old one;
                        // the level is then rebuilt in full.
                        ISubsampledDataInfo iSubsampleInfo = oldSubsampledDataInfos.ElementAtOrDefault(iSubsample);
                        if (!rebuiltFully && iSubsampleInfo != null && iSubsampleInfo.LastSubsampleIndex > 0.0 && iSubsampleInfo.Data is List<MinMaxDataPoint>)
                        {
                            subsampledIntervalInfo = SubsampleDataIncrementally(subsampledIntervalInfo, iSubsampleInfo, ref minMaxY);
                        }
                        else
                        {
                            subsampledIntervalInfo = SubsampleData(subsampledIntervalInfo, ref minMaxY);
                            rebuiltFully = true;
                        }

                        if (subsampledIntervalInfo != null)
                        {
                            subsampleLibrary.Add(subsampledIntervalInfo);
                        }

                        iSubsample++;
                    }
                }
            }
        }

        /// <summary>
        /// Subsamples a whole level by the fixed ratio of 7 and returns the next coarser level, or
        /// null when Subsample yields nothing. As a side effect, it stores on the input level where
        /// its last output bucket started and which raw points it held, which is where
        /// SubsampleDataIncrementally later resumes. It also fills the input level's MinMaxY when
        /// that was Empty.
        /// </summary>
        private static ISubsampledDataInfo SubsampleData(ISubsampledDataInfo dataInfoToSubsample, ref Range<double> minMaxY)
        {
            bool allowGcCollect = true;
            double lastSubsampleIndex;
            int firstSampleOfLastSubsampleIndex;
            IDataInfo lastSubsampleData;
            double ratio = multilevelSubsampleRatio;
            IList subsampledData = Subsample(ratio, dataInfoToSubsample, 0, dataInfoToSubsample.Data.Count, 0.0, ref minMaxY, out lastSubsampleIndex, out firstSampleOfLastSubsampleIndex, out lastSubsampleData, allowGcCollect);
            dataInfoToSubsample.LastSubsampleIndex = lastSubsampleIndex;
            dataInfoToSubsample.FirstSampleOfLastSubsampleIndex = firstSampleOfLastSubsampleIndex;
            dataInfoToSubsample.LastSubsampleData = lastSubsampleData;
            if (dataInfoToSubsample.MinMaxY.IsEmpty)
            {
                dataInfoToSubsample.MinMaxY = minMaxY;
            }

            if (subsampledData == null)
            {
                return null;
            }

            int lastSubsampleDataIndex = subsampledData.Count - 1;
            if (subsampledData != null)
            {
                // The new level gets both bucket indices at its last point's position, and a
                // previous-data list holding only that point.
                IDataInfo previousSubsampledDataInfo = DataInfoFactory.Create(dataInfoToSubsample.DataSeries, new[] { (MinMaxDataPoint)subsampledData[lastSubsampleDataIndex] });
                return SubsampledDataInfoFactory.Create(dataInfoToSubsample.DataSeries, subsampledData, minMaxY, lastSubsampleDataIndex, lastSubsampleDataIndex, previousSubsampledDataInfo);
            }

            return null;
        }

        /// <summary>
        /// Extends an old subsampled level instead of rebuilding it. Only the tail of the level
        /// below is subsampled. The old level's last point, which came from the incomplete bucket,
        /// is replaced by the new results, and the old list itself becomes the new level's data.
        /// Returns null when the old level is not a List&lt;MinMaxDataPoint&gt;.
        /// </summary>
        private static ISubsampledDataInfo SubsampleDataIncrementally(ISubsampledDataInfo dataInfoToSubsample, ISubsampledDataInfo oldSubsampledDataInfo, ref Range<double> minMaxY)
        {
            List<MinMaxDataPoint> oldSubsampledData = oldSubsampledDataInfo?.Data as List<MinMaxDataPoint>;
            if (oldSubsampledData == null)
            {
                return null;
            }

            Range<double> subsampledMinMaxY = Range<double>.Empty;
            double lastSubsampleIndex;
            int firstSampleOfLastSubsampleIndex;
            IDataInfo lastSubsampleData;
            double ratio = multilevelSubsampleRatio;
            // Offset of the old last bucket's centre from that bucket's first sample, so that
            // subsampling restarts on the same grid. For example, LastSubsampleIndex 98 and
            // FirstSampleOfLastSubsampleIndex 95 give 3, so the first new bucket is again centred
            // on old sample 98.
            double previousSubsampleDataOffset = dataInfoToSubsample.LastSubsampleIndex - dataInfoToSubsample.FirstSampleOfLastSubsampleIndex;
            IList subsampledData = Subsample(ratio, dataInfoToSubsample.LastSubsampleData, 0, dataInfoToSubsample.LastSubsampleData.Data.Count, previousSubsampleDataOffset, ref subsampledMinMaxY, out lastSubsampleIndex, out firstSampleOfLastSubsampleIndex, out lastSubsampleData);
            List<MinMaxDataPoint> incrementalSubsampledData = null;
            if (subsampledData != null)
            {
                int oldSubsampledDataCount = oldSubsampledDataInfo.LastSubsampleData != null && oldSubsampledDataInfo.LastSubsampleData.Data != null ? oldSubsampledDataInfo.LastSubsampleData.Data.Count : 0;
                // At most one old point is replaced: the last, whose bucket is now subsampled
                // again with more data.
                int unmatchedOldSubsampledDataCount = oldSubsampledDataCount > 0 ? 1 : 0;
                if (unmatchedOldSubsampledDataCount > 0)
                {
                    // The old list is edited in place, so oldSubsampledDataInfo's data shows the
                    // same changes.
                    oldSubsampledData.RemoveRange(oldSubsampledData.Count - unmatchedOldSubsampledDataCount, unmatchedOldSubsampledDataCount);
                }

                oldSubsampledData.AddRange(subsampledData.Cast<MinMaxDataPoint>());
                int numberOfMatchingDataPoints = oldSubsampledDataCount - unmatchedOldSubsampledDataCount;
                // The tail passed on is the old level's own tail without its last point, followed
                // by the new points, so the next coarser level restarts from a matching bucket
                // edge.
                incrementalSubsampledData = new List<MinMaxDataPoint>(numberOfMatchingDataPoints + subsampledData.Count);
                if (oldSubsampledDataCount > 0)
                {
                    incrementalSubsampledData.AddRange(oldSubsampledDataInfo.LastSubsampleData.Data.Cast<MinMaxDataPoint>());
                }

                if (unmatchedOldSubsampledDataCount > 0)
                {
                    incrementalSubsampledData.RemoveRange(numberOfMatchingDataPoints, unmatchedOldSubsampledDataCount);
                }

                incrementalSubsampledData.AddRange(subsampledData.Cast<MinMaxDataPoint>());
            }

            // Tail-relative positions from Subsample are turned back into positions in the whole
            // level by adding where the old last bucket started.
            dataInfoToSubsample.LastSubsampleIndex = dataInfoToSubsample.FirstSampleOfLastSubsampleIndex + lastSubsampleIndex;
            dataInfoToSubsample.FirstSampleOfLastSubsampleIndex += firstSampleOfLastSubsampleIndex;
            dataInfoToSubsample.LastSubsampleData = lastSubsampleData;
            if (!subsampledMinMaxY.IsEmpty)
            {
                minMaxY = minMaxY.Merge(subsampledMinMaxY);
            }

            IDataInfo previousSubsampledDataInfo = DataInfoFactory.Create(dataInfoToSubsample.DataSeries, incrementalSubsampledData);
            // The old level's bucket indices are carried over unchanged. The next
            // SubsampleDataIncrementally call for the level above reads them and shifts them.
            return SubsampledDataInfoFactory.Create(dataInfoToSubsample.DataSeries, oldSubsampledData, minMaxY, oldSubsampledDataInfo.LastSubsampleIndex, oldSubsampledDataInfo.FirstSampleOfLastSubsampleIndex, previousSubsampledDataInfo);
        }

        /// <summary>
        /// Subsample data using the MinMax algorithm.
        /// </summary>
        /// <param name="allowGcCollect">Whether or not to allow GC collect.</param>
        public static IList Subsample(double ratio, IDataInfo dataInfo, int dataOffset, int dataCount, double firstDisplayedSampleIndex, ref Range<double> minMaxY, out double lastSubsampleIndex, out int firstSampleOfLastSubsampleIndex, out IDataInfo lastSubsampleData, bool allowGcCollect = true)
        {
            IList dataAsIList = dataInfo.Data;

            // These defaults stand when no bucket falls in the final window: the tail is then
            // reported as starting at the end of the data.
            lastSubsampleIndex = firstDisplayedSampleIndex + dataCount;
            firstSampleOfLastSubsampleIndex = dataCount;
            lastSubsampleData = null;
            // Bucket extremes widen yMin and yMax only when the incoming range has equal Min and
            // Max.
            bool calculateOutputAutorange = minMaxY.Min == minMaxY.Max;
            if (dataAsIList.Count < 2 || dataOffset >= dataAsIList.Count - 1)
            {
                return null;
            }

            IDataPoint nextDataPoint = dataInfo.GetDataPointAtIndex(dataOffset + 1);
            // A ratio of 7 gives 6.9993. Ratios up to about 1.0001 leave nothing to merge and
            // return null.
            double subsampleRatio = 0.9999 * ratio;
            if (subsampleRatio <= 1 || firstDisplayedSampleIndex > dataCount)
            {
                return null;
            }

            // Places the first bucket centre on the ratio grid: firstSubsampleZero counts whole
            // steps before firstDisplayedSampleIndex, and firstDataIndexDouble is the remainder.
            // For example, 10 gives floor(10 / 6.9993) = 1 and a remainder of 10 − 7 = 3, while 3
            // gives 0 and 3.
            double firstSubsampleZero = Math.Floor(firstDisplayedSampleIndex / subsampleRatio);
            double firstDataIndexDouble = firstDisplayedSampleIndex - (firstSubsampleZero * ratio);
            if (firstDataIndexDouble < 0.0)
            {
                firstDataIndexDouble = 0.0;
            }

            double lastDataIndexDouble = dataCount;
            // Expected output count, used to presize the list. For example, 100 points from index
            // 0 give ceil(100 / 7) = 15.
            int newDataCount = (int)Math.Ceiling((lastDataIndexDouble - firstDataIndexDouble + firstSubsampleZero) / ratio);
            IList subsampledData;
            int subsampledDataSize = newDataCount * Marshal.SizeOf(typeof(MinMaxDataPoint));
            const int HeapOverhead = 64;
            // 85000 bytes is the size at which .NET puts an array on the large object heap; a
            // 64-byte allowance is subtracted from it.
            if (useLargeObjectHeap || subsampledDataSize < 85000 - HeapOverhead)
            {
                if (allowGcCollect)
                {
                    // A full blocking collection runs before every such allocation while
                    // allowGcCollect is true.
                    GC.Collect();
                }

                subsampledData = new List<MinMaxDataPoint>(newDataCount);
            }
            else
            {
                // Above that size with UseLargeObjectHeap off, the points are held in a
                // List<IDataPoint>.
                subsampledData = new List<IDataPoint>(newDataCount);
            }

            double halfSubsampleRatio = 0.5 * subsampleRatio;
            // Each bucket runs from just after the previous bucket's last index up to round(j +
            // half ratio). Starting one below round(first − half) makes the first bucket begin at
            // its lower edge. For example, first 0 gives round(−3.49965) − 1 = −4, clamped to −1,
            // so the bucket starts at sample 0.
            int fileIndexFirst = (int)Math.Round(firstDataIndexDouble - halfSubsampleRatio) - 1;
            if (fileIndexFirst < -1)
            {
                fileIndexFirst = -1;
            }

            IDataPoint thisDataPoint = dataInfo.GetDataPointAtIndex(dataOffset);
            // X spacing of the first two points, used to place each output X at the fractional
            // bucket centre. It assumes that spacing holds throughout the data.
            double maxDeltaX = nextDataPoint.X - thisDataPoint.X;
            double yMin = thisDataPoint.Y;
            double yMax = yMin;
            // Loop bound. With 100 points and ratio 7 it is 102.99965, so centres 0, 7, …, 98 are
            // visited: 15 buckets, matching the presized count.
            double lastDataIndexDoubleMinusHalf = lastDataIndexDouble + halfSubsampleRatio - 0.5;
            // Start of the final window, 95.89965 in that example. The window is 0.1 wider than
            // one step, so the last bucket visited lies inside it.
            double secondToLastSubsampleZero = lastDataIndexDoubleMinusHalf - ratio - 1e-1;
            bool isMinMaxData = thisDataPoint is MinMaxDataPoint;
            List<IDataPoint> lastSubsampleDataCollection = null;
            MissingDataInfo previousSampleMissingData = null;
            double iSampleDouble = 0.0;
            for (double j = firstDataIndexDouble; j < lastDataIndexDoubleMinusHalf;)
            {
                // With ratio 7 a bucket ends at round(j + 3.49965), clamped to the last sample.
                // For example, j = 0 takes samples 0–3, j = 7 takes 4–10, and j = 98 takes 95–99.
                int fileIndexLast = (int)Math.Round(j + halfSubsampleRatio);
                if (fileIndexLast >= dataCount)
                {
                    fileIndexLast = dataCount - 1;
                }

                int startIndex = fileIndexFirst + 1;
                int endIndex = fileIndexLast;
                // Stops the loop when a bucket would hold no samples, for example once clamping
                // has already used up the last sample.
                if (endIndex < startIndex)
                {
                    break;
                }

                // The non-NaN raw points of a bucket in the final window are kept as the tail, so
                // a later append can resubsample that bucket. Their positions are relative to this
                // call's data.
                bool isInLastSubsample = j >= secondToLastSubsampleZero;
                if (isInLastSubsample)
                {
                    lastSubsampleIndex = j;
                    firstSampleOfLastSubsampleIndex = startIndex;
                    lastSubsampleDataCollection = new List<IDataPoint>(endIndex - startIndex + 1);
                }

                double averageY = 0.0;
                double minY = double.PositiveInfinity;
                double maxY = double.NegativeInfinity;
                int validSampleCount = 0;
                int realDataFirst = dataOffset + startIndex;
                int realDataLast = dataOffset + endIndex;
                var missingDataInfo = new MissingDataInfo();
                bool foundGoodValue = false;
                // Subsampled input keeps each point's own MinY and MaxY, so extremes survive
                // through every level, and takes its first and last good values from the points'
                // missing-data records.
                if (isMinMaxData)
                {
                    for (int k = realDataFirst; k <= realDataLast; k++)
                    {
                        MinMaxDataPoint currentData = (MinMaxDataPoint)dataAsIList[k];
                        double yValue = currentData.Y;
                        if (yValue != yValue) // true only for NaN
                        {
                            if (k == realDataFirst)
                            {
                                missingDataInfo.IsLeadingDataMissing = true;
                            }
                        }
                        else
                        {
                            if (!foundGoodValue)
                            {
                                if (currentData.MissingDataInfo != null)
                                {
                                    missingDataInfo.FirstGoodValue = currentData.MissingDataInfo.FirstGoodValue;
                                }

                                foundGoodValue = true;
                            }

                            if (currentData.MissingDataInfo != null)
                            {
                                missingDataInfo.LastGoodValue = currentData.MissingDataInfo.LastGoodValue;
                            }

                            if (k == realDataLast)
                            {
                                // The bucket is marked as not missing data at its end only when
                                // its last point is good and does not itself report trailing
                                // missing data.
                                if (currentData.MissingDataInfo == null || !currentData.MissingDataInfo.IsTrailingDataMissing)
                                {
                                    missingDataInfo.IsTrailingDataMissing = false;
                                }
                            }

                            if (currentData.MinY < minY)
                            {
                                minY = currentData.MinY;
                            }

                            if (currentData.MaxY > maxY)
                            {
                                maxY = currentData.MaxY;
                            }

                            if (isInLastSubsample)
                            {
                                lastSubsampleDataCollection.Add(currentData);
                            }

                            averageY += yValue;
                            validSampleCount++;
                        }
                    }
                }
                else
                {
                    // For raw input, the minimum and maximum are the Y values themselves, and the
                    // first and last good values are the first and last non-NaN Y in the bucket.
                    double previousValue = double.NaN;
                    for (int k = realDataFirst; k <= realDataLast; k++)
                    {
                        IDataPoint currentData = dataInfo.GetDataPointAtIndex(k);
                        double yValue = currentData.Y;
                        if (yValue != yValue) // true only for NaN
                        {
                            if (k == realDataFirst)
                            {
                                missingDataInfo.IsLeadingDataMissing = true;
                            }
                        }
                        else
                        {
                            previousValue = yValue;
                            if (k == realDataLast)
                            {
                                missingDataInfo.IsTrailingDataMissing = false;
                            }

                            if (!foundGoodValue)
                            {
                                missingDataInfo.FirstGoodValue = previousValue;
                                foundGoodValue = true;
                            }

                            if (yValue < minY)
                            {
                                minY = yValue;
                            }

                            if (yValue > maxY)
                            {
                                maxY = yValue;
                            }

                            if (isInLastSubsample)
                            {
                                lastSubsampleDataCollection.Add(currentData);
                            }

                            averageY += yValue;
                            validSampleCount++;
                        }
                    }

                    if (foundGoodValue)
                    {
                        missingDataInfo.LastGoodValue = previousValue;
                    }
                }

                // Output X is the X of the sample nearest the centre, plus the fractional offset
                // times maxDeltaX. For example, centre 3.5 with spacing 2 uses sample 4, because
                // Math.Round takes the even value, and adds −0.5 × 2 = −1.
                double subsampleIndexDouble = Math.Round(j);
                int subsampleIndex = (int)subsampleIndexDouble;
                int sampleIndex = subsampleIndex < dataCount ? subsampleIndex : dataCount - 1;
                if (sampleIndex < startIndex)
                {
                    sampleIndex = startIndex;
                }

                double x = dataInfo.GetXAtIndex(dataOffset + sampleIndex) + ((j - subsampleIndexDouble) * maxDeltaX);
                // A bucket with only NaN values becomes a point built from X alone. The previous
                // output point receives the previous bucket's missing-data record if it has none
                // yet. Setting missingDataInfo to null tells the next bucket that a gap comes
                // before it.
                if (double.IsPositiveInfinity(minY))
                {
                    // There were no good values on this subsample
                    if (previousSampleMissingData != null)
                    {
                        int lastDataPointIndex = subsampledData.Count - 1;
                        MinMaxDataPoint dataPoint = (MinMaxDataPoint)subsampledData[lastDataPointIndex];
                        if (dataPoint.MissingDataInfo == null)
                        {
                            subsampledData[lastDataPointIndex] = new MinMaxDataPoint(dataPoint.X, dataPoint.Y, dataPoint.MinY, dataPoint.MaxY, previousSampleMissingData);
                        }
                    }

                    subsampledData.Add(new MinMaxDataPoint(x));
                    missingDataInfo = null;
                }
                else
                {
                    MissingDataInfo missingDataInfoToUse;
                    // When NaNs begin or end the bucket, its record is kept. When NaNs lead it, a
                    // previous non-NaN output point that has no record receives the previous
                    // bucket's record.
                    if (missingDataInfo.IsLeadingDataMissing || missingDataInfo.IsTrailingDataMissing)
                    {
                        if (missingDataInfo.IsLeadingDataMissing && subsampledData.Count > 0)
                        {
                            int lastDataPointIndex = subsampledData.Count - 1;
                            MinMaxDataPoint dataPoint = (MinMaxDataPoint)subsampledData[lastDataPointIndex];
                            if (dataPoint.MissingDataInfo == null && dataPoint.Y == dataPoint.Y)
                            {
                                subsampledData[lastDataPointIndex] = new MinMaxDataPoint(dataPoint.X, dataPoint.Y, dataPoint.MinY, dataPoint.MaxY, previousSampleMissingData);
                            }
                        }

                        missingDataInfoToUse = missingDataInfo;
                    }
                    else
                    {
                        // A bucket without NaN at its edges drops its record when it is the first
                        // output or follows a bucket with no trailing gap. It keeps its record
                        // after a gap point or after a bucket with trailing NaNs.
                        missingDataInfoToUse = ((previousSampleMissingData != null && !previousSampleMissingData.IsTrailingDataMissing) || subsampledData.Count == 0) ? null : missingDataInfo;
                    }

                    if (calculateOutputAutorange)
                    {
                        if (minY < yMin)
                        {
                            yMin = minY;
                        }

                        if (maxY > yMax)
                        {
                            yMax = maxY;
                        }
                    }

                    // Y is the mean of the good values; for subsampled input this is the mean of
                    // their averages, each weighted equally. validSampleCount is above zero here,
                    // because minY was set.
                    subsampledData.Add(new MinMaxDataPoint(x, averageY / validSampleCount, minY, maxY, missingDataInfoToUse));
                }

                // Rebuilt every step from the tail collection, which exists only once the final
                // window has been reached.
                lastSubsampleData = DataInfoFactory.Create(dataInfo.DataSeries, lastSubsampleDataCollection);
                fileIndexFirst = fileIndexLast;
                previousSampleMissingData = missingDataInfo;
                // Centres are computed as first + n × ratio rather than by adding ratio each step,
                // so rounding error does not accumulate.
                j = firstDataIndexDouble + (++iSampleDouble * ratio);
            }

            // Only an Empty incoming range is replaced. yMin and yMax start at the first point's Y
            // and grow only when calculateOutputAutorange is set.
            if (minMaxY.IsEmpty)
            {
                minMaxY = new Range<double>(yMin, yMax);
            }

            return subsampledData;
        }

        /// <summary>
        /// Uses the X of the first and last point, which is the X span only when X values ascend.
        /// Returns Empty for a series with no points.
        /// </summary>
        internal static Range<double> GetMinMaxX(IDataSeries dataSeries)
        {
            int dataCount = dataSeries.Data.Count;
            if (dataCount == 0)
            {
                return Range<double>.Empty;
            }

            return new Range<double>(dataSeries.GetXAtIndex(0), dataSeries.GetXAtIndex(dataCount - 1));
        }

        internal static Range<double> GetMinMaxY(IDataInfo dataInfo)
        {
            int dataCount = dataInfo.Data.Count;
            if (dataCount == 0)
            {
                return Range<double>.Empty;
            }

            double yMin = double.PositiveInfinity;
            double yMax = double.NegativeInfinity;
            // NaN values never win a comparison, so they are skipped.
            for (int i = 0; i < dataCount; i++)
            {
                double value = dataInfo.GetYAtIndex(i);
                if (value < yMin)
                {
                    yMin = value;
                }

                if (value > yMax)
                {
                    yMax = value;
                }
            }

            // Data made up only of NaN values leaves yMin above yMax and is reported as Empty.
            if (yMin > yMax)
            {
                return Range<double>.Empty;
            }

            return new Range<double>(yMin, yMax);
        }

        private static bool useLargeObjectHeap = true;
        /// <summary>
        /// Each level merges seven points of the level below.
        /// </summary>
        private const double multilevelSubsampleRatio = 7.0;
        /// <summary>
        /// Computed once from the WPF virtual screen width, which spans all monitors. For example,
        /// a width of 1920 gives 13440, so subsampling stops once a level has at most seven points
        /// per pixel column.
        /// </summary>
        private static readonly int subsampleThreshold = (int)(SystemParameters.VirtualScreenWidth * multilevelSubsampleRatio);
    }
}

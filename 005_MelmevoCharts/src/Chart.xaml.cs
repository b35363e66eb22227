using Melmevo.DataTypes;
using Melmevo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Melmevo.Charts
{
    public partial class Chart : Control
    {
        private void CommandMovePixelLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // CursorBeingChangedByLeftRightArrow is always raised before the graph is read or
            // changed, so the host sees it even when the move turns out to do nothing.
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            // Only the current value is tested here, not the value one pixel left. A cursor
            // exactly at dataMin still moves one pixel left of the data start.
            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            graph.CursorLocalPosition--;
            ScrollGraphForCursor(graph, ScrollDirection.Left);
            // Only the parameter "select" keeps the selection. Any other value, a null parameter
            // or a non-string parameter makes the cast yield something other than "select", so the
            // selection is cleared.
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                // This is raised after the cursor, the scroll and the selection are all updated,
                // so handlers read the final state.
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMovePixelRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            // The value one pixel to the right is tested before moving. This lets the cursor stop
            // at the last data value instead of stepping past it.
            double nextValue = graph.GetAxisInfo(graph.ActiveAxisX).LocalPositionToValue(
                graph.CursorLocalPosition + 1);

            // At the end of the data, the cursor is pinned to dataMax without scrolling, and the
            // selection is left unchanged.
            if (!dataLimits.Contains(nextValue))
            {
                // would move outside the range of data so move to the end of the dataset but do not scroll and exit
                graph.CursorValue = dataMax;

                //raise the event
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            graph.CursorLocalPosition++;
            ScrollGraphForCursor(graph, ScrollDirection.Right);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveSampleLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            DataSeriesInfo dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveLeft();

            // Step is the divisor for exactIndex, so zero or a negative value would give an
            // infinite, NaN or reversed index. This return skips CursorChangedByLeftRightArrow
            // even though CursorBeingChangedByLeftRightArrow has already been raised.
            if ((null == dataSeriesInfo) || (dataSeriesInfo.Step <= 0))
            {
                // the sample rate was not correctly set or there is no data
                return;
            }
            // With a quality value set, samples can be marked invalid, so the search walks indices
            // and skips them. Without one, every point is a candidate, and the linear scan in the
            // else branch is used.
            if (dataSeriesInfo.DataSeries.DataQuality != DataQualities.NONE)
            {
                // the data has a quality value so there may be blanks between samples
                bool sameSample;
                // iterate in case the current sample does not change the cursor position - this is
                // possible because dragging the cursor is not neccessarily restricted to exactly 
                // matching time values.
                do
                {
                    sameSample = false;
                    // The read lock covers only taking the first subsample entry. Reading its Data
                    // and points below happens after the lock is released.
                    dataSeriesInfo.SubsampledDataLock.EnterReadLock();
                    ISubsampledDataInfo subsampledData = dataSeriesInfo.SubsampleLibrary.First();
                    dataSeriesInfo.SubsampledDataLock.ExitReadLock();

                    IList data = subsampledData.Data;

                    // note no check is done for non - NULL data collection because this would mean
                    // the data series had no length so the original DataQuality check would have failed.
                    if (data.Count < 2)
                    {
                        // Return if the data set is empty or if the dataset only has a single sample (its not valid)
                        return;
                    }
                    Range<double> dataRange = new Range<double>(subsampledData.GetXAtIndex(0), subsampledData.GetXAtIndex(data.Count - 1));
                    double pos = dataRange.Cap(graph.CursorValue);
                    // Worked example: with dataRange.Min 10, Step 0.5 and the cursor at 12,
                    // exactIndex is 4. The left search starts from Floor(4 - 0.005) = 3 and the
                    // right search from Ceiling(4 + 0.005) = 5. The capped index is only a
                    // starting point; the two walking loops below settle the final sample.
                    double exactIndex = (pos - dataRange.Min) / dataSeriesInfo.Step;
                    Range<int> indexRange = new Range<int>(0, data.Count - 1);

                    // Note the minus 0.01 * Step to make it low because the value must be strictly
                    // less than the current position.
                    int index = indexRange.Cap((int)Math.Floor(exactIndex - 0.01 * dataSeriesInfo.Step));

                    // The decimal places are counted from the text of Step. For example, 0.25
                    // gives "0.25", which is 2 places, so a pos of 12.2500000001 rounds to 12.25.
                    // An integral Step has no '.' and gives 0 places. A trailing '.' also counts
                    // as 0.
                    string sampleStr = subsampledData.Step.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    int dotIndex = sampleStr.IndexOf('.');
                    int decimalPlacesSamplePeriod = 0;
                    if ((dotIndex != -1) && (dotIndex < sampleStr.Length - 1))
                    {
                        decimalPlacesSamplePeriod = sampleStr.Substring(
                            sampleStr.IndexOf('.') + 1).Length;
                    }

                    // Cap decimal places at 15
                    if (decimalPlacesSamplePeriod > 15)
                    {
                        // Math.Round accepts at most 15 fractional digits and throws
                        // ArgumentOutOfRangeException above that.
                        decimalPlacesSamplePeriod = 15;
                    }

                    // round off any small errors that cannot be represented in doubles.
                    pos = Math.Round(pos, decimalPlacesSamplePeriod);

                    // advance to the first sample at the next time value
                    IDataPoint dataPoint = null;                    
                    dataPoint = subsampledData.GetDataPointAtIndex(index);
                    // The forward walk lands on the first valid sample whose rounded X is at or
                    // after pos. Invalid (blank) samples are skipped, so a gap does not stop the
                    // walk early.
                    while (
                        (index < indexRange.Max) && (!dataPoint.IsValid ||
                        (Math.Round(dataPoint.X, decimalPlacesSamplePeriod) < pos)))
                    {
                        dataPoint = subsampledData.GetDataPointAtIndex(++index);
                    }

                    // return to the previous valid sample
                    while ((index > 0) && (!dataPoint.IsValid ||
                        (Math.Round(dataPoint.X, decimalPlacesSamplePeriod) >= pos)))
                    {
                        // The backward walk keeps the last valid sample strictly before pos. It
                        // stops at index 0 even when that point is invalid or not before pos, so
                        // the cursor can settle on the first sample.
                        dataPoint = subsampledData.GetDataPointAtIndex(--index);
                    }
                    
                    if (null != dataPoint)
                    {
                        // When the sample found is the one the cursor already sits on, the loop
                        // runs again instead of leaving the cursor unmoved. Both X values are
                        // compared exactly, with no rounding.
                        if (graph.CursorValue != dataPoint.X)
                        {
                            graph.CursorValue = dataPoint.X;
                            ScrollGraphForCursor(graph, ScrollDirection.Left);
                            if (e.Parameter as string != "select")
                            {
                                graph.SelectedRange = DataTypes.Range<double>.Empty;
                            }
                            sameSample = false;
                        }
                        else
                        {
                            // Only the series is fetched again here. The loop repeats while the
                            // sample it finds equals the current cursor value and is not the first.
                            sameSample = index > 0;
                            dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveLeft();
                            if ((null == dataSeriesInfo) || (dataSeriesInfo.Step <= 0))
                            {
                                // the sample rate was not correctly set or there is no data
                                return;
                            }
                        }
                    }
                } while (sameSample);
            }
            else
            {
                // no information about blank points
                ISubsampledDataInfo subsampledData = dataSeriesInfo.SubsampleLibrary.First();
                // This scans every point once, so the cost grows with the series length. It keeps
                // the point with the largest negative distance, which is the nearest X strictly
                // left of CursorValue. Points at exactly CursorValue are never chosen.
                int index = 0;
                // find min distance on left
                double value = double.MinValue;
                IDataPoint toBeSelected = null;
                while (index < subsampledData.DataSeries.Data.Count)
                {
                    IDataPoint point = subsampledData.GetDataPointAtIndex(index);
                    double current = point.X - CursorValue;
                    if (current < 0 && current > value)
                    {
                        value = current;
                        toBeSelected = point;
                    }
                    index++;
                }
                // When no point lies to the left, the cursor stays where it is, but
                // CursorChangedByLeftRightArrow is still raised below.
                if (toBeSelected != null)
                {
                    if (graph.CursorValue != toBeSelected.X)
                    {
                        graph.CursorValue = toBeSelected.X;
                        ScrollGraphForCursor(graph, ScrollDirection.Left);
                        if (e.Parameter as string != "select")
                        {
                            graph.SelectedRange = DataTypes.Range<double>.Empty;
                        }
                    }
                }
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveSampleRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            // Even though this command moves right, a cursor outside the data is sent to the data
            // start and scrolled left, as in every move command.
            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            DataSeriesInfo dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveRight();

            if ((null == dataSeriesInfo) || (dataSeriesInfo.Step <= 0))
            {
                // the sample rate was not correctly set or there is no data
                return;
            }

            if (dataSeriesInfo.DataSeries.DataQuality != DataQualities.NONE)
            {
                // the data has a quality value so there may be blanks between samples
                bool sameSample;
                // iterate in case the current sample does not change the cursor position - this is
                // possible because dragging the cursor is not neccessarily restricted to exactly 
                // matching time values.
                do
                {
                    sameSample = false;
                    dataSeriesInfo.SubsampledDataLock.EnterReadLock();
                    ISubsampledDataInfo subsampledData = dataSeriesInfo.SubsampleLibrary.First();
                    dataSeriesInfo.SubsampledDataLock.ExitReadLock();

                    IList data = subsampledData.Data;

                    Range<double> dataRange = new Range<double>(
                        subsampledData.GetXAtIndex(0),
                        subsampledData.GetXAtIndex(data.Count - 1));
                    double pos = dataRange.Cap(graph.CursorValue);
                    double exactIndex = (pos - dataRange.Min) / subsampledData.Step;
                    Range<int> indexRange = new Range<int>(0, data.Count - 1);

                    // Note the plus 0.01 * Step to make it high because the value must be strictly
                    // more than the current position.
                    int index = indexRange.Cap((int)Math.Ceiling(exactIndex + 0.01 * subsampledData.Step));

                    string sampleStr = subsampledData.Step.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    int dotIndex = sampleStr.IndexOf('.');
                    int decimalPlacesSamplePeriod = 0;
                    if ((dotIndex != -1) && (dotIndex < sampleStr.Length - 1))
                    {
                        decimalPlacesSamplePeriod = sampleStr.Substring(
                            sampleStr.IndexOf('.') + 1).Length;
                    }

                    // Cap decimal places at 15
                    if (decimalPlacesSamplePeriod > 15)
                    {
                        decimalPlacesSamplePeriod = 15;
                    }

                    // round off any small errors that cannot be represented in doubles.
                    pos = Math.Round(pos, decimalPlacesSamplePeriod);

                    // return to the first sample at the next time value
                    IDataPoint dataPoint = subsampledData.GetDataPointAtIndex(index);
                    // This mirrors the left search. The first walk goes back until a valid sample
                    // lies strictly before pos, and the second then advances to the first valid
                    // sample strictly after pos. The second walk stops at indexRange.Max, so the
                    // last sample is taken when nothing later qualifies.
                    while (
                        (index > 0) && (!dataPoint.IsValid ||
                        (Math.Round(dataPoint.X, decimalPlacesSamplePeriod) >= pos)))
                    {
                        dataPoint = subsampledData.GetDataPointAtIndex(--index);
                    }

                    // advance to the first sample at the next time value
                    while ((index < indexRange.Max) &&
                        (!dataPoint.IsValid || (Math.Round(dataPoint.X, decimalPlacesSamplePeriod) <= pos)))
                    {
                        dataPoint = subsampledData.GetDataPointAtIndex(++index);
                    }
                    

                    if (null != dataPoint)
                    {
                        if (graph.CursorValue != dataPoint.X)
                        {
                            graph.CursorValue = dataPoint.X;
                            ScrollGraphForCursor(graph, ScrollDirection.Right);
                            if (e.Parameter as string != "select")
                            {
                                graph.SelectedRange = DataTypes.Range<double>.Empty;
                            }
                            sameSample = false;
                        }
                        else
                        {
                            // The loop repeats only while the sample found is not the last.
                            sameSample = index < indexRange.Max;
                            dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveRight();
                            if ((null == dataSeriesInfo) || (dataSeriesInfo.Step <= 0))
                            {
                                // the sample rate was not correctly set or there is no data
                                return;
                            }
                        }
                    }
                } while (sameSample);
            }
            else
            {
                // no information about blank points
                ISubsampledDataInfo subsampledData = dataSeriesInfo.SubsampleLibrary.First();
                // This keeps the smallest positive distance, which is the nearest X strictly right
                // of CursorValue. When nothing lies to the right, the cursor does not move.
                int index = 0;
                // find min distance on right
                double value = double.MaxValue;
                IDataPoint toBeSelected = null;
                while (index < subsampledData.DataSeries.Data.Count)
                {
                    IDataPoint point = subsampledData.GetDataPointAtIndex(index);
                    double current = point.X - CursorValue;
                    if (current > 0 && current < value)
                    {
                        value = current;
                        toBeSelected = point;
                    }
                    index++;
                }
                if (toBeSelected != null)
                {
                    if (graph.CursorValue != toBeSelected.X)
                    {
                        graph.CursorValue = toBeSelected.X;
                        ScrollGraphForCursor(graph, ScrollDirection.Right);
                        if (e.Parameter as string != "select")
                        {
                            graph.SelectedRange = DataTypes.Range<double>.Empty;
                        }
                    }
                }
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            // Step one tenth to the left otherwise if small scroll margin can cause rogue movement
            graph.CursorLocalPosition -= ((graph.ActualWidth - 1) * 0.1);
            // The step is one tenth of the last pixel index. For example, an ActualWidth of 801
            // moves the cursor by 80 pixels.
            ScrollGraphForCursor(graph, ScrollDirection.Left);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            // A cursor outside the data goes to dataMin, not dataMax, even for a rightward step.
            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                
                return;
            }

            // Step one tenth to the right otherwise if small scroll margin can cause rogue movement
            graph.CursorLocalPosition += ((graph.ActualWidth - 1) * 0.1);
            ScrollGraphForCursor(graph, ScrollDirection.Right);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveSmallStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            // Step one small fraction to the left
            graph.CursorLocalPosition -= (keyboardScrollMarginFraction * (graph.ActualWidth - 1));
            // The step is keyboardScrollMarginFraction of the last pixel index, the same span of
            // width that the step above scales.
            ScrollGraphForCursor(graph, ScrollDirection.Left);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveSmallStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            // Step one small fraction to the right
            graph.CursorLocalPosition += (keyboardScrollMarginFraction * (graph.ActualWidth - 1));
            ScrollGraphForCursor(graph, ScrollDirection.Right);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMovePageLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            // A page is the full ActualWidth, one pixel more than the span from the first column
            // to the last.
            graph.CursorLocalPosition -= (graph.ActualWidth);
            ScrollGraphForCursor(graph, ScrollDirection.Left);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMovePageRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double dataMin = GetMinX(graph);
            double dataMax = GetMaxX(graph);
            Range<double> dataLimits = new Range<double>(dataMin, dataMax);

            // A rightward page from outside the data still returns the cursor to dataMin.
            if (!dataLimits.Contains(graph.CursorValue))
            {
                // the current cursor value is outside the range of data so move to the
                // beginning of the dataset and exit (do not move earlier than the start)
                graph.CursorValue = dataMin;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }
                return;
            }

            graph.CursorLocalPosition += (graph.ActualWidth);
            ScrollGraphForCursor(graph, ScrollDirection.Right);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToViewStart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            graph.CursorLocalPosition = 0;
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToViewEnd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            // ActualWidth - 1 is the last pixel column; a width of 800 puts the cursor at 799. No
            // scroll follows, so the cursor stays inside the current view.
            graph.CursorLocalPosition = graph.ActualWidth - 1;
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToViewStartOrSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            graph.CursorLocalPosition = 0;
            // The selection must be tested before it is cleared below. With no selection, the
            // cursor only moves to the view edge, without scrolling.
            if (!graph.SelectedRange.IsEmpty)
            {
                if (graph.NeededScrollDirection() == ScrollDirection.Left)
                {
                    ScrollGraphForCursor(graph, ScrollDirection.Left);
                }
            }
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToViewEndOrSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            graph.CursorLocalPosition = graph.ActualWidth - 1;
            if (!graph.SelectedRange.IsEmpty)
            {
                // This scrolls only when a selection exists and the graph reports that it needs a
                // rightward scroll.
                if (graph.NeededScrollDirection() == ScrollDirection.Right)
                {
                    ScrollGraphForCursor(graph, ScrollDirection.Right);
                }
            }
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToViewCenter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            // For example, a width of 800 gives Floor(799 / 2) = 399. Floor keeps the cursor on a
            // whole pixel column.
            graph.CursorLocalPosition = Math.Floor((graph.ActualWidth - 1) / 2);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToStart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            // The cursor goes to the earliest X across all series of the graph, not of one series.
            graph.CursorValue = GetMinX(graph);
            ScrollGraphForCursor(graph, ScrollDirection.Left);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToStartOrMarker_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double min = GetMinX(graph);
            graph.CursorValue = min;
            ScrollGraphForCursor(graph, ScrollDirection.Left);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToEnd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            // The cursor goes to the latest X across all series of the graph.
            graph.CursorValue = GetMaxX(graph);
            ScrollGraphForCursor(graph, ScrollDirection.Right);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        private void CommandMoveToEndOrMarker_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);
            double max = GetMaxX(graph);
            graph.CursorValue = max;
            ScrollGraphForCursor(graph, ScrollDirection.Right);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = DataTypes.Range<double>.Empty;
            }

            //raise the event
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// The graph is resolved from OriginalSource, then Source, then the first deck. This
        /// returns null only when there are no decks; the CanExecute handlers check for that, and
        /// the Executed handlers use the result directly.
        /// </summary>
        private Graph GetGraph(RoutedEventArgs e)
        {
            Graph graph = e.OriginalSource as Graph;
            if (graph == null)
            {
                graph = e.Source as Graph;
                if (graph == null)
                {
                    // A command raised from outside any graph acts on the first deck.
                    Deck firstDeck = Decks.FirstOrDefault();
                    if (firstDeck != null)
                    {
                        graph = firstDeck.Graph;
                    }
                    else
                    {
                        //no decks so shortcut
                        return null;
                    }
                }
            }
            return graph;
        }

        private Graph GetGraphAtPoint(Point position)
        {
            foreach (Graph g in Decks.Select(d => d.Graph))
            {
                //Check if there is a graph at that location
                HitTestResult hit = VisualTreeHelper.HitTest(g, position);
                // HitTest takes the point in the coordinates of the visual passed in, so position
                // is read relative to each graph. The first graph hit in deck order wins.
                if (hit != null)
                {
                    return g;
                }
            }
            return null;
        }

        private Graph GetGraphUnderMouseCursor()
        {
            foreach (Graph g in Decks.Select(d => d.Graph))
            {
                //Check if there is a graph at that location
                HitTestResult hit = VisualTreeHelper.HitTest(g, Mouse.PrimaryDevice.GetPosition(g));
                if (hit != null)
                {
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// With no series, this returns PositiveInfinity, and GetMaxX returns NegativeInfinity.
        /// </summary>
        private static double GetMinX(Graph graph)
        {
            double dataMin = double.PositiveInfinity;
            foreach (DataSeriesInfo series in graph.DataSeriesInfos)
            {
                if (series.MinMaxX.Min < dataMin)
                {
                    dataMin = series.MinMaxX.Min;
                }
            }
            return dataMin;
        }

        private static double GetMaxX(Graph graph)
        {
            double dataMax = double.NegativeInfinity;
            foreach (DataSeriesInfo series in graph.DataSeriesInfos)
            {
                if (series.MinMaxX.Max > dataMax)
                {
                    dataMax = series.MinMaxX.Max;
                }
            }
            return dataMax;
        }
        /// <summary>
        /// Returning early leaves CanExecute at its default of false, so the command stays disabled
        /// without a graph or when selection is not allowed.
        /// </summary>
        private void CommandSelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
            {
                return;
            }

            if (!graph.IsSelectionAllowed)
            {
                return;
            }
            // An axis whose absolute range has zero width has nothing to select.
            e.CanExecute = graph.ActiveAxisX.AbsoluteRange.Width > 0;
        }

        private void CommandMoveToViewOrSelectionStart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
            {
                return;
            }

            // The command stays enabled while the cursor is off the left column or a selection
            // exists, because the command can still clear that selection.
            e.CanExecute = (graph.CursorLocalPosition != 0) || (graph.SelectedRange != DataTypes.Range<double>.Empty);
        }

        private void CommandMoveToViewOrSelectionEnd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
            {
                return;
            }

            // The right-edge test uses ActualWidth - 1, the same column that CommandMoveToViewEnd
            // sets.
            e.CanExecute = (graph.CursorLocalPosition != graph.ActualWidth - 1) || (graph.SelectedRange != DataTypes.Range<double>.Empty);
        }

        private void CommandShiftSelectionLeft_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
            {
                return;
            }

            if (!graph.IsSelectionAllowed)
            {
                return;
            }
            
            // Shifting left needs a selection whose start is still above the axis start.
            e.CanExecute = ((graph.SelectedRange != DataTypes.Range<double>.Empty) &&
                (graph.SelectedRange.Min > graph.ActiveAxisX.AbsoluteRange.Min));
        }

        private void CommandShiftSelectionRight_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
            {
                return;
            }

            if (!graph.IsSelectionAllowed)
            {
                return;
            }
            
            // Shifting right needs a selection whose end is still below the axis end.
            e.CanExecute = ((graph.SelectedRange != DataTypes.Range<double>.Empty) &&
                (graph.SelectedRange.Max < graph.ActiveAxisX.AbsoluteRange.Max));
        }

        private void CommandSelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }
            
            // The whole absolute axis range is selected, not just the visible part.
            graph.SelectedRange = graph.ActiveAxisX.AbsoluteRange;
        }

        private void CommandSelectPixelLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            // The selection is built from the same command that a plain pixel move uses.
            MakeSelection(graph, ChartCommands.MovePixelLeft);
        }

        private void CommandSelectPixelRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MovePixelRight);
        }
    }
}

/*
 * Command handlers that move a graph's cursor and set or extend its selection, the way arrow, page
 * and home or end keys would. Each move handler finds the target graph with GetGraph and raises
 * CursorBeingChangedByLeftRightArrow. It then puts a cursor that lies outside the span given by
 * GetMinX and GetMaxX back on the first X, or moves it by a data sample, by a number of pixels, or
 * to a fixed place. Next it calls ScrollGraphForCursor and raises CursorChangedByLeftRightArrow.
 * Most moves empty SelectedRange unless the command parameter is the string "select". CanExecute
 * handlers enable the selection commands, and helpers locate graphs and the data's X extent.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.DataTypes;
using Point = System.Windows.Point;

namespace Melmevo.Charts
{
    public partial class Chart
    {
        /// <summary>
        /// Moves the cursor to the nearest data point left of it, on the series returned by
        /// GetNonEmptyDataSeriesToStepToMoveLeft. For subsampled data it searches around an index
        /// estimated from the X step. For any other data it scans every point for the closest
        /// smaller X.
        /// </summary>
        private void CommandMoveSampleLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Listeners hear about the change before anything reads or writes the cursor, so they
            // still see the old position. CursorChangedByLeftRightArrow follows after the move,
            // and also on the snap path just below.
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            // minX and maxX span all series of the graph. With no series they stay at positive and
            // negative infinity.
            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            // A cursor outside the data is not stepped from. If the data spans 10..50 and the
            // cursor is at 2, the cursor is placed on 10 and the method ends.
            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            // Stops when no series is found or its Step is zero or negative, because the index
            // estimate below divides by Step.
            DataSeriesInfo dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveLeft();

            if (dataSeriesInfo == null || dataSeriesInfo.Step <= 0)
            {
                return; // No DataSeres or no way to step further
            }

            // Subsampled data is taken as evenly spaced, so an index can be estimated from X
            // instead of scanning everything.
            if (dataSeriesInfo.DataSeries.DataQuality == DataQuality.Subsampled)
            {
                bool repeatStep;

                // A pass may repeat, with a newly looked-up series, when it found nothing left of
                // the cursor but did not stop at index 0.
                do
                {
                    repeatStep = false;

                    // The read lock covers only fetching the first subsample output. Its Data and
                    // points are read after the lock has been released.
                    dataSeriesInfo.SubsampledDataLock.EnterReadLock();
                    var subsampleOutput = dataSeriesInfo.SubsampleLibrary.First();
                    dataSeriesInfo.SubsampledDataLock.ExitReadLock();

                    var subsampledData = subsampleOutput.Data;

                    // With fewer than two points there is no X span to estimate from. The method
                    // returns here without raising CursorChangedByLeftRightArrow.
                    if (subsampledData.Count < 2)
                    {
                        return;
                    }

                    // The span runs from the first to the last point's X. Clamping the cursor into
                    // it means a cursor past the last point searches from the last point.
                    Range<double> subsampledXRange = new Range<double>(subsampleOutput.GetXAtIndex(0), subsampleOutput.GetXAtIndex(subsampledData.Count - 1));
                    double cursorTime = subsampledXRange.Cap(graph.CursorValue);

                    // Gives the fractional index of the cursor using the series' Step. For
                    // example, first X 10, Step 0.5 and cursor 12 give (12 - 10) / 0.5 = 4.
                    double subsampledDataIndex = (cursorTime - subsampledXRange.Min) / dataSeriesInfo.Step;

                    Range<int> subsampledDataIndexRange = new Range<int>(0, subsampledData.Count - 1);
                    // Starts slightly below the estimate and clamps it to 0..Count-1. For example,
                    // 4 - 0.01 * 0.5 = 3.995 floors to 3, just below the point at the cursor. The
                    // two scans below correct any error in the guess.
                    int subsampledDataIndexToStartFrom = subsampledDataIndexRange.Cap((int)Math.Floor(subsampledDataIndex - 0.01 * dataSeriesInfo.Step));

                    // The number of decimals in the step's text sets the precision for comparing X
                    // values. For example, a step of 0.25 gives "0.25" and 2 digits, so values
                    // that differ only by floating-point noise compare equal. The text comes from
                    // the invariant culture, so the decimal separator is always '.'.
                    string subsampledStepString = subsampleOutput.Step.ToString(CultureInfo.InvariantCulture);
                    // IndexOf returns -1 when the step text has no fraction part, such as "2", and
                    // decimalDigits then stays 0.
                    int integralPartLength = subsampledStepString.IndexOf('.');
                    int decimalDigits = 0;
                    if (integralPartLength != -1 && subsampledStepString.Length > integralPartLength + 1)
                    {
                        decimalDigits = subsampledStepString.Substring(integralPartLength + 1).Length;
                    }

                    // Math.Round throws for more than 15 fractional digits, so the count is held
                    // at 15.
                    if (decimalDigits > 15)
                    {
                        decimalDigits = 15;
                    }

                    // Both the cursor and each point's X are rounded to the same digits before
                    // comparing. With 2 digits, a cursor at 12.0000000001 compares as 12.
                    cursorTime = Math.Round(cursorTime, decimalDigits);

                    // i is the start index of both scans, and after them the index of the
                    // candidate point.
                    int i = subsampledDataIndexToStartFrom;
                    IDataPoint minimum = null;


                    // The first scan walks right past invalid points and points still before the
                    // cursor. It leaves i at the first valid point at or after the cursor, or at
                    // the last index.
                    for (minimum = subsampleOutput.GetDataPointAtIndex(i);
                        i < subsampledDataIndexRange.Max && (!minimum.IsValid || Math.Round(minimum.X, decimalDigits) < cursorTime);
                        minimum = subsampleOutput.GetDataPointAtIndex(++i))
                    {
                    }

                    // The second scan walks left past invalid points and points at or after the
                    // cursor. It stops at the nearest valid point strictly before the cursor, or
                    // at index 0 whatever that point holds. For example, with X 10, 10.5 and 11
                    // and the cursor at 10.5, it ends on 10.
                    for (; i > 0 && (!minimum.IsValid || Math.Round(minimum.X, decimalDigits) >= cursorTime); minimum = subsampleOutput.GetDataPointAtIndex(--i))
                    { }


                    // A point was found, so compare its exact X with the unrounded cursor.
                    if (minimum != null)
                    {
                        // If the search lands on the cursor's own X, nothing moved. Unless that
                        // is the first point, the series lookup is repeated and the loop tries
                        // again with whatever series it returns.
                        if (graph.CursorValue != minimum.X)
                        {
                            // The cursor takes the point's exact X, not the rounded one.
                            // ScrollGraphForCursor is then called with the left direction.
                            graph.CursorValue = minimum.X;
                            ScrollGraphForCursor(graph, ScrollDirection.Left);

                            // The parameter "select" keeps the current selection. Any other
                            // parameter, or none, empties it.
                            if (e.Parameter as string != "select")
                            {
                                graph.SelectedRange = Range<double>.Empty;
                            }
                        }
                        else
                        {
                            // At index 0 repeatStep stays false, so the loop ends once the first
                            // point has been reached.
                            repeatStep = i > 0;
                            dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveLeft();

                            if (dataSeriesInfo == null || dataSeriesInfo.Step <= 0d)
                            {
                                return;
                            }
                        }
                    }
                } while (repeatStep);
            }
            else
            {
                // Non-subsampled data: every point of the underlying series is compared with the
                // chart's CursorValue. The point with the largest negative difference, the nearest
                // one strictly to the left, is chosen. For example, with the cursor at 5 and X
                // values 3, 4 and 6, the differences are -2, -1 and 1, so 4 is chosen.
                var filteredData = dataSeriesInfo.SubsampleLibrary.First();
                int i = 0;
                // Starting at double.MinValue lets the first negative difference replace it.
                double maxTimeDiff = double.MinValue;
                IDataPoint maxDataPoint = null;
                for (; i < filteredData.DataSeries.Data.Count; i++)
                {
                    IDataPoint tmpPoint = filteredData.GetDataPointAtIndex(i);
                    double timeDiff = tmpPoint.X - CursorValue;
                    if (timeDiff < 0 && timeDiff > maxTimeDiff)
                    {
                        maxTimeDiff = timeDiff;
                        maxDataPoint = tmpPoint;
                    }
                }

                // A point exactly at the cursor is left out by timeDiff < 0. With no earlier point
                // nothing moves, but CursorChangedByLeftRightArrow is still raised below.
                if (maxDataPoint != null && graph.CursorValue != maxDataPoint.X)
                {
                    graph.CursorValue = maxDataPoint.X;
                    ScrollGraphForCursor(graph, ScrollDirection.Left);

                    if (e.Parameter as string != "select")
                    {
                        graph.SelectedRange = Range<double>.Empty;
                    }
                }
            }

            // Reached after a move, after an unchanged search, and after a finished repeat loop
            // alike.
            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Right-hand mirror of CommandMoveSampleLeft_Executed: it looks for the nearest point
        /// right of the cursor on the series from GetNonEmptyDataSeriesToStepToMoveRight. The
        /// out-of-range snap still goes to minX with a leftward scroll, as it does in the other
        /// range-checked move handlers.
        /// </summary>
        private void CommandMoveSampleRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            // Same rule as the left variant: a cursor outside the data span is put on the first X
            // and nothing more happens.
            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            // Stops when no series is found or its Step is zero or negative.
            DataSeriesInfo dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveRight();

            if (dataSeriesInfo == null || dataSeriesInfo.Step <= 0)
            {
                return; // No DataSeres or no way to step further
            }

            if (dataSeriesInfo.DataSeries.DataQuality == DataQuality.Subsampled)
            {
                bool repeatStep;

                do
                {
                    repeatStep = false;

                    // Only fetching the output is done under the read lock, as in the left
                    // variant.
                    dataSeriesInfo.SubsampledDataLock.EnterReadLock();
                    var subsampleOutput = dataSeriesInfo.SubsampleLibrary.First();
                    dataSeriesInfo.SubsampledDataLock.ExitReadLock();

                    var subsampledData = subsampleOutput.Data;

                    // Clamps the cursor into the X span between the first and last subsampled
                    // points.
                    Range<double> subsampledXRange = new Range<double>(subsampleOutput.GetXAtIndex(0), subsampleOutput.GetXAtIndex(subsampledData.Count - 1));
                    double cursorTime = subsampledXRange.Cap(graph.CursorValue);

                    // Unlike the left variant, this divides by the subsample output's own Step.
                    // First X 10, Step 0.5 and cursor 12 give 4.
                    double subsampledDataIndex = (cursorTime - subsampledXRange.Min) / subsampleOutput.Step;

                    Range<int> subsampledDataIndexRange = new Range<int>(0, subsampledData.Count - 1);
                    // Starts slightly above the estimate: 4 + 0.01 * 0.5 = 4.005 rounds up to 5,
                    // which is then clamped to the last index.
                    int subsampledDataIndexToStartFrom = subsampledDataIndexRange.Cap((int)Math.Ceiling(subsampledDataIndex + 0.01 * subsampleOutput.Step));

                    // Uses the same digit count as the left variant: "0.25" gives 2, a step with
                    // no '.' gives 0, and anything above 15 is held at 15 for Math.Round.
                    string subSampledStepString = subsampleOutput.Step.ToString(CultureInfo.InvariantCulture);
                    int integralPartLength = subSampledStepString.IndexOf('.');
                    int decimalDigits = 0;
                    if (integralPartLength != -1 && subSampledStepString.Length > integralPartLength + 1)
                    {
                        decimalDigits = subSampledStepString.Substring(integralPartLength + 1).Length;
                    }

                    if (decimalDigits > 15)
                    {
                        decimalDigits = 15;
                    }

                    cursorTime = Math.Round(cursorTime, decimalDigits);

                    int i = subsampledDataIndexToStartFrom;
                    IDataPoint maximum = subsampleOutput.GetDataPointAtIndex(i);

                    // The first scan walks left past invalid points and points at or after the
                    // cursor. A start guess that lies too far right is therefore pulled back to a
                    // valid point before the cursor, or to index 0.
                    while (i > 0 && (!maximum.IsValid || Math.Round(maximum.X, decimalDigits) >= cursorTime))
                    {
                        maximum = subsampleOutput.GetDataPointAtIndex(--i);
                    }

                    // The second scan walks right past invalid points and points at or before the
                    // cursor. It stops at the first valid point strictly after the cursor, or at
                    // the last index. For example, with X 10, 10.5 and 11 and the cursor at 10.5,
                    // it ends on 11.
                    while (i < subsampledDataIndexRange.Max && (!maximum.IsValid || Math.Round(maximum.X, decimalDigits) <= cursorTime))
                    {
                        maximum = subsampleOutput.GetDataPointAtIndex(++i);
                    }

                    if (maximum != null)
                    {
                        // An equal X means no later point was found. The series is looked up
                        // again, and the pass repeats unless the search already stood on the last
                        // index.
                        if (graph.CursorValue != maximum.X)
                        {
                            graph.CursorValue = maximum.X;
                            ScrollGraphForCursor(graph, ScrollDirection.Right);

                            if (e.Parameter as string != "select")
                            {
                                graph.SelectedRange = Range<double>.Empty;
                            }
                        }
                        else
                        {
                            repeatStep = i < subsampledDataIndexRange.Max;
                            dataSeriesInfo = GetNonEmptyDataSeriesToStepToMoveRight();

                            if (dataSeriesInfo == null || dataSeriesInfo.Step <= 0d)
                            {
                                return;
                            }
                        }
                    }
                } while (repeatStep);
            }
            else
            {
                // Non-subsampled data: the point with the smallest positive distance from the
                // chart's CursorValue is chosen. For example, with the cursor at 5 and X values 3,
                // 4, 6 and 8, the differences are -2, -1, 1 and 3, so 6 is chosen. A point exactly
                // at the cursor is skipped.
                var filteredData = dataSeriesInfo.SubsampleLibrary.First();
                int i = 0;
                // Starting at double.MaxValue lets any positive difference replace it.
                double minTimeDiff = double.MaxValue;
                IDataPoint minDataPoint = null;
                for (; i < filteredData.DataSeries.Data.Count; i++)
                {
                    IDataPoint tmpPoint = filteredData.GetDataPointAtIndex(i);
                    double timeDiff = tmpPoint.X - CursorValue;
                    if (timeDiff > 0 && timeDiff < minTimeDiff)
                    {
                        minTimeDiff = timeDiff;
                        minDataPoint = tmpPoint;
                    }
                }

                if (minDataPoint != null && graph.CursorValue != minDataPoint.X)
                {
                    graph.CursorValue = minDataPoint.X;
                    ScrollGraphForCursor(graph, ScrollDirection.Right);

                    if (e.Parameter as string != "select")
                    {
                        graph.SelectedRange = Range<double>.Empty;
                    }
                }
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Moves the cursor left by a tenth of the usable width in pixels, not by data points. With
        /// ActualWidth 801 that is 0.1 * 800 = 80 pixels.
        /// </summary>
        private void CommandMoveStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            // Pixel positions run from 0 to ActualWidth - 1, which is why the step uses width
            // minus one. The new position is not clamped here, and ScrollGraphForCursor is called
            // straight after with the left direction.
            graph.CursorLocalPosition -= 0.1 * (graph.ActualWidth - 1);
            ScrollGraphForCursor(graph, ScrollDirection.Left);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Mirror of CommandMoveStepLeft_Executed: it moves 10% of ActualWidth - 1 pixels to the
        /// right, then calls ScrollGraphForCursor with the right direction.
        /// </summary>
        private void CommandMoveStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            graph.CursorLocalPosition += 0.1 * (graph.ActualWidth - 1);
            ScrollGraphForCursor(graph, ScrollDirection.Right);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Same as the step move, but the distance is keyboardScrollMarginFraction of ActualWidth -
        /// 1. For example, a fraction of 0.02 with width 801 gives 16 pixels.
        /// </summary>
        private void CommandMoveSmallStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            // Subtracting moves the cursor left in view pixels. The leftward scroll request
            // follows.
            graph.CursorLocalPosition -= keyboardScrollMarginFraction * (graph.ActualWidth - 1);
            ScrollGraphForCursor(graph, ScrollDirection.Left);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Rightward mirror of CommandMoveSmallStepLeft_Executed, using the same
        /// keyboardScrollMarginFraction distance.
        /// </summary>
        private void CommandMoveSmallStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            graph.CursorLocalPosition += keyboardScrollMarginFraction * (graph.ActualWidth - 1);
            ScrollGraphForCursor(graph, ScrollDirection.Right);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Moves the cursor a whole graph width to the left, ActualWidth pixels rather than
        /// ActualWidth - 1, and then scrolls left.
        /// </summary>
        private void CommandMovePageLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            graph.CursorLocalPosition -= graph.ActualWidth;
            ScrollGraphForCursor(graph, ScrollDirection.Left);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Moves the cursor a whole graph width, ActualWidth pixels, to the right, and then scrolls
        /// right.
        /// </summary>
        private void CommandMovePageRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);
            double maxX = GetMaxX(graph);
            Range<double> minMaxX = new Range<double>(minX, maxX);

            if (!minMaxX.Contains(graph.CursorValue))
            {
                graph.CursorValue = minX;
                ScrollGraphForCursor(graph, ScrollDirection.Left);
                if (CursorChangedByLeftRightArrow != null)
                {
                    CursorChangedByLeftRightArrow(this, null);
                }

                return;
            }

            graph.CursorLocalPosition += graph.ActualWidth;
            ScrollGraphForCursor(graph, ScrollDirection.Right);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Puts the cursor on pixel 0 of the graph. Unlike the step moves, it neither checks the
        /// data range nor calls ScrollGraphForCursor.
        /// </summary>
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
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Puts the cursor on the last pixel column, ActualWidth - 1, for example 799 for a width
        /// of 800. No range check or scroll is done.
        /// </summary>
        private void CommandMoveToViewEnd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            graph.CursorLocalPosition = graph.ActualWidth - 1;

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Puts the cursor on pixel 0 and scrolls left only when a selection exists and the graph
        /// reports that a leftward scroll is needed.
        /// </summary>
        private void CommandMoveToViewStartOrSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            graph.CursorLocalPosition = 0;

            // This test runs before the selection may be emptied below, so it sees the selection
            // as it stood when the command started.
            if (!graph.SelectedRange.IsEmpty && graph.NeededScrollDirection() == ScrollDirection.Left)
            {
                ScrollGraphForCursor(graph, ScrollDirection.Left);
            }

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Mirror of the view-start variant: the cursor goes to pixel ActualWidth - 1, with a
        /// rightward scroll only when a selection exists and the graph asks for a right scroll.
        /// </summary>
        private void CommandMoveToViewEndOrSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            graph.CursorLocalPosition = graph.ActualWidth - 1;

            if (!graph.SelectedRange.IsEmpty && graph.NeededScrollDirection() == ScrollDirection.Right)
            {
                ScrollGraphForCursor(graph, ScrollDirection.Right);
            }

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Centres the cursor on a whole pixel. Width 800 gives floor(799 / 2) = 399, and width 801
        /// gives 400.
        /// </summary>
        private void CommandMoveToViewCenter_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            graph.CursorLocalPosition = Math.Floor((graph.ActualWidth - 1) / 2);
            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Jumps to the smallest X over all series and scrolls left. The range check is not needed
        /// because the target is the start of that range. With no series, GetMinX gives positive
        /// infinity.
        /// </summary>
        private void CommandMoveToStart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            graph.CursorValue = GetMinX(graph);
            ScrollGraphForCursor(graph, ScrollDirection.Left);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Follows the same steps as CommandMoveToStart_Executed: it sets the cursor to GetMinX and
        /// requests a leftward scroll. No marker is read in this code.
        /// </summary>
        private void CommandMoveToStartOrMarker_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double minX = GetMinX(graph);

            graph.CursorValue = minX;
            ScrollGraphForCursor(graph, ScrollDirection.Left);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Jumps to the largest X over all series and scrolls right. With no series, GetMaxX gives
        /// negative infinity.
        /// </summary>
        private void CommandMoveToEnd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            graph.CursorValue = GetMaxX(graph);
            ScrollGraphForCursor(graph, ScrollDirection.Right);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Follows the same steps as CommandMoveToEnd_Executed: it sets the cursor to GetMaxX and
        /// requests a rightward scroll.
        /// </summary>
        private void CommandMoveToEndOrMarker_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CursorBeingChangedByLeftRightArrow != null)
            {
                CursorBeingChangedByLeftRightArrow(this, null);
            }

            Graph graph = GetGraph(e);

            double maxX = GetMaxX(graph);

            graph.CursorValue = maxX;
            ScrollGraphForCursor(graph, ScrollDirection.Right);

            if (e.Parameter as string != "select")
            {
                graph.SelectedRange = Range<double>.Empty;
            }

            if (CursorChangedByLeftRightArrow != null)
            {
                CursorChangedByLeftRightArrow(this, null);
            }
        }

        /// <summary>
        /// Select-all is offered only when selection is allowed and the active X axis spans a
        /// positive width. An early return leaves CanExecute at false, the default of the event
        /// args.
        /// </summary>
        private void CommandSelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null || !graph.IsSelectionAllowed)
            {
                return;
            }

            e.CanExecute = graph.ActiveAxisX.AbsoluteRange.Width > 0;
        }

        /// <summary>
        /// Enabled when the cursor is not already on pixel 0, or when any selection exists. A
        /// missing graph leaves the command disabled.
        /// </summary>
        private void CommandMoveToViewOrSelectionStart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
            {
                return;
            }

            e.CanExecute = graph.CursorLocalPosition != 0 || graph.SelectedRange != Range<double>.Empty;
        }

        /// <summary>
        /// Enabled when the cursor is not on the last pixel column, ActualWidth - 1, or when any
        /// selection exists.
        /// </summary>
        private void CommandMoveToViewOrSelectionEnd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null)
            {
                return;
            }

            e.CanExecute = graph.CursorLocalPosition != graph.ActualWidth - 1 || graph.SelectedRange != Range<double>.Empty;
        }

        /// <summary>
        /// Enabled when a selection exists and its start still lies right of the active axis's
        /// absolute start, so there is room to shift. For example, a selection of 10..20 on an axis
        /// starting at 0 qualifies, but one of 0..20 does not.
        /// </summary>
        private void CommandShiftSelectionLeft_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null || !graph.IsSelectionAllowed)
            {
                return;
            }

            e.CanExecute = graph.SelectedRange != Range<double>.Empty && graph.SelectedRange.Min > graph.ActiveAxisX.AbsoluteRange.Min;
        }

        /// <summary>
        /// Enabled when a selection exists and its end still lies left of the active axis's
        /// absolute end.
        /// </summary>
        private void CommandShiftSelectionRight_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (graph == null || !graph.IsSelectionAllowed)
            {
                return;
            }

            e.CanExecute = graph.SelectedRange != Range<double>.Empty && graph.SelectedRange.Max < graph.ActiveAxisX.AbsoluteRange.Max;
        }

        // Commands
        private void CommandSelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Sets the selection to the active axis's AbsoluteRange in one step, without moving
            // the cursor or raising the cursor events.
            Graph graph = GetGraph(e);
            if(!graph.IsSelectionAllowed)
            {
                return;
            }

            graph.SelectedRange = graph.ActiveAxisX.AbsoluteRange;
        }

        /// <summary>
        /// Each Select handler below checks IsSelectionAllowed first. It then hands MakeSelection
        /// the move command with the same step size and direction, and MakeSelection builds the
        /// selection from it.
        /// </summary>
        private void CommandSelectPixelLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MovePixelLeft);
        }

        /// <summary>
        /// Pixel-sized selection to the right, through MovePixelRight.
        /// </summary>
        private void CommandSelectPixelRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MovePixelRight);
        }

        /// <summary>
        /// Selects by one data sample, using the sample move's search for the nearest point.
        /// </summary>
        private void CommandSelectSampleLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveSampleLeft);
        }

        private void CommandSelectSampleRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveSampleRight);
        }

        /// <summary>
        /// Selects by the step move's tenth of the usable width.
        /// </summary>
        private void CommandSelectStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveStepLeft);
        }

        private void CommandSelectStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveStepRight);
        }

        /// <summary>
        /// Selects by the small step move's keyboardScrollMarginFraction distance.
        /// </summary>
        private void CommandSelectSmallStepLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveSmallStepLeft);
        }

        private void CommandSelectSmallStepRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MoveSmallStepRight);
        }

        /// <summary>
        /// Selects by a whole graph width, through the page moves.
        /// </summary>
        private void CommandSelectPageLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MovePageLeft);
        }

        private void CommandSelectPageRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            MakeSelection(graph, ChartCommands.MovePageRight);
        }

        /// <summary>
        /// With no selection, starts one toward the view start through MakeSelection. With a
        /// selection, it only moves the cursor to the selection's Min and leaves the selection
        /// unchanged.
        /// </summary>
        private void CommandSelectToViewStartOrMoveToSelectionStart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Graph graph = GetGraph(e);
            if (!graph.IsSelectionAllowed)
            {
                return;
            }

            if (graph.SelectedRange.IsEmpty)
            {
                MakeSelection(graph, ChartCommands.MoveToViewStart);
                return;
            }
            // The cursor is set in X units here, not pixels, and no scroll, cursor event or
            // selection clearing follows.
            graph.CursorValue = graph.SelectedRange.Min;
        }

        /// <summary>
        /// Finds the graph a command targets: the original source if it is a Graph, then the
        /// source, then the first deck's graph. Returns null when neither source is a Graph and
        /// Decks is empty.
        /// </summary>
        private Graph GetGraph(RoutedEventArgs e)
        {
            Graph graph = e.OriginalSource as Graph;
            if (graph == null)
            {
                graph = e.Source as Graph;

                if (graph == null)
                {
                    Deck deck = Decks.FirstOrDefault();
                    if (deck != null)
                    {
                        graph = deck.Graph;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return graph;
        }

        /// <summary>
        /// Returns the first graph, in deck order, that a hit test at position reaches, or null.
        /// VisualTreeHelper.HitTest reads the point relative to each graph tested, so the same
        /// point lands at the same local place in every graph.
        /// </summary>
        private Graph GetGraphAtPoint(Point position)
        {
            foreach (Graph graph in Decks.Select(d => d.Graph))
            {
                if (VisualTreeHelper.HitTest(graph, position) != null)
                {
                    return graph;
                }
            }

            return null;
        }

        /// <summary>
        /// Like GetGraphAtPoint, but each graph is tested at the mouse position measured relative
        /// to that graph. The result is the first graph in deck order under the pointer, or null.
        /// </summary>
        private Graph GetGraphUnderMouseCursor()
        {
            foreach (Graph graph in Decks.Select(d => d.Graph))
            {
                if (VisualTreeHelper.HitTest(graph, Mouse.PrimaryDevice.GetPosition(graph)) != null)
                {
                    return graph;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the smallest MinMaxX.Min over the graph's series, or positive infinity when
        /// there are none. The move handlers use it for their range check, for the snap target and
        /// for the jump to start.
        /// </summary>
        private static double GetMinX(Graph graph)
        {
            double minX = double.PositiveInfinity;
            foreach (DataSeriesInfo dataSeriesInfo in graph.DataSeriesInfos)
            {
                if (dataSeriesInfo.MinMaxX.Min < minX)
                {
                    minX = dataSeriesInfo.MinMaxX.Min;
                }
            }

            return minX;
        }

        /// <summary>
        /// Returns the largest MinMaxX.Max over the graph's series, or negative infinity when there
        /// are none. It bounds the range check and is the target of the jump to end.
        /// </summary>
        private static double GetMaxX(Graph graph)
        {
            double maxX = double.NegativeInfinity;
            foreach (DataSeriesInfo dataSeriesInfo in graph.DataSeriesInfos)
            {
                if (dataSeriesInfo.MinMaxX.Max > maxX)
                {
                    maxX = dataSeriesInfo.MinMaxX.Max;
                }
            }

            return maxX;
        }
    }
}

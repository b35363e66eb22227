/*
 * Combines the results of two test directions into one result whose totals and end line cover
 * both. The public constructor takes a filled source object and rebuilds each direction through
 * the MultiPartTestResult copy constructor with the given heading. It then derives start and end
 * times, summed test time and distance, a reset flag and the pooled validation errors from the two
 * rebuilt directions or the source. The merged end line takes its time, speed and description from
 * direction two, and its channel figures from GetEndOfTestRequiredChannels. That method folds each
 * channel of direction one's end line into the matching channel of direction two's. The internal
 * constructor only creates two empty directions, and every other property keeps its default
 * because only the public constructor assigns them.
 */
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.TestConditions
{
    public class MultiPartBiDirectionalTestResult : ITestResult
    {
        #region Multi Part Bi Directional Test Result
        /// <summary>
        /// Per-direction results, each holding that direction's parts and its own merged end line;
        /// the public constructor fills both before any combined figure is derived from them.
        /// </summary>
        private MultiPartTestResult directionOneResult;
        private MultiPartTestResult directionTwoResult;

        /// <summary>
        /// Leaves StartOfTest, EndOfTest and ValidationErrors null and the times and distance at
        /// their defaults; callers fill the directions through the internal setters or their
        /// UpdateResults.
        /// </summary>
        internal MultiPartBiDirectionalTestResult()
        {
            directionOneResult = new MultiPartTestResult();
            directionTwoResult = new MultiPartTestResult();
        }

        /// <summary>
        /// Both directions of the source must already hold at least one part each, since the copy
        /// constructor reads the first and last part and fails on an empty list; the source's end
        /// lines must also carry channel lists, which GetEndOfTestRequiredChannels indexes.
        /// </summary>
        public MultiPartBiDirectionalTestResult(double directionOneHeading, double directionTwoHeading, MultiPartBiDirectionalTestResult result)
        {
            directionOneResult = new MultiPartTestResult(directionOneHeading, result.directionOneResult);
            directionTwoResult = new MultiPartTestResult(directionTwoHeading, result.directionTwoResult);
            // Start is the earlier direction's start and end the later direction's end, but
            // TestTime adds only the two directions' own test times, so the pause between
            // directions is not counted: direction one from 10 to 70 with test time 55 and
            // direction two from 100 to 160 with test time 50 give start 10, end 160 and test time
            // 105.
            this.StartTime = (TimeSeconds)Math.Min((double)directionOneResult.StartTime, (double)directionTwoResult.StartTime);
            this.EndTime = (TimeSeconds)Math.Max((double)directionOneResult.EndTime, (double)directionTwoResult.EndTime);
            this.TestTime = (TimeSeconds)((double)directionOneResult.TestTime + (double)directionTwoResult.TestTime);
            this.DistanceTravelled = (DistanceMetres)((double)directionOneResult.DistanceTravelled + (double)directionTwoResult.DistanceTravelled);
            // True when either direction reports a reset, and a direction reports one when any of
            // its parts does.
            this.TestWasReset = directionOneResult.TestWasReset || directionTwoResult.TestWasReset;
            List<ValidationResult> allValidationResults = new List<ValidationResult>();
            // Errors are collected again from every part of the source's two directions, not from
            // the direction-level ValidationErrors; direction one's errors come first, in part
            // order, then direction two's.
            foreach (TestResult tr in result.DirectionOneResult.Results.Where(i => i.ValidationErrors != null && i.ValidationErrors.Count > 0))
            {
                foreach (var item in tr.ValidationErrors)
                {
                    allValidationResults.Add(item);
                }
            }
            foreach (TestResult tr in result.DirectionTwoResult.Results.Where(i => i.ValidationErrors != null && i.ValidationErrors.Count > 0))
            {
                foreach (var item in tr.ValidationErrors)
                {
                    allValidationResults.Add(item);
                }
            }
            this.ValidationErrors = new System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult>(allValidationResults);
            allValidationResults = null;
            // The combined start line is a new LineResult built from direction one's start line.
            this.StartOfTest = new LineResult(directionOneResult.StartOfTest);
            // The end line reuses direction two's end UTC time, speed and description with the
            // combined start time and distance, while the single-direction results pass the summed
            // gap between their parts as the last argument and this one passes zero.
            this.EndOfTest = new LineResult((double)directionTwoResult.EndOfTest.UtcTimeIncludingDayCount, null, (double)this.StartTime, (double)this.DistanceTravelled, null, (double)directionTwoResult.EndOfTest.SpeedKmh, null, directionTwoResult.EndOfTest.Description, this.GetEndOfTestRequiredChannels(result), 0d);
        }

        /// <summary>
        /// Reads the source's directions, not this instance's rebuilt ones; channels are paired by
        /// index, so direction one's end line must list at least as many channels as direction
        /// two's, in the same order.
        /// </summary>
        private System.Collections.ObjectModel.Collection<MelmevoChannelResult> GetEndOfTestRequiredChannels(MultiPartBiDirectionalTestResult multiPartBiDirectionalResult)
        {
            var returnedResults = new System.Collections.ObjectModel.Collection<MelmevoChannelResult>();
            // The loop count and each channel's name, standard channel, value, units and
            // interpolation flag come from direction two's end line only.
            for (int j = 0; j < multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels.Count; j++)
            {
                MelmevoChannelResult result = new MelmevoChannelResult(
                    multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].Name,
                    multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].StandardChannel,
                    multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].Value,
                    multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].Units,
                    multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].InterpolateValues);
                // Every statistic starts from direction one's channel at the same index and is
                // then folded with direction two's in the block below.
                double maximumBetweenLines = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumBetweenLines;
                double maximumEndValueAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumEndValueAllTests;
                double maximumFromStartOfTest = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumFromStartOfTest;
                double maximumFromStartOfTestUtcTime = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumFromStartOfTestUtcTime;
                double maximumMaximumBetweenLinesAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumMaximumBetweenLinesAllTests;
                double maximumMinimumBetweenLinesAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumMinimumBetweenLinesAllTests;
                double maximumStandardDeviationAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumStandardDeviationAllTests;
                double maximumStartValueAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumStartValueAllTests;
                double minimumBetweenLines = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumBetweenLines;
                double minimumEndValueAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumEndValueAllTests;
                double minimumFromStartOfTest = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumFromStartOfTest;
                double minimumFromStartOfTestUtcTime = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumFromStartOfTestUtcTime;
                double minimumMaximumBetweenLinesAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumMaximumBetweenLinesAllTests;
                double minimumMinimumBetweenLinesAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumMinimumBetweenLinesAllTests;
                double minimumStandardDeviationAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumStandardDeviationAllTests;
                double minimumStartValueAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumStartValueAllTests;
                double minimumAverageBetweenLinesAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumAverageBetweenLinesAllTests;
                double maximumAverageBetweenLinesAllTests = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumAverageBetweenLinesAllTests;
                double lineTotal = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].LineTotal;
                int lineTotalCount = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].LineTotalCount;
                double total = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].Total;
                int totalCount = multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].TotalCount;

                // Maximum fields keep the larger and minimum fields the smaller of the two
                // directions, so maximums of 4.2 and 5.1 give 5.1 and minimums of 0.3 and 0.1 give
                // 0.1.
                maximumBetweenLines = Math.Max(maximumBetweenLines, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumBetweenLines);
                maximumEndValueAllTests = Math.Max(maximumEndValueAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumEndValueAllTests);
                maximumFromStartOfTest = Math.Max(maximumFromStartOfTest, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumFromStartOfTest);
                // The UTC times of the extremes are taken from the direction that produced the
                // chosen extreme; on a tie direction one's time is kept.
                maximumFromStartOfTestUtcTime = multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumFromStartOfTest > multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MaximumFromStartOfTest ? multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumFromStartOfTestUtcTime : maximumFromStartOfTestUtcTime;
                maximumMaximumBetweenLinesAllTests = Math.Max(maximumMaximumBetweenLinesAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumMaximumBetweenLinesAllTests);
                maximumMinimumBetweenLinesAllTests = Math.Max(maximumMinimumBetweenLinesAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumMinimumBetweenLinesAllTests);
                maximumStandardDeviationAllTests = Math.Max(maximumStandardDeviationAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumStandardDeviationAllTests);
                maximumStartValueAllTests = Math.Max(maximumStartValueAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumStartValueAllTests);
                minimumBetweenLines = Math.Min(minimumBetweenLines, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumBetweenLines);
                minimumEndValueAllTests = Math.Min(minimumEndValueAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumEndValueAllTests);
                minimumFromStartOfTest = Math.Min(minimumFromStartOfTest, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumFromStartOfTest);
                minimumFromStartOfTestUtcTime = multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumFromStartOfTest < multiPartBiDirectionalResult.directionOneResult.EndOfTest.RequiredChannels[j].MinimumFromStartOfTest ? multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumFromStartOfTestUtcTime : minimumFromStartOfTestUtcTime;
                minimumMaximumBetweenLinesAllTests = Math.Min(minimumMaximumBetweenLinesAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumMaximumBetweenLinesAllTests);
                minimumMinimumBetweenLinesAllTests = Math.Min(minimumMinimumBetweenLinesAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumMinimumBetweenLinesAllTests);
                minimumStandardDeviationAllTests = Math.Min(minimumStandardDeviationAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumStandardDeviationAllTests);
                minimumStartValueAllTests = Math.Min(minimumStartValueAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumStartValueAllTests);
                minimumAverageBetweenLinesAllTests = Math.Min(minimumAverageBetweenLinesAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MinimumAverageBetweenLinesAllTests);
                maximumAverageBetweenLinesAllTests = Math.Max(maximumAverageBetweenLinesAllTests, multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].MaximumAverageBetweenLinesAllTests);
                // Totals and counts are added rather than compared: a line total of 12.0 over 4
                // and one of 9.0 over 3 give 21.0 over 7, keeping the sum and count consistent for
                // any later average.
                lineTotal += multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].LineTotal;
                lineTotalCount += multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].LineTotalCount;
                total += multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].Total;
                totalCount += multiPartBiDirectionalResult.directionTwoResult.EndOfTest.RequiredChannels[j].TotalCount;

                // The folded figures overwrite the ones the new channel object was built with, so
                // only the identity fields above come from direction two alone.
                result.MaximumBetweenLines = maximumBetweenLines;
                result.MaximumEndValueAllTests = maximumEndValueAllTests;
                result.MaximumFromStartOfTest = maximumFromStartOfTest;
                result.MaximumFromStartOfTestUtcTime = maximumFromStartOfTestUtcTime;
                result.MaximumMaximumBetweenLinesAllTests = maximumMaximumBetweenLinesAllTests;
                result.MaximumMinimumBetweenLinesAllTests = maximumMinimumBetweenLinesAllTests;
                result.MaximumStandardDeviationAllTests = maximumStandardDeviationAllTests;
                result.MaximumStartValueAllTests = maximumStartValueAllTests;
                result.MinimumBetweenLines = minimumBetweenLines;
                result.MinimumEndValueAllTests = minimumEndValueAllTests;
                result.MinimumFromStartOfTest = minimumFromStartOfTest;
                result.MinimumFromStartOfTestUtcTime = minimumFromStartOfTestUtcTime;
                result.MinimumMaximumBetweenLinesAllTests = minimumMaximumBetweenLinesAllTests;
                result.MinimumMinimumBetweenLinesAllTests = minimumMinimumBetweenLinesAllTests;
                result.MinimumStandardDeviationAllTests = minimumStandardDeviationAllTests;
                result.MinimumStartValueAllTests = minimumStartValueAllTests;
                result.MinimumAverageBetweenLinesAllTests = minimumAverageBetweenLinesAllTests;
                result.MaximumAverageBetweenLinesAllTests = maximumAverageBetweenLinesAllTests;
                result.LineTotalCount = lineTotalCount;
                result.LineTotal = lineTotal;
                result.TotalCount = totalCount;
                result.Total = total;
                returnedResults.Add(result);
            }
            return returnedResults;
        }

        /// <summary>
        /// This and the other summary properties below have private setters and are set only by the
        /// public constructor.
        /// </summary>
        public Melmevo.DataSource.DistanceMetres DistanceTravelled { get; private set; }

        public LineResult EndOfTest { get; private set; }

        public Melmevo.DataSource.TimeSeconds EndTime { get; private set; }

        public LineResult StartOfTest { get; private set; }

        public Melmevo.DataSource.TimeSeconds StartTime { get; private set; }

        public Melmevo.DataSource.TimeSeconds TestTime { get; private set; }

        public bool TestWasReset { get; private set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult> ValidationErrors { get; private set; }

        /// <summary>
        /// The internal setter swaps the direction object without recomputing the summary
        /// properties, which stay as the constructor left them.
        /// </summary>
        public MultiPartTestResult DirectionOneResult
        {
            get { return directionOneResult; }
            internal set { directionOneResult = value; }
        }

        public MultiPartTestResult DirectionTwoResult
        {
            get { return directionTwoResult; }
            internal set { directionTwoResult = value; }
        }
        #endregion
    }
}

/*
 * Holds the parts of a test run in one direction and derives one combined result from them. It
 * takes the start time from the first part and the end time from the last, sums test time and
 * distance, sets a reset flag, pools validation errors and builds a merged end line. UpdateResults
 * replaces the parts and recomputes these fields, building the merged end line with
 * GetEndOfTestRequiredChannels only when the expected number of parts is present. The copy
 * constructor takes an already updated instance, puts its parts in a new list and recomputes the
 * summary fields. It reuses that instance's end-line channels and validation errors rather than
 * merging them again. Both paths pass the summed gaps between consecutive parts as the end line's
 * last argument.
 */
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melmevo.TestConditions
{
    public class MultiPartTestResult : ITestResult
    {
        #region Multi Part Test Result
        /// <summary>
        /// Set by the copy constructor or by UpdateResults, which sets it to zero when given no
        /// parts.
        /// </summary>
        private double heading;
        /// <summary>
        /// Parts in the order given; the first and last entries decide StartTime and EndTime, so
        /// they are expected in time order.
        /// </summary>
        private ObservableCollection<TestResult> results;

        /// <summary>
        /// Only the part list is created, so StartOfTest, EndOfTest and ValidationErrors stay null
        /// until UpdateResults runs.
        /// </summary>
        internal MultiPartTestResult()
        {
            this.results = new ObservableCollection<TestResult>();
        }

        /// <summary>
        /// The source must hold at least one part, because the first and last entries are indexed
        /// directly and an empty list throws.
        /// </summary>
        public MultiPartTestResult(double heading, MultiPartTestResult result)
        {
            this.heading = heading;
            // A new list of the same TestResult objects, so changes to the source's list do not
            // show here but changes to a shared part do.
            this.results = new ObservableCollection<TestResult>(result.results);
            this.StartTime = result.results[0].StartTime;
            this.EndTime = result.results[result.results.Count - 1].EndTime;
            this.TestTime = (TimeSeconds)result.results.Sum(t => (double)t.TestTime);
            this.DistanceTravelled = (DistanceMetres)result.results.Sum(t => (double)t.DistanceTravelled);
            // True when any part reports a reset.
            this.TestWasReset = result.results.FirstOrDefault(t => t.TestWasReset) != null;
            this.StartOfTest = new LineResult(result.Results[0].StartOfTest);
            // Adds the idle time between consecutive parts: parts from 0 to 100, 120 to 200 and
            // 230 to 300 give 20 plus 30, so 50; a single part gives 0.
            double timeNotIncludedBetweenLines = 0;
            for (int i = 1; i < result.results.Count; i++)
            {
                timeNotIncludedBetweenLines += (double)result.results[i].StartTime - (double)result.results[i - 1].EndTime;
            }
            // Channel figures are taken as they stand from the source's already merged end line,
            // in a new collection holding the same channel objects, instead of being folded again
            // from the parts.
            this.EndOfTest = new LineResult((double)result.Results[result.Results.Count - 1].EndOfTest.UtcTimeIncludingDayCount, null, (double)this.StartTime, (double)this.DistanceTravelled, null, (double)result.Results[result.Results.Count - 1].EndOfTest.SpeedKmh, null, result.Results[result.Results.Count - 1].EndOfTest.Description, new Collection<MelmevoChannelResult>(result.EndOfTest.RequiredChannels.ToList()), timeNotIncludedBetweenLines);
            List<ValidationResult> allValidationResults = new List<ValidationResult>();
            // Copies the source's pooled errors into a new read-only list; an empty or null source
            // list gives an empty list here.
            if (result.ValidationErrors != null && result.ValidationErrors.Count > 0)
            {
                foreach (var item in result.ValidationErrors)
                {
                    allValidationResults.Add(item);
                }
            }
            this.ValidationErrors = new System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult>(allValidationResults);
            allValidationResults = null;
        }

        public DistanceMetres DistanceTravelled { get; internal set; }

        public LineResult EndOfTest { get; internal set; }

        public TimeSeconds EndTime { get; internal set; }

        /// <summary>
        /// The private setter is used only by UpdateResults.
        /// </summary>
        public double Heading
        {
            get { return heading; }
            private set { heading = value; }
        }

        /// <summary>
        /// The internal setter replaces the whole list without recomputing any summary field.
        /// </summary>
        public ObservableCollection<TestResult> Results
        {
            get { return results; }
            internal set { results = value; }
        }

        public LineResult StartOfTest { get; internal set; }

        public TimeSeconds StartTime { get; internal set; }

        public TimeSeconds TestTime { get; internal set; }

        public bool TestWasReset { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult> ValidationErrors { get; internal set; }

        /// <summary>
        /// Replaces the parts with newResults. A merged end line is built only when exactly
        /// numberOfTests parts are present; otherwise EndOfTest is left blank. StartTime, EndTime,
        /// TestTime, DistanceTravelled and TestWasReset are taken from the parts when any are given.
        /// </summary>
        internal void UpdateResults(TestResult[] newResults, double heading, int numberOfTests)
        {
            // Runs first, so the list is emptied even when no new parts follow, and it raises the
            // collection's reset notification before the adds below.
            this.Results.Clear();

            if (newResults.Length > 0)
            {
                this.Heading = heading;
                // The start line and start time come from the first part and the end time from the
                // last; sums and the reset flag cover every part.
                this.StartOfTest = new LineResult(newResults[0].StartOfTest);
                this.StartTime = newResults[0].StartTime;
                this.EndTime = newResults[newResults.Length - 1].EndTime;
                this.TestTime = (TimeSeconds)newResults.Sum(t => (double)t.TestTime);
                this.DistanceTravelled = (DistanceMetres)newResults.Sum(t => (double)t.DistanceTravelled);
                this.TestWasReset = newResults.FirstOrDefault(t => t.TestWasReset) != null;

                // With numberOfTests 3 and only two parts, the start time, end time, test time and
                // distance are still set from those two parts, but the end line is a fresh
                // LineResult.
                if (newResults.Length == numberOfTests)
                {
                    // Same gap sum as in the copy constructor, here over the new parts.
                    double timeNotIncludedBetweenLines = 0;
                    for (int i = 1; i < newResults.Length; i++)
                    {
                        timeNotIncludedBetweenLines += (double)newResults[i].StartTime - (double)newResults[i - 1].EndTime;
                    }

                    // The end line takes the last part's UTC time, speed and description, the
                    // combined start time and distance, and channels folded over all parts.
                    this.EndOfTest = new LineResult((double)newResults[newResults.Length - 1].EndOfTest.UtcTimeIncludingDayCount, null, (double)this.StartTime, (double)this.DistanceTravelled, null, (double)newResults[newResults.Length - 1].EndOfTest.SpeedKmh, null, newResults[newResults.Length - 1].EndOfTest.Description, this.GetEndOfTestRequiredChannels(newResults), timeNotIncludedBetweenLines);
                }
                else
                {
                    this.EndOfTest = new LineResult();
                }

                // Parts are added one at a time after the end line is built, so each add raises
                // its own change notification.
                foreach (TestResult result in newResults)
                {
                    this.Results.Add(result);
                }

                List<ValidationResult> allValidationResults = new List<ValidationResult>();
                // Only parts with a non-empty error list add to the pool, in part order.
                foreach (TestResult result in newResults.Where(r =>r.ValidationErrors != null && r.ValidationErrors.Count > 0))
                {
                    foreach (var item in result.ValidationErrors)
                    {
                        allValidationResults.Add(item);
                    }
                }
                this.ValidationErrors = new System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult>(allValidationResults);
                allValidationResults = null;
            }
            else
            {
                // StartTime, EndTime, TestTime, DistanceTravelled and TestWasReset keep their
                // previous values here; only the heading, both lines and the errors are reset.
                this.Heading = 0;
                this.StartOfTest = new LineResult();
                this.EndOfTest = new LineResult();
                this.ValidationErrors = new System.Collections.ObjectModel.ReadOnlyCollection<ValidationResult>(new List<ValidationResult>());
            }
        }

        /// <summary>
        /// The array must hold at least one part, and channels are paired by index: every part's
        /// end line must list at least as many channels as the last part's, in the same order.
        /// </summary>
        private System.Collections.ObjectModel.Collection<MelmevoChannelResult> GetEndOfTestRequiredChannels(TestResult[] newResults)
        {
            var returnedResults = new System.Collections.ObjectModel.Collection<MelmevoChannelResult>();

            // The loop count and each channel's identity fields come from the last part's end
            // line.
            for (int j = 0; j < newResults[newResults.Length - 1].EndOfTest.RequiredChannels.Count; j++)
            {
                MelmevoChannelResult result = new MelmevoChannelResult(newResults[newResults.Length - 1].EndOfTest.RequiredChannels[j].Name,
                    newResults[newResults.Length - 1].EndOfTest.RequiredChannels[j].StandardChannel,
                    newResults[newResults.Length - 1].EndOfTest.RequiredChannels[j].Value,
                    newResults[newResults.Length - 1].EndOfTest.RequiredChannels[j].Units,
                    newResults[newResults.Length - 1].EndOfTest.RequiredChannels[j].InterpolateValues);
                // Every statistic starts from the first part's channel at index j; the local names
                // maximumLastEndValues and minimumLastEndValue carry
                // MaximumMaximumBetweenLinesAllTests and MinimumMaximumBetweenLinesAllTests.
                double maximumBetweenLines = newResults[0].EndOfTest.RequiredChannels[j].MaximumBetweenLines;
                double maximumEndValueAllTests = newResults[0].EndOfTest.RequiredChannels[j].MaximumEndValueAllTests;
                double maximumFromStartOfTest = newResults[0].EndOfTest.RequiredChannels[j].MaximumFromStartOfTest;
                double maximumFromStartOfTestUtcTime = newResults[0].EndOfTest.RequiredChannels[j].MaximumFromStartOfTestUtcTime;
                double maximumLastEndValues = newResults[0].EndOfTest.RequiredChannels[j].MaximumMaximumBetweenLinesAllTests;
                double maximumMinimumBetweenLines = newResults[0].EndOfTest.RequiredChannels[j].MaximumMinimumBetweenLinesAllTests;
                double maximumStandardDeviationAllTests = newResults[0].EndOfTest.RequiredChannels[j].MaximumStandardDeviationAllTests;
                double maximumStartValueAllTests = newResults[0].EndOfTest.RequiredChannels[j].MaximumStartValueAllTests;
                double minimumBetweenLines = newResults[0].EndOfTest.RequiredChannels[j].MinimumBetweenLines;
                double minimumEndValueAllTests = newResults[0].EndOfTest.RequiredChannels[j].MinimumEndValueAllTests;
                double minimumFromStartOfTest = newResults[0].EndOfTest.RequiredChannels[j].MinimumFromStartOfTest;
                double minimumFromStartOfTestUtcTime = newResults[0].EndOfTest.RequiredChannels[j].MinimumFromStartOfTestUtcTime;
                double minimumLastEndValue = newResults[0].EndOfTest.RequiredChannels[j].MinimumMaximumBetweenLinesAllTests;
                double minimumMinimumBetweenLines = newResults[0].EndOfTest.RequiredChannels[j].MinimumMinimumBetweenLinesAllTests;
                double minimumStandardDeviationAllTests = newResults[0].EndOfTest.RequiredChannels[j].MinimumStandardDeviationAllTests;
                double minimumStartValueAllTests = newResults[0].EndOfTest.RequiredChannels[j].MinimumStartValueAllTests;
                double minimumAverageBetweenLines = newResults[0].EndOfTest.RequiredChannels[j].MinimumAverageBetweenLinesAllTests;
                double maximumAverageBetweenLines = newResults[0].EndOfTest.RequiredChannels[j].MaximumAverageBetweenLinesAllTests;
                double lineTotal = newResults[0].EndOfTest.RequiredChannels[j].LineTotal;
                int lineTotalCount = newResults[0].EndOfTest.RequiredChannels[j].LineTotalCount;
                double total = newResults[0].EndOfTest.RequiredChannels[j].Total;
                int totalCount = newResults[0].EndOfTest.RequiredChannels[j].TotalCount;


                // Folds parts 1 onward: maximum fields keep the largest, minimum fields the
                // smallest, and totals and counts are added, so part totals of 12.0 over 4 and 9.0
                // over 3 give 21.0 over 7.
                for (int i = 1; i < newResults.Length; i++)
                {
                    maximumBetweenLines = Math.Max(maximumBetweenLines, newResults[i].EndOfTest.RequiredChannels[j].MaximumBetweenLines);
                    maximumEndValueAllTests = Math.Max(maximumEndValueAllTests, newResults[i].EndOfTest.RequiredChannels[j].MaximumEndValueAllTests);
                    maximumFromStartOfTest = Math.Max(maximumFromStartOfTest, newResults[i].EndOfTest.RequiredChannels[j].MaximumFromStartOfTest);
                    // Here the UTC times are reduced with Math.Max and Math.Min on their own, like
                    // the other fields, not taken from the part that gave the chosen extreme.
                    maximumFromStartOfTestUtcTime = Math.Max(maximumFromStartOfTestUtcTime, newResults[i].EndOfTest.RequiredChannels[j].MaximumFromStartOfTestUtcTime);
                    maximumLastEndValues = Math.Max(maximumLastEndValues, newResults[i].EndOfTest.RequiredChannels[j].MaximumMaximumBetweenLinesAllTests);
                    maximumMinimumBetweenLines = Math.Max(maximumMinimumBetweenLines, newResults[i].EndOfTest.RequiredChannels[j].MaximumMinimumBetweenLinesAllTests);
                    maximumStandardDeviationAllTests = Math.Max(maximumStandardDeviationAllTests, newResults[i].EndOfTest.RequiredChannels[j].MaximumStandardDeviationAllTests);
                    maximumStartValueAllTests = Math.Max(maximumStartValueAllTests, newResults[i].EndOfTest.RequiredChannels[j].MaximumStartValueAllTests);
                    minimumBetweenLines = Math.Min(minimumBetweenLines, newResults[i].EndOfTest.RequiredChannels[j].MinimumBetweenLines);
                    minimumEndValueAllTests =  Math.Min(minimumEndValueAllTests, newResults[i].EndOfTest.RequiredChannels[j].MinimumEndValueAllTests);
                    minimumFromStartOfTest = Math.Min(minimumFromStartOfTest, newResults[i].EndOfTest.RequiredChannels[j].MinimumFromStartOfTest);
                    minimumFromStartOfTestUtcTime = Math.Min(minimumFromStartOfTestUtcTime, newResults[i].EndOfTest.RequiredChannels[j].MinimumFromStartOfTestUtcTime);
                    minimumLastEndValue = Math.Min(minimumLastEndValue, newResults[i].EndOfTest.RequiredChannels[j].MinimumMaximumBetweenLinesAllTests);
                    minimumMinimumBetweenLines = Math.Min(minimumMinimumBetweenLines, newResults[i].EndOfTest.RequiredChannels[j].MinimumMinimumBetweenLinesAllTests);
                    minimumStandardDeviationAllTests = Math.Min(minimumStandardDeviationAllTests, newResults[i].EndOfTest.RequiredChannels[j].MinimumStandardDeviationAllTests);
                    minimumStartValueAllTests = Math.Min(minimumStartValueAllTests, newResults[i].EndOfTest.RequiredChannels[j].MinimumStartValueAllTests);
                    minimumAverageBetweenLines = Math.Min(minimumAverageBetweenLines, newResults[i].EndOfTest.RequiredChannels[j].MinimumAverageBetweenLinesAllTests);
                    maximumAverageBetweenLines = Math.Max(maximumAverageBetweenLines, newResults[i].EndOfTest.RequiredChannels[j].MaximumAverageBetweenLinesAllTests);
                    lineTotal += newResults[i].EndOfTest.RequiredChannels[j].LineTotal;
                    lineTotalCount += newResults[i].EndOfTest.RequiredChannels[j].LineTotalCount;
                    total += newResults[i].EndOfTest.RequiredChannels[j].Total;
                    totalCount += newResults[i].EndOfTest.RequiredChannels[j].TotalCount;
                }

                // The folded figures overwrite those the channel object was built with, so only
                // its identity fields come from the last part alone.
                result.MaximumBetweenLines = maximumBetweenLines;
                result.MaximumEndValueAllTests = maximumEndValueAllTests;
                result.MaximumFromStartOfTest = maximumFromStartOfTest;
                result.MaximumFromStartOfTestUtcTime = maximumFromStartOfTestUtcTime;
                result.MaximumMaximumBetweenLinesAllTests = maximumLastEndValues;
                result.MaximumMinimumBetweenLinesAllTests = maximumMinimumBetweenLines;
                result.MaximumStandardDeviationAllTests = maximumStandardDeviationAllTests;
                result.MaximumStartValueAllTests = maximumStartValueAllTests;
                result.MinimumBetweenLines = minimumBetweenLines;
                result.MinimumEndValueAllTests = minimumEndValueAllTests;
                result.MinimumFromStartOfTest = minimumFromStartOfTest;
                result.MinimumFromStartOfTestUtcTime = minimumFromStartOfTestUtcTime;
                result.MinimumMaximumBetweenLinesAllTests = minimumLastEndValue;
                result.MinimumMinimumBetweenLinesAllTests = minimumMinimumBetweenLines;
                result.MinimumStandardDeviationAllTests = minimumStandardDeviationAllTests;
                result.MinimumStartValueAllTests = minimumStartValueAllTests;
                result.MinimumAverageBetweenLinesAllTests = minimumAverageBetweenLines;
                result.MaximumAverageBetweenLinesAllTests = maximumAverageBetweenLines;
                result.LineTotalCount = lineTotalCount;
                result.LineTotal = lineTotal;
                result.TotalCount = totalCount;
                result.Total = total;

                returnedResults.Add(result);
            }
            return returnedResults;
        }
        #endregion
    }
}

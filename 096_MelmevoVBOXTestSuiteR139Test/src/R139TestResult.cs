/*
 * Computes one run's results from its pedal-force and deceleration channels. When a result
 * arrives, the run is classed as a reference or an assessment run by how long after its start the
 * peak force is reached. A reference run derives its peak deceleration, a 90 % threshold, the mean
 * of samples above that threshold, and a pass/fail from a time corridor. An assessment run passes
 * if deceleration stays at or above the session-level aBAS from 0.8 s onward. Values reach the
 * grid through late-bound column keys, and chart overlays draw the matching corridor lines or
 * thresholds.
 */
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.R139Test
{
    /// <summary>
    /// Every member that reads parent.Parent casts it to IR139TestViewModel and its MySetting to
    /// R139Settings, and reads parent.SessionData as R139SessionData, so those casts must hold for
    /// any owner of this result.
    /// </summary>
    public class R139TestResult : TestRunResultBase
    {
        #region Private Fields

        /// <summary>
        /// Dynamic column keys resolved by GetLateBindingPropertyValue; passFailColumnKey is also
        /// the column flagged by OnValidateResult.
        /// </summary>
        public const string aMaxColumnKey = "amax";
        public const string aMax90ColumnKey = "amax90";
        public const string aAbsColumnKey = "aabs";
        public const string passFailColumnKey = "passfail";
        /// <summary>
        /// Values written to Category in OnResultRecieved and compared in chart drawing and
        /// selection handling.
        /// </summary>
        public const string ReferenceTestCategoryKey = "ReferenceTest";
        public const string AssesmentTestCategoryKey = "AssesmentTest";
        /// <summary>
        /// The next three fields stay null until a run is classed as a reference run.
        /// </summary>
        private AccelerationG? decelMax;
        private AccelerationG? decelMax90;
        private AccelerationG? aABS_decelAvgAbove90P;
        /// <summary>
        /// Null means no verdict could be reached, for instance when aBAS is unset; only false
        /// marks the run as failed.
        /// </summary>
        private bool? passed;
        /// <summary>
        /// Display text for the pass/fail column: "--" when passed is null, otherwise the localized
        /// pass or fail string.
        /// </summary>
        private string passfail;
        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;
        private SpeedKilometresPerHour? startSpeed;
        #endregion

        #region UI Properties



        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Time), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time
        {
            get => time;
            set
            {
                if (time != value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time), false);
                }
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Distance), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(2, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get => distance;
            set
            {
                if (distance != value)
                {
                    distance = value;
                    OnPropertyChanged(nameof(Distance), false);
                }
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.StartSpeed), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(3, TestResultColumnContent.StartSpeed)]
        public SpeedKilometresPerHour? StartSpeed
        {
            get => startSpeed;
            set
            {
                if (startSpeed != value)
                {
                    startSpeed = value;
                    OnPropertyChanged(nameof(StartSpeed), false);
                }
            }
        }

        internal AccelerationG? ABS_decelAvgAbove90P => aABS_decelAvgAbove90P;

        #endregion

        #region Methods
        /// <summary>
        /// Maps each dynamic column key to its backing field; any other key is passed to the base
        /// class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            switch (property_name)
            {
                case aMaxColumnKey:
                    return decelMax;
                case aMax90ColumnKey:
                    return decelMax90;
                case aAbsColumnKey:
                    return aABS_decelAvgAbove90P;
                case passFailColumnKey:
                    return passfail;
                default:
                    return base.GetLateBindingPropertyValue(property_name);
            }
        }

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);

            // If the start channel has no maximum in the test, the method returns early, leaving
            // Category and every metric as they were.
            var testsettings = parent.Parent.MySetting as R139Settings;
            var maxvalueinfo = this.GetMaxValueFromStartOfTest(testsettings.StartOn);
            if (maxvalueinfo == null)
            {
                return;
            }
            var maxpedalForce = maxvalueinfo.Value.value;

            SessionChannelInfo forceChannel = testsettings.StartOn.CurrentSessionChannel.Value.Channel;
            SessionChannelInfo decelChannel = (parent.Parent as IR139TestViewModel).XAccelChannelToUse;
            var gnssRecordsInTestRegion = this.GetGNSSRecordsInTestRange(new List<SessionChannelInfo> { forceChannel, decelChannel });
            // The first record whose force is at least the maximum is the first moment the peak is
            // reached.
            var maxForceOrBrakeReachedRecord = gnssRecordsInTestRegion.Find(c => c.GetChannelValueFromAnyGroup(forceChannel) >= maxpedalForce);

            if (maxForceOrBrakeReachedRecord != null)
            {
                var timeAfterStartOtTest = maxForceOrBrakeReachedRecord.GetUtcTimeIncludingDay() - (double)StartTime;
                // Example: peak force first reached 1.3 s after start gives a reference run; 0.7 s
                // or exactly 1.0 s gives an assessment run.
                Category = timeAfterStartOtTest > 1 ? ReferenceTestCategoryKey : AssesmentTestCategoryKey;
                parent.SelectedCategory = Category;
            }
            // If no peak record was found, Category keeps whatever value it already had.
            if (Category == ReferenceTestCategoryKey)
            {

                decelMax = (AccelerationG)this.GetMaxValueFromStartOfTest(decelChannel).Value.value;
                // Example: a peak of 0.95 g gives a threshold of 0.855 g.
                decelMax90 = (AccelerationG?)(0.9 * decelMax);
                // Only samples strictly above the threshold are kept; null channel values fail the
                // comparison and drop out.
                var avgDecelSamplesAbove90 = gnssRecordsInTestRegion.Select(c => c.GetChannelValueFromAnyGroup(decelChannel))
                                                             .Where(c => c > decelMax90).ToList();
                // Averaging nullable doubles ignores nulls, and an empty list yields null.
                aABS_decelAvgAbove90P = (AccelerationG?)avgDecelSamplesAbove90.Average();
                // Must run after the average is set, because the corridor's end height is that
                // average.
                passed = IsDecelFallingInCoridor();
                passfail = passed == null ? "--" : passed.Value ? PluginBase.Properties.Resources.RunStatus_Pass : PluginBase.Properties.Resources.RunStatus_Fail;
            }
            else
            {
                // Runs that are not reference runs are judged against aBAS instead.
                RefreshAssesmentTestResults();
            }
        }

        /// <summary>
        /// A null verdict adds no failed column; only an explicit false does.
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            if (passed == false)
            {
                AddFailedDynamicColumn(passFailColumnKey);
            }

        }

        /// <summary>
        /// Also called from OnSelelectionChange on a reference result, so assessment verdicts are
        /// recomputed against the current session-level aBAS.
        /// </summary>
        internal void RefreshAssesmentTestResults()
        {
            passed = IsDecelIsAboveThresholdForValidationPeriod();
            passfail = passed == null ? "--" : passed.Value ? PluginBase.Properties.Resources.RunStatus_Pass : PluginBase.Properties.Resources.RunStatus_Fail;
        }

        /// <summary>
        /// Evaluates the straight line through (x1, y1) and (x2, y2) at each sample's elapsed time.
        /// Example: with (-0.5, 0) and (1.5, 0.8), a sample at t = 0.5 gives y = 0.8 × 1.0 / 2 =
        /// 0.4.
        /// </summary>
        internal List<GraphDataPoint> GetCorridorPoints(double x1, double y1, double x2, double y2, List<GNSSGroupChannelsRecord> samplesInTestRange)
        {
            List<GraphDataPoint> toreturn = new List<GraphDataPoint>();
            var starttimefortest = StartTime;
            foreach (var sample in samplesInTestRange)
            {
                var t = sample.GetUtcTimeIncludingDay() - (double)starttimefortest;
                // Stops at the first sample later than 2 s, so the samples are taken to be in time
                // order.
                if (t > 2)
                    break;
                var x = t;
                var y = y1 + ((x - x1) * (y2 - y1)) / (x2 - x1);
                toreturn.Add(new GraphDataPoint(x, y));
            }
            return toreturn;
        }
        #endregion

        #region  Private Methods
        /// <summary>
        /// Returns null without aBAS. Otherwise every x-acceleration sample from 0.8 s after start
        /// to the run's end must be at least aBAS. An empty range returns true, because All on no
        /// items is true.
        /// </summary>
        private bool? IsDecelIsAboveThresholdForValidationPeriod()
        {
            if ((parent?.SessionData as R139SessionData).aBAS == null)
            {
                return null;
            }
            var xaccelchannel = (parent.Parent as IR139TestViewModel).XAccelChannelToUse;
            var recordsInValidationRange = Session.GetRecordsInRange((double)StartTime + 0.8, (double)EndTime, new List<SessionChannelInfo> { xaccelchannel });
            return recordsInValidationRange.All(c => c.GetChannelValue(xaccelchannel).Value >= (double)(parent?.SessionData as R139SessionData).aBAS.Value);
        }
        /// <summary>
        /// The corridor has an upper line from (-0.5 s, 0) to (1.5 s, avg) and a lower line from
        /// (0.5 s, 0) to (2.5 s, avg), where avg is the mean above 90 %. Example: avg 0.8 at t =
        /// 1.0 gives an upper bound of 0.6 and a lower bound of 0.2. Before 0.5 s the lower bound
        /// is negative.
        /// </summary>
        private bool IsDecelFallingInCoridor()
        {
            double x1 = -0.5;
            int y1 = 0;
            double x2 = 1.5;
            var y2 = aABS_decelAvgAbove90P;
            double _x1 = 0.5;
            int _y1 = 0;
            double _x2 = 2.5;
            var _y2 = aABS_decelAvgAbove90P;
            var xaccelchannel = (parent.Parent as IR139TestViewModel).XAccelChannelToUse;
            var sampleInTestRange = this.GetRecordsInTestRange(new List<SessionChannelInfo> { xaccelchannel });
            var testStartTime = StartTime;
            // The check covers the first 1.5 s when IgnoreDecelAtLastForValidation is set, and
            // otherwise the first 2 s.
            var timeToValidate = (parent.Parent.MySetting as R139Settings).IgnoreDecelAtLastForValidation ? 1.5 : 2;
            var samples = sampleInTestRange.Where(c => c.GetUtcTimeIncludingDay() - (double)testStartTime <= timeToValidate);
            // Starting true means a run with no samples in the window passes.
            bool isInCorridor = true;
            foreach (var sample in samples)
            {
                var t = sample.GetUtcTimeIncludingDay() - (double)testStartTime;
                var xaxisValue = sample.GetChannelValue(xaccelchannel);
                // Despite its name, x holds the upper corridor bound at time t.
                var x = y1 + ((t - x1) / (x2 - x1)) * (y2 - y1);
                // A null sample value or a null average makes this lifted comparison false, so the
                // run fails.
                isInCorridor = xaxisValue <= x;
                if (isInCorridor)
                {

                    // The lower bound is checked only once the sample is under the upper bound.
                    x = _y1 + ((t - _x1) / (_x2 - _x1)) * (_y2 - _y1);
                    isInCorridor = xaxisValue >= x;
                }
                // The loop stops at the first sample outside the corridor, so isInCorridor then
                // holds false.
                if (!isInCorridor)
                {
                    break;
                }
            }
            return isInCorridor;

        }
        /// <summary>
        /// Resamples deceleration against force. Each returned tuple holds a force step as its
        /// first item and the interpolated deceleration as its second. Steps run from the floor of
        /// the minimum force to the ceiling of the maximum force.
        /// </summary>
        internal List<(double elapsedTime, double computedAcceleration)> GetForceDecelCurve()
        {
            var settings = parent.Parent.MySetting as R139Settings;
            SessionChannelInfo xaccelchannel = (parent.Parent as IR139TestViewModel).XAccelChannelToUse;
            SessionChannelInfo forcechannel = settings.StartOn.CurrentSessionChannel.Value.Channel;
            var gnssRecordsInTestRegion = this.GetGNSSRecordsInTestRange(new List<SessionChannelInfo> { xaccelchannel, forcechannel });
            // Records are sorted by deceleration ascending, with a null deceleration sorting as 0,
            // before force and deceleration are paired.
            var records = gnssRecordsInTestRegion.OrderBy(f => f.GetChannelValueFromAnyGroup(xaccelchannel).GetValueOrDefault()).Select(c => ( forceValue: c.GetChannelValueFromAnyGroup(forcechannel), decelValue: c.GetChannelValueFromAnyGroup(xaccelchannel) ));
            // Pairs missing either value are dropped before bounds and filtering.
            List<(double forceValue, double decelValue)> valuesToPlot = records.Where(r => r.decelValue != null && r.forceValue != null).Select(t => (t.forceValue.Value, t.decelValue.Value)).ToList();
            var upper = Math.Ceiling(valuesToPlot.Max(c => c.forceValue));
            var lower = Math.Floor(valuesToPlot.Min(c => c.forceValue));
            List<(double x, double y)> values = new List<(double, double)>();
            // Both filters are created fresh on each call, so their state starts anew. They are
            // applied in the deceleration-sorted order, not in time order.
            ButterworthFilter forceFilter = new ButterworthFilter(this.Session.LogRate, 2, 1);
            ButterworthFilter decelFilter = new ButterworthFilter(this.Session.LogRate, 2, 1);
            for (int i = 0; i < valuesToPlot.Count; i++)
            {
                var forceValue = settings.FilterForceAndDecel ? forceFilter.GetNextValue(valuesToPlot[i].forceValue) : valuesToPlot[i].forceValue;
                var decelValue = settings.FilterForceAndDecel ? decelFilter.GetNextValue(valuesToPlot[i].decelValue) : valuesToPlot[i].decelValue;
                values.Add((forceValue, decelValue));
            }
            // Consecutive points become segments with from/to coordinates for the interpolation
            // below.
            var filteredvalues = values.SelectPair((prev, current) => (fromX: prev.x, fromY: prev.y, toX: current.x, toY: current.y)).ToList();
            List<(double x, double y)> toReturn = new List<(double, double)>();
            // Each step is rounded to one decimal before being advanced by 0.1 or 1. Without this,
            // repeatedly adding 0.1 drifts, for example to 0.30000000000000004, and misses the
            // rounded segment bounds.
            for (double i = lower; i <= upper; i = Math.Round(i, 1) + (settings.IsStartOnChannelIsInDecimalNewton ? 0.1 : 1))
            {
                i = Math.Round(i, 1);
                // Finds the first segment whose rounded force range contains i, excluding its
                // upper end.
                var interpolatValues = filteredvalues.FirstOrDefault(c => i >= Math.Round(c.fromX, 1) && i < Math.Round(c.toX, 1));
                (double x, double y) pair;
                // An all-zero tuple is FirstOrDefault's default, which is taken to mean no segment
                // matched.
                if (interpolatValues.fromX == 0 && interpolatValues.fromY == 0 && interpolatValues.toX == 0 && interpolatValues.toY == 0)
                {
                    // Falls back to the last segment starting at or before i and holds its
                    // starting deceleration. If none starts there, the step is skipped.
                    interpolatValues = filteredvalues.LastOrDefault(c => i >= Math.Round(c.fromX, 1));
                    if (interpolatValues.fromX == 0 && interpolatValues.fromY == 0 && interpolatValues.toX == 0 && interpolatValues.toY == 0)
                    {
                        continue;
                    }
                    else
                    {
                        pair = (i, interpolatValues.fromY);
                    }
                }
                else
                {
                    // Linear interpolation. Example: a segment from (10, 0.2) to (20, 0.6) at i =
                    // 15 gives 0.2 + 0.4 × 5 / 10 = 0.4.
                    pair = (i, interpolatValues.fromY + ((interpolatValues.toY - interpolatValues.fromY) * (i - interpolatValues.fromX)) / (interpolatValues.toX - interpolatValues.fromX));
                }
                toReturn.Add(( pair.x, pair.y ));
            }
            return toReturn;

        }
        #endregion
        /// <summary>
        /// Adds overlay drawings for this run's chart. The default channel drawing is never
        /// suppressed.
        /// </summary>
        protected override IEnumerable<TestRunAdditionalChartDrawing> AdditionalChartDrawings(MelmevoChannel Xaxis, MelmevoChannel YAxis, out bool suppressDefaultChannelValueDrawing)
        {
            suppressDefaultChannelValueDrawing = false;
            var toReturn = new List<TestRunAdditionalChartDrawing>();
            // Aggregate rows get no overlays.
            if (!IsAggregateRow)
            {
                if (Category == ReferenceTestCategoryKey)
                {
                    // Corridor lines appear only on a deceleration versus elapsed-time chart,
                    // using the same line ends as IsDecelFallingInCoridor.
                    if (YAxis.Name == "Decel" && Xaxis.Name == ChannelNames.ElapsedTime)
                    {
                        var gnssRecordsInTestRegion = this.GetGNSSRecordsInTestRange(VBoxChannel.Time, null);
                        // The corridor height is converted to the user's acceleration unit so it
                        // matches the plotted channel.
                        var validationLineToShow = GetCorridorPoints(-0.5, 0, 1.5, CommonFunctions.Instance.ConvertToUserUnit((double)aABS_decelAvgAbove90P, ParameterUnitType.Acceleration), gnssRecordsInTestRegion);
                        toReturn.Add(new TestRunAdditionalChartDrawing(validationLineToShow, null, LineMode.Dash));
                        var referenceLineToShow = GetCorridorPoints(0.5, 0, 2.5, CommonFunctions.Instance.ConvertToUserUnit((double)aABS_decelAvgAbove90P, ParameterUnitType.Acceleration), gnssRecordsInTestRegion);
                        toReturn.Add(new TestRunAdditionalChartDrawing(referenceLineToShow, null, LineMode.Dash));
                    }
                }
                else
                {
                    if (YAxis.Name == "Decel")
                    {
                        if (Xaxis.Name == ChannelNames.ElapsedTime)
                        {
                            // On elapsed-time axes the 0.8 s marker sits at 0.8; on an absolute
                            // time axis it is shifted by StartTime.
                            toReturn.Add(new TestRunAdditionalChartDrawing(0.8, true, "0.8s", true));
                        }
                        else if (Xaxis.StandardChannel == VBoxChannel.Time)
                        {
                            toReturn.Add(new TestRunAdditionalChartDrawing(0.8 + (double)StartTime, true, "0.8s", true));
                        }
                        // Session thresholds are drawn only when set, after conversion to the
                        // user's acceleration unit.
                        if ((parent?.SessionData as R139SessionData).aABS != null)
                        {
                            toReturn.Add(new TestRunAdditionalChartDrawing(CommonFunctions.Instance.ConvertToUserUnit((double)(parent?.SessionData as R139SessionData).aABS.Value, ParameterUnitType.Acceleration), false, "aABS", true));
                        }
                        if ((parent?.SessionData as R139SessionData).aBAS != null)
                        {
                            toReturn.Add(new TestRunAdditionalChartDrawing(CommonFunctions.Instance.ConvertToUserUnit((double)(parent?.SessionData as R139SessionData).aBAS.Value, ParameterUnitType.Acceleration), false, "aBAS", true));
                        }
                    }
                    var settings = parent.Parent.MySetting as R139Settings;
                    // The same 0.8 s marker, plus the fABS limits, is drawn on the chart of the
                    // start-on force channel. The fABS limits are drawn without unit conversion.
                    if (YAxis.Name == settings.StartOn?.ChannelName)
                    {
                        if (Xaxis.Name == ChannelNames.ElapsedTime)
                        {
                            toReturn.Add(new TestRunAdditionalChartDrawing(0.8, true, "0.8s", true));
                        }
                        else if (Xaxis.StandardChannel == VBoxChannel.Time)
                        {
                            toReturn.Add(new TestRunAdditionalChartDrawing(0.8 + (double)StartTime, true, "0.8s", true));
                        }
                        if ((parent?.SessionData as R139SessionData).fABSLower != null)
                        {
                            toReturn.Add(new TestRunAdditionalChartDrawing((double)(parent?.SessionData as R139SessionData).fABSLower.Value, false, "fABS " + PluginBase.Properties.Resources.lower, true));
                        }
                        if ((parent?.SessionData as R139SessionData).fABSUpper != null)
                        {
                            toReturn.Add(new TestRunAdditionalChartDrawing((double)(parent?.SessionData as R139SessionData).fABSUpper.Value, false, "fABS " + PluginBase.Properties.Resources.upper, true));
                        }
                    }
                }

            }
            return toReturn;
        }

        /// <summary>
        /// Selecting a reference result re-runs the aBAS check on every non-aggregate assessment
        /// result of the same parent.
        /// </summary>
        protected override void OnSelelectionChange()
        {
            base.OnSelelectionChange();
            if (Category == ReferenceTestCategoryKey)
            {
                parent.ResultItems.Where(c => c.Category == AssesmentTestCategoryKey).Cast<R139TestResult>().ToList()
                    .ForEach(assesmentresult =>
                    {
                        if (!assesmentresult.IsAggregateRow)
                        {
                            assesmentresult.RefreshAssesmentTestResults();
                        }
                    });
            }
        }
    }
}

/*
 * Holds one coastdown run's results for a multi-run test grid and checks them against the plugin
 * settings. When a run arrives, OnResultRecieved works out heading, centreline deviation,
 * direction relative to the first run, maximum deceleration, category and a calculated end time
 * built from the times between speed breaks. OnValidateResult then marks columns failed against
 * pass-condition thresholds, the deceleration limit and the speed-quality flag. In online mode,
 * OnAfterResultValidation deselects an earlier run of the same category and direction. Late-bound
 * columns, including one per speed break, are resolved in GetLateBindingPropertyValue, and overlap
 * data for both ends of the speed range is computed on first read and cached.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.CoastdownGTR15Test.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Linq;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    public class CoastdownGTR15TestResult : TestRunResultBase
    {
        /// <summary>
        /// Keys of dynamic grid columns that have no backing property of their own;
        /// GetLateBindingPropertyValue maps each key to its value.
        /// </summary>
        internal const string SpeedQualityColumnKey = "SpeedQuality";
        internal const string EndTimeColumnKey = "EndTime";
        internal const string CentrelineDeviationColumnKey = "CentrelineDeviation";

        private DistanceMetres? centrelineDeviationDistance;
        private TimeAlwaysInSeconds? time;
        private bool speedQualityFailed;
        private DistanceMetres? distance;
        private TimeSeconds? testStartTime;
        private AccelerationG? maximumDeceleration;
        private string notes;
        private string directionToDisplay;
        private AngleDegrees? deviationAngle;
        /// <summary>
        /// Cached overlap data: time taken, start speed, end speed and a label made from the two
        /// speeds joined by a hyphen. It stays null until HighSpeedOverlappingData is first read.
        /// </summary>
        private (TimeSeconds, SpeedKilometresPerHour, SpeedKilometresPerHour, string)? highSpeedOverlappingData;
        private (TimeSeconds, SpeedKilometresPerHour, SpeedKilometresPerHour, string)? lowSpeedOverlappingData;

        public CoastdownGTR15TestResult() : base() { }

        /// <summary>
        /// Only in online mode: takes Category from the speed range whose Id equals the setup Id,
        /// and leaves Category unchanged when no range matches.
        /// </summary>
        internal void OnResultInitiated(ITestSetup setup)
        {
            if (this.parent.Parent.IsInOnlineMode)
            {
                var settings = ((CoastdownGTR15Settings)this.parent.Parent.MySetting);
                SpeedRange speedRange = settings.SpeedRanges.FirstOrDefault(c => c.Id.Equals(setup.Id));
                if (speedRange is object)
                {
                    Category = speedRange.CategoryID;
                }
            }
        }

        /// <summary>
        /// Validation is skipped entirely when the parent's settings are not
        /// CoastdownGTR15Settings, so no pass condition, deceleration limit or speed-quality check
        /// is applied.
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            CoastdownGTR15Settings settings = this.parent.Parent.MySetting as CoastdownGTR15Settings;

            if (settings is null)
            {
                return;
            }

            if (settings.PassConditions is object && settings.PassConditions.Any())
            {
                foreach (PassCondition passCondition in settings.PassConditions)
                {
                    // Channel names are matched case-insensitively. A pass condition is checked
                    // only when the channel has both a Minimum-aggregated column and an
                    // Average-aggregated column in the grid; otherwise it is silently skipped.
                    GridColumnInfo varianceGridColumnInfo = this.parent.GridColumns.Find(gci => gci.Channel is object && string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) && gci.AggregateMode is object
                    && gci.AggregateMode.Mode == eAggregateMode.Minimum);

                    GridColumnInfo averageGridColumnInfo = this.parent.GridColumns.Find(gci => gci.Channel is object && string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) && gci.AggregateMode is object
                    && gci.AggregateMode.Mode == eAggregateMode.Average);

                    if (varianceGridColumnInfo is object && averageGridColumnInfo is object)
                    {
                        // The Minimum column fails below the low threshold and the Average column
                        // fails above the high threshold, so one condition can mark both columns.
                        if (Convert.ToDouble(GetPropertyValueForDynamicColumn(varianceGridColumnInfo.BindingPropertyName)) < passCondition.ThresholdLowInBaseUnit)
                        {
                            AddFailedDynamicColumn(varianceGridColumnInfo.PropertyName);
                        }

                        if (Convert.ToDouble(GetPropertyValueForDynamicColumn(averageGridColumnInfo.BindingPropertyName)) > passCondition.ThresholdHighInBaseUnit)
                        {
                            AddFailedDynamicColumn(averageGridColumnInfo.PropertyName);
                        }
                    }
                }
            }

            // The value is rounded to the displayed acceleration decimal places before comparing,
            // so the check agrees with what the grid shows. With 2 places and a limit of 0.10, a
            // value of 0.1049 rounds to 0.10 and passes, while 0.1051 rounds to 0.11 and fails.
            if (Math.Round(Convert.ToDouble(this.MaximumDeceleration), FormatOptions.Instance.Acceleration.DecimalPlaces) > settings.MaximumDeceleration)
            {
                AddFailedColumn(nameof(MaximumDeceleration));
            }

            // The flag is set through SpeedQualityFailed; here it only adds the failure mark to
            // the late-bound speed-quality column.
            if (speedQualityFailed)
            {
                AddFailedDynamicColumn(SpeedQualityColumnKey);
            }
        }

        protected override void OnAfterResultValidation()
        {
            base.OnAfterResultValidation();
            // Acts only on valid runs in online mode, and not on runs flagged too short, so a
            // rejected run never displaces a selected one.
            if (this.parent.Parent.IsInOnlineMode && IsValid )
            {               
                if (!IsTooShort)
                {
                    // Looks for other selected runs in this run's category. The one with the
                    // highest run number is taken as the previous pick and is re-read from all
                    // ResultItems by that run number.
                    var results = this.parent.ResultItems.Where(c => c.Category == this.Category && c.IsSelected && c != this).ToList();
                    if (results.Count != 0)
                    {
                        var concernedRunNo = results.Max(c => c.Run);
                        var concernedRun = this.parent.ResultItems.First(d => d.Run == concernedRunNo);
                        // The earlier run is deselected only when it shares this run's direction,
                        // so one run per direction can stay selected in each category. The change
                        // is made through the application dispatcher.
                        if(concernedRun.Direction == this.Direction)
                        {
                            Helper.ApplicationCurrentDispatcher.Invoke(() => concernedRun.IsSelected = false);
                        }
                    }
                }
            }
        }

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);

            AngleDegrees? gpsHeadingAtStart = this.GetGPSHeadingAtStartOfTest();
            AngleDegrees? gpsHeadingAtEnd = this.GetGPSHeadingAtEndOfTest();
            var oSettings = (CoastdownGTR15Settings)this.parent.Parent.MySetting;

            if (gpsHeadingAtStart != null && gpsHeadingAtEnd != null)
            {
                // Heading is the angular average of start and end GPS headings. It keeps its
                // earlier value when either heading is missing.
                this.Heading = Geometry.GetAverageOfAngle((double)gpsHeadingAtStart.Value, (double)gpsHeadingAtEnd.Value);
            }

            var centreLineData = this.GetMaxValueFromStartOfTest("Centre Line Deviation");
            if (centreLineData is object)
            {
                // Item1 of the returned tuple is the maximum value of the channel from the start
                // of the test.
                CentrelineDeviationDistance = (DistanceMetres)centreLineData.Value.Item1;
            }

            // Direction.
            double? stcDirChange = this.GetValueAtStartOfTest("DirectionDifferenceFromFirstRun");
            // The direction difference from the first run is sorted into two bands. From 0 to 15
            // degrees gives Direction 1 and from 165 to 180 gives 2. Any other value, or null,
            // leaves Direction unchanged, for example 90 degrees. For example, 172 gives 2.
            if (stcDirChange >= 0 && stcDirChange <= 15)
            {
                this.Direction = 1;
            }
            else if (stcDirChange >= 165 && stcDirChange <= 180)
            {
                this.Direction = 2;
            }

            directionToDisplay = this.Direction.ToString();
            // The raw angle is stored even when it fell in neither band, so the grid can show why
            // a direction was not set.
            deviationAngle = (AngleDegrees?)stcDirChange;

            this.TestStartTime = this.StartTime;
            // The minimum of the smoothed longitudinal acceleration is the strongest deceleration,
            // and Abs makes it positive: a minimum of -0.12 g is stored as 0.12 g, matching the
            // positive limit checked in OnValidateResult.
            var maxDecel = this.GetMinValueFromStartOfTest("LongAccChannelUsed_Smoothed");
            if (maxDecel is object)
            {
                this.MaximumDeceleration = (AccelerationG)Math.Abs(maxDecel.Value.Item1);
            }

            SpeedRange speedRange = oSettings.SpeedRanges.FirstOrDefault(c => c.Id.Equals(setup.Id));
            if (speedRange is object)
            {
                Category = speedRange.CategoryID;
                // Also moves the parent's selected category to this run's category.
                this.parent.SelectedCategory = Category;
            }

            string rangeid = setup.Id;
            // The end time starts at StartTime and adds each break segment's time, rounded to the
            // displayed time decimal places. Segments with no time are skipped. With start 100.0,
            // 2 places and segments of 3.456 and 4.2, the result is 100 + 3.46 + 4.2 = 107.66.
            double finalEndTime = (double)this.StartTime;
            if (oSettings?.SpeedRanges is object)
            {
                SpeedRange currentRange = oSettings.SpeedRanges.FirstOrDefault(c => c.Id == rangeid);
                if (currentRange?.SpeedBreaks is object)
                {
                    for (int i = 0; i < currentRange.SpeedBreaks.Count; i++)
                    {
                        // The first break has no previous break, so its segment is timed from the
                        // start of the test.
                        var time = this.GetTimeBetweenBreaks(currentRange, i == 0 ? null : currentRange.SpeedBreaks[i - 1], currentRange.SpeedBreaks[i]);
                        if (time is object)
                        {
                            finalEndTime += Math.Round((double)time.Value, FormatOptions.Instance.Time.DecimalPlaces);
                        }
                    }
                }

            }            
            calculatedEndTime = (TimeSeconds)finalEndTime;
        }

        public DistanceMetres? CentrelineDeviationDistance
        {
            get
            {
                return this.centrelineDeviationDistance;
            }

            set
            {
                // Assignments of an equal value return early, so PropertyChanged is raised only on
                // a real change.
                if (value.Equals(this.centrelineDeviationDistance))
                {
                    return;
                }

                this.centrelineDeviationDistance = value;
                this.OnPropertyChanged(nameof(this.CentrelineDeviationDistance));
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Time), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1, default(TestResultColumnContent))]
        public TimeAlwaysInSeconds? Time
        {
            get
            {
                return this.time;
            }

            set
            {
                if (this.time != value)
                {
                    this.time = value;
                    this.OnPropertyChanged(nameof(this.Time));
                }
            }
        }

        /// <summary>
        /// Because the speed-quality column is late-bound by key, a change refreshes that dynamic
        /// column instead of raising a normal property change.
        /// </summary>
        internal bool SpeedQualityFailed
        {
            get
            {
                return this.speedQualityFailed;
            }

            set
            {
                if (this.speedQualityFailed != value)
                {
                    this.speedQualityFailed = value;
                    RefreshProperty(SpeedQualityColumnKey);
                }
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Distance), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(2, TestResultColumnContent.ColoredCell)]
        public DistanceMetres? Distance
        {
            get
            {
                return this.distance;
            }

            set
            {
                if (this.distance != value)
                {
                    this.distance = value;
                    this.OnPropertyChanged(nameof(this.Distance));
                }
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.StartTime), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(3)]
        public TimeSeconds? TestStartTime
        {
            get
            {
                return this.testStartTime;
            }

            set
            {
                if (this.testStartTime != value)
                {
                    this.testStartTime = value;
                    this.OnPropertyChanged(nameof(this.TestStartTime));
                }
            }
        }

        [LocalizableDescription(nameof(Properties.Resources.MaximumDecelerationColumnCaption), typeof(Properties.Resources))]
        [ResultColumn(4)]
        public AccelerationG? MaximumDeceleration
        {
            get
            {
                return this.maximumDeceleration;
            }

            set
            {
                if (this.maximumDeceleration != value)
                {
                    this.maximumDeceleration = value;
                    this.OnPropertyChanged(nameof(this.MaximumDeceleration));
                }
            }
        }

        [LocalizableDescription(nameof(Properties.Resources.Notes), typeof(Properties.Resources))]
        [ResultColumn(20, TestResultColumnContent.MultipleLineTextBox)]
        public string Notes
        {
            get
            {
                return this.notes;
            }

            set
            {
                if (this.notes != value)
                {
                    this.notes = value;
                    this.OnPropertyChanged(nameof(this.Notes));
                }
            }
        }

        /// <summary>
        /// The setter raises no change notification. OnResultRecieved fills the value from
        /// Direction.
        /// </summary>
        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Direction), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(true)]
        public string DirectionToDisplay
        {
            get
            {
                return directionToDisplay;
            }

            set
            {
                directionToDisplay = value;
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.DeviationAngle), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(true)]
        public AngleDegrees? DeviationAngle
        {
            get
            {
                return deviationAngle;
            }

            set
            {
                deviationAngle = value;
            }
        }
        /// <summary>
        /// The first read computes and stores the data. GetHighSpeedOverlappingData never returns
        /// null, so later reads always return the stored value, even if settings change.
        /// </summary>
        internal (TimeSeconds timeTaken, SpeedKilometresPerHour overlapStartSpeed, SpeedKilometresPerHour overlapEndSpeed, string overlapCatId)? HighSpeedOverlappingData
        {
            get
            {
                if (!highSpeedOverlappingData.HasValue)
                {
                    highSpeedOverlappingData = GetHighSpeedOverlappingData();
                }

                return highSpeedOverlappingData;
            }
        }

        /// <summary>
        /// Times the run from the start of the test to the crossing of the range's high-speed
        /// overlap line. A zero tuple with an empty label is returned when the range has no such
        /// line or the line was not crossed.
        /// </summary>
        private (TimeSeconds, SpeedKilometresPerHour, SpeedKilometresPerHour, string)? GetHighSpeedOverlappingData()
        {
            var settings = (CoastdownGTR15Settings)this.parent.Parent.MySetting;
            var currentRange = settings.SpeedRanges.FirstOrDefault(c => c.Id == TestSetupOrConditionID);
            if (currentRange?.OverlappingHighSpeedKmh is null)
            {
                return (0, 0, 0, string.Empty);
            }

            var startData = this.TestConditionResult.StartOfTest;
            var endData = LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(currentRange.OverlappingHighSpeedKmh.Id));
            if (endData is null)
            {
                return (0, 0, 0, string.Empty);
            }

            return ((TimeSeconds)(endData.GetUtcTimeIncludingDay() - startData.UtcTimeIncludingDayCount), startData.SpeedKmh, endData.TestConditionLineResult.SpeedKmh, string.Concat(startData.SpeedKmh, "-",  endData.TestConditionLineResult.SpeedKmh));
        }

        internal (TimeSeconds timeTaken, SpeedKilometresPerHour overlapStartSpeed, SpeedKilometresPerHour overlapEndSpeed, string overlapCatId)? LowSpeedOverlappingData
        {
            get
            {
                if (!lowSpeedOverlappingData.HasValue)
                {
                    lowSpeedOverlappingData = GetLowSpeedOverlappingData();
                }

                return lowSpeedOverlappingData;
            }
        }

        /// <summary>
        /// Mirror of the high-speed case: timed from the crossing of the low-speed overlap line to
        /// the end of the test, with the same zero-tuple result when no overlap line exists or was
        /// crossed.
        /// </summary>
        private (TimeSeconds, SpeedKilometresPerHour, SpeedKilometresPerHour, string)? GetLowSpeedOverlappingData()
        {
            var settings = (CoastdownGTR15Settings)this.parent.Parent.MySetting;
            var currentRange = settings.SpeedRanges.FirstOrDefault(c => c.Id == TestSetupOrConditionID);
            if (currentRange?.OverlappingLowSpeedKmh is null)
            {
                return (0, 0, 0, string.Empty);
            }

            var endData = this.TestConditionResult.EndOfTest;
            var startData = LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(currentRange.OverlappingLowSpeedKmh.Id));
            if (startData is null)
            {
                return (0, 0, 0, string.Empty);
            }
            return ((TimeSeconds)(endData.UtcTimeIncludingDayCount - startData.GetUtcTimeIncludingDay()), startData.TestConditionLineResult.SpeedKmh, endData.SpeedKmh, string.Concat(startData.TestConditionLineResult.SpeedKmh, "-", endData.SpeedKmh));
        }

        internal bool UsedForReport { get; set; }
        private TimeSeconds? calculatedEndTime;
        /// <summary>
        /// Null until OnResultRecieved has run, which is the only place the backing field is set.
        /// </summary>
        internal TimeSeconds? CalculatedEndTime
        {
            get { return calculatedEndTime; }
        }

        /// <summary>
        /// Colouring applies only to the accuracy footer row, for non-null values outside the Time
        /// column. A value strictly below StatisticalAccuracy is green, and an equal or higher
        /// value is orange: with a limit of 2, 1.5 is green and 2.0 is orange.
        /// </summary>
        protected override Brush GetBackroundColourOfColumn(GridColumnInfo column)
        {
            object value = GetPropertyValueForDynamicColumn(column.PropertyName);

            if (!this.IsAccuracyFooterRow || value is null || column.PropertyName == nameof(Time))
            {
                return base.GetBackroundColourOfColumn(column);
            }

            var settings = ((CoastdownGTR15Settings)this.parent.Parent.MySetting);
            return Convert.ToDouble(value) < settings.StatisticalAccuracy
                ? Brushes.LimeGreen
                : Brushes.DarkOrange;
        }

        /// <summary>
        /// Fixed keys are checked first, then speed-break ids, and any other name falls through to
        /// the base class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string propertyName)
        {
            if (propertyName == SpeedQualityColumnKey)
            {
                return
                    !this.speedQualityFailed ? Resources.SpeedQualityPass : Resources.SpeedQualityFail;
            }

            if (string.Equals(propertyName, CentrelineDeviationColumnKey))
            {
                return CentrelineDeviationDistance;
            }

            if (string.Equals(propertyName, EndTimeColumnKey))
            {
                return calculatedEndTime;
            }

            string breakid = propertyName;
            // The id is matched against breaks of every range, but the time is taken from this
            // run's own range. A break from another range therefore gives null, which leaves the
            // cell empty for this run.
            if (this.parent?.Parent?.MySetting is CoastdownGTR15Settings settings && (settings.SpeedRanges?.Any(c => c.SpeedBreaks?.Any(d => d.Id == breakid) == true)) == true)
            {
                var rangeid = TestSetupOrConditionID;
                SpeedRange currentRange = settings?.SpeedRanges?.FirstOrDefault(c => c.Id == rangeid);
                SpeedBreak currentBreak = currentRange?.SpeedBreaks?.Find(c => c.Id == breakid);
                if (currentBreak is null)
                {
                    return null;
                }
                        
                SpeedBreak fromSpeed = null;
                // The break before this one in the list marks the start of the segment. The first
                // break has none, so it is timed from the start of the test.
                var index = currentRange.SpeedBreaks.IndexOf(currentBreak);
                if (index > 0)
                {
                    fromSpeed = currentRange.SpeedBreaks[index - 1];
                }

                return GetTimeBetweenBreaks(currentRange, fromSpeed, currentBreak);
            }

            return base.GetLateBindingPropertyValue(propertyName);
        }

        /// <summary>
        /// Returns the time between two speed-break line crossings. A missing from-break means the
        /// start of the test, and a missing crossing on the to side means the end of the test. Null
        /// is returned when no case applies.
        /// </summary>
        private TimeAlwaysInSeconds? GetTimeBetweenBreaks(SpeedRange range, SpeedBreak fromSpeed, SpeedBreak toSpeed)
        {
            var fromLineResult = fromSpeed is object ? this.LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(fromSpeed.Id)) : null;
            var toLineResult = toSpeed is object ? this.LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(toSpeed.Id)) : null;
            var testResult = TestConditionResult;
            // First segment: timed from the start of the test only when the start speed matches
            // the range's StartSpeed to 2 decimal places. When the start time is zero, control
            // falls through to the later cases.
            if (fromLineResult is null && toLineResult is object && testResult is object)
            {
                if (testResult.StartOfTest.UtcTime != 0)
                {
                    if (Math.Round((double)testResult.StartOfTest.SpeedKmh,2) == Math.Round(range.StartSpeed,2))
                {
                        return (TimeAlwaysInSeconds)(toLineResult.GetUtcTimeIncludingDay() - testResult.StartOfTest.GetUtcTimeIncludingDay(this.Session));
                    } 
                    else
                    {
                        return null;
                    }                    
                }                                
            }

            // Last segment: the from line was crossed but the to line was not, so the segment ends
            // at the end of the test, provided that end has a nonzero time.
            if(fromLineResult is object && toLineResult is null && testResult is object)
            {
                if(testResult.EndOfTest.UtcTime != 0)
                {
                    return (TimeAlwaysInSeconds)(testResult.EndOfTest.GetUtcTimeIncludingDay(this.Session) - fromLineResult.GetUtcTimeIncludingDay());
                }
            }

             

            // Both lines were crossed: plain difference of the two crossing times.
            if (fromLineResult is object && toLineResult is object)
            {
                return (TimeAlwaysInSeconds)(toLineResult.GetUtcTimeIncludingDay() - fromLineResult.GetUtcTimeIncludingDay());
            }
            else if(testResult is object)
            {         
                // Reached when neither crossing matched, or after a fall-through from above. The
                // whole-run Time is returned only when the start speed, rounded to whole km/h,
                // matches StartSpeed and the end speed, rounded to 2 decimal places, matches
                // EndSpeed.
                if (Math.Round((double)this.GetValueAtStartOfTest(VBoxChannel.Speed).Value) == Math.Round(range.StartSpeed))
                {
                    if (Math.Round((double)testResult.EndOfTest.SpeedKmh, 2) == Math.Round(range.EndSpeed, 2))
                    {
                        return Time;
                    }
                }
            }

            return null;
        }
    }
}

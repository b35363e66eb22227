/*
 * Holds the result of one coast-down run and the values shown for it in the results grid. When a
 * run's data arrives it derives heading, centreline deviation, direction class, start time,
 * maximum deceleration and category from channel values at or after the start of the test.
 * Validation marks grid columns as failed against the pass conditions and deceleration limit in
 * the shared CoastDownABNT_NBRSettings, reached through parent.Parent.MySetting. In online mode, a
 * new valid run deselects the latest earlier selected run of the same category and direction.
 * Speed-break columns are late-bound: their elapsed times are computed on request from line
 * results and the test's start and end points.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using static Melmevo.VBOXTestSuite.PluginBase.Extensions;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    public class CoastDownABNT_NBRTestResult : TestRunResultBase
    {
        #region Constants
        /// <summary>
        /// Serves both as the dynamic column key marked failed in validation and as the late-bound
        /// property name answered with pass or fail text.
        /// </summary>
        internal const string SpeedQualityColumnKey = "SpeedQuality";
        /// <summary>
        /// Late-bound property name answered with CentrelineDeviationDistance.
        /// </summary>
        internal const string CentrelineDeviationColumnKey = "CentrelineDeviation";
        #endregion

        #region Variables
        private TimeAlwaysInSeconds? time;
        private bool speedQualityFailed;
        private DistanceMetres? centrelineDeviationDistance;
        private DistanceMetres? distance;
        private TimeSeconds? testStartTime;
        private AccelerationG? maximumDeceleration;
        private string notes;
        /// <summary>
        /// Set together with deviationAngle in OnResultRecieved by writing the fields directly, so
        /// neither raises a property change notification.
        /// </summary>
        private string directionToDisplay;
        private AngleDegrees? deviationAngle;

        #endregion

        #region Constructor
        public CoastDownABNT_NBRTestResult()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Acts only in online mode. It takes Category from the first speed range whose Id equals
        /// the setup Id, and leaves Category unchanged when no range matches.
        /// </summary>
        internal void OnResultInitiated(ITestSetup setup)
        {
            //If it is in online mode, then set the speed range corresponding to the 
            //set id as the selected speed range in the setup. This is because 
            //Most of the user activities will be performed while test is being executed in online mode.
            if (parent.Parent.IsInOnlineMode)
            {
                SpeedRange speedRange = ((CoastDownABNT_NBRSettings)parent.Parent.MySetting).SpeedRanges.FirstOrDefault(c => c.Id.Equals(setup.Id));

                if (speedRange != null)
                    Category = speedRange.CategoryID;
            }

        }

        /// <summary>
        /// For each pass condition it looks for the Minimum and Maximum aggregate grid columns of
        /// that channel, matching names case-insensitively. It checks the condition only when both
        /// columns exist. A minimum below the low threshold or a maximum above the high threshold
        /// marks that column failed.
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            CoastDownABNT_NBRSettings mySetting = (CoastDownABNT_NBRSettings)parent.Parent.MySetting;
            if (mySetting.PassConditions != null && mySetting.PassConditions.Any())
            {
                foreach (PassCondition passCondition in mySetting.PassConditions)
                {
                    GridColumnInfo lower = parent.GridColumns.Find(gci => gci.Channel != null && string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) && gci.AggregateMode != null && gci.AggregateMode.Mode == eAggregateMode.Minimum);
                    GridColumnInfo upper = parent.GridColumns.Find(gci => gci.Channel != null && string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) && gci.AggregateMode != null && gci.AggregateMode.Mode == eAggregateMode.Maximum);

                    if (lower != null && upper != null)
                    {
                        if (Convert.ToDouble(GetPropertyValueForDynamicColumn(lower.BindingPropertyName)) < passCondition.ThresholdLowInBaseUnit)
                            AddFailedDynamicColumn(lower.PropertyName);

                        if (Convert.ToDouble(GetPropertyValueForDynamicColumn(upper.BindingPropertyName)) > passCondition.ThresholdHighInBaseUnit)
                            AddFailedDynamicColumn(upper.PropertyName);
                    }
                }
            }

            //Ph:2 Display the result in red if it fails
            if (Math.Round(Convert.ToDouble(MaximumDeceleration), FormatOptions.Instance.Acceleration.DecimalPlaces) > mySetting.MaximumDeceleration)
                AddFailedColumn(nameof(MaximumDeceleration));

            // The flag is set from outside through SpeedQualityFailed; here it only adds the
            // dynamic speed quality column to the failed set.
            if (speedQualityFailed)
                AddFailedDynamicColumn(SpeedQualityColumnKey);
        }

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            // Heading is the angular average of the start and end GPS headings. When either
            // heading is missing, Heading keeps its previous value.
            AngleDegrees? headingAtStartOfTest = this.GetGPSHeadingAtStartOfTest();
            AngleDegrees? headingAtEndOfTest = this.GetGPSHeadingAtEndOfTest();
            //  Ph:2 Change : To fix 'Run 1 appears to be null or has become NaN when another run fails'.Closing - 15244
            if (headingAtStartOfTest.HasValue && headingAtEndOfTest.HasValue)
                Heading = Geometry.GetAverageOfAngle(headingAtStartOfTest.Value, headingAtEndOfTest.Value);
            //calculates the centreline deviation

            (double, double)? distanceToLine = this.GetMaxValueFromStartOfTest("Centre Line Deviation");
            // Item1 of the returned pair is the maximum value used as the deviation; Item2 is not
            // read here.
            if (distanceToLine != null)
                CentrelineDeviationDistance = distanceToLine.Value.Item1;

            // With no value at the start of test, Direction keeps its value and no angle is kept.
            double? angleDifferenceChannelValue = this.GetValueAtStartOfTest("DirectionDifferenceFromFirstRun");
            // Differences from 0 to 15 degrees give Direction 1, and from 165 to 180 give
            // Direction 2. For example 170 gives 2, while 90 or 200 matches neither range and
            // leaves Direction as it was.
            if (angleDifferenceChannelValue >= 0 && angleDifferenceChannelValue <= 15)
                Direction = 1;
            else if (angleDifferenceChannelValue >= 165 && angleDifferenceChannelValue <= 180)
                Direction = 2;

            directionToDisplay = Direction.ToString();
            deviationAngle = angleDifferenceChannelValue;

            /*Capturing test start time*/
            TestStartTime = StartTime;
            CoastDownABNT_NBRSettings temp = (CoastDownABNT_NBRSettings)parent.Parent.MySetting;


            (double, double)? minimumAcceleration = this.GetMinValueFromStartOfTest("LongAccChannelUsed_Smoothed");
            // The minimum of the smoothed longitudinal acceleration is its most negative value, so
            // -0.42 is stored as a deceleration of 0.42.
            if (minimumAcceleration != null)
                MaximumDeceleration = Math.Abs(minimumAcceleration.Value.Item1);

            // Unlike OnResultInitiated, this runs in both online and offline mode and also pushes
            // the category to the parent's SelectedCategory.
            SpeedRange speedRange = temp.SpeedRanges.FirstOrDefault(c => c.Id.Equals(setup.Id));
            if (speedRange != null)
            {
                Category = speedRange.CategoryID;
                parent.SelectedCategory = Category;
            }
        }

        /// <summary>
        /// Runs only in online mode for a valid run that is not too short. Among the other selected
        /// runs of the same category it takes the highest run number. If that run has the same
        /// Direction as this one, it is deselected, so this run replaces it.
        /// </summary>
        protected override void OnAfterResultValidation()
        {
            base.OnAfterResultValidation();

            if (parent.Parent.IsInOnlineMode)
            {
                if (IsValid && !IsTooShort)
                {
                    List<TestRunResultBase> resultsOfSameCategory = parent.ResultItems.Where(c =>
                    c.Category == Category && c.IsSelected && c != this).ToList();

                    if (resultsOfSameCategory.Count != 0)
                    {
                        int concernedRunNo = resultsOfSameCategory.Max(c => c.Run);

                        TestRunResultBase concernedRun = parent.ResultItems.First(d => d.Run == concernedRunNo);
                        if (concernedRun.Direction == Direction)
                        {
                            // The deselection is invoked synchronously on the application
                            // dispatcher, so it has completed before this method returns.
                            Helper.ApplicationCurrentDispatcher.Invoke(new Action(() =>
                             {
                                     concernedRun.IsSelected = false;
                             }));
                        }
                    }
                }
            }
        }
        #endregion

        #region Properties

        [Melmevo.Core.LocalizableDescriptionAttribute(nameof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Time), typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(1, Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestResultColumnContent.TimeSpan)]
        public TimeAlwaysInSeconds? Time
        {
            get { return this.time; }
            set
            {
                // Comparing as double? counts a change between null and a value as a change; equal
                // numbers raise no notification.
                if ((double?)this.time != (double?)value)
                {
                    this.time = value;
                    this.OnPropertyChanged(nameof(this.Time));
                }
            }
        }

        /// <summary>
        /// The setter refreshes the late-bound column by key instead of raising OnPropertyChanged,
        /// because the grid reads that column through GetLateBindingPropertyValue.
        /// </summary>
        internal bool SpeedQualityFailed
        {
            get { return this.speedQualityFailed; }
            set
            {
                if (this.speedQualityFailed != value)
                {
                    this.speedQualityFailed = value;
                    RefreshProperty(SpeedQualityColumnKey);
                }
            }
        }

        public DistanceMetres? CentrelineDeviationDistance
        {
            get
            {
                return this.centrelineDeviationDistance;
            }

            set
            {
                // Equals(object, object) compares the boxed nullable values, so null equals null
                // and no notification is raised for a repeated value.
                if (Equals(value, this.centrelineDeviationDistance)) return;

                this.centrelineDeviationDistance = value;
                this.OnPropertyChanged(nameof(this.CentrelineDeviationDistance));
            }
        }

        [Melmevo.Core.LocalizableDescriptionAttribute(nameof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Distance), typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(2, Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestResultColumnContent.RawDecimal)]
        public DistanceMetres? Distance
        {
            get { return this.distance; }
            set
            {
                if ((double?)this.distance != (double?)value)
                {
                    this.distance = value;
                    this.OnPropertyChanged(nameof(this.Distance));

                }
            }
        }

        [Melmevo.Core.LocalizableDescriptionAttribute(nameof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.StartTime), typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
        [ResultColumn(3)]
        public TimeSeconds? TestStartTime
        {
            get { return this.testStartTime; }
            set
            {
                if ((double?)this.testStartTime != (double?)value)
                {
                    this.testStartTime = value;
                    this.OnPropertyChanged(nameof(this.TestStartTime));
                }
            }
        }

        [Melmevo.Core.LocalizableDescriptionAttribute(nameof(Resources.MaximumDecelerationColumnCaption), typeof(Resources))]
        [ResultColumn(4)]
        public AccelerationG? MaximumDeceleration
        {
            get
            {
                return this.maximumDeceleration;
            }
            set
            {
                if ((double?)this.maximumDeceleration != (double?)value)
                {
                    this.maximumDeceleration = value;
                    this.OnPropertyChanged(nameof(this.MaximumDeceleration));
                }
            }
        }

        [Melmevo.Core.LocalizableDescriptionAttribute(nameof(Resources.Notes), typeof(Resources))]
        [ResultColumn(20, Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestResultColumnContent.Notes)]
        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                if (notes != value)
                {
                    notes = value;
                    OnPropertyChanged(nameof(Notes));
                }
            }
        }

        /// <summary>
        /// The setter raises no change notification, so a new value is shown only when the grid
        /// reads the property again.
        /// </summary>
        [Melmevo.Core.LocalizableDescriptionAttribute(nameof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Direction), typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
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

        [Melmevo.Core.LocalizableDescriptionAttribute(nameof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.DeviationAngle), typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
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
        internal bool UsedForReport { get; set; }
        #endregion

        #region Class method overrides

        /// <summary>
        /// On the accuracy footer row each cell is coloured against StatisticalAccuracy. Null cells
        /// and the Time column fall back to the base colour. With an accuracy of 2.0, a value of
        /// 1.5 is LimeGreen and 2.0 is DarkOrange, because the comparison is strictly below.
        /// </summary>
        protected override System.Windows.Media.Brush GetBackroundColourOfColumn(GridColumnInfo column)
        {
            if (this.IsAccuracyFooterRow)
            {
                var cellValue = GetPropertyValueForDynamicColumn(column.PropertyName);

                if (cellValue == null)
                    return base.GetBackroundColourOfColumn(column);

                if (column.PropertyName == nameof(Time))
                    return base.GetBackroundColourOfColumn(column);

                return Convert.ToDouble(cellValue) < ((CoastDownABNT_NBRSettings)(parent.Parent.MySetting)).StatisticalAccuracy ? Brushes.LimeGreen : Brushes.DarkOrange;
            }
            else
                return base.GetBackroundColourOfColumn(column);
        }

        /// <summary>
        /// Answers the speed quality and centreline deviation keys directly. Any other name that
        /// matches a speed break Id in any range is treated as a speed-break column, and the method
        /// returns the elapsed time for the segment that ends at that break in this run's range.
        /// All remaining names go to the base class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string propertyName)
        {
            #region Speed Quality
            if (propertyName == SpeedQualityColumnKey)
            {

                if (!this.speedQualityFailed)
                    return Resources.SpeedQualityPass;

                else
                    return Resources.SpeedQualityFail;
            }
            else if (string.Equals(propertyName, CentrelineDeviationColumnKey))
            {
                return this.CentrelineDeviationDistance;
            }
            #endregion
            else
            {
                string rangeid = TestSetupOrConditionID;
                string breakid = propertyName;

                CoastDownABNT_NBRSettings mySetting = parent?.Parent?.MySetting as CoastDownABNT_NBRSettings;
                if (mySetting != null)
                {
                    // The break Id is searched across every range, but the lookup below uses only
                    // this run's range. A break from another range therefore gives a null
                    // speedBreak and an empty cell.
                    bool isSpeedRangeBreakColumn = mySetting.SpeedRanges?.Any(c =>
                    {
                        return c.SpeedBreaks?.Any(d => d.Id == breakid) == true;
                    }) == true;

                    if (isSpeedRangeBreakColumn)
                    {
                        SpeedRange speedRange = mySetting?.SpeedRanges?.FirstOrDefault(c => c.Id == rangeid);

                        // Ph:2 Change - To fix Multiruns exporting to CSV shows only 1 column of SpeedRange times - 15885
                        // fetching the speed breaks from the string that we got
                        SpeedBreak speedBreak = speedRange?.SpeedBreaks?.Find(c => c.Id == breakid);

                        if (speedBreak == null)
                            return null;

                        SpeedBreak previousBreak = null;
                        // The previous break marks where the segment starts. The first break
                        // (index 0) has none, so its segment starts at the start of the test.
                        int index = speedRange.SpeedBreaks.IndexOf(speedBreak);
                        if (index > 0)
                            previousBreak = speedRange.SpeedBreaks[index - 1];

                        // Line results tied to a break Id mark the point where the run's speed
                        // crossed that break; a missing line result means that crossing was not
                        // found.
                        TestRunLineResultBase startSpeedBreakAcc = previousBreak != null ? LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(previousBreak.Id)) : null;

                        TestRunLineResultBase endSpeedBreakAcc = speedBreak != null ? LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(speedBreak.Id)) : null;
                        ITestResult result = TestConditionResult;
                        // For the first break, the time is measured from the start of the test,
                        // but only when the start speed rounded to two decimals equals the range
                        // start speed. For example, 100.004 rounds to 100.00 and matches a start
                        // of 100. A zero start time skips this case.
                        if (startSpeedBreakAcc == null && endSpeedBreakAcc != null && result != null)
                        {
                            if ((double)result.StartOfTest.UtcTime != 0)
                            {
                                if (Math.Round((double)result.StartOfTest.SpeedKmh, 2) == Math.Round(speedRange.StartSpeed, 2))
                                {
                                    return (TimeAlwaysInSeconds)(endSpeedBreakAcc.GetUtcTimeIncludingDay() - result.StartOfTest.GetUtcTimeIncludingDay(Session));
                                }
                                else
                                    return null;
                            }
                        }
                        // When the crossing at the end break is missing, the segment is closed at
                        // the end of the test, provided its UTC time is non-zero.
                        if (startSpeedBreakAcc != null && endSpeedBreakAcc == null && result != null)
                        {
                            if ((double)result.EndOfTest.UtcTime != 0)
                                return (TimeAlwaysInSeconds)(result.EndOfTest.GetUtcTimeIncludingDay(Session) - startSpeedBreakAcc.GetUtcTimeIncludingDay());
                        }
                        // When both crossings exist, the segment time is simply the difference of
                        // their day-inclusive UTC times.
                        if (startSpeedBreakAcc != null && endSpeedBreakAcc != null)
                        {
                            return (TimeAlwaysInSeconds)(endSpeedBreakAcc.GetUtcTimeIncludingDay() - startSpeedBreakAcc.GetUtcTimeIncludingDay());
                        }
                        // With neither crossing usable, the whole run Time is returned only if the
                        // start speed rounded to an integer matches the range start, as 99.6
                        // matches 100, and the end speed matches the range end to two decimals.
                        if (result != null)
                        {
                            if (Math.Round(this.GetValueAtStartOfTest(VBoxChannel.Speed).Value) == Math.Round(speedRange.StartSpeed))
                            {
                                if (Math.Round((double)result.EndOfTest.SpeedKmh, 2) == Math.Round(speedRange.EndSpeed, 2))
                                {
                                    return Time.Value;
                                }
                            }
                        }
                        return null;
                    }
                }
                // Reached for names that are not speed breaks, or when the settings are not
                // CoastDownABNT_NBRSettings.
                return base.GetLateBindingPropertyValue(propertyName);

            }
        }
        #endregion
    }
}

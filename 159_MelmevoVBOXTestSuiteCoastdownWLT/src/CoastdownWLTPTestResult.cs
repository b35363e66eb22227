/*
 * Holds the outcome of one coastdown run and checks it against the run limits. When the run's data
 * arrives, OnResultRecieved works out the heading, the centreline deviation, the direction
 * relative to the first run, the road slope and the category. OnValidateResult then checks the
 * configured pass conditions, the wind limits, the temperature range and speed quality, and marks
 * each failing column. Afterwards, in online mode, a valid run can deselect an earlier selected
 * run of the same category and direction. Extra columns are served by late binding, and the high-
 * and low-speed overlap data are computed on first use and then cached.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.CoastdownWLTPTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    /// <summary>
    /// Result of one run. parent is the owning result collection, which holds the grid columns, the
    /// result items and the selected category. parent.Parent holds the settings, the available
    /// channels and the online-mode flag.
    /// </summary>
    public class CoastdownWLTPTestResult : TestRunResultBase
    {
        /// <summary>
        /// Limits used by OnValidateResult. A run fails if the average relative wind is above 25.2
        /// km/h (7 m/s), or if the relative wind stays above 36 km/h for more than 2 s at a
        /// stretch. It also fails if the average crosswind is above 14.4 km/h, or if the
        /// temperature leaves the inclusive range of 5 to 35 degrees.
        /// </summary>
        private const double MaxAverageWindSpeedInKmh = 25.2;
        private const double MaxMaxWindSpeedInKmh = 36.0d;
        private const double MinConsecutiveTimeForMaxWindSpeedInSec = 2.0d;
        private const double MaxAverageCrossWindSpeedInKmh = 14.4d;
        private const double LowerTemperatureInDegreeForValidation = 5.0d;
        private const double HigherTemperatureInDegreeForValidation = 35.0d;
        /// <summary>
        /// Column keys shared with other code. SpeedQuality is used for refresh, validation and
        /// late binding. CentrelineDeviation is used for late binding and time lookup. Slope is
        /// used only by late binding.
        /// </summary>
        internal const string SpeedQualityColumnKey = "SpeedQuality";
        internal const string CentrelineDeviationColumnKey = "CentrelineDeviation";
        internal const string SlopeColumnKey = "Slope";

        public CoastdownWLTPTestResult()
        {
        }

        /// <summary>
        /// Both flags start true and change only when a temperature channel is configured and
        /// yields a min/max pair.
        /// </summary>
        private bool maxTempValid = true;
        private bool minTempValid = true;

        /// <summary>
        /// The wind fields stay null unless both wind channels are available during validation.
        /// Head wind is stored but never checked against a limit.
        /// </summary>
        private SpeedKilometresPerHour? averageWindSpeedInKmh;
        private SpeedKilometresPerHour? maxWindSpeedInKmh;
        private SpeedKilometresPerHour? averageHeadWindSpeedInKmh;
        private SpeedKilometresPerHour? maxHeadWindSpeedInKmh;
        private SpeedKilometresPerHour? averageCrossWindSpeedInKmh;
        private SpeedKilometresPerHour? maxCrossWindSpeedInKmh;
        private DataWithoutUnit? maxTemp;
        private DataWithoutUnit? minTemp;
        /// <summary>
        /// Stays 0 unless gravitational drag is applied and a heading exists at the run's start.
        /// </summary>
        private double slope;
        private DistanceMetres? centrelineDeviationDistance;
        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;
        private string directionToDisplay;
        private AngleDegrees? deviationAngle;
        private bool speedQualityFailed;
        /// <summary>
        /// Caches for the overlap properties, where null means "not computed". Because a failed
        /// lookup also returns null, the lookup runs again on every access until it succeeds.
        /// </summary>
        private (TimeSeconds timeOnSwitch, SpeedKilometresPerHour speedBegin, SpeedKilometresPerHour speedEnd, string highSpeed)? highSpeedOverlappingData;
        private (TimeSeconds timeOnSwitch, SpeedKilometresPerHour speedBegin, SpeedKilometresPerHour speedEnd, string highSpeed)? lowSpeedOverlappingData;

        #region Properties

        /// <summary>
        /// Set from the largest Distance channel value seen in the run. The equality check stops a
        /// change notification when the value is unchanged.
        /// </summary>
        public DistanceMetres? CentrelineDeviationDistance
        {
            get => centrelineDeviationDistance;
            set
            {
                if (value.Equals(centrelineDeviationDistance))
                {
                    return;
                }

                centrelineDeviationDistance = value;
                OnPropertyChanged(nameof(CentrelineDeviationDistance));
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Time), typeof(PluginBase.Properties.Resources)), ResultColumn(1, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time
        {
            get => time;
            set
            {
                // The comparison is made as nullable doubles, so two nulls count as equal, while
                // null against a number counts as a change.
                if ((double?)time != (double?)value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Distance), typeof(PluginBase.Properties.Resources)), ResultColumn(2, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get => distance;
            set
            {
                if ((double?)distance != (double?)value)
                {
                    distance = value;
                    OnPropertyChanged(nameof(Distance));
                }
            }
        }

        /// <summary>
        /// Unlike Time and Distance, the wind setters raise no property-change notification.
        /// </summary>
        [LocalizableDescription(nameof(Properties.Resources.RelativeWindSpeedAvg), typeof(Properties.Resources)), ResultColumn(3)]
        public SpeedKilometresPerHour? WindSpeedAvg
        {
            get => averageWindSpeedInKmh;
            set => averageWindSpeedInKmh = value;
        }

        [LocalizableDescription(nameof(Properties.Resources.RelativeWindSpeedMax), typeof(Properties.Resources)), ResultColumn(4)]
        public SpeedKilometresPerHour? WindSpeedMax
        {
            get => maxWindSpeedInKmh;
            set => maxWindSpeedInKmh = value;
        }

        [LocalizableDescription(nameof(Properties.Resources.CrossWindSpeedAvg), typeof(Properties.Resources)), ResultColumn(5)]
        public SpeedKilometresPerHour? CrossWindSpeedAvg
        {
            get => averageCrossWindSpeedInKmh;
            set => averageCrossWindSpeedInKmh = value;
        }
        [LocalizableDescription(nameof(Properties.Resources.CrossWindSpeedMax), typeof(Properties.Resources)), ResultColumn(6)]
        public SpeedKilometresPerHour? CrossWindSpeedMax
        {
            get => maxCrossWindSpeedInKmh;
            set => maxCrossWindSpeedInKmh = value;
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.Direction), typeof(PluginBase.Properties.Resources)), ResultColumn(true)]
        public string DirectionToDisplay
        {
            get => directionToDisplay;
            set => directionToDisplay = value ;
        }

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.DeviationAngle), typeof(PluginBase.Properties.Resources)), ResultColumn(true)]
        public AngleDegrees? DeviationAngle
        {
            get => deviationAngle;
            set => deviationAngle = value;
        }

        /// <summary>
        /// Internal only, with no result column, so head wind is not shown in the grid.
        /// </summary>
        internal SpeedKilometresPerHour? HeadWindSpeedMax
        {
            get => maxHeadWindSpeedInKmh;
            set => maxHeadWindSpeedInKmh = value;
        }

        internal SpeedKilometresPerHour? HeadWindSpeedAvg
        {
            get => averageHeadWindSpeedInKmh;
            set => averageHeadWindSpeedInKmh = value;
        }

        /// <summary>
        /// Test time multiplied by the log rate, then rounded. For example, 12.34 s at 100 Hz gives
        /// 1234 samples. A null test time gives 0.
        /// </summary>
        internal int SampleCount => TestTime == null ? 0 : (int)Math.Round((double)TestTime * Session.Session.LogRate);

        internal bool SpeedQualityFailed
        {
            get => speedQualityFailed;
            set
            {
                // Refreshes the speed quality column only when the flag actually flips.
                // OnValidateResult adds the failure mark on the next validation.
                if (speedQualityFailed != value)
                {
                    speedQualityFailed = value;
                    RefreshProperty(SpeedQualityColumnKey);
                }
            }
        }

        #endregion

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            // Heading is the angular average of the GPS headings at the start and end of the run.
            // It is set only when both headings exist.
            var gpsHeadingBeginning = this.GetGPSHeadingAtStartOfTest();
            var gpsHeadingEnd = this.GetGPSHeadingAtEndOfTest();
            if (gpsHeadingBeginning != null && gpsHeadingEnd != null)
            {
                Heading = Geometry.GetAverageOfAngle(gpsHeadingBeginning.Value, gpsHeadingEnd.Value);
            }

            // Item1 of the returned pair is taken as the maximum Distance value. When no value is
            // found, the property keeps its previous value.
            var maxDistValue = this.GetMaxValueFromStartOfTest(new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance));
            if (maxDistValue.HasValue)
            {
                CentrelineDeviationDistance = maxDistValue.Value.Item1;
            }

            // With no value at the run's start, Direction is left unchanged and no angle is kept.
            var dirDiff = this.GetValueAtStartOfTest("DirectionDifferenceFromFirstRun");
            // A difference from 0 to 15 degrees counts as the same direction as the first run, and
            // 165 to 180 degrees as the opposite direction. For example, 170 gives Backward. A
            // value of 90 leaves Direction as it was, but 90 is still stored as the deviation
            // angle.
            if (dirDiff >= 0 && dirDiff <= 15d)
            {
                Direction = CompassDirection.Forward;
            }
            else if (dirDiff >= 165d && dirDiff <= 180d)
            {
                Direction = CompassDirection.Backward;
            }

            // Written to the fields directly, so no change notification is raised. The display
            // text follows Direction even when Direction was not changed above.
            directionToDisplay = Direction.ToString();
            deviationAngle = dirDiff;

            // The cast requires MySetting to be a CoastDownWLTPSettings. Any other type throws
            // InvalidCastException.
            var settings = (CoastDownWLTPSettings)parent.Parent.MySetting;
            if (settings.ApplyGravitationalDrag)
            {
                var eastValue = this.GetValueAtStartOfTest(VBoxChannel.Heading);
                if (eastValue.HasValue)
                {
                    // The start heading is reduced to its east or north component, depending on
                    // EastWestOrientation. A positive component selects the north/east pitch; zero
                    // or a negative component selects the south/west pitch.
                    var east = settings.EastWestOrientation
                        ? CoastdownSaeJ2263.EastValue(eastValue.Value)
                        : CoastdownSaeJ2263.NorthValue(eastValue.Value);
                    slope = east > 0 ? settings.NorthOrEastWayPitch : settings.SouthOrWestWayPitch;
                }
            }

            // The category comes from the condition whose Id matches the setup. It is also copied
            // to the parent as its selected category.
            var coastdownWltpCondition = settings.CoastDownConditions.FirstOrDefault(c => c.Id.Equals(setup.Id));
            if (coastdownWltpCondition != null)
            {
                Category = coastdownWltpCondition.CategoryID;
                parent.SelectedCategory = Category;
            }
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            if (parent != null && parent.Parent != null)
            {
                CoastDownWLTPSettings settings = (CoastDownWLTPSettings)parent.Parent.MySetting;

                // For each pass condition, the grid columns on the same channel are found by a
                // case-insensitive name match: one with a Minimum aggregate and one with a Maximum
                // aggregate. The minimum below the low threshold fails the min column, and the
                // maximum above the high threshold fails the max column. If either column is
                // missing, that condition is skipped.
                if (settings.PassConditions != null && settings.PassConditions.Any())
                {
                    foreach (var passCondition in settings.PassConditions)
                    {
                        GridColumnInfo passGcl = parent.GridColumns.Find(gci => gci.Channel != null && string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) && gci.AggregateMode != null && gci.AggregateMode.Mode == eAggregateMode.Minimum);
                        GridColumnInfo passGcr = parent.GridColumns.Find(gci => gci.Channel != null && string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) && gci.AggregateMode != null && gci.AggregateMode.Mode == eAggregateMode.Maximum);

                        if (passGcl != null && passGcr != null)
                        {
                            if (Convert.ToDouble(GetPropertyValueForDynamicColumn(passGcl.BindingPropertyName)) < passCondition.ThresholdLowInBaseUnit)
                            {
                                AddFailedDynamicColumn(passGcl.PropertyName);
                            }

                            if (Convert.ToDouble(GetPropertyValueForDynamicColumn(passGcr.BindingPropertyName)) > passCondition.ThresholdHighInBaseUnit)
                            {
                                AddFailedDynamicColumn(passGcr.PropertyName);
                            }
                        }
                    }
                }


                if (settings.RelativeWindSpeedChannel != null && settings.RelativeWindDirectionChannel != null)
                {
                    // Both wind channels must be present, with the same name and the same
                    // standard-channel flag as in the settings.
                    if (parent.Parent.AvailableChannels.Any(c => c.ChannelName == settings.RelativeWindSpeedChannel.ChannelName && c.StandardChannel == settings.RelativeWindSpeedChannel.StandardChannel) &&
                        parent.Parent.AvailableChannels.Any(c => c.ChannelName == settings.RelativeWindDirectionChannel.ChannelName && c.StandardChannel == settings.RelativeWindDirectionChannel.StandardChannel))
                    {
                        // Each lookup must return a value here, because .Value on a null result
                        // throws. Item3 is used as the average. The peak is the larger absolute
                        // value of Item1 and Item2, so a crosswind ranging from -6 to 4 gives a
                        // peak of 6.
                        var crosswind = this.GetMaxMinAvgValueFromStartOfTest("CrossWind");
                        var headwind = this.GetMaxMinAvgValueFromStartOfTest("HeadWind");
                        var relativeWind = this.GetMaxMinAvgValueFromStartOfTest("Relative_WindSpeed");
                        averageCrossWindSpeedInKmh = Math.Abs(crosswind.Value.Item3);
                        averageHeadWindSpeedInKmh = Math.Abs(headwind.Value.Item3);
                        averageWindSpeedInKmh = Math.Abs(relativeWind.Value.Item3);
                        maxCrossWindSpeedInKmh = Math.Max(Math.Abs(crosswind.Value.Item1), Math.Abs(crosswind.Value.Item2));
                        maxHeadWindSpeedInKmh = Math.Max(Math.Abs(headwind.Value.Item1), Math.Abs(headwind.Value.Item2));
                        maxWindSpeedInKmh = Math.Max(Math.Abs(relativeWind.Value.Item1), Math.Abs(relativeWind.Value.Item2));

                        if (averageWindSpeedInKmh > MaxAverageWindSpeedInKmh)
                        {
                            AddFailedColumn("WindSpeedAvg");
                        }

                        if (maxWindSpeedInKmh > MaxMaxWindSpeedInKmh)
                        {
                            // A high peak alone does not fail the run. The loop finds each stretch
                            // that starts at the first sample above 36 and ends at the next sample
                            // at or below 36, or at the last record. The run fails only if some
                            // stretch lasts more than 2 s.
                            var relativeWindSpeedChannelInfo = Extensions.GetSessionChannelInfo(Session, "Relative_WindSpeed", Plugin);
                            var records = this.GetRecordsInTestRange(new List<SessionChannelInfo> { relativeWindSpeedChannelInfo }).ToList();
                            var firstSampleAtMaxSpeed = records.FirstOrDefault(c => Extensions.GetChannelValue(c, "Relative_WindSpeed", Plugin) > MaxMaxWindSpeedInKmh);
                            var fail = false;
                            while (firstSampleAtMaxSpeed != null)
                            {
                                // Example: the wind goes above the limit at 10.0 s and drops at
                                // 11.6 s, a 1.6 s stretch, so the search moves past 11.6. If it
                                // goes above again at 20.0 s and the last record is at 23.0 s,
                                // that 3 s stretch fails the run.
                                var lastSampleAtMaxSpeed = records.FirstOrDefault(c => c.GetUtcTimeIncludingDay() > firstSampleAtMaxSpeed.GetUtcTimeIncludingDay() && Extensions.GetChannelValue(c, "Relative_WindSpeed", Plugin) <= MaxMaxWindSpeedInKmh) ?? records[^1];
                                fail = lastSampleAtMaxSpeed.GetUtcTimeIncludingDay() - firstSampleAtMaxSpeed.GetUtcTimeIncludingDay() > MinConsecutiveTimeForMaxWindSpeedInSec;
                                if (fail)
                                {
                                    break;
                                }
                                else
                                {
                                    // Each new search starts strictly after the end of the
                                    // previous stretch, so the loop moves forward and stops when
                                    // no later sample is above the limit.
                                    firstSampleAtMaxSpeed = records.FirstOrDefault(c => c.GetUtcTimeIncludingDay() > lastSampleAtMaxSpeed.GetUtcTimeIncludingDay() && Extensions.GetChannelValue(c, "Relative_WindSpeed", Plugin) > MaxMaxWindSpeedInKmh);
                                }
                            }

                            if (fail)
                            {
                                AddFailedColumn("WindSpeedMax");
                            }
                        }

                        if (averageCrossWindSpeedInKmh > MaxAverageCrossWindSpeedInKmh)
                        {
                            AddFailedColumn("CrossWindSpeedAvg");
                        }
                    }
                }

                //Validate temperature
                if (settings.TemperatureChannel != null)
                {
                    // Item1 is used as the maximum temperature and Item2 as the minimum. The
                    // bounds are inclusive, so 5.0 and 35.0 pass while 4.9 fails the minimum.
                    var temp = this.GetMinMaxValueFromStartOfTest(settings.TemperatureChannel.Channel);
                    if (temp != null)
                    {
                        minTemp = temp.Value.Item2;
                        maxTemp = temp.Value.Item1;
                        minTempValid = minTemp >= LowerTemperatureInDegreeForValidation;
                        maxTempValid = maxTemp <= HigherTemperatureInDegreeForValidation;

                        if (!minTempValid)
                        {
                            AddFailedDynamicColumn("TemperatureMin");
                        }

                        if (!maxTempValid)
                        {
                            AddFailedDynamicColumn("TemperatureMax");
                        }
                    }
                }
                
            }
            // Runs even when parent or its settings are missing, so a speed quality failure is
            // always marked.
            if (speedQualityFailed)
            {
                AddFailedDynamicColumn(SpeedQualityColumnKey);
            }  
        }

        protected override void OnAfterResultValidation()
        {
            base.OnAfterResultValidation();
            // Only a valid, full-length run in online mode takes part. Of the other selected runs
            // in the same category, the one with the highest run number is deselected if it has
            // this run's direction. For example, with runs 3 and 5 selected and this being run 6,
            // run 5 is the one checked.
            if (parent.Parent.IsInOnlineMode && IsValid && !IsTooShort)
            {
                var resultsWithSameCategory = parent.ResultItems.Where(c => c.Category == Category && c.IsSelected && c != this).ToList();
                if (resultsWithSameCategory.Count != 0)
                {
                    var concernedRunNo = resultsWithSameCategory.Max(c => c.Run);
                    // The run is looked up again by number across all result items, and the first
                    // match is taken.
                    var concernedRun = parent.ResultItems.First(d => d.Run == concernedRunNo);
                    if (concernedRun.Direction == Direction)
                    {
                        // The deselection goes through the application dispatcher.
                        Helper.ApplicationCurrentDispatcher.Invoke(() => { concernedRun.IsSelected = false; });
                    }
                }
            }
        }

        /// <summary>
        /// Gives the time at which a stored column value occurs within the run, so that the value
        /// can be located. It returns null when the value or the needed channel is missing. Other
        /// column names are passed to the base class.
        /// </summary>
        public override double? GetUtcTimeForResultColumn(string propertyName)
        {
            var settings = parent?.Parent?.MySetting as CoastDownWLTPSettings;

            switch (propertyName)
            {
                case CentrelineDeviationColumnKey:
                    if (CentrelineDeviationDistance.HasValue)
                    {
                        return FindTimeOfChannelValue(CentrelineDeviationDistance.Value, new MelmevoChannel(string.Empty, 0, VBoxChannel.Distance), StartTime, EndTime);
                    }
                    break;
                case "TemperatureMax":
                    if (maxTemp.HasValue && settings != null && settings.TemperatureChannel?.IsEmpty == false)
                    {
                        return FindTimeOfChannelValue(maxTemp.Value, settings.TemperatureChannel, StartTime, EndTime);
                    }
                    break;
                case "TemperatureMin":
                    if (minTemp.HasValue && settings != null && settings.TemperatureChannel?.IsEmpty == false)
                    {
                        return FindTimeOfChannelValue(minTemp.Value, settings.TemperatureChannel, StartTime, EndTime);
                    }
                    break;

                default:
                    return base.GetUtcTimeForResultColumn(propertyName);
            }

            return null;
        }

        /// <summary>
        /// Values for the columns that have no bound property. Speed quality is returned as
        /// localized pass/fail text. The temperatures are null until validation has read them.
        /// Slope is 0 unless it was set when the result was received.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            if (property_name == SpeedQualityColumnKey)
            {
                return speedQualityFailed ? Resources.SpeedQualityFail : Resources.SpeedQualityPass;
            }
            else if (string.Equals(property_name, CentrelineDeviationColumnKey))
            {
                return CentrelineDeviationDistance;
            }
            else if (property_name == "TemperatureMax")
            {
                return maxTemp;
            }
            else if (property_name == "TemperatureMin")
            {
                return minTemp;
            }
            else if (property_name == SlopeColumnKey)
            {
                return slope;
            }

            return base.GetLateBindingPropertyValue(property_name);
        }

        internal (TimeSeconds timeTakenFromStartSpeedToOverlapMaxSpeed, SpeedKilometresPerHour overlapStartSpeed, SpeedKilometresPerHour overlapEndSpeed, string categoryId)? HighSpeedOverlappingData 
        { 
            get
            { 
                if (highSpeedOverlappingData == null)
                    highSpeedOverlappingData = GetHighSpeedOverlappingData();

                return highSpeedOverlappingData;
            } 
        }

        /// <summary>
        /// Finds the condition for this run and its overlapping high speed, then the line result
        /// for that speed's text. It returns the time from the run's start to that line, the start
        /// speed, the high speed and the speed's text. For example, a start at 100.0 and a line at
        /// 112.5 give 12.5 s. It returns null if any step finds nothing.
        /// </summary>
        private (TimeSeconds timeOnSwitch, SpeedKilometresPerHour speedBegin, SpeedKilometresPerHour speedEnd, string highSpeed)? GetHighSpeedOverlappingData()
        {
            var setting = parent.Parent.MySetting as CoastDownWLTPSettings;
            var condition = setting.CoastDownConditions.FirstOrDefault(c => c.Id == TestSetupOrConditionID);
            if (condition != null)
            {
                var highSpeed = setting.GetOverlappingHighSpeed(condition);
                if(highSpeed != null)
                {
                    var line = LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(highSpeed.Value.ToString()));
                    if (line is not null)
                        return ((TimeSeconds)(line.GetUtcTimeIncludingDay() - (double)StartTime), GetStartSpeed(), highSpeed.Value, highSpeed.Value.ToString());
                }
            }

            return default;
        }


        internal (TimeSeconds timeTakenFromStartSpeedToOverlapMaxSpeed, SpeedKilometresPerHour overlapStartSpeed, SpeedKilometresPerHour overlapEndSpeed, string categoryId)? LowSpeedOverlappingData
        {
            get
            {
                if (lowSpeedOverlappingData == null)
                    lowSpeedOverlappingData = GetLowSpeedOverlappingData();

                return lowSpeedOverlappingData;
            }
        }

        /// <summary>
        /// Mirrors the high-speed case from the other end. The time runs from the matching line to
        /// the run's end, and the speeds go from the overlapping low speed to the end speed. For
        /// example, a line at 140.0 and an end at 146.0 give 6 s.
        /// </summary>
        private (TimeSeconds timeOnSwitch, SpeedKilometresPerHour speedBegin, SpeedKilometresPerHour speedEnd, string highSpeed)? GetLowSpeedOverlappingData()
        {
            var setting = parent.Parent.MySetting as CoastDownWLTPSettings;
            var condition = setting.CoastDownConditions.FirstOrDefault(c => c.Id == TestSetupOrConditionID);
            if (condition != null)
            {
                var lowSpeed = setting.GetOverlappingLowSpeed(condition);
                if (lowSpeed != null)
                {
                    var line = LineResults.FirstOrDefault(c => c.IsBelongingToLineCondition(lowSpeed.Value.ToString()));
                    if (line is not null)
                        return ((TimeSeconds)((double)EndTime - line.GetUtcTimeIncludingDay()), lowSpeed.Value, GetEndSpeed(), lowSpeed.Value.ToString());
                }
            }

            return default;
        }
    }
}

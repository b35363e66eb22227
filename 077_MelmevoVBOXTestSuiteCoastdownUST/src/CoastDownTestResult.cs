/*
 * Holds the result of one coast-down run and derives its figures from logged channel data.
 * OnResultRecieved averages the GPS headings at the start and end of the test, records the largest
 * centre-line deviation, sets the run direction from the "DirectionDifferenceFromFirstRun" value,
 * and takes the category from the matching coast-down condition. OnValidateResult marks failing
 * columns. It checks configured pass conditions, relative-wind and temperature limits, and the
 * speed-quality flag. OnAfterResultValidation, in online mode, deselects the latest earlier
 * selected run that has the same category and direction. The grid reads wind and temperature
 * figures from fields, through either the properties or GetLateBindingPropertyValue.
 */
using System;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Windows;
using Melmevo.Core.Win;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.WPFConverters;
using Melmevo.VBOXTestSuite.PluginBase.Utilities;
using Melmevo.VBOXTestSuite.CoastdownUSTest.Properties;
using Melmevo.Maths;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    public class CoastDownTestResult : TestRunResultBase
    {
        #region Constants

        /// <summary>
        /// Wind limits in km/h. A run fails the matching column when its value is strictly above
        /// the limit.
        /// </summary>
        private const double MaxAverageWindSpeedInKmh = 21.1;
        private const double MaxMaxWindSpeedInKmh = 36;
        private const double MaxAverageCrossWindSpeedInKmh = 10;
        private const double MaxMaxCrossWindSpeedInKmh = 15;
        /// <summary>
        /// Accepted temperature range, inclusive at both ends. A minimum below 5 or a maximum above
        /// 35 fails the matching column.
        /// </summary>
        private const double LowerTemperatureInDegreeForValidation = 5;
        private const double HigherTemperatureInDegreeForValidation = 35;

        /// <summary>
        /// These keys name late-bound grid columns. The same strings are passed to RefreshProperty
        /// and AddFailedDynamicColumn, and are matched in GetLateBindingPropertyValue, so all of
        /// these uses must stay in step.
        /// </summary>
        internal const string SpeedQualityColumnKey = "SpeedQuality";
        internal const string CentrelineDeviationColumnKey = "CentrelineDeviation";

        #endregion

        #region Fields

        private SpeedKilometresPerHour? averageWindSpeedInKmh;
        private SpeedKilometresPerHour? maxWindSpeedInKmh;
        private SpeedKilometresPerHour? averageHeadWindSpeedInKmh;
        private SpeedKilometresPerHour? maxHeadWindSpeedInKmh;
        private SpeedKilometresPerHour? averageCrossWindSpeedInKmh;
        private SpeedKilometresPerHour? maxCrossWindSpeedInKmh;
        /// <summary>
        /// Both flags start true and are only recomputed in OnValidateResult when a temperature
        /// channel is configured and returns data.
        /// </summary>
        private bool maxTempValid = true;
        private bool minTempValid = true;
        private DataWithoutUnit? maxTemp;
        private DataWithoutUnit? minTemp;
        private DistanceMetres? centrelineDeviationDistance;

        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;

        private string directionToDisplay;
        private AngleDegrees? deviationAngle;
        private bool speedQualityFailed;
        #endregion

        #region Constructors

        public CoastDownTestResult() { }

        #endregion

        public DistanceMetres? CentrelineDeviationDistance
        {
            get
            {
                return this.centrelineDeviationDistance;

            }
            set
            {
                // An equal value, including null replaced by null, returns early so that no change
                // notification is raised.
                if (value.Equals(this.centrelineDeviationDistance))
                {
                    return;
                }
                this.centrelineDeviationDistance = value;
                this.OnPropertyChanged(nameof(this.CentrelineDeviationDistance));
            }
        }

        [ResultColumn(1, TestResultColumnContent.TestTime), LocalizableDescription("Time", typeof(PluginBase.Properties.Resources))]
        public TimeAlwaysInSeconds? Time
        {
            get => this.time;
            set
            {
                if (this.time != value)
                {
                    this.time = value;
                    this.OnPropertyChanged(nameof(this.Time));
                }
            }
        }

        [ResultColumn(2, TestResultColumnContent.DistanceTravelled), LocalizableDescription("Distance", typeof(PluginBase.Properties.Resources))]
        public DistanceMetres? Distance
        {
            get => this.distance;
            set
            {
                if (this.distance != value)
                {
                    this.distance = value;
                    this.OnPropertyChanged(nameof(this.Distance));
                }
            }
        }

        [ResultColumn(3), LocalizableDescription("RelativeWindSpeedAvg", typeof(Resources))]
        public SpeedKilometresPerHour? WindSpeedAvg
        {
            // This setter and the other wind, direction and angle setters store the value without
            // raising a change notification. OnValidateResult and OnResultRecieved also write the
            // backing fields directly.
            get => this.averageWindSpeedInKmh;
            set => this.averageWindSpeedInKmh = value;
        }

        [ResultColumn(4), LocalizableDescription("RelativeWindSpeedMax", typeof(Resources))]
        public SpeedKilometresPerHour? WindSpeedMax
        {
            get => this.maxWindSpeedInKmh;
            set => this.maxWindSpeedInKmh = value;
        }

        [ResultColumn(5), LocalizableDescription("CrossWindSpeedAvg", typeof(Resources))]
        public SpeedKilometresPerHour? CrossWindSpeedAvg
        {
            get => this.averageCrossWindSpeedInKmh;
            set => this.averageCrossWindSpeedInKmh = value;
        }

        [ResultColumn(6), LocalizableDescription("CrossWindSpeedMax", typeof(Resources))]
        public SpeedKilometresPerHour? CrossWindSpeedMax
        {
            get => this.maxCrossWindSpeedInKmh;
            set => this.maxCrossWindSpeedInKmh = value;
        }

        [ResultColumn(true), LocalizableDescription("Direction", typeof(PluginBase.Properties.Resources))]
        public string DirectionToDisplay
        {
            get => this.directionToDisplay;
            set => this.directionToDisplay = value;
        }

        [ResultColumn(true), LocalizableDescription("DeviationAngle", typeof(PluginBase.Properties.Resources))]
        public AngleDegrees? DeviationAngle
        {
            get => this.deviationAngle;
            set => this.deviationAngle = value;
        }

        internal SpeedKilometresPerHour? HeadWindSpeedMax
        {
            get => this.maxHeadWindSpeedInKmh;
            set => this.maxHeadWindSpeedInKmh = value;
        }

        internal SpeedKilometresPerHour? HeadWindSpeedAvg
        {
            get => this.averageHeadWindSpeedInKmh;
            set => this.averageHeadWindSpeedInKmh = value;
        }

        internal int SampleCount
        {
            get
            {
                if (!this.TestTime.HasValue) return 0;
                // Converts test duration to a sample count. For example, a TestTime of 12.34 at a
                // LogRate of 10 gives 123.4, which rounds to 123. A missing TestTime gives 0.
                return (int)Math.Round(this.TestTime.Value * this.Session.Session.LogRate);
            }
        }

        internal bool SpeedQualityFailed
        {
            get => this.speedQualityFailed; set
            {
                if (this.speedQualityFailed!=value)
                {
                    this.speedQualityFailed = value;
                    // The refresh targets the SpeedQuality column, whose pass or fail text comes
                    // from GetLateBindingPropertyValue, so the grid picks up the new state.
                    RefreshProperty(SpeedQualityColumnKey);
                }
            }
        }

        #region Methods

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            AngleDegrees? gpsHeadingAtStartOfTest = this.GetGPSHeadingAtStartOfTest();
            AngleDegrees? gpsHeadingAtEndOfTest = this.GetGPSHeadingAtEndOfTest();

            // Heading is only updated when both headings exist. Otherwise it keeps its previous
            // value.
            if (gpsHeadingAtStartOfTest.HasValue && gpsHeadingAtEndOfTest.HasValue)
            {
                Heading = Melmevo.Maths.Geometry.GetAverageOfAngle(gpsHeadingAtStartOfTest.Value, gpsHeadingAtEndOfTest.Value);
            }

            var maxCentrelineDeviation = this.GetMaxValueFromStartOfTest(new MelmevoChannel("Centre Line Deviation", 0, VBoxChannel2.CentreLineDeviation));
            if (maxCentrelineDeviation.HasValue)
            {
                // Only the first tuple element, the maximum value itself, is kept as the deviation
                // distance.
                this.CentrelineDeviationDistance = (DistanceMetres)maxCentrelineDeviation.Value.Item1;
            }

            var directionDifferenceStart = this.GetValueAtStartOfTest("DirectionDifferenceFromFirstRun");
            // A start difference between 0 and 15 inclusive gives direction 1, and one between 165
            // and 180 gives direction 2. Any other value, for example 90, leaves Direction
            // unchanged.
            if (0 <= directionDifferenceStart && directionDifferenceStart <= MaxMaxCrossWindSpeedInKmh)
            {
                this.Direction = 1;
            }
            else if (165 <= directionDifferenceStart && directionDifferenceStart <= 180)
            {
                this.Direction = 2;
            }

            // These are written to the fields directly, so no property-change notification is
            // raised for them.
            this.directionToDisplay = this.Direction.ToString();
            this.deviationAngle = (AngleDegrees?)directionDifferenceStart;

            // Update selected category based on test conditions
            CoastdownCondition tc = ((CoastDownSettings)parent.Parent.MySetting).CoastDownConditions.FirstOrDefault(c => c.Id.Equals(setup.Id));
            // If no condition has the setup's Id, the run keeps its current category and the
            // parent's selection is untouched.
            if (tc != null)
            {
                this.Category = tc.CategoryID;
                this.parent.SelectedCategory = this.Category;
            }
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            if (parent != null && parent.Parent != null)
            {
                CoastDownSettings settings = (CoastDownSettings)this.parent.Parent.MySetting;
                //Check Pass conditions
                if (settings.PassConditions != null && settings.PassConditions.Any())
                {
                    foreach (PassCondition passCondition in settings.PassConditions)
                    {
                        //Get the grid columns with the same channel as passcondition and aggregate mode average or maximum
                        GridColumnInfo average = parent.GridColumns.Find(gci => gci.Channel != null &&
                                string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) &&
                                gci.AggregateMode != null && gci.AggregateMode.Mode == eAggregateMode.Average);

                        GridColumnInfo max = parent.GridColumns.Find(gci => gci.Channel != null &&
                                string.Equals(gci.Channel.ChannelName, passCondition.Channel.ChannelName, StringComparison.InvariantCultureIgnoreCase) &&
                                gci.AggregateMode != null && gci.AggregateMode.Mode == eAggregateMode.Maximum);

                        if (average != null && max != null)
                        {
                            //check if values are breaching pass condition
                            if (Convert.ToDouble(GetPropertyValueForDynamicColumn(average.BindingPropertyName)) < passCondition.ThresholdLowInBaseUnit)
                            {
                                AddFailedDynamicColumn(average.PropertyName);
                            }
                            if (Convert.ToDouble(GetPropertyValueForDynamicColumn(max.BindingPropertyName)) > passCondition.ThresholdHighInBaseUnit)
                            {
                                AddFailedDynamicColumn(max.PropertyName);
                            }
                        }
                    }
                }

                // Wind figures are computed and checked only when both relative-wind channels are
                // configured. Each must also appear among the available channels with the same
                // name and standard channel.
                if (settings.RelativeWindSpeedChannel != null && settings.RelativeWindDirectionChannel != null &&
                    this.parent.Parent.AvailableChannels.Any(c => (c.ChannelName == settings.RelativeWindSpeedChannel.ChannelName) &&
                    (c.StandardChannel == settings.RelativeWindSpeedChannel.StandardChannel)) &&
                    this.parent.Parent.AvailableChannels.Any(c => (c.ChannelName == settings.RelativeWindDirectionChannel.ChannelName) &&
                     (c.StandardChannel == settings.RelativeWindDirectionChannel.StandardChannel)))
                {
                    (double Max, double Min, double Average)? crossWind = this.GetMaxMinAvgValueFromStartOfTest("CrossWind");
                    (double Max, double Min, double Average)? headWind = this.GetMaxMinAvgValueFromStartOfTest("HeadWind");
                    (double Max, double Min, double Average)? windSpeed = this.GetMaxMinAvgValueFromStartOfTest("Relative_WindSpeed");

                    // Averages are stored as magnitudes, so wind from either side counts the same.
                    this.averageCrossWindSpeedInKmh = (SpeedKilometresPerHour)Math.Abs(crossWind.Value.Average);
                    this.averageHeadWindSpeedInKmh = (SpeedKilometresPerHour)Math.Abs(headWind.Value.Average);
                    this.averageWindSpeedInKmh = (SpeedKilometresPerHour)Math.Abs(windSpeed.Value.Average);

                    // The maximum magnitude is the larger of |Max| and |Min|. For example, a cross
                    // wind of Max 9 and Min -17 gives 17, which is above 15, so CrossWindSpeedMax
                    // fails.
                    this.maxCrossWindSpeedInKmh = (SpeedKilometresPerHour)Math.Max(Math.Abs(crossWind.Value.Max), Math.Abs(crossWind.Value.Min));
                    this.maxHeadWindSpeedInKmh = (SpeedKilometresPerHour)Math.Max(Math.Abs(headWind.Value.Max), Math.Abs(headWind.Value.Min));
                    this.maxWindSpeedInKmh = (SpeedKilometresPerHour)Math.Max(Math.Abs(windSpeed.Value.Max), Math.Abs(windSpeed.Value.Min));

                    // Head-wind figures are stored for the internal properties but are not checked
                    // against any limit here.
                    if ((double?)this.averageWindSpeedInKmh > MaxAverageWindSpeedInKmh)
                    {
                        this.AddFailedColumn(nameof(this.WindSpeedAvg));
                    }
                    if ((double?)this.maxWindSpeedInKmh > MaxMaxWindSpeedInKmh)
                    {
                        this.AddFailedColumn(nameof(this.WindSpeedMax));
                    }
                    if ((double?)this.averageCrossWindSpeedInKmh > MaxAverageCrossWindSpeedInKmh)
                    {
                        this.AddFailedColumn(nameof(this.CrossWindSpeedAvg));
                    }
                    if ((double?)this.maxCrossWindSpeedInKmh > MaxMaxCrossWindSpeedInKmh)
                    {
                        this.AddFailedColumn(nameof(this.CrossWindSpeedMax));
                    }
                }

                if (settings.TemperatureChannel != null)
                {
                    //Get Temperature at the Start of the Test Run
                    (double Max, double Min)? tempature = this.GetMinMaxValueFromStartOfTest(settings.TemperatureChannel.Channel);
                    if(tempature.HasValue)
                    {
                        this.minTemp = (DataWithoutUnit)tempature.Value.Min;
                        this.maxTemp = (DataWithoutUnit)tempature.Value.Max;
                        // The comparisons use lifted double? comparison, so a null value would
                        // compare as false and count as invalid. For example, a minimum of 4.2
                        // makes minTempValid false and fails TemperatureMin.
                        this.maxTempValid = (double?)this.maxTemp <= HigherTemperatureInDegreeForValidation;
                        this.minTempValid = (double?)this.minTemp >= LowerTemperatureInDegreeForValidation;

                        if (!this.minTempValid)
                        {
                            this.AddFailedDynamicColumn("TemperatureMin");
                        }
                        if (!this.maxTempValid)
                        {
                            this.AddFailedDynamicColumn("TemperatureMax");
                        }
                    }
                }
            }
            // This check sits outside the parent check, so the speed-quality failure is flagged
            // even when no settings are reachable.
            if(this.speedQualityFailed)
            {
                this.AddFailedDynamicColumn(SpeedQualityColumnKey);
            }
        }

        protected override void OnAfterResultValidation()
        {
            base.OnAfterResultValidation();
            // Only valid, full-length runs in online mode deselect an earlier run.
            if (this.parent.Parent.IsInOnlineMode && this.IsValid && !this.IsTooShort)
            {
                var concernedRuns = this.parent.ResultItems.Where(c => c.Category == this.Category && c.IsSelected && c != this).ToList();
                if (concernedRuns.Any())
                {
                    // Among the other selected runs in this category, the one with the highest run
                    // number is the only candidate. It is deselected only when its direction
                    // matches this run's direction. This keeps at most one selected run per
                    // direction from this step.
                    int concerunNo = concernedRuns.Max(c => c.Run);
                    var concernedRun = this.parent.ResultItems.First(d => d.Run == concerunNo);
                    if (concernedRun.Direction == this.Direction)
                    {
                        // IsSelected is changed through the application dispatcher so that bound
                        // UI state is updated on its own thread.
                        Helper.ApplicationCurrentDispatcher.Invoke(() => concernedRun.IsSelected = false);
                    }
                }
            }
        }

        protected override object GetLateBindingPropertyValue(string property_name)
        {
            // Supplies the values for the late-bound grid columns keyed by SpeedQualityColumnKey,
            // CentrelineDeviationColumnKey, "TemperatureMax" and "TemperatureMin". Any other name
            // falls through to the base class.
            if (property_name == SpeedQualityColumnKey)

            {
                if (!this.speedQualityFailed)
                {
                    return Melmevo.VBOXTestSuite.CoastdownUSTest.Properties.Resources.SpeedQualityPass;
                }
                else
                { return Melmevo.VBOXTestSuite.CoastdownUSTest.Properties.Resources.SpeedQualityFail; }
            }
            else if(string.Equals(property_name, CentrelineDeviationColumnKey))
            {
                return this.CentrelineDeviationDistance;
            }
            else if (property_name == "TemperatureMax")
            {
                // Both temperatures stay null until OnValidateResult reads a temperature channel,
                // so these cells have no value before then.
                return maxTemp;
            }

            else if (property_name == "TemperatureMin")
            {
                return minTemp;
            }

            return base.GetLateBindingPropertyValue(property_name);
        }

        #endregion
    }
}

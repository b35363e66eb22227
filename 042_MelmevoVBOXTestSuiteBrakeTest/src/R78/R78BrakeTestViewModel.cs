/*
 * Defines an R78 brake test plugin and the per-run result it fills. The view model tells the host
 * what the test needs: an optional smoothed longitudinal acceleration channel, a trigger gauge,
 * hand and foot brake force result columns that appear only when their channels are configured, a
 * dashboard layout and calibrations. Each R78TestResult collects start speed, corrected distance,
 * the average deceleration between the 0.5 s and 1 s line results, brake force statistics, and the
 * peak deceleration up to 0.5 s before the run ends. The dynamic column keys declared on the view
 * model link the two, because the result answers late-bound column lookups by those same keys.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Win;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    /// <summary>
    /// Every settings read below casts MySetting to R78BrakeTestSettings, so the plugin's setting
    /// object must be of that type.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAX", GroupIdentifier = PluginGroups.BrakeTest)]
    public class R78BrakeTestViewModel : BrakeTestBase<R78TestResult, R78LineResult>
    {
        /// <summary>
        /// These keys are shared with R78TestResult.GetLateBindingPropertyValue; a column key and
        /// its lookup must stay identical or the column shows the base class value instead.
        /// </summary>
        internal const string HandBrakeForceAvgDynamicColumnKey = "HandBrakeForceAverage";
        internal const string FootBrakeForceAvgDynamicColumnKey = "FootBrakeForceAverage";
        internal const string HandBrakeForceMaxDynamicColumnKey = "HandBrakeForceMax";
        internal const string FootBrakeForceMaxDynamicColumnKey = "FootBrakeForceMax";
        /// <summary>
        /// Used both when declaring the custom gauge and when placing it in the default dashboard
        /// layout.
        /// </summary>
        internal const string TriggerGaugeKey = "Trigger";
     
        public override int? PluginOrder => 3;

        internal string CurrentDynamicTestID { get; set; }

        internal R78TestResult CurrentActiveMainTest { get; set; }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // Base channels come first. The smoothed acceleration channel is added only when
                // SmoothAcceleration is on, and it is the channel that OnResultRecieved later
                // reads through the _Smoothed suffix.
                foreach (var channel in base.ChannelsComputedByPlugin) yield return channel;
                var setting = (R78BrakeTestSettings)MySetting;
                if (setting.SmoothAcceleration)
                {
                    var smoothingLevelInHz = ((R78BrakeTestSettings)this.MySetting).SmoothLevel;
                    // SmoothLevel is passed as the smoothing level in Hz; the display name is
                    // built from the localized acceleration short name, a space and the localized
                    // word for smoothed.
                    yield return new PluginDefinedChannel(new MelmevoChannel(ChannelNames.LongitudinalAcceleration, 0, "g"), smoothingLevelInHz, false,
                                                      new ResourceMapper(new List<ResourceMapper>
                                                                         {
                                                                             new ResourceMapper(typeof(PluginBase.Properties.Resources), nameof(PluginBase.Properties.Resources.LongitudinalAccelerationShortName)),
                                                                             new ResourceMapper(" "),
                                                                             new ResourceMapper(typeof(PluginBase.Properties.Resources), nameof(PluginBase.Properties.Resources.Smoothed))
                                                                         }));
                }
            }
        }

        protected override bool PinnedByDefault => true;
       

        public override string Title => Resources.R78BrakeTestTitle;
      

        public override string Description => Resources.R78BrakeTestDescription;
       

        public override PluginViewModelBase.Category PluginCategory => PluginViewModelBase.Category.BrakeTest;
       

        protected override bool PluginRequiresMainSoftwareRegistration => false;

        protected override eTimeAndDstanceSinceMode
            TimeAndDistanceSinceMode =>
            ((R78BrakeTestSettings)MySetting).TimeSinceLastCompletedOrStartedRun
                ? eTimeAndDstanceSinceMode.SinceLastCompletedRun
                : eTimeAndDstanceSinceMode.SinceLastCompletedOrStarted;

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                // The trigger gauge is yielded before any base gauges, and the base list is
                // null-checked because it may be absent.
                yield return new CustomGaugeInfo(TriggerGaugeKey, new ResourceMapper(typeof(Resources), nameof(Resources.TriggerGaugeCaption)));
                if (base.PluginSpecificCustomGauges != null)
                {
                    foreach (var gaugeInfo in base.PluginSpecificCustomGauges)
                    {
                        yield return gaugeInfo;
                    }
                }
            }
        }
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                var setting = (R78BrakeTestSettings)MySetting;
                
                // Each force pair is offered only when its channel is set and not empty, so a test
                // with no force channels shows neither column.
                if (setting.HandControlBrakeForceChannel!=null &&  !setting.HandControlBrakeForceChannel.IsEmpty)
                {
                    // The max column's resource name equals its key, while the average columns use
                    // the separate HandBrakeForceAvg and FootBrakeForceAvg resource names.
                    yield return new TestConfigBasedColumnInfo(HandBrakeForceMaxDynamicColumnKey, ParameterUnitType.Force, new ResultColumnAttribute(80, "N", false), new ResourceMapper(typeof(Resources), HandBrakeForceMaxDynamicColumnKey));
                    yield return new TestConfigBasedColumnInfo(HandBrakeForceAvgDynamicColumnKey, ParameterUnitType.Force, new ResultColumnAttribute(90, "N", false), new ResourceMapper(typeof(Resources), "HandBrakeForceAvg"));
                }

                if (setting.FootControlBrakeForceChannel != null && !setting.FootControlBrakeForceChannel.IsEmpty)
                {
                    yield return new TestConfigBasedColumnInfo(FootBrakeForceMaxDynamicColumnKey, ParameterUnitType.Force, new ResultColumnAttribute(100, "N", false), new ResourceMapper(typeof(Resources), FootBrakeForceMaxDynamicColumnKey));
                    yield return new TestConfigBasedColumnInfo(FootBrakeForceAvgDynamicColumnKey, ParameterUnitType.Force, new ResultColumnAttribute(110, "N", false), new ResourceMapper(typeof(Resources), "FootBrakeForceAvg"));
                }

                foreach (var channel in base.TestConfigBasedDynamicColumnsInTestResults)
                {
                    yield return channel;
                }
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Rectangles are in fractions of the dashboard: speed and distance since test
                // start fill the left column at x 0.03, while trigger, time since end and distance
                // since end stack down the right column at x 0.53.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty,0,VBoxChannel.Speed), new Rect(0.03, 0.01, 0.35, 0.4), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("DistSinceTestStart", new Rect(0.03, 0.6, 0.35, 0.4), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(TriggerGaugeKey, new Rect(0.53, 0.01, 0.35, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("TimeSinceTestEnd", new Rect(0.53, 0.34, 0.35, 0.3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout("DistSinceTestEnd", new Rect(0.53, 0.66, 0.35, 0.3),DashboardDataMode.DisplayValue);
            }
        }

        public override IEnumerable<Type> CalibrationTypes
        {
            get
            {
                // The accel offset calibration is listed first, and only when
                // ZerosBrakeForceChannel is set; a null setting skips it and yields just the base
                // calibrations.
                if (this.MySetting != null && ((R78BrakeTestSettings)this.MySetting).ZerosBrakeForceChannel) yield return typeof(ContinuousAccelOffsetAverageValueCalibration);

                foreach (var baseCalibrationType in base.CalibrationTypes)
                {
                    yield return baseCalibrationType;
                }
            }
        }
    }

    public class R78LineResult : LineResultBase
    {
    }
   
    public class R78TestResult : TestResultBase
    {
        private const double MinBrakeForceToQualifyInNewton = 5.0;
        /// <summary>
        /// Speed and distance from the 0.5 s line are held here until the 1 s line arrives and
        /// needs them.
        /// </summary>
        private double speedAtPoint5Sec;
        private double speedAt1Sec;

        private double distAtPoint5Sec;
        private double distAt1Sec;

        /// <summary>
        /// Nullable so a force column stays blank until statistics have been computed for it.
        /// </summary>
        private double? handBrakeForceAverageValue;
        private double? footBrakeForceAverageValue;
        private double? handBrakeForceMaxValue;
        private double? footBrakeForceMaxValue;

        private SpeedKilometresPerHour? startSpeed;

        private DistanceMetres? correctedDistance;

        private AccelerationG? avgDecelBetweenPoint5To10Sec;

        private AccelerationG? maximumVehicleDecel;

        [LocalizableDescription(nameof(PluginBase.Properties.Resources.StartSpeed), typeof(PluginBase.Properties.Resources))]
        [ResultColumnAttribute(1, (string)null, false)]
        public SpeedKilometresPerHour? StartSpeed
        {
            get => this.startSpeed;
            set
            {
                // Notification is raised only when the value actually changes; the other result
                // setters follow the same guard.
                if (this.startSpeed != value)
                {
                    this.startSpeed = value;
                    OnPropertyChanged(nameof(StartSpeed), false);
                }
            }
        }        

        [LocalizableDescription(nameof(Resources.CorrectedDistance), typeof(Resources))]
        [ResultColumnAttribute(25, (string)null, false)]
        public DistanceMetres? CorrectedDistance
        {
            get => this.correctedDistance;
            set
            {
                if (this.correctedDistance != value)
                {
                    this.correctedDistance = value;
                    OnPropertyChanged(nameof(CorrectedDistance), false);
                }
            }
        }

        [LocalizableDescription(nameof(Resources.avgDecelBetweenPoint5To1Sec), typeof(Resources))]
        [ResultColumnAttribute(35, (string)null, false)]
        public AccelerationG? AvgDecelBetweenPoint5To1Sec
        {
            get => this.avgDecelBetweenPoint5To10Sec;
            set
            {
                if (this.avgDecelBetweenPoint5To10Sec != value)
                {
                    this.avgDecelBetweenPoint5To10Sec = value;
                    OnPropertyChanged(nameof(AvgDecelBetweenPoint5To1Sec), false);
                }
            }
        }

        [LocalizableDescription(nameof(Resources.MaxDecel), typeof(Resources))]
        [ResultColumnAttribute(38, (string)null, false)]
        public AccelerationG? MaximumVehicleDecelExceptLastPoint5Sec
        {
            get => this.maximumVehicleDecel;
            set
            {
                if (this.maximumVehicleDecel != value)
                {
                    this.maximumVehicleDecel = value;
                    OnPropertyChanged(nameof(MaximumVehicleDecelExceptLastPoint5Sec), false);
                }
            }
        }

        protected override void InitialiseTest(LineResult? startLine)
        {
            base.InitialiseTest(startLine);

            // Start speed is taken from the start line only when one exists; OnResultRecieved
            // later overwrites it from the finished result.
            if(startLine.HasValue) { 
            this.StartSpeed = startLine.Value.SpeedKmh;                
            }
        }

        internal void LineResultReceived(R78LineResult lineResult, string LineConditionSourceDescription)
        {
            // Lines are told apart by their description string. The 1 s branch uses whatever the
            // 0.5 s fields hold, which is zero if the 0.5 s line has not been received.
            if (LineConditionSourceDescription == "LineAtPoint5Seconds") {
                this.speedAtPoint5Sec = lineResult.Speed;
                this.distAtPoint5Sec = lineResult.Distance;                
            } else if (LineConditionSourceDescription == "LineAt1Seconds") {
                this.speedAt1Sec = lineResult.Speed;
                this.distAt1Sec = lineResult.Distance;

                double v_1 = SpeedConstants.ConvertFromDefaultSpeedUnit(speedAt1Sec, SpeedUnit.MetresPerSecond);
                double v_point5 = SpeedConstants.ConvertFromDefaultSpeedUnit(speedAtPoint5Sec, SpeedUnit.MetresPerSecond);
                // Distance travelled between the two lines, in the same unit as the line result
                // distances.
                double s = distAt1Sec - distAtPoint5Sec;

                // From v² = u² + 2as. Example: 20 m/s at 0.5 s, 15 m/s at 1 s over 8.75 m gives
                // (225 − 400) / 17.5 = −10 m/s².
                double a = (v_1 * v_1 - v_point5 * v_point5) / (2 * s);

                // The result is converted from m/s² to the default acceleration unit and negated,
                // so braking is stored as a positive deceleration.
                this.AvgDecelBetweenPoint5To1Sec = (AccelerationG)(-AccelerationConstants.ConvertToDefaultAccelerationUnit(a, AccelerationUnit.MetresPerSecondSquared)); 
            }
        }

        internal void BrakForceResultRecieved(TestRunResultBase testResult)
        {
            // Settings come from the owning plugin two levels up, the same object the view model
            // reads.
            var setting = (R78BrakeTestSettings)this.parent.Parent.MySetting;

            // Maxima start at zero, so when a channel is unset or returns no statistics the max
            // column shows 0 rather than blank.
            this.handBrakeForceMaxValue = 0;
            this.footBrakeForceMaxValue = 0;

            if (setting.HandControlBrakeForceChannelToUse != null && !setting.HandControlBrakeForceChannelToUse.IsEmpty) {
                
                var handBrakeFoceStat = testResult.GetMaxMinAvgValueFromStartOfTest(setting.HandControlBrakeForceChannelToUse);
                if (handBrakeFoceStat != null) {
                    // Force is reported as magnitude. Example: a max of 120 N and a min of −300 N
                    // give a max value of 300 N, and an average of −80 N is stored as 80 N.
                    this.handBrakeForceAverageValue = Math.Abs(handBrakeFoceStat.Value.Item3);
                    this.handBrakeForceMaxValue = Math.Max(Math.Abs(handBrakeFoceStat.Value.Item1), Math.Abs(handBrakeFoceStat.Value.Item2));
                }
                
            }

            if (setting.FootControlBrakeForceChannelToUse != null && !setting.FootControlBrakeForceChannelToUse.IsEmpty) {
                // Same steps as the hand channel, applied to the foot brake force channel.
                var footBrakeFoceStat = testResult.GetMaxMinAvgValueFromStartOfTest(setting.FootControlBrakeForceChannelToUse);
                if (footBrakeFoceStat != null)
                {
                    this.footBrakeForceAverageValue = Math.Abs(footBrakeFoceStat.Value.Item3);
                    this.footBrakeForceMaxValue = Math.Max(Math.Abs(footBrakeFoceStat.Value.Item1), Math.Abs(footBrakeFoceStat.Value.Item2));
                }
            }
        }

        protected override object GetLateBindingPropertyValue(string property_name)
        {
            // Each force key returns its value wrapped as DataWithoutUnit, or null when unset so
            // the cell stays empty; any other key falls through to the base class.
            if (property_name == R78BrakeTestViewModel.HandBrakeForceAvgDynamicColumnKey)
                return this.handBrakeForceAverageValue != null ? (object)(DataWithoutUnit)this.handBrakeForceAverageValue.Value : null;
            else if (property_name == R78BrakeTestViewModel.FootBrakeForceAvgDynamicColumnKey)
                return this.footBrakeForceAverageValue != null ? (object)(DataWithoutUnit)this.footBrakeForceAverageValue.Value : null;
            else if (property_name == R78BrakeTestViewModel.HandBrakeForceMaxDynamicColumnKey)
                return this.handBrakeForceMaxValue != null ? (object)(DataWithoutUnit)this.handBrakeForceMaxValue.Value : null;
            else if (property_name == R78BrakeTestViewModel.FootBrakeForceMaxDynamicColumnKey)
                return this.footBrakeForceMaxValue != null ? (object)(DataWithoutUnit)this.footBrakeForceMaxValue.Value : null;

            return base.GetLateBindingPropertyValue(property_name);
        }

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            // Base processing runs first and supplies the start time, end time and session used
            // below.
            base.OnResultRecieved(setup, result);

            var setting = (R78BrakeTestSettings)this.parent.Parent.MySetting;

            this.StartSpeed = result.StartOfTest.SpeedKmh;

            // Centre line deviation is only overwritten when a value exists at the end of the
            // test.
            var latDev = this.GetValueAtEndOfTest(VBoxChannel2.CentreLineDeviation);
            if (latDev.HasValue) this.CentreLineDeviation = (DistanceMetres)latDev.Value;

            this.CorrectedDistance = (DistanceMetres)this.GetCorrectedDistance();

            var startTime = this.StartTime;
            var endtime =this.EndTime;

            // The last 0.5 s of the run is excluded. Example: a run from 10.0 s to 12.3 s is
            // searched from 10.0 s to 11.8 s; runs of 0.5 s or less skip the search entirely.
            endtime = (TimeSeconds)(endtime - 0.5);
            if (endtime > startTime) { 
            // Only the acceleration channel is requested: the smoothed one, keyed by the plugin's
            // ContentID, when smoothing is on, otherwise the raw channel.
            var records = this.Session.GetRecordsInRange(startTime, endtime, VBoxChannel.None,setting.SmoothAcceleration ? new List<string> { new MelmevoChannel(ChannelNames.LongitudinalAcceleration + "_Smoothed", 0).GetContextBasedChannelKey(((PluginViewModelBase)this.Plugin).ContentID) }
            : new List<string> { ChannelNames.LongitudinalAcceleration});
                // Acceleration is negated so braking becomes positive, which makes Max pick the
                // strongest deceleration.
                var decelerations = (setting.SmoothAcceleration ? records.Select(c => 
                - c.GetChannelValue(ChannelNames.LongitudinalAcceleration + "_Smoothed", (PluginViewModelBase)this.Plugin).Value)
                 : records.Select(c =>
                - c.GetChannelValue(ChannelNames.LongitudinalAcceleration, (PluginViewModelBase)this.Plugin).Value)).ToList();

                // LINQ Max throws on an empty sequence, so the maximum is left unchanged when the
                // window holds no records.
                if(decelerations.Count!=0)
                {
                    var max = decelerations.Max();

                    MaximumVehicleDecelExceptLastPoint5Sec = (AccelerationG)max;
                }
            }

            
            
        }
    }
    public class SessionData : SessionDataView
    {
    }
}

using QuaneniaSoftware.Windows.Controls.Grids;
using Infralution.Localization.Wpf;
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Data;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Converters;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Properties;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Serialization;
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.ViewsModels;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// A multiple runs test plugin that analyses the corners driven between gates
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAU")]
    public partial class MiningCornerAnalysisViewModel : MultipleRunsTestViewModel<MiningCornerAnalysisTestResult, MiningCornerAnalysisLineResult>
    {
        #region Constants

        /// <summary>
        /// The column key for the Column_Corner column
        /// </summary>
        internal const string CornerColumnKey = "Column_Corner";

        /// <summary>
        /// The column key for the Column_CalculatedElevation column
        /// </summary>
        internal const string CalculatedElevationColumnKey = "Column_CalculatedElevation";

        /// <summary>
        /// The column key for the Column_State column
        /// </summary>
        internal const string StateColumnKey = "Column_State";

        /// <summary>
        /// The column key for the Column_StartTime column
        /// </summary>
        internal const string StartTimeColumnKey = "Column_StartTime";

        /// <summary>
        /// The column key for the Column_AverageSpeed column
        /// </summary>
        internal const string AverageSpeedColumnKey = "Column_AverageSpeed";

        /// <summary>
        /// The column key for the Column_MinimumSpeed column
        /// </summary>
        internal const string MinimumSpeedColumnKey = "Column_MinimumSpeed";

        /// <summary>
        /// The column key for the Column_MaximumSpeed column
        /// </summary>
        internal const string MaximumSpeedColumnKey = "Column_MaximumSpeed";

        /// <summary>
        /// The column key for the Column_MinimumRadiusOfTurnSpeed column
        /// </summary>
        internal const string MinimumRadiusOfTurnSpeedColumnKey = "Column_MinimumRadiusOfTurnSpeed";

        /// <summary>
        /// The column key for the Column_CalculatedMaximumUnbankedSpeed column
        /// </summary>
        internal const string CalculatedMaximumUnbankedSpeedColumnKey = "Column_CalculatedMaximumUnbankedSpeed";

        /// <summary>
        /// The column key for the Column_CalculatedMaximumSpeed
        /// </summary>
        internal const string CalculatedMaximumSpeedColumnKey = "Column_CalculatedMaximumSpeed";

        /// <summary>
        /// The column key for the Column_StartSpeed column
        /// </summary>
        internal const string StartSpeedColumnKey = "Column_StartSpeed";

        /// <summary>
        /// The column key for the Column_EndSpeed column
        /// </summary>
        internal const string EndSpeedColumnKey = "Column_EndSpeed";

        /// <summary>
        /// The column key for the Column_MinimumRadiusOfTurn column
        /// </summary>
        internal const string MinimumRadiusOfTurnColumnKey = "Column_MinimumRadiusOfTurn";

        /// <summary>
        /// The column key for the Column_AverageRadiusOfTurn column
        /// </summary>
        internal const string AverageRadiusOfTurnColumnKey = "Column_AverageRadiusOfTurn";

        /// <summary>
        /// The column key for the Column_MaximumRadiusOfTurn column
        /// </summary>
        internal const string MaximumRadiusOfTurnColumnKey = "Column_MaximumRadiusOfTurn";

        /// <summary>
        /// The column key for the Column_TurnDirection column
        /// </summary>
        internal const string TurnDirectionColumnKey = "Column_TurnDirection";

        /// <summary>
        /// The column key for the Column_MaximumLateralAcceleration column
        /// </summary>
        internal const string MaximumLateralAccelerationColumnKey = "Column_MaximumLateralAcceleration";

        /// <summary>
        /// The column key for the Column_AverageLateralAcceleration column
        /// </summary>
        internal const string AverageLateralAccelerationColumnKey = "Column_AverageLateralAcceleration";

        /// <summary>
        /// The column key for the Column_MinimumLongitudinalAcceleration column
        /// </summary>
        internal const string MinimumLongitudinalAccelerationColumnKey = "Column_MinimumLongitudinalAcceleration";

        /// <summary>
        /// The column key for the Column_MaximumLongitudinalAcceleration column
        /// </summary>
        internal const string MaximumLongitudinalAccelerationColumnKey = "Column_MaximumLongitudinalAcceleration";

        /// <summary>
        /// The column key for the Column_EndTime column
        /// </summary>
        internal const string EndTimeColumnKey = "Column_EndTime";

        /// <summary>
        /// The channel which is a custom channel computed by the plugin.
        /// </summary>
        internal const string HeadingChangeChannelName = "CornerAnalysisHeadingChange";

        /// <summary>
        /// The vehicle weight channel name
        /// </summary>
        internal const string VehicleWeightChannelName = "VehicleWeight";

        /// <summary>
        /// The Smoothed Radius of Turn calculated channel name
        /// </summary>
        internal const string SmoothedRadiusOfTurnChannelName = "Smoothed Radius of Turn";

        /// <summary>
        /// The Smoothed Lateral Acceleration calculated channel name
        /// </summary>
        internal const string SmoothedLateralAccelerationChannelName = "Smoothed Lateral Acceleration";
        #endregion Constants

        #region Local Variables
        private Sample maximumVehicleWeightSample;
        private MelmevoChannel vehicleWeightChannel;
        private MelmevoChannel radiusOfTurnChannel;
        private MelmevoChannel lateralAccelerationChannel;
        private MelmevoChannel smoothedRadiusOfTurnChannel;
        private MelmevoChannel smoothedLateralAccelerationChannel;
        private static WindowsmoothFilter radiusOfTurnSmoother;
        private static WindowsmoothFilter lateralAccelerationSmoother;
        #endregion Local Variables

        #region Title / Identity

        /// <summary>
        /// Gets the localised title of this plugin.
        /// </summary>
        public override string Title
        {
            get
            {
                return Resources.Plugin_Title;
            }
        }

        /// <summary>
        /// Gets the localised description string that describes this plugin and the function that it performs.
        /// </summary>
        public override string Description
        {
            get
            {
                return Resources.Plugin_Description;
            }
        }

        /// <summary>
        /// Returns the category that this plugin belongs to
        /// </summary>
        public override Category PluginCategory
        {
            get
            {
                return Category.Mining;
            }
        }

        public override bool Beta => true;

        /// <summary>
        /// Gets the value to indicate whether or not to include aggregate sessions in report
        /// </summary>
        protected override bool ReportOnAllSessions
        {
            get { return true; }
        }

        #endregion Title / Identity

        #region Private Members

        private bool testStarted;
        private double? startHeading;
        private double headingChange;

        internal static bool HasImperialUnit => FormatOptions.Instance.Speed.Units == SpeedUnit.MilesPerHour;

        /// <summary>
        /// The default heading deviation marking the start and end of a corner
        /// </summary>
        private const double DefaultHeadingChange = 5.0d;

        /// <summary>
        /// The default minimum run size
        /// </summary>
        private const int DefaultMinimumRunsForReporting = 2;

        /// <summary>
        /// The default radius of turn smoothing level
        /// </summary>
        private const int DefaultRadiusOfTurnSmoothingLevel = 1;

        /// <summary>
        /// The default lateral acceleration smoothing level
        /// </summary>
        private const int DefaultLateralAccelerationSmoothingLevel = 1;

        private const bool SEND_REPORT_TO_EXTERNAL_RDL = false;

        private List<MiningCornerAnalysisCustomReportData> customReportData;

        private List<MiningCornerAnalysisReportData> reportDataSet;

        #endregion Private Members

        #region Test Data Collection and Calculation

        /// <summary>
        /// The test run has been initiated using the format statement
        /// </summary>
        /// <param name="testSetupId">Test Setup ID this belongs to</param>
        /// <param name="testRun">The run that was initiated</param>
        /// <param name="lineResult">The line result the run that was initiated</param>
        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunInitiated(string testSetupId, MiningCornerAnalysisTestResult testRun, LineResult? lineResult)
        {
            base.TestRunInitiated(testSetupId, testRun, lineResult);

            testStarted = true;
            startHeading = null;
            maximumVehicleWeightSample = null;
            // A fresh channel is created for each run, in pounds when speed is shown in mph and in
            // kilograms otherwise.
            vehicleWeightChannel = new MelmevoChannel(VehicleWeightChannelName, 0.0, HasImperialUnit ? MassUnit.Pounds.LocalisedString() : MassUnit.Kilograms.LocalisedString());

            radiusOfTurnSmoother = null;
            lateralAccelerationSmoother = null;
        }
#endif

        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SampleReceivedPreProcess(Sample currentSample)
        {
            base.SampleReceivedPreProcess(currentSample);

            // The heading is null when the sample carries none. The first non-null heading after
            // the test starts becomes the reference.
            var heading = (double?)currentSample.GetHeading();

            if (testStarted)
            {
                // Until a heading arrives, startHeading keeps being re-seeded from each sample,
                // and the change is reset to zero.
                if (!startHeading.HasValue)
                {
                    startHeading = heading;
                    headingChange = 0;
                }

                if (startHeading.HasValue && heading.HasValue)
                {
                    var difference = AngleDegrees.DifferenceBetween(startHeading.Value, heading.Value, true);
                    // Only the largest deviation from the start heading is kept, so the channel
                    // value never decreases during a run.
                    if (difference > headingChange)
                    {
                        headingChange = difference;
                    }
                }
            }
            else
            {
                // -1 in the heading-change channel marks samples outside a running test.
                headingChange = -1;
            }

            // This throws if the plugin channel is missing from the sample, because Find returns
            // null. ChannelsComputedByPlugin declares that channel.
            currentSample.CanChannels.Channels.Find(c => string.Equals(c.Name, HeadingChangeChannelName)).Value = headingChange;

            radiusOfTurnChannel = currentSample.CanChannels.Channels.Find(c => string.Equals(c.Name, "Radius of turn"));
            if (radiusOfTurnChannel != null)
            {
                // The smoothers are created on first use with the current settings.
                // TestRunInitiated sets them back to null, so each run starts with an empty window
                // and picks up changed smoothing levels.
                radiusOfTurnSmoother =
                    radiusOfTurnSmoother ??
                    new WindowsmoothFilter((MySetting as MiningCornerAnalysisSettings)?.RadiusOfTurnSmoothingLevel ?? DefaultRadiusOfTurnSmoothingLevel);

                smoothedRadiusOfTurnChannel =
                    currentSample.CanChannels.Channels.Find(c => string.Equals(c.Name, SmoothedRadiusOfTurnChannelName));
                if (smoothedRadiusOfTurnChannel != null)
                {
                    // While the filter window is still filling, GetNextValue can return null. The
                    // raw value is then used.
                    smoothedRadiusOfTurnChannel.Value = radiusOfTurnSmoother.GetNextValue(radiusOfTurnChannel.Value) ??
                                                        radiusOfTurnChannel.Value;
                }
            }

            lateralAccelerationChannel = currentSample.CalculatedChannels.Channels.Find(c => string.Equals(c.Name, "Lateral acceleration"));
            if (lateralAccelerationChannel != null)
            {
                lateralAccelerationSmoother =
                    lateralAccelerationSmoother ??
                    new WindowsmoothFilter((MySetting as MiningCornerAnalysisSettings)?.LateralAccelerationSmoothingLevel ?? DefaultLateralAccelerationSmoothingLevel);

                smoothedLateralAccelerationChannel =
                    currentSample.CanChannels.Channels.Find(c => string.Equals(c.Name, SmoothedLateralAccelerationChannelName));
                if (smoothedLateralAccelerationChannel != null)
                {
                    smoothedLateralAccelerationChannel.Value = lateralAccelerationSmoother.GetNextValue(lateralAccelerationChannel.Value) ??
                                                               lateralAccelerationChannel.Value;
                }
            }

        }
#endif

        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SessionInitiated(PluginLevelSessionInfo session)
        {
            base.SessionInitiated(session);
            reportDataSet = null;
            customReportData = null;
        }
#endif

        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void SampleReceived(Sample sample)
        {
            base.SampleReceived(sample);

            if (!testStarted)
            {
                return;
            }

            // The weight maximum is tracked against the previous processed sample, so the current
            // sample is considered on the next call.
            TestSetup.GetChannelSampleMinMax(PreviousProcessedSample, vehicleWeightChannel, TestSetup.ChannelMinMax.MaxValue, ref maximumVehicleWeightSample);
        }
#endif

        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunCompleted(string testSetupId, MiningCornerAnalysisTestResult testRunToBePopulated)
        {
            var mcas = MySetting as MiningCornerAnalysisSettings;

            // Session data is taken from the last grid area, which holds the session being
            // recorded, not from the selected area.
            var sessionData = resultGridAreas[resultGridAreas.Count - 1].SessionData as MiningCornerAnalysisSessionData;

            // The gate name is the text between the first pair of brackets, with a "Corner_"
            // prefix removed. For example, "Gate (Corner_A3)" gives "A3". Text without brackets is
            // returned unchanged.
            string GetGateName(string input)
            {
                var splitResult = input.Split('(', ')');
                if (splitResult.Length > 1)
                {
                    return splitResult[1].Replace("Corner_", string.Empty);
                }
                return input;
            }

            testStarted = false;
            // The state is set to Unloaded first, so every completed run has a state even when no
            // weight data exists.
            testRunToBePopulated.State = StateUnloaded;

            var  maxVehicleWeight = maximumVehicleWeightSample?.CanChannels.Channels.Find(c => c.Equals(vehicleWeightChannel));
            if (maxVehicleWeight != null && sessionData != null)
            {
                if ( sessionData.EmptyVehicleWeight.HasValue)
                {
                    // A run is marked Loaded when the heaviest vehicle weight seen is more than
                    // 10% above the session's empty weight. For example, with an empty weight of
                    // 100000, a peak of 110001 is Loaded and 110000 stays Unloaded. Without a
                    // weight sample or an empty weight, the run stays Unloaded.
                    if(maxVehicleWeight.Value > sessionData.EmptyVehicleWeight.Value * 1.1)
                    {
                        testRunToBePopulated.State = StateLoaded;
                    }
                }
            }

            var accelerationItems = new List<AccelerationItem>();
            if (mcas != null)
            {
                // Limits are ordered from the highest acceleration down. This is the same ordering
                // used for the dynamic grid columns, so values and columns line up.
                accelerationItems = new List<AccelerationItem>(
                    mcas.AccelerationLimits
                        .ToList()
                       .OrderByDescending(x => x.Acceleration)
                    .Distinct()
                    .Select(x => new AccelerationItem(x.Key, x.Acceleration)));
            }

            testRunToBePopulated.Corner = $"{GetGateName(testRunToBePopulated.TestConditionResult.StartOfTest.Description)}-{GetGateName(testRunToBePopulated.TestConditionResult.EndOfTest.Description)}";
            // This is the gate speed. It is replaced below by the speed at the detected corner
            // start when a corner is found.
            testRunToBePopulated.StartSpeed = testRunToBePopulated.TestConditionResult.StartOfTest.SpeedKmh;

            var turnSamples = testRunToBePopulated.GetSamplesInTestRange();

            // Min and Max over the whole gate range throw if the range is empty. They also throw
            // if a sample has no "Longitudinal acceleration" channel, because Find then returns
            // null.
            testRunToBePopulated.MinimumLongitudinalAcceleration = turnSamples.Min(x => x.CalculatedChannels.Channels.Find(c => string.Equals(c.Name, "Longitudinal acceleration")).Value);
            testRunToBePopulated.MaximumLongitudinalAcceleration = turnSamples.Max(x => x.CalculatedChannels.Channels.Find(c => string.Equals(c.Name, "Longitudinal acceleration")).Value);

            // Fewer than five samples between the gates are treated as too short to find a corner.
            // Such runs keep only the gate name, gate start speed, longitudinal extremes, load
            // state and acceleration-limit values.
            if (turnSamples.Count >= 5)
            {
                var turnStartHeading = turnSamples.First().StandardChannels.Channels
                    .Find(c => c.StandardChannel == VBoxChannel.Heading).Value;

                var turnFinishHeading = turnSamples.Last().StandardChannels.Channels
                    .Find(c => c.StandardChannel == VBoxChannel.Heading).Value;

                // The corner starts at the first sample whose heading differs from the first
                // sample in the gate range by more than StartOfCornerDeviation (default 5
                // degrees). FindIndex returns -1 when no sample qualifies, and Skip(-1) then
                // starts from the first sample.
                var startOfTurnIndex = turnSamples.FindIndex(s =>
                    AngleDegrees.DifferenceBetween(s.StandardChannels.Channels
                        .Find(c => c.StandardChannel == VBoxChannel.Heading).Value, turnStartHeading, true) >(mcas?.StartOfCornerDeviation ?? DefaultHeadingChange));


                // The corner ends at the last sample whose heading differs from the final heading
                // by more than the same deviation, so a straight run-out after the turn is
                // excluded. When no sample qualifies this is -1 and the selection comes out empty.
                var endOfTurnIndex = turnSamples.FindLastIndex(s =>
                    AngleDegrees.DifferenceBetween(s.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading).Value, turnFinishHeading, true) > (mcas?.StartOfCornerDeviation ?? DefaultHeadingChange));

                // TakeWhile stops at the first sample past endOfTurnIndex. If the end index is
                // before the start index, nothing is taken and all corner measurements are
                // skipped. IndexOf uses the position in the full gate range, not the position in
                // the skipped sequence.
                var selectedTurnSamples = turnSamples.Skip(startOfTurnIndex).TakeWhile(s => turnSamples.IndexOf(s) <= endOfTurnIndex).ToList();

                if (selectedTurnSamples.Any())
                {
                    // The turn direction is decided by majority sign of the smoothed lateral
                    // acceleration: more positive samples means left, more negative means right.
                    // Zero samples count for neither side.
                    var positives = selectedTurnSamples.Count(s => s.CanChannels.Channels.Find(c => string.Equals(c.Name, SmoothedLateralAccelerationChannelName)).Value > 0);
                    var negatives = selectedTurnSamples.Count(s => s.CanChannels.Channels.Find(c => string.Equals(c.Name, SmoothedLateralAccelerationChannelName)).Value < 0);

                    var turnDirection = TurnDirection.Unknown;

                    if (positives > negatives)
                    {
                        turnDirection = TurnDirection.Left;
                    }
                    else
                    {
                        if (negatives > positives)
                        {
                            turnDirection = TurnDirection.Right;
                        }
                    }

                    testRunToBePopulated.StartSpeed = selectedTurnSamples.First().StandardChannels.Channels
                        .Find(c => c.StandardChannel == VBoxChannel.Speed).Value;

                    testRunToBePopulated.EndSpeed = selectedTurnSamples.Last().StandardChannels.Channels
                        .Find(c => c.StandardChannel == VBoxChannel.Speed).Value;

                    var speedsInCorner = selectedTurnSamples
                        .Select(x => new SpeedKilometresPerHour(x.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value)).ToList();

                    testRunToBePopulated.MinimumSpeed = speedsInCorner.Min();
                    testRunToBePopulated.MaximumSpeed = speedsInCorner.Max();
                    testRunToBePopulated.AverageSpeed = speedsInCorner.Average(x => (double)x);

                    // The mean time step between consecutive corner samples is passed on as
                    // gridDistance. Each step is rounded to 3 decimals first, so sampling jitter
                    // below a millisecond is dropped. For example, steps of 0.1, 0.1 and 0.1 s
                    // give 0.3 / 3 = 0.1. A single-sample corner divides by zero, and in double
                    // arithmetic that gives NaN rather than an exception.
                    int count = selectedTurnSamples.Count();
                    double sum = 0.0;
                    for (var q = 1; q < count; q++)
                    {
                        sum += Math.Round(selectedTurnSamples[q].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time).Value - selectedTurnSamples[q - 1].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time).Value, 3);
                    }
                    double gridDistance = sum / (count - 1);

                    // Only positive smoothed radii are kept. If none are positive, the radius
                    // values are left unset.
                    var radius = selectedTurnSamples
                        .Select(s => s.CanChannels.Channels
                            .Find(c => string.Equals(c.Name, SmoothedRadiusOfTurnChannelName))).Where(x => x.Value > 0);

                    if (radius.Any())
                    {
                        testRunToBePopulated.AverageRadiusOfTurn = radius.Average(x => x.Value);
                        testRunToBePopulated.MinimumRadiusOfTurn = radius.Min(x => x.Value);
                        testRunToBePopulated.MaximumRadiusOfTurn = radius.Max(x => x.Value);
                    }

                    Sample sampleOfMaxLateralAcceleration = null;
                    // Seeded with Double.MinValue, so the first sample that has the channel always
                    // becomes the current maximum. The comparison uses magnitude, but the stored
                    // maximum below keeps its original sign.
                    var maxLateralAcceleration = Double.MinValue;
                    foreach (var sample in selectedTurnSamples)
                    {
                        var lateral = sample.CanChannels.Channels.Find(c => string.Equals(c.Name, SmoothedLateralAccelerationChannelName));
                        if (lateral != null)
                        {
                            var absoluteValue = Math.Abs(lateral.Value);
                            if (absoluteValue > maxLateralAcceleration)
                            {
                                maxLateralAcceleration = absoluteValue;
                                sampleOfMaxLateralAcceleration = sample;
                            }
                        }
                    }

                    testRunToBePopulated.SpeedAtMaxmimumLateralAcceleration = sampleOfMaxLateralAcceleration?.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed).Value ?? 0;
                    testRunToBePopulated.MaximumLateralAcceleration = sampleOfMaxLateralAcceleration?.CanChannels.Channels.Find(c => string.Equals(c.Name, SmoothedLateralAccelerationChannelName)).Value ?? 0;
                    testRunToBePopulated.AverageLateralAcceleration = selectedTurnSamples
                        .Select(s => s.CanChannels.Channels
                            .Find(c => string.Equals(c.Name, SmoothedLateralAccelerationChannelName))).Average(x => x.Value);

                    // An Unknown direction, which happens when the counts are equal, is reported
                    // as left, because only Right maps to the right-turn text.
                    testRunToBePopulated.TurnDirection = turnDirection == TurnDirection.Right ? Resources.Results_TurnRight : Resources.Results_TurnLeft;

                    Sample minRadSample = null;

                    // it could be little rounding inaccuracy so we use a small epsilon value here.
                    if (Maths.Compare(testRunToBePopulated.MinimumRadiusOfTurn, 0.0d, 0.00000000001) != ValueIs.Equal)
                    {
                        // The minimum radius is found again by searching for the first sample
                        // whose smoothed radius matches it within the epsilon, so the speed at the
                        // tightest point can be read. This lookup is skipped when the minimum
                        // radius is zero.
                        minRadSample = selectedTurnSamples.First(s =>
                            Maths.Compare(
                                s.CanChannels.Channels.Find(c =>
                                    string.Equals(c.Name, SmoothedRadiusOfTurnChannelName)).Value,
                                testRunToBePopulated.MinimumRadiusOfTurn, 0.00000000001) == ValueIs.Equal);

                        testRunToBePopulated.MinimumRadiusOfTurnSpeed = minRadSample.StandardChannels.Channels
                            .Find(c => c.StandardChannel == VBoxChannel.Speed).Value;
                    }

                    // The first run that yields corner samples also puts the per-sample report
                    // type first in the report order. Sample data builds up across runs until the
                    // session is re-initiated.
                    if (customReportData == null)
                    {
                        ReportFirst = typeof(MiningCornerAnalysisReportData);
                        customReportData = new List<MiningCornerAnalysisCustomReportData>();
                    }
                    customReportData.AddRange(selectedTurnSamples.Select(
                        i => new MiningCornerAnalysisCustomReportData(
                            new ReportHeaderBase<MiningCornerAnalysisSessionData, MiningCornerAnalysisSettings>(
                                SelectedGridArea.SessionData as MiningCornerAnalysisSessionData,
                                MySetting as MiningCornerAnalysisSettings,
                                () => CustomReportTitle),
                            selectedTurnSamples[selectedTurnSamples.IndexOf(i)].CanChannels.Channels.Find(c => string.Equals(c.Name, SmoothedLateralAccelerationChannelName)).Value,
                            selectedTurnSamples[selectedTurnSamples.IndexOf(i)].CalculatedChannels.Channels.Find(c => string.Equals(c.Name, "Longitudinal acceleration")).Value,
                            GetFractionalDigits(selectedTurnSamples[selectedTurnSamples.IndexOf(i)].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude).Value / 60),
                            GetFractionalDigits(selectedTurnSamples[selectedTurnSamples.IndexOf(i)].StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude).Value / 60),
                            testRunToBePopulated.GroupingKey,
                            testRunToBePopulated.TurnDirection,
                            testRunToBePopulated.Run,
                            mcas?.MinimumRunsForReporting ?? DefaultMinimumRunsForReporting)));

                    if (mcas != null)
                    {
                        // The TyreInfos, SpeedRadiusEntries and counters are set on a shared
                        // singleton, so they are assigned again for each run using the current
                        // settings.
                        CornerCalculations.Instance.UnbankedCornerInfo = mcas.TyreInfos.ToList();

                        CornerCalculations.Instance.CalculateAccelerationViolations(selectedTurnSamples, ref accelerationItems, SmoothedLateralAccelerationChannelName, gridDistance);

                        // Superelevation is only suggested when some samples exceed a limit.
                        // Otherwise the column is left blank.
                        if (CornerCalculations.Instance.CountSamplesAboveLimit(selectedTurnSamples, SmoothedLateralAccelerationChannelName, gridDistance) > 0)
                        {
                            CornerCalculations.Instance.SpeedRadiusEntries = mcas.SpeedRadiusEntries;

                            testRunToBePopulated.CalculatedSuperelevation = CornerCalculations.Instance.CalculateSuperelevationForSpeedAndRadius(
                                testRunToBePopulated.MinimumRadiusOfTurnSpeed,
                                testRunToBePopulated.MinimumRadiusOfTurn).ToString("F2");
                        }
                        else
                        {
                            testRunToBePopulated.CalculatedSuperelevation = string.Empty;
                        }

                        if (minRadSample != null)
                        {
                            testRunToBePopulated.MaxSpeedAt0 = CornerCalculations.Instance.CalculateSpeedForRadius(
                                testRunToBePopulated.MinimumRadiusOfTurn);
                            testRunToBePopulated.MaxSpeedAtX = CornerCalculations.Instance.CalculateSpeedFromSuperelevationAndRadius(
                                mcas.MaximumSiteSuperelevation,
                                testRunToBePopulated.MinimumRadiusOfTurn);
                        }
                    }
                }
            }

            testRunToBePopulated.AccelerationLimitValues = new List<KeyValuePair<string, double>>(accelerationItems.Select(x => new KeyValuePair<string, double>(x.Key, x.Value)));

            base.TestRunCompleted(testSetupId, testRunToBePopulated);
        }
#endif

        internal Type ReportFirst { get; set; }

        protected override IEnumerable<Type> ReportDatabaseTypes
        {
            get
            {
                string pluginNameSpace = GetType().Namespace;
                var allTypes = GetType().Assembly
                    .GetTypes()
                    .Where(c => c.IsSubclassOf(typeof(ReportDataBase)) && c.Namespace == pluginNameSpace)
                    .ToList();

                // The chosen report type is moved to the front, so it is generated before the
                // other types. GetReportDataSet relies on this: the per-sample report reads
                // reportDataSet for the map images.
                if (ReportFirst != null && allTypes.Contains(ReportFirst))
                {
                    allTypes.Remove(ReportFirst);
                    allTypes.Insert(0, ReportFirst);
                }

                return allTypes;
            }
        }

        /// <summary>
        /// This writes the report data to an RDL file on a thread-pool thread. If the destination
        /// file does not exist, the source template is copied first. The append flag controls
        /// whether the existing data sources are reset before writing.
        /// </summary>
        private void SendToExternalReport(IEnumerable<ReportDataBase> reportData, bool performAction, string sourceFilename = "", string destinationFilename = "", bool append = false)
        {
            if (!performAction)
            {
                return;
            }

            if (string.IsNullOrEmpty(sourceFilename))
            {
                sourceFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "raw-rdlc.rdl");
            }
            if (string.IsNullOrEmpty(destinationFilename))
            {
                destinationFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MiningCornerAnalysis.rdl");
            }

            ThreadPool.QueueUserWorkItem(x =>
            {
                if (!File.Exists(destinationFilename))
                {
                    File.Copy(sourceFilename, destinationFilename);
                }

                ReportDataSerializer.Instance.ResetDataSources = append == false;
                ReportDataSerializer.Instance.WriteToRdl(reportData, destinationFilename);
            });
        }

        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override IEnumerable<ReportDataBase> GetReportDataSet(Type reportDataBaseType, ReportHeaderBase header)
        {
            var mcas = MySetting as MiningCornerAnalysisSettings;

            var groupingKey = mcas?.MinimumRunsForReporting ?? DefaultMinimumRunsForReporting;
            if (reportDataBaseType == typeof(MiningCornerAnalysisReportData))
            {
                reportDataSet = new List<MiningCornerAnalysisReportData>();

                if (SelectedGridArea == null 
                    || !SelectedGridArea.Results.Any())
                {
                    return reportDataSet;
                }

                // Selected non-aggregate rows are reported when any are selected. Otherwise all
                // non-aggregate rows are reported.
                IEnumerable<MiningCornerAnalysisTestResult> results = SelectedGridArea.Results.Any(r => !r.IsAggregateRow && r.IsSelected)
                    ? SelectedGridArea.Results.Where(r => !r.IsAggregateRow && r.IsSelected)
                    : SelectedGridArea.Results.Where(r => !r.IsAggregateRow);

                reportDataSet.AddRange(results.Select(result => (MiningCornerAnalysisReportData)Activator.CreateInstance(reportDataBaseType, header, result, null)));

                // A corner group, made of grouping key and direction, is only reported when it has
                // at least MinimumRunsForReporting distinct runs (default 2). Smaller groups are
                // removed from the data set.
                List<IGrouping<string, MiningCornerAnalysisReportData>> groupedReportData = reportDataSet.GroupBy(r => r.GroupingKey + r.TurnDirection)
                    .Where(p => p.Select(c => c.Run).Distinct().Count() >= groupingKey).ToList();
                reportDataSet.RemoveAll(d => !groupedReportData.Select(g => g.Key).ToList().Contains(d.GroupingKey + d.TurnDirection));

                header.ChildrenReportDataRowList.AddRange(reportDataSet);

                reportDataSet.ForEach(x => x.LogRate = $"{LogRate ?? 0 }Hz");

                SendToExternalReport(reportDataSet, SEND_REPORT_TO_EXTERNAL_RDL);

                return reportDataSet;
            }

            List<MiningCornerAnalysisCustomReportData> specificCustomReportData;
            if (customReportData != null)
            {
                if (SelectedGridArea.Results.Any(r => !r.IsAggregateRow && r.IsSelected))
                {
                    List<int> selectedRuns = SelectedGridArea.Results.Where(r => !r.IsAggregateRow && r.IsSelected)
                        .Select(r => r.Run).ToList();
                    specificCustomReportData =
                        customReportData.Where(c => selectedRuns.Contains(c.Run)).ToList();
                }
                else
                {
                    specificCustomReportData = customReportData;
                }
            }
            else
            {
                return new List<MiningCornerAnalysisCustomReportData>();
            }

            var customReportItems =
                new List<MiningCornerAnalysisCustomReportData>();

            // Per-sample data is grouped by grouping key and state, using the same run-count
            // threshold as the summary report.
            var groupedCustomReportItems = specificCustomReportData.GroupBy(i => i.GroupingKey+i.State)
                .Where(p => p.Select(c => c.Run).Distinct().Count() >= groupingKey).ToList();

            // Per-sample items are only returned when summary data exists, because each item takes
            // its map image from that summary data. Without it the list stays empty.
            if (reportDataSet != null && reportDataSet.Any())
            {
                var mapImages = new Dictionary<string, string>();
                var reportDataByKey = reportDataSet.GroupBy(r => r.GroupingKey).ToList();
                reportDataByKey.Select(g => g.Key).ToList().ForEach(k => {
                    mapImages.Add(k, string.Empty);
                });
                // Each grouping key uses the run image of the first summary row for that key.
                reportDataByKey.ForEach(x => mapImages[x.Key] = x.Distinct().First().RunImage);
                groupedCustomReportItems.ForEach(customReportItems.AddRange);
                // Items whose grouping key has no summary row, for example when that corner was
                // filtered out of the summary, get no image.
                customReportItems.ForEach(x => x.RunImage = mapImages.TryGetValue(x.GroupingKey, out var image) ? image : string.Empty);
            }

            SendToExternalReport(customReportItems, SEND_REPORT_TO_EXTERNAL_RDL, append: true);
            return customReportItems;
        }
#endif

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                yield return
                    new PluginDefinedChannel(new MelmevoChannel(HeadingChangeChannelName, 0, VBoxChannel.None,
                        "degrees"), null, true);

                yield return
                    new PluginDefinedChannel(new MelmevoChannel(SmoothedRadiusOfTurnChannelName, 0, VBoxChannel.None,
                        "m"));

                yield return
                    new PluginDefinedChannel(new MelmevoChannel(SmoothedLateralAccelerationChannelName, 0, VBoxChannel.None,
                        "g"));
            }
        }

        /// <summary>
        /// Callback when the test run has been reset to inactive, i.e. wasn't properly started or got aborted
        /// </summary>
        /// <param name="testRun">the test result that has been reset</param>
        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override void TestRunWasReset(MiningCornerAnalysisTestResult testRun)
        {
            testStarted = false;
            startHeading = null;
            base.TestRunWasReset(testRun);
        }
#endif

        #endregion Test Data Collection and Calculation

        #region Test Results Grid

        /// <summary>
        /// Retrieves an instance of a ReportHeaderBase class to contain test configuration details and other essential information for a report.
        /// </summary>
        /// <returns>the ReportHeader as defined in the PluginBase project</returns>
        // A hook of the earlier view-model generation: MiningCornerAnalysisService does this work in this one.
#if EARLIER_VIEWMODEL_HOOKS
        protected override ReportHeaderBase FetchReportHeader()
        {
            var settings = this.MySetting as MiningCornerAnalysisSettings;
            return new MiningCornerAnalysisReportHeader(this.GetSessionDataList<MiningCornerAnalysisSessionData>(), () =>
            {
                return Resources.Report_Title;
            }, settings);
        }
#endif

        /// <summary>
        /// A collection of additional columns that this plugin wishes to show in the test results grid
        /// </summary>
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                if (MySetting is MiningCornerAnalysisSettings mcas)
                {
                    if(mcas.AccelerationLimits != null)
                    {
                        // Distinct is applied after ordering. Column order numbers start at 100,
                        // which places the limit columns after the fixed ones.
                        var ordered = mcas.AccelerationLimits.OrderByDescending(x => x.Acceleration).Distinct().ToList();
                        foreach (var accelerationLimit in ordered)
                        {
                            yield return new TestConfigBasedColumnInfo(accelerationLimit.Key, ParameterUnitType.Regular,
                                new ResultColumnAttribute(100 + ordered.IndexOf(accelerationLimit)), accelerationLimit.CaptionMapper, true);
                        }
                    }

                    // The caption of the maximum-speed column includes the site superelevation
                    // formatted as a percentage.
                    var xPercentTitle = new ResourceMapper(typeof(Resources),
                        CalculatedMaximumSpeedColumnKey, mcas.MaximumSiteSuperelevation.ToString("%"));

                    yield return
                        new TestConfigBasedColumnInfo(CalculatedMaximumUnbankedSpeedColumnKey, ParameterUnitType.Speed, new ResultColumnAttribute(10),
                            new ResourceMapper(typeof(Resources), CalculatedMaximumUnbankedSpeedColumnKey));

                    yield return
                        new TestConfigBasedColumnInfo(CalculatedMaximumSpeedColumnKey, ParameterUnitType.Speed, new ResultColumnAttribute(11),
                            xPercentTitle);
                }
            }
        }

        #endregion Test Results Grid

        public MiningCornerAnalysisViewModel()
        {
        }

        public override bool CanShowReport
        {
            get
            {
                return true;
            }
        }

        internal static string ExtractGateName(string input)
        {
            var splitResult = input.Split('(', ')');
            if (splitResult.Length > 1)
            {
                return splitResult[1].Replace("Corner_", string.Empty);
            }
            return input;
        }

        /// <summary>
        /// This returns digits 3 and 4 of the fractional part, in units of 0.01, rounded to 4
        /// decimals. For example, 12.345678 becomes 1234.5678, its fraction 0.5678 times 100 gives
        /// 56.78.
        /// </summary>
        internal static double GetFractionalDigits(double i)
        {
            i = i * 100;
            return Math.Round(((i - Math.Truncate(i)) * 100), 4);
        }

        const string StateLoaded = "Loaded";
        const string StateUnloaded = "Unloaded";

        private const string CustomReportTitle = "Acceleration";
    }
}

/*
 * Drives coastdown road-load testing. For each record it derives extra channels: heading
 * deviation, force from longitudinal acceleration, calibrated relative wind, head and cross wind,
 * and a trigger flag. It also builds one condition set per decelerating speed range and keeps
 * per-run state on the view model, which TestRunInitiated, TestRunCompleted, TestRunWasReset and
 * the scan start and finish callbacks set and clear. For reporting, selected runs are chained
 * across categories and cut into continuous time segments, then exported with calibration
 * segments, reduced and solved for road-load coefficients, which are converted to user units.
 * OverallTestSummary stores per-range average overlap forces on the session data, and
 * ValidateOverlappingRegion reads them to colour the category connectors.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.BaseClasses;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    /// <summary>
    /// Handles the processing of coastdown WLTP tests.
    /// </summary>
    public class CoastDownWLTPService : TestServiceBase<CoastdownWLTPTestViewModel, CoastdownWLTPTestResult, CoastdownWLTPLineResult>
    {
        #region Members

        /// <summary>
        /// One converter shared by all instances; CalculateSpeedForce uses it to turn the km/h
        /// speed limits into the units of the force loop.
        /// </summary>
        private static SpeedUnitConverter speedConverter = new SpeedUnitConverter();

        #endregion Members

        #region Override Methods

        protected override void OnPluginInitialise(CoastdownWLTPTestViewModel plugin)
        {
            // The base class runs first; the list is then created here so that later Clear, Add
            // and Count calls on SpeedsInTimeRange never see null.
            base.OnPluginInitialise(plugin);
            // Starts empty; OnRecordReceivedAfterTestProcess fills it as a sliding window of
            // recent speeds, and run start and completion clear it.
            plugin.SpeedsInTimeRange = new List<double>();
        }

        /// <summary>
        /// Tells the session which recorded channels each plugin-defined channel is computed from,
        /// so those sources are loaded and grouped with the derived value. A case can yield zero,
        /// one or two channels.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, CoastdownWLTPTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            // Cast once for the named cases; the default branch repeats the cast inline.
            var settings = (CoastDownWLTPSettings)plugin.MySetting;
            switch (pluginChannel.Channel.Name)
            {
                // Both heading deviations are computed from the GPS heading only.
                case "DirectionDeviation":
                case "DirectionDifferenceFromFirstRun":
                    yield return session.GetSessionChannelInfo(VBoxChannel.Heading, plugin);
                    break;

                // Force is longitudinal acceleration scaled by mass in OnRecordReceivedPreProcess,
                // so acceleration is its only channel dependency.
                case "Force":
                    yield return session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
                    break;

                // When no trigger channel is configured, or the session cannot resolve it, nothing
                // is yielded and the trigger flag has no source channel.
                case "TriggerChannelOnOff":
                    if (settings.TriggerChannel != null && !settings.TriggerChannel.IsEmpty)
                    {
                        var c = session.GetSessionChannelInfo(settings.TriggerChannel.Channel, plugin);
                        if (c != null)
                        {
                            yield return c;
                        }
                    }
                    break;

                // Head wind, cross wind and the relative wind magnitude all come from the wind
                // speed and wind direction pair, so each configured channel of the pair is
                // yielded.
                case "Relative_WindSpeed":
                case "HeadWind":
                case "CrossWind":
                    if (settings.RelativeWindSpeedChannel != null && !settings.RelativeWindSpeedChannel.IsEmpty)
                    {
                        yield return session.GetSessionChannelInfo(settings.RelativeWindSpeedChannel.Channel, plugin);
                    }
                    if (settings.RelativeWindDirectionChannel != null && !settings.RelativeWindDirectionChannel.IsEmpty)
                    {
                        yield return session.GetSessionChannelInfo(settings.RelativeWindDirectionChannel.Channel, plugin);
                    }
                    break;

                default:
                    // Matches the calibrated copies named "<source>_Calibrated". When the wind
                    // speed channel is unset, the comparison string is just "_Calibrated", so only
                    // a channel with exactly that name matches.
                    if (pluginChannel.Channel.Name == (((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel?.Channel?.Name ?? string.Empty) + "_Calibrated")
                    {
                        SessionChannelInfo c = session.GetSessionChannelInfo(((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel, plugin);
                        yield return c;
                    }
                    else if (pluginChannel.Channel.Name == (((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel?.Channel?.Name ?? string.Empty) + "_Calibrated")
                    {
                        SessionChannelInfo c = session.GetSessionChannelInfo(((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel, plugin);
                        yield return c;
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds the plugin's derived channels to each incoming record before the base class
        /// processes it. The base call is made last, so every value written here is already on the
        /// record when the base code runs.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(CoastdownWLTPTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            // Heading deviations and force are computed only for GNSS group records; the wind and
            // trigger steps below run for any record in the matching channel group.
            if (record is GNSSGroupChannelsRecord gpsRecord)
            {
                //calculate the direction deviation.
                var actualDirection = 0.0;
                // TestStartedHeading is set only between TestRunInitiated and completion or reset.
                // Outside a run the deviation is written as 0.
                if (plugin.TestStartedHeading != null)
                {
                    var heading = gpsRecord.GetGpsHeading(plugin);
                    if (heading != null)
                    {
                        // The absolute difference is folded into 0..180 degrees. Example: heading
                        // 350 and start heading 10 give 340, which becomes 360 - 340 = 20.
                        actualDirection = Math.Abs(heading.Value - plugin.TestStartedHeading.Value);

                        if (actualDirection > 180)
                        {
                            actualDirection = 360 - actualDirection;
                        }
                    }
                }
                // The channel is always written on GNSS records, with 0 when no heading is
                // available, so conditions that read it have a value on every GPS record.
                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDeviation", actualDirection), plugin, false);

                //calculate the direction Deviation from initial Run.
                var deviation = 0.0;
                // InitialTestHeading is empty until the first run of the scan completes. Until
                // then 0 is written, which passes the "<= 15 degrees" start test in AllTestSetups,
                // so the first run may start in any direction.
                if (plugin.InitialTestHeading != null)
                {
                    var heading = gpsRecord.GetGpsHeading(plugin);
                    if (heading != null)
                    {
                        deviation = Math.Abs(heading.Value - plugin.InitialTestHeading.Value);

                        if (deviation > 180)
                        {
                            deviation = 360 - deviation;
                        }
                    }
                }
                // The start condition accepts values <= 15 or >= 165 degrees on this channel,
                // which allows runs in the same direction as the first run or in the opposite
                // direction.
                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDifferenceFromFirstRun", deviation), plugin, false);

                //Force = ((G * massofSTR)/ SetupPortalConstants.G) * SetupPortalConstants.NewtonMeterPerSeconSquared
                var gForceInG = record.GetChannelValue(ChannelNames.LongitudinalAcceleration, plugin, false);
                // Force needs both an acceleration value and session data carrying the rolling
                // weight. Without either, no Force value is added to this record.
                if (gForceInG.HasValue && plugin?.SelectedGridArea?.SessionData != null)
                {
                    var massInKg = ((CoastdownWLTPSessionData)plugin.SelectedGridArea.SessionData).rollingWeight;
                    // Converts g to metres per second squared and multiplies by the mass in kg,
                    // giving newtons, which CalculateCoefficientsInUserUnit later reads through
                    // Sample.ForceChannel.
                    var force = gForceInG.Value * AccelerationConstants.GToMetresPerSecondSquared * massInKg;
                    record.AddOrModifyChannelValue(session, new MelmevoChannel(Sample.ForceChannel.Name, force), plugin, false);
                }
            }

            // Calibrated wind channels exist only when both the wind speed and wind direction
            // channels are configured.
            if (((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel != null && ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel != null)
            {
                string calibratedWindSpeedChannel = $"{((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.ChannelName}_Calibrated";
                string calibratedWindDirectionChannel = $"{((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.ChannelName}_Calibrated";
                // Works only on records in the same group as the calibrated wind speed channel, so
                // the wind values and the derived channels stay in one record group.
                if (record.IsInSameGroupAsPluginDefinedChannel(calibratedWindSpeedChannel, plugin, session))
                {
                    //Wind Speed Setting values
                    string windSetingsWindspeedchannelName = $"{((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.ChannelName}{CoastdownWLTPWindSpeedAndDirectionCalibration.Instance.ChannelPostFix}";
                    // The calibration step stores corrected values under the source name plus the
                    // calibration's ChannelPostFix. Here they are copied into the "_Calibrated"
                    // channels that the solver and the export read.
                    string windSetingsWindDirectionChannelName = $"{((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.ChannelName}{CoastdownWLTPWindSpeedAndDirectionCalibration.Instance.ChannelPostFix}";

                    //Get the Speed value
                    var windSpeedValue = record.GetChannelValue(windSetingsWindspeedchannelName, plugin, false);
                    // A missing corrected value leaves the calibrated channel unwritten for this
                    // record rather than writing a zero.
                    if (windSpeedValue.HasValue)
                    {
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(calibratedWindSpeedChannel, windSpeedValue.Value), plugin, false);
                    }

                    //Get the direction value
                    var windDirectionValue = record.GetChannelValue(windSetingsWindDirectionChannelName, plugin, false);
                    if (windDirectionValue.HasValue)
                    {
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(calibratedWindDirectionChannel, windDirectionValue.Value), plugin, false);
                    }

                    // Head, cross and relative wind are derived only when both corrected values
                    // are present on the record.
                    if (windSpeedValue != null && windDirectionValue != null)
                    {
                        // Uses the plugin's current vehicle speed, not a speed read from this
                        // record.
                        GetHeadAndCrossWind(plugin.CurrentSpeed, windSpeedValue.Value, windDirectionValue.Value, out double headWindKmh, out double crossWindKmh, out double absoluteWindKmh);
                        record.AddOrModifyChannelValue(session, new MelmevoChannel("HeadWind", headWindKmh), plugin, false);
                        record.AddOrModifyChannelValue(session, new MelmevoChannel("CrossWind", crossWindKmh), plugin, false);
                        record.AddOrModifyChannelValue(session, new MelmevoChannel("Relative_WindSpeed", absoluteWindKmh), plugin, false);
                    }
                }
            }

            // Runs on every record in the trigger channel's group. The previous-record pointer is
            // updated below even when no trigger is required.
            if (record.IsInSameGroupAsPluginDefinedChannel("TriggerChannelOnOff", plugin, session))
            {
                var setting = (CoastDownWLTPSettings)plugin.MySetting;
                // The flag is written only when a trigger is required and a trigger channel is
                // set; otherwise the channel keeps whatever value it had.
                if (setting.RequiresTrigger && !setting.TriggerChannel.IsEmpty)
                {
                    double? triggerValueInUserUnit = null;
                    double? previousTriggerValueInUserUnit = null;

                    //find the value in user unit for given channel.
                    triggerValueInUserUnit = record.GetChannelValue(setting.TriggerChannel.Channel, plugin, false);
                    // The log-header channel and integer channels never read a previous value.
                    // They fall into the exact-match branch below, and only sampled analogue
                    // channels use crossing detection.
                    if (setting.TriggerChannel.StandardChannel != VBoxChannel.Calculated_LogHeader && !setting.TriggerChannel.Channel.IsIntegerChannel() && plugin.PrevRecordInTriggerChannelGroup != null)
                    {
                        previousTriggerValueInUserUnit = plugin.PrevRecordInTriggerChannelGroup.GetChannelValue(setting.TriggerChannel.Channel, plugin, false);
                    }

                    //add channel TriggerChannelOnOff
                    bool isTigeerHit = false;

                    if (triggerValueInUserUnit.HasValue)
                    {
                        // Both the current and the previous values are converted to user units
                        // before they are compared, because TriggerChannelVal is held in user
                        // units.
                        var currentTriggerValue = CommonFunctions.Instance.ConvertToUserUnit(triggerValueInUserUnit.Value, setting.TriggerChannel, false);
                        // With no previous value, only an exact match counts. Example: for an
                        // on/off channel with TriggerChannelVal 1, only a reading of exactly 1
                        // sets the flag.
                        if (!previousTriggerValueInUserUnit.HasValue) //(special case) not to go through a range. for instance On/off Channel type no previous channel value in same group
                        {
                            // For the log-header channel the target is fixed at 1 and the
                            // configured TriggerChannelVal is ignored.
                            if (setting.TriggerChannel.StandardChannel == VBoxChannel.Calculated_LogHeader)
                            {
                                isTigeerHit = currentTriggerValue == 1; //1 => 'ON'
                            }
                            else
                            {
                                isTigeerHit = currentTriggerValue == setting.TriggerChannelVal;
                            }
                        }
                        else
                        {

                            // A hit is an exact match, or a crossing of the target between the
                            // previous and the current record. Example: with a target of 5,
                            // readings 4 then 6 (or 6 then 4) set the flag, but 6 then 7 does not.
                            var previousTriggerValue = CommonFunctions.Instance.ConvertToUserUnit(previousTriggerValueInUserUnit.Value, setting.TriggerChannel, false);

                            if (currentTriggerValue == setting.TriggerChannelVal) //check on both EQUAL values.
                            {
                                isTigeerHit = true;
                            }
                            else if ((previousTriggerValue < setting.TriggerChannelVal) && (currentTriggerValue > setting.TriggerChannelVal)) //going +ve direction.
                            {
                                isTigeerHit = true;
                            }
                            else if ((previousTriggerValue > setting.TriggerChannelVal) && (currentTriggerValue < setting.TriggerChannelVal)) //going -ve direction.
                            {
                                isTigeerHit = true;
                            }
                        }
                    }

                    // Written as 1 or 0. AllTestSetups starts a run when this equals 1 and holds
                    // it when it equals 0.
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("TriggerChannelOnOff", isTigeerHit ? 1 : 0), plugin, false);
                }

                // Remembered for the next record in this group, so crossing detection compares
                // consecutive records of the trigger group only.
                plugin.PrevRecordInTriggerChannelGroup = record;
            }
            base.OnRecordReceivedPreProcess(plugin, session, record);
        }

        /// <summary>
        /// Splits the wind reading into components along and across the direction of travel, with
        /// the vehicle speed subtracted from the along component. All speeds share the unit of the
        /// inputs, named km/h.
        /// </summary>
        private void GetHeadAndCrossWind(double speedKmh, double windSpeedKmh, double windDirectionDegree, out double headWindKmh, out double crossWindKmh, out double absoluteWindKmh)
        {
            // Math.Cos and Math.Sin take radians, so the direction in degrees is converted first.
            double RadianWindDirection = Maths.DegreeToRadian(windDirectionDegree);
            // Example: wind 20 at 60 degrees and vehicle speed 50 give 20 × 0.5 - 50 = -40.
            headWindKmh = (windSpeedKmh * Math.Cos(RadianWindDirection)) - speedKmh;
            crossWindKmh = windSpeedKmh * Math.Sin(RadianWindDirection);
            // The magnitude of the two components. Continuing the example, the cross wind is 20 ×
            // 0.866 ≈ 17.32, and sqrt(1600 + 300) ≈ 43.6.
            absoluteWindKmh = Math.Sqrt(headWindKmh * headWindKmh + crossWindKmh * crossWindKmh);
        }

        /// <summary>
        /// Speed quality check. While a run is active and has not yet failed, the current speed is
        /// compared with the oldest speed kept in a window of SampleRangeLengthForSpeedQuality
        /// records. Once SpeedQualityFailed is set, later records skip the check.
        /// </summary>
        protected override void OnRecordReceivedAfterTestProcess(CoastdownWLTPTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedAfterTestProcess(plugin, session, record);
            // A window length of 0 disables the check; this happens when SpeedQualityTimeRange ×
            // LogRate rounds to 0.
            if (plugin.LastRunInitiated != null && !plugin.LastRunInitiated.SpeedQualityFailed && plugin.SampleRangeLengthForSpeedQuality > 0)
            {
                var setting = (CoastDownWLTPSettings)plugin.MySetting;
                if (setting.SpeedQualityCheck)
                {
                    var currentSpeed = plugin.CurrentSpeed;
                    // Until the window is full, speeds are only collected. Example: at a 10 Hz log
                    // rate with a 2 s range, the window holds 20 speeds.
                    if (plugin.SpeedsInTimeRange.Count == plugin.SampleRangeLengthForSpeedQuality)
                    {
                        // The oldest speed is dropped before the comparison, so the current speed
                        // is compared with the speed recorded length - 1 records earlier (19 in
                        // the example).
                        plugin.SpeedsInTimeRange.RemoveAt(0);
                        // A difference larger than the threshold in either direction fails the
                        // run. Example: a threshold of 0.5 with speeds of 100.0 and 100.6 fails.
                        if (Math.Abs(plugin.CurrentSpeed - plugin.SpeedsInTimeRange[0]) > setting.SpeedQualitySpeedThreshold)
                        {
                            plugin.LastRunInitiated.SpeedQualityFailed = true;
                        }
                    }

                    // Added after the comparison, so the window is back to full length for the
                    // next record.
                    plugin.SpeedsInTimeRange.Add(currentSpeed);
                }
            }
        }

        /// <summary>
        /// Rates a category by counting selected runs in each direction that have a non-zero test
        /// time.
        /// </summary>
        protected override ResultCategoryMode GetResultCategoryMode(CoastdownWLTPTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            var setting = (CoastDownWLTPSettings)plugin.MySetting;
            // Categories that do not match any configured coastdown condition are always rated
            // None.
            var range = setting.CoastDownConditions.FirstOrDefault(c => c.CategoryID == categoryId);
            if (range != null)
            {
                var totalAscendingTests = sessionGrid.ResultItems.Count(c => c.IsSelected && c.Category == range.CategoryID && c.Direction == 1 && c.TestTime.Value != 0);
                var totalDescendingTests = sessionGrid.ResultItems.Count(c => c.IsSelected && c.Category == range.CategoryID && c.Direction == 2 && c.TestTime.Value != 0);
                // True as soon as either direction has at least one run.
                var conditionsViolated = totalAscendingTests > 0 || totalDescendingTests > 0;
                // Complete needs MinimumSets in both directions. Example: with MinimumSets 3,
                // three runs in direction 1 and two in direction 2 give Started.
                if (totalAscendingTests >= setting.MinimumSets && totalDescendingTests >= setting.MinimumSets)
                {
                    return ResultCategoryMode.Complete;
                }
                else if (conditionsViolated)
                {
                    return ResultCategoryMode.Started;
                }
                return ResultCategoryMode.None;
            }

            return ResultCategoryMode.None;
        }

        /// <summary>
        /// Builds one test setup per configured speed range. The setup's Id is the range Id, which
        /// links detected runs back to their category.
        /// </summary>
        protected override List<ITestSetup> AllTestSetups(CoastdownWLTPTestViewModel plugin, SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            var allSetups = new List<ITestSetup>();
            var setting = (CoastDownWLTPSettings)plugin.MySetting;
            foreach (var range in setting.CoastDownConditions)
            {
                // Only decelerating ranges (start speed above end speed) get a setup; any other
                // range is skipped and produces no runs.
                if (range.StartSpeed > range.EndSpeed)
                {
                    var orConditionForSpeed = new Collection<IEvaluatesToBoolean>();

                    // Conditions for passing the overlap speeds shared with neighbouring ranges
                    // are combined with OR. If the range has no neighbours, the OR has no members.
                    var overlapHighSpeed = setting.GetOverlappingHighSpeed(range);
                    if (overlapHighSpeed != null)
                    {
                        orConditionForSpeed.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), overlapHighSpeed.Value, false, interpolateValues: true) { SourceDescription = overlapHighSpeed.Value.ToString() });
                    }

                    var overlapLowSpeed = setting.GetOverlappingLowSpeed(range);
                    if (overlapLowSpeed != null)
                    {
                        orConditionForSpeed.Add(new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), overlapLowSpeed.Value, false, interpolateValues: true) { SourceDescription = overlapLowSpeed.Value.ToString() });
                    }

                    var orConditionForOverlap = new OrCondition(orConditionForSpeed);

                    MelmevoChannel triggerChannels = null;
                    // With a trigger configured, the trigger flag replaces the heading check in
                    // the start and holding conditions.
                    if (setting.RequiresTrigger && !setting.TriggerChannel.IsEmpty)
                    {
                        triggerChannels = new MelmevoChannel("TriggerChannelOnOff", 0);
                    }
                    var speedChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                    // The derived channel from OnRecordReceivedPreProcess: 0..180 degrees away
                    // from the first run's heading.
                    var headingChannelDifference = new MelmevoChannel("DirectionDifferenceFromFirstRun", 0, "degrees");

                    Condition startCondition;
                    // A run ends once the speed falls to or below the range's end speed.
                    Condition endCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(speedChannel, TriggerCondition.LessThanOrEqual, range.EndSpeed, interpolateValues: true) });
                    Condition holdingCondition;
                    // The reset condition fires if the speed rises above the range's start speed.
                    Condition resetCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(speedChannel, TriggerCondition.GreaterThan, range.StartSpeed, interpolateValues: true) });

                    if (triggerChannels == null)
                    {
                        // The start condition needs the speed at or below the start speed and
                        // decreasing, and a heading within 15 degrees of the first run or within
                        // 15 degrees of its reverse. Example: for a 100 to 90 range, a run starts
                        // when the speed drops to 100 while heading within 0..15 or 165..180
                        // degrees of the first run.
                        startCondition = new AndCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(speedChannel, TriggerCondition.ValueLessThanOrEqualAndDecreasing, range.StartSpeed, interpolateValues: true), new TestCondition(speedChannel, TriggerCondition.LessThanOrEqual, range.StartSpeed, interpolateValues: true), new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(headingChannelDifference, TriggerCondition.LessThanOrEqual, 15.0, interpolateValues: true), new TestCondition(headingChannelDifference, TriggerCondition.GreaterThanOrEqual, 165.0, interpolateValues: true) }) }); //case id 13299 resolution
                        // The holding condition is met while the speed is still above the start
                        // speed or while the heading is outside both 15 degree bands, between 15
                        // and 165 degrees.
                        holdingCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(speedChannel, TriggerCondition.GreaterThan, range.StartSpeed, interpolateValues: true), new AndCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(headingChannelDifference, TriggerCondition.GreaterThan, 15.0, interpolateValues: true), new TestCondition(headingChannelDifference, TriggerCondition.LessThan, 165.0, interpolateValues: true) }) });
                    }
                    else
                    {
                        // Trigger version of the start condition: the same speed tests, plus the
                        // trigger flag equal to 1.
                        startCondition = new AndCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(speedChannel, TriggerCondition.ValueLessThanOrEqualAndDecreasing, range.StartSpeed, interpolateValues: true), new TestCondition(speedChannel, TriggerCondition.LessThanOrEqual, range.StartSpeed, interpolateValues: true), new TestCondition(triggerChannels, TriggerCondition.Equal, 1.0, interpolateValues: true) });
                        // Trigger version of the holding condition: the speed above the start
                        // speed or the trigger flag at 0.
                        holdingCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(speedChannel, TriggerCondition.GreaterThan, range.StartSpeed, interpolateValues: true), new TestCondition(triggerChannels, TriggerCondition.Equal, 0.0, interpolateValues: true) });
                    }

                    // The arguments are passed in this order: start, end, holding, overlap OR,
                    // reset, and null for the last parameter.
                    var setup = session.PrepareBasicTestSetup(plugin, startCondition, endCondition, holdingCondition, orConditionForOverlap, resetCondition, null);
                    setup.Id = range.Id;

                    allSetups.Add(setup);
                }
            }
            return allSetups;
        }

        #endregion Override Methods

        #region Custom Value Methods

        /// <summary>
        /// Provides the dashboard "SpeedQuality" value and colour category; every other key goes to
        /// the base class.
        /// </summary>
        protected override object GetCustomGaugeValue(CoastdownWLTPTestViewModel plugin, string key, ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed, bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            valueCategory = DashBoardDataEventArgs.ValueCategory.None;
            // Shows "--" when the check is off or no run can be found for this record.
            if (key == "SpeedQuality")
            {
                if (((CoastDownWLTPSettings)plugin.MySetting).SpeedQualityCheck)
                {
                    CoastdownWLTPTestResult runForSpeedQuality = null;
                    // Online, the run in progress is shown first and then the last finished run,
                    // so the result stays visible after a run completes.
                    if (plugin.IsInOnlineMode)
                    {
                        runForSpeedQuality = plugin.LastRunInitiated ?? plugin.LastRunCompleted;
                    }
                    else
                    {
                        // Offline, the run is found by the record's UTC time falling inside a
                        // result's start and end times, inclusive at both ends.
                        var utcTimeOfSample = record.GetUtcTimeIncludingDay();
                        // Find returns the first match, so when result windows overlap the earlier
                        // list entry wins.
                        runForSpeedQuality = plugin?.SelectedGridArea?.ResultItems?.Find(c => c.StartTime <= utcTimeOfSample && utcTimeOfSample <= c.EndTime) as CoastdownWLTPTestResult;
                    }

                    if (runForSpeedQuality != null)
                    {
                        if (runForSpeedQuality.SpeedQualityFailed)
                        {
                            valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                            return Properties.Resources.SpeedQualityFail;
                        }
                        valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                        return Properties.Resources.SpeedQualityPass;
                    }
                }
                return "--";
            }
            return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
        }

        #endregion Custom Value Methods

        #region Test Run

        /// <summary>
        /// On the first completed run of a scan, fixes the reference heading. It then moves the run
        /// state from "initiated" to "completed" and clears the per-run values before calling the
        /// base class.
        /// </summary>
        protected override void TestRunCompleted(CoastdownWLTPTestViewModel plugin, string testSetupId, CoastdownWLTPTestResult testRun)
        {
            // InitialTestHeading is kept for the rest of the scan; only OnSessionScanFinished
            // clears it.
            if (plugin.InitialTestHeading == null)
            {
                if (plugin.TestStartedHeading != null)
                {
                    var headingAtEndOfTest = testRun.GetGPSHeadingAtEndOfTest();
                    //calculate the avg of heading and assume it to be pointing north (=> there is no degree difference in headings).
                    if (headingAtEndOfTest != null)
                    {
                        // The mean of the start and end headings. Example: 90 and 94 give 92, and
                        // later runs are measured against that value.
                        plugin.InitialTestHeading = (plugin.TestStartedHeading.Value + headingAtEndOfTest.Value) / 2;
                    }
                }

            }
            // Keeps the finished run so the online speed quality gauge can still show it.
            plugin.LastRunCompleted = plugin.LastRunInitiated;
            plugin.LastRunInitiated = null;
            plugin.TestStartedHeading = null;
            // Emptying the window here means the next run's speed check starts from no samples.
            plugin.SpeedsInTimeRange.Clear(); //Reset values of previous run.
            base.TestRunCompleted(plugin, testSetupId, testRun);
        }

        /// <summary>
        /// The base class runs first. Then the speed window is cleared, the run is recorded as in
        /// progress, and the heading at the start is captured for the direction deviation channel.
        /// </summary>
        protected override void TestRunInitiated(CoastdownWLTPTestViewModel plugin, string testSetupID, CoastdownWLTPTestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);
            plugin.SpeedsInTimeRange.Clear(); //Reset values of previous run.
            plugin.LastRunInitiated = testRun;
            // The GPS record currently being processed (index 0); its heading becomes the run's
            // start heading.
            var gpsRecord = GetCurrentProcessedGPSRecord(plugin, 0);
            if (gpsRecord != null)
            {
                plugin.TestStartedHeading = gpsRecord.GetGpsHeading(plugin);
            }
            else
            {
                plugin.TestStartedHeading = null;
            }
        }

        /// <summary>
        /// After a reset there is no run in progress and no start heading, so DirectionDeviation
        /// falls back to 0 and the speed check stops until the next run starts.
        /// </summary>
        protected override void TestRunWasReset(CoastdownWLTPTestViewModel plugin, CoastdownWLTPTestResult testRun)
        {
            base.TestRunWasReset(plugin, testRun);
            // LastRunCompleted is not cleared here, so the gauge can still show the previous
            // finished run.
            plugin.TestStartedHeading = null;
            plugin.LastRunInitiated = null;
        }

        #endregion Test Run

        #region Scan Events

        /// <summary>
        /// The window length is derived once per scan from the log rate, before any records are
        /// received.
        /// </summary>
        protected override void OnSessionScanInitiated(CoastdownWLTPTestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanInitiated(plugin, session);
            var setting = (CoastDownWLTPSettings)plugin.MySetting;
            // Example: a 2.4 s range at 10 Hz rounds to 24 samples; a 0.04 s range at 10 Hz rounds
            // to 0, which disables the check.
            plugin.SampleRangeLengthForSpeedQuality = (int)Math.Round(setting.SpeedQualityTimeRange * session.LogRate); //Determine the number of samples required.
        }

        /// <summary>
        /// Clears the scan-level state, so the next scan picks its own first-run heading.
        /// </summary>
        protected override void OnSessionScanFinished(CoastdownWLTPTestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);
            plugin.InitialTestHeading = null;
            plugin.LastRunInitiated = null;
            plugin.LastRunCompleted = null;
        }

        #endregion Scan Events

        #region Reporting

        /// <summary>
        /// Checks to ensure that the session data and repetition sets are valid to calculate coefficients.
        /// </summary>
        /// <returns>null if validaition succeeds</returns>
        private string ValidateBeforeCalculatingCoEfficients(CoastdownWLTPTestViewModel plugin)
        {
            //Test Setup section
            //<q1> Is Rolling Weight filled in
            //<q2> Is Atmospheric Pressure filled in
            //<q3> Is Frontal Area filled in
            //<q4> Is Test Vehicle Weight filled in

            var sessionData = plugin.SelectedGridArea.SessionData as CoastdownWLTPSessionData;
            // Session data checks run only when the grid's session data is
            // CoastdownWLTPSessionData; otherwise only the run count check below applies.
            if (sessionData != null)
            {
                // Every missing value is collected, so a single message lists all the empty
                // fields.
                List<string> missingData = new List<string>();

                // Maths.Compare against 0 treats a value equal to zero as not filled in.
                if (Maths.Compare(sessionData.RollingWeight, 0) == ValueIs.Equal)
                {
                    missingData.Add(Properties.Resources.RollingWeight.Replace("[/sub]", string.Empty).Replace("[sub]", string.Empty)); //q1
                }
                if (Maths.Compare(sessionData.AtmosphericPressure, 0) == ValueIs.Equal)
                {
                    missingData.Add(Properties.Resources.AtmosphericPressure); //q2
                }
                if (Maths.Compare(sessionData.FrontalArea, 0) == ValueIs.Equal)
                {
                    missingData.Add(Properties.Resources.FrontalArea); //q3
                }
                // The test vehicle weight is checked only when the other fields are present and
                // gravitational drag is enabled.
                if (missingData.Any())
                {
                    return string.Format(Properties.Resources.SessionInfoRequired, string.Join(", ", missingData));
                }
                else if (((CoastDownWLTPSettings)plugin.MySetting).ApplyGravitationalDrag && sessionData.testViehicleWeight == 0)
                {
                    return string.Format(Properties.Resources.SessionInfoRequired, Properties.Resources.TestViehicleWeight.Replace("[/sub]", string.Empty).Replace("[sub]", string.Empty)); //q4
                }
            }

            //Equal number of runs in directions 1 and 2, the same amount in every category, and all categories have results.
            double? count = null;
            // Each category needs at least one selected run in direction 1, the same number in
            // direction 2, and the same count as every other category. Example: categories with
            // 3/3 and 3/3 pass, but 3/3 and 2/2 fail.
            foreach (var cat in plugin.ResultCategoriesAvailable)
            {
                // Aggregate rows and unselected runs are not counted.
                var resultCountCategory1 = plugin.SelectedGridArea.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 1);
                var resultCountCategory2 = plugin.SelectedGridArea.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 2);

                if (resultCountCategory1 == 0 || resultCountCategory1 != resultCountCategory2 || (count != null && resultCountCategory1 != count.Value))
                {
                    return string.Format(Properties.Resources.ReportMinimumTestValidation, 1);
                }
                // The first category's count becomes the count every later category must match.
                count = resultCountCategory1;
            }
            // null means the data is valid; callers treat any non-empty string as an error message
            // to show.
            return null;
        }

        /// <summary>
        /// The report path uses the same validation as the converge command.
        /// </summary>
        protected override string ReportValidationErrorMessage(CoastdownWLTPTestViewModel plugin)
        {
            return ValidateBeforeCalculatingCoEfficients(plugin);
        }

        /// <summary>
        /// Grouping the runs to get the set of pairs.
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="resultsToUse"></param>
        /// <returns></returns>
        internal List<List<CoastdownWLTPTestResult>> GroupTheRuns(CoastdownWLTPTestViewModel plugin, List<CoastdownWLTPTestResult> resultsToUse)
        {
            // Each inner list is one chain: a run from the first category followed by at most one
            // run from each later category.
            List<List<CoastdownWLTPTestResult>> Result = new List<List<CoastdownWLTPTestResult>>();
            var isFirstCat = true;

            // Categories are visited in the order of ResultCategoriesAvailable, so that order
            // decides which category starts the chains.
            foreach (var cat in plugin.ResultCategoriesAvailable)
            {
                if (isFirstCat)
                {
                    // Every selected, non-aggregate run of the first category starts its own
                    // chain.
                    foreach (var result in plugin.SelectedGridArea.Results.Where(c => c.Category == cat.Id))
                    {
                        if (resultsToUse.Any(f => f.Run == result.Run))
                        {

                            if (!result.IsAggregateRow)
                            {
                                List<CoastdownWLTPTestResult> measureAndCalibration = new List<CoastdownWLTPTestResult>
                                {
                                    result //Add the measurement run
                                };

                                Result.Add(measureAndCalibration);
                            }
                        }
                    }
                }
                else
                {
                    // For later categories, each chain is extended from its current last run.
                    for (int j = 0; j < Result.Count; j++)
                    {
                        // The last run in the chain decides the required direction and the time
                        // the next run is measured from.
                        var lastResult = Result[j][Result[j].Count - 1];

                        // Candidates must be in this category, in the same direction as the chain,
                        // among resultsToUse, and not aggregate rows.
                        var resultsInSameCategoryAndDirection = plugin.SelectedGridArea.Results.Where(d => d.Category == cat.Id && d.Direction == lastResult.Direction && resultsToUse.Any(f => f.Run == d.Run) && !d.IsAggregateRow).ToList();
                        if (resultsInSameCategoryAndDirection.Count != 0)
                        {
                            // The closest candidate is the one whose start time is nearest the
                            // chain's last end time, rounded to 2 decimals. Example: with the last
                            // run ending at 100 and candidates starting at 105 and 300, the run
                            // starting at 105 is chosen.
                            var minTimeDiff = Math.Round(resultsInSameCategoryAndDirection.Min(c => Math.Abs(c.StartTime - lastResult.EndTime)), 2);
                            // FirstOrDefault takes the first candidate at the minimum, so ties go
                            // to the earlier entry in Results.
                            var pairWithMinTimeDiff = resultsInSameCategoryAndDirection.FirstOrDefault(d => Math.Round(Math.Abs(d.StartTime - lastResult.EndTime), 2) == minTimeDiff);

                            // If a category has no candidate, the chain is not extended, and
                            // chains can end up with different lengths.
                            Result[j].Add(pairWithMinTimeDiff);
                        }
                    }
                }
                isFirstCat = false;
            }
            return Result;
        }

        /// <summary>
        /// Masterline of coefficient calculation.
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="groupedResults"></param>
        /// <param name="aMech"></param>
        /// <param name="bMech"></param>
        /// <param name="cMech"></param>
        /// <param name="cAero"></param>
        /// <param name="cTot"></param>
        /// <param name="cD"></param>
        internal void CalculateCoefficientsInUserUnit(CoastdownWLTPTestViewModel plugin, List<List<CoastdownWLTPTestResult>> groupedResults, out double aMech, out double bMech, out double cMech, out double cAero, out double cTot, out double cD, out double temperature)
        {
            // References to the "_Calibrated" wind channels written in OnRecordReceivedPreProcess.
            // Both wind channel settings must be non-null here.
            MelmevoChannel relativeWindSpeed = new MelmevoChannel(((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.ChannelName + "_Calibrated", 0, "kmh").GetContextBasedChannel(plugin, null);
            MelmevoChannel relativeWindDirection = new MelmevoChannel(((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.ChannelName + "_Calibrated", 0, "Degree").GetContextBasedChannel(plugin, null);

            // Reduced samples from all segments, passed to the solver in one call.
            List<Sample> allSamples = new List<Sample>();
            // One entry per continuous time segment, in group order; the reduction loop below
            // finds each group's segments through segmentCountPerGroup.
            var directionXSamples = new List<IEnumerable<Sample>>();
            var segmentCountPerGroup = new List<int>();
            // The run-time-weighted temperature sum and the total time, used to average
            // temperature across runs.
            var sumOfTemperatureMulitipliedByTime = 0.0;
            var sumOfTimes = 0.0;
            foreach (List<CoastdownWLTPTestResult> results in groupedResults)
            {
                // The number of segments before this group, so the group's own segment count can
                // be taken after the loop.
                int segmentCountBefore = directionXSamples.Count;
                // The start time of the segment being built; null means the next run starts a new
                // segment.
                TimeSeconds? gapBetweenOverlap = null;
                for (int i = 0; i < results.Count; i++)
                {
                    if (gapBetweenOverlap == null)
                    {
                        gapBetweenOverlap = results[i].StartTime;
                    }
                    // Runs are merged while the next run's range starts at the speed where this
                    // run's range ends. Example: ranges 130 to 100, 100 to 80, then 70 to 50 give
                    // two segments, one for runs 1 and 2 and one for run 3.
                    if (!(i >= results.Count - 1 || ((CoastDownWLTPSettings)plugin.MySetting).CoastDownConditions.FirstOrDefault(c => c.CategoryID == results[i + 1].Category).StartSpeed != ((CoastDownWLTPSettings)plugin.MySetting).CoastDownConditions.FirstOrDefault(c => c.CategoryID == results[i].Category).EndSpeed))
                    {
                        continue;
                    }

                    // A segment runs from its first run's start time to the end time of the run
                    // that closes it.
                    TimeSeconds endTime = results[i].EndTime;

                    // Records come from the session of the group's first run. For VbbSession an
                    // explicit channel list is requested; for other sessions null is passed.
                    var records = results[0].Session.GetRecordsInRange(gapBetweenOverlap, endTime,
                        results[0].Session is VbbSession
                            ? new List<MelmevoChannel>()
                            {
                                new MelmevoChannel(string.Empty, 0, VBoxChannel.Time),
                                new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading),
                                new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                                ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                                ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel,
                                relativeWindSpeed,
                                relativeWindDirection
                            }
                            : null).ToList();
                    // Converted with the current run's session, and the samples are stored eagerly
                    // with ToList.
                    directionXSamples.Add(records.ToSamples(results[i].Session).ToList());
                    // Resetting to null makes the next run open a new segment.
                    gapBetweenOverlap = null;
                }
                // Stored so the reduction loop can find this group's segments in
                // directionXSamples.
                segmentCountPerGroup.Add(directionXSamples.Count - segmentCountBefore);
            }

            //Export the SAE J2263
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melmevo\\VBOXTestSuite\\SaeJ2263";
            // Old files in the folder are deleted before a new export; a file that cannot be
            // deleted is skipped, and the export continues.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            else
            {
                foreach (var oldFile in Directory.GetFiles(folderPath))
                {
                    try
                    {
                        File.Delete(oldFile);
                    }
                    catch
                    {
                    }
                }
            }
            Directory.CreateDirectory(folderPath);



            // Calibration segments are grouped by calibration class, so all parts of one
            // calibration type go into a single export.
            var CalibrationTypeDictionary = new Dictionary<Type, List<IEnumerable<Sample>>>();
            // Calibration data is exported only when the plugin lists calibration types.
            if ((plugin.CalibrationTypes != null) && (plugin.CalibrationTypes.Count() != 0) && CalibrationManager.Instance != null)
            {
                foreach (var calibrationType in plugin.CalibrationTypes)
                {
                    // A null result means there is no calibration info for that type, and it adds
                    // no segments.
                    CalibrationToPerform calibrationToPerform = CalibrationManager.Instance(plugin.HostId).GetCalibrationInfo(calibrationType);
                    if (calibrationToPerform != null)
                    {
                        List<IEnumerable<Sample>> allSegements;
                        // Several entries in CalibrationTypes can resolve to the same calibration
                        // class; their parts then go into one list.
                        if(CalibrationTypeDictionary.ContainsKey(calibrationToPerform.Calibration.GetType()))
                        {
                             allSegements = CalibrationTypeDictionary[calibrationToPerform.Calibration.GetType()];
                        }
                        else
                        {
                            allSegements = new List<IEnumerable<Sample>>();
                            CalibrationTypeDictionary.Add(calibrationToPerform.Calibration.GetType(), allSegements);
                        }

                        // Each calibration part becomes one sample segment over its own start and
                        // end time, read from the selected grid's session.
                        foreach (var calibrationPart in calibrationToPerform.GetParts())
                        {
                            var records1 = plugin.SelectedGridArea.Session.Session.GetRecordsInRange(calibrationPart.StartTime.Value, calibrationPart.EndTime.Value,
                                plugin.SelectedGridArea.Session.Session is VbbSession
                                    ? new List<MelmevoChannel>()
                                    {
                                        new MelmevoChannel(string.Empty, 0, VBoxChannel.Time),
                                        new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading),
                                        new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                                        ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                                        ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel,
                                        relativeWindSpeed,
                                        relativeWindDirection
                                    }
                                    : null).ToList();
                            allSegements.Add(records1.ToSamples(plugin.SelectedGridArea.Session.Session).ToList());
                        }
                    }
                }

                // Only two calibration classes are exported, labelled "ZERO" and "CAL"; other
                // types are collected but skipped.
                foreach (var dictionaryKey in CalibrationTypeDictionary.Keys)
                {
                    string addOrSubtractString;
                    if (dictionaryKey == typeof(ConstantSpeedOffsetAverageValueCalibration))
                    {
                        addOrSubtractString = "ZERO";
                    }
                    else if (dictionaryKey == typeof(CoastdownSaeJ2263WindSpeedCalibration))
                    {
                        addOrSubtractString = "CAL";
                    }
                    else
                    {
                        continue;
                    }

                    CoastdownSaeJ2263.ExportToSaeJ2263(folderPath, CalibrationTypeDictionary[dictionaryKey],
                        ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                        ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel, addOrSubtractString);
                }
            }

            // The run segments are exported with the "DATA" label, even when there is no
            // calibration data.
            CoastdownSaeJ2263.ExportToSaeJ2263(folderPath, directionXSamples,
                ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                ((CoastDownWLTPSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel, "DATA");

            // directionXSamples holds the segments of each group in order. j1 is the index of the
            // group's first segment and segmentCountPerGroup gives how many segments it has.
            int j1 = 0;
            // g1 indexes the group and j1 its first segment; both move forward together at the end
            // of each group.
            int g1 = 0;
            foreach (var results in groupedResults)
            {

                foreach (var result in results)
                {
                    // The temperature is weighted by run time. Example: runs of 20 s at 15 and 30
                    // s at 20 give (300 + 600) / 50 = 18.
                    if (((CoastDownWLTPSettings)plugin.MySetting).TemperatureChannel != null && !((CoastDownWLTPSettings)plugin.MySetting).TemperatureChannel.IsEmpty)
                    {
                        var avervageValue = result.GetAvgValueFromStartOfTest(((CoastDownWLTPSettings)plugin.MySetting).TemperatureChannel.ChannelName);
                        sumOfTemperatureMulitipliedByTime = sumOfTemperatureMulitipliedByTime + (avervageValue.Value * result.Time.Value);
                    }
                    // The total time grows even when no temperature channel is set, but then the
                    // weighted sum stays 0.
                    sumOfTimes += result.Time.Value;
                }

                // Each segment of this group is reduced separately before its samples are added to
                // allSamples.
                for (int k = 0; k < segmentCountPerGroup[g1]; k++)
                {
                    var directionSamples = directionXSamples[j1 + k];
                    if (directionSamples != null)
                    {
                        //reduce samples.
                        IEnumerable<Sample> reducedRecords = CoastdownSaeJ2263.ReduceRunData(directionSamples, relativeWindSpeed, relativeWindDirection,
                            ((CoastDownWLTPSettings)plugin.MySetting).EastWestOrientation);
                        // Only the reduced samples reach the solver; the full segments were used
                        // for the export.
                        allSamples.AddRange(reducedRecords);
                    }
                }

                j1 += segmentCountPerGroup[g1];
                ++g1;
            }

            // A weighted sum of exactly 0 falls back to the session's ambient temperature. This
            // happens when no temperature channel is set, and also when the weighted values add up
            // to zero.
            if (sumOfTemperatureMulitipliedByTime != 0.0)
            {
                // The temperature is divided by the total time of all runs, including the runs
                // counted when no temperature channel was set.
                temperature = sumOfTemperatureMulitipliedByTime / sumOfTimes;
            }
            else
            {
                // The fallback is the ambient temperature entered in the session data.
                temperature = ((CoastdownWLTPSessionData)plugin.SelectedGridArea.SessionData).AmbientTemperature;
            }

            //Force will go into all channels.
            MelmevoChannel forceMelmevoChannel = new MelmevoChannel(Sample.ForceChannel.Name, 0, Sample.ForceChannel.Units);
            // The solver type depends on ConstrainedAnalysis. Pressure is converted to inches of
            // mercury and both masses to kilograms before they are passed in.
            CoastdownSaeJ2263.Solve(allSamples, relativeWindSpeed, relativeWindDirection, forceMelmevoChannel,
                ((CoastDownWLTPSettings)plugin.MySetting).ConstrainedAnalysis ? CoastdownSolverType.Constrained : CoastdownSolverType.Standard,
                ((CoastDownWLTPSettings)plugin.MySetting).ApplyGravitationalDrag,
                ((CoastDownWLTPSettings)plugin.MySetting).NorthOrEastWayPitch,
                ((CoastDownWLTPSettings)plugin.MySetting).SouthOrWestWayPitch,
                false,
                temperature, 
                PressureConstants.ConvertFromDefaultPressureUnit((double)((CoastdownWLTPSessionData)plugin.SelectedGridArea.SessionData).atmosphericPressure, PressureUnit.InchOfMercury),
                ((CoastdownWLTPSessionData)plugin.SelectedGridArea.SessionData).frontalArea,
                ((CoastdownWLTPSessionData)plugin.SelectedGridArea.SessionData).AerodynamicDragCoefficient,
                true,
                true,
                false,
                true,
                CorrectToStandard.Temperature | CorrectToStandard.Pressure,
                MassConstants.ConvertFromDefaultMassUnit((double)((CoastdownWLTPSessionData)plugin.SelectedGridArea.SessionData).rollingWeight, MassUnit.Kilogram),
                0,
                MassConstants.ConvertFromDefaultMassUnit((double)((CoastdownWLTPSessionData)plugin.SelectedGridArea.SessionData).testViehicleWeight, MassUnit.Kilogram),
                out aMech,
                out bMech,
                out cMech,
                out cAero,
                out cTot,
                out cD,
                false);

            //Mid user unit in which we get back is N ,N/KmH ,N/(Km/h)2. So they need to change based on SI Units.
            aMech = CommonFunctions.Instance.ConvertToUserUnit(aMech, ParameterUnitType.Force);
            // The value is scaled by the factor for one unit of force divided by the factor for
            // one unit of speed, so the coefficient follows the user's units.
            bMech = bMech * CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Force) / CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Speed);
            // Second-order coefficients are divided by the speed factor squared.
            cMech = cMech * CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Force) / (CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Speed) * CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Speed));
            cAero = cAero * CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Force) / (CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Speed) * CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Speed));
            cTot = cTot * CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Force) / (CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Speed) * CommonFunctions.Instance.ConvertToUserUnit(1, ParameterUnitType.Speed));
        }



        /// <summary>
        /// Runs the full coefficient calculation (grouping, export and solve) each time a report
        /// header is requested.
        /// </summary>
        protected override ReportHeaderBase FetchReportHeader(CoastdownWLTPTestViewModel plugin)
        {
            // Only selected, non-aggregate results are grouped and solved.
            List<CoastdownWLTPTestResult> resultsToReport = plugin.SelectedGridArea.Results.Where(c => c.IsSelected && !c.IsAggregateRow).ToList();
            List<List<CoastdownWLTPTestResult>> groupOfRuns = GroupTheRuns(plugin, resultsToReport);
            CalculateCoefficientsInUserUnit(plugin, groupOfRuns, out double aMech, out double bMech, out double cMech, out double cAero, out double cTot, out double cD, out double temperature);
            // Passes the time-weighted temperature and the converted coefficients to the header;
            // the heading text is read through a delegate.
            return new CoastDownReportHeader(plugin, () => plugin.HeadingWithParametersToDisplay, temperature, aMech, bMech, cMech, cAero, cTot, cD);
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(CoastdownWLTPTestViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            // CoastDownDataSet is yielded once with the header; unknown types yield nothing.
            if (ReportDatabaseType == typeof(CoastDownDataSet))
            {
                yield return new CoastDownDataSet(header);
            }
            else if (ReportDatabaseType == typeof(ReportSpeedVsForce))
            {
                //Find the speed limits of the report
                double minSpeedInKmh = ((CoastDownWLTPSettings)plugin.MySetting).CoastDownConditions.Last().EndSpeed;
                // The range limits are the last condition's end speed and the first condition's
                // start speed, so conditions are assumed to be listed from high speed to low.
                double maxSpeedInKmh = ((CoastDownWLTPSettings)plugin.MySetting).CoastDownConditions.First().StartSpeed;
                // Used as the loop step in CalculateSpeedForce.
                double speedInterval = ((CoastDownWLTPSettings)plugin.MySetting).ReportSpeedInterval;

                //Calculate the values
                var listOfSpeedForces = CalculateSpeedForce(minSpeedInKmh, maxSpeedInKmh, speedInterval, ((CoastDownReportHeader)header).AMechVal, ((CoastDownReportHeader)header).BMechVal, ((CoastDownReportHeader)header).CTotalVal);

                //Return all Speed vs Force
                foreach (var segment in listOfSpeedForces)
                {
                    // One report row per speed step, carrying the speed and force computed from
                    // the header's coefficients.
                    yield return new ReportSpeedVsForce(segment.Item1, segment.Item2);
                }
            }
        }

        #endregion Reporting

        #region Public Methods

        /// <summary>
        /// Gives other types in the assembly access to the base class's SelectRuns.
        /// </summary>
        internal void SelectTheseRuns(CoastdownWLTPTestViewModel plugin, List<int> listOfRunsToBeselected)
        {
            SelectRuns(plugin, listOfRunsToBeselected);
        }

        /// <summary>
        /// Returns (speed, force) points from the quadratic a + b·v + c·v², stepping from the
        /// minimum to the maximum speed inclusive. speedInterval must be positive for the loop to
        /// end.
        /// </summary>
        internal List<(double Speed, double Force)> CalculateSpeedForce(double minSpeedInKmh, double maxSpeedInKmh, double speedInterval, double aMech, double bMech, double cTotal)
        {
            var speeds = new List<(double, double)>();
            //From our analysis, we determined that the coefficients must be calculated in SI units and then converted to user-selected units at the end. Fix: 30502 partially.
            var minSpeedSI = (double)speedConverter.Convert(minSpeedInKmh, null, null, null); //metres_type
            var maxSpeedSI = (double)speedConverter.Convert(maxSpeedInKmh, null, null, null);//metres_type
            // The step is added in the units of the converted speeds. When the span is not a whole
            // number of steps, the last point falls below the maximum.
            for (var i = minSpeedSI; i <= maxSpeedSI; i += speedInterval)
            {
                // Example: a = 100, b = 2, c = 0.5 at v = 10 give 100 + 20 + 50 = 170.
                var force = aMech + bMech * i + cTotal * i * i;//newton_type
                speeds.Add((i, force));
            }
            return speeds;
        }

        #endregion Public Methods

        #region Calibration

        /// <summary>
        /// Only the wind speed and direction calibration can be skipped, and only when the setting
        /// asks for it; with no settings nothing is skipped.
        /// </summary>
        public override bool SkipCalibration(CoastdownWLTPTestViewModel plugin, Type calibrationType)
        {
            if (plugin.MySetting != null)
            {
                if (calibrationType == typeof(CoastdownWLTPWindSpeedAndDirectionCalibration) && ((CoastDownWLTPSettings)plugin.MySetting).SkipWindSpeedCallibraion) //change check to the settings incase of skipping it.
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A title is returned only for the wind calibration; null lets other types keep their
        /// default title.
        /// </summary>
        public override string CalibrationTitle(CoastdownWLTPTestViewModel plugin, Type calibrationType)
        {
            if (plugin.MySetting != null)
            {
                if (calibrationType == typeof(CoastdownWLTPWindSpeedAndDirectionCalibration))
                {
                    return Properties.Resources.WindDirectionAndSpeed;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the plugin's wind calibration settings into the shared calibration settings
        /// instance before calibration.
        /// </summary>
        protected override void CalibrationSettingChangeDefault(CoastdownWLTPTestViewModel plugin, Type calibrationType)
        {
            if (calibrationType == typeof(CoastdownWLTPWindSpeedAndDirectionCalibration))
            {
                var settings = (CoastdownWLTPWindSpeedAndDirectionCalibrationSettings)CoastdownWLTPWindSpeedAndDirectionCalibrationSettings.Instance;
                var coastDownPluginSettings = (CoastDownWLTPSettings)plugin.MySetting;

                // In constant speed mode the single speed is repeated once per run. Example: 80
                // km/h with 3 runs gives [80, 80, 80].
                if (coastDownPluginSettings.ConstantSpeedCalibration)
                {
                    var singleSpeed = coastDownPluginSettings.SingleCalibrationSpeed;
                    settings.TargetSpeedsKmh = Enumerable.Repeat(singleSpeed, coastDownPluginSettings.ConstantSpeedCalibrationRuns).ToList();
                    settings.ManualKrValue = coastDownPluginSettings.ManualKrValue;
                }
                else
                {
                    // In the conditional mode each configured calibration speed becomes one
                    // target, in list order.
                    settings.TargetSpeedsKmh = coastDownPluginSettings.CalibrationSpeeds.Select(c => c.TargetSpeed).ToList();
                    settings.ManualKrValue = null; //make sure, unset in case of conditional.
                }

                // Duration and trigger use are copied in both modes.
                settings.SteadySpeedTimeSeconds = coastDownPluginSettings.WindSpeedCalibrationDurationInSeconds;
                settings.UseTrigger = coastDownPluginSettings.UseTriggerForWindSpeedCalibration;
            }
        }

        /// <summary>
        /// Yields vehicle speed plus both wind channels, only when both wind channels are
        /// configured; otherwise nothing is calibrated.
        /// </summary>
        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(CoastdownWLTPTestViewModel plugin, Type calibrationType)
        {
            if (calibrationType == typeof(CoastdownWLTPWindSpeedAndDirectionCalibration))
            {
                //Get values from appropriate channels ensuring enough time for values to refresh.
                var coastDownPluginSettings = (CoastDownWLTPSettings)plugin.MySetting;
                // Both wind channels must be set, because the calibration corrects speed and
                // direction together.
                if (coastDownPluginSettings.RelativeWindDirectionChannel != null && !coastDownPluginSettings.RelativeWindDirectionChannel.IsEmpty &&
                    coastDownPluginSettings.RelativeWindSpeedChannel != null && !coastDownPluginSettings.RelativeWindSpeedChannel.IsEmpty)
                {
                    yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                    yield return coastDownPluginSettings.RelativeWindSpeedChannel.Channel;
                    yield return coastDownPluginSettings.RelativeWindDirectionChannel.Channel;
                }
            }
        }

        /// <summary>
        /// Colours the connector between a category and the next condition in the list by the
        /// overlap force check.
        /// </summary>
        protected override (Brush col, string key, string title) GetResultCategoryConnectorInfo(CoastdownWLTPTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            // Always checks with the category as the lower-speed side; the difference outputs are
            // not used here.
            var isInRange = ValidateOverlappingRegion(plugin, categoryId, true, sessionGrid, out var forceValueDifference, out var forcePercentageDifference);
            // null means the check could not run (no data, no neighbour or missing averages), so
            // the connector is transparent.
            if (isInRange == null)
            {
                return (Brushes.Transparent, string.Empty, string.Empty);
            }
            else if (isInRange == true)
            {
                return (Brushes.Green, string.Empty, Properties.Resources.OverlappingRegionToolTip);
            }
            else
            {
                return (Brushes.Red, string.Empty, Properties.Resources.OverlappingRegionToolTip);
            }
        }

        /// <summary>
        /// Part 10.6.1.1 (3) - Step 3 (as on 10/01/2023)
        /// Operator shall average calculated results of coefficients Cm, Cb, CA2 across all tests conducted in corresponding speed range to yield overall average results through harmonic averaging
        /// Step5 - Will be done as part of MFDD calculation.
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="sessionKey"></param>
        /// <param name="sessionData"></param>
        /// <param name="allCompletedTests"></param>
        /// <returns></returns>
        protected override string OverallTestSummary(CoastdownWLTPTestViewModel plugin, string sessionKey, SessionDataBase sessionData, List<CoastdownWLTPTestResult> allCompletedTests)
        {
            // Rebuilds the average overlap forces on every summary; clearing them first drops
            // values from any earlier call.
            var sessionData1 = (CoastdownWLTPSessionData)sessionData;
            sessionData1.AverageLowSpeedForceInN.Clear();
            sessionData1.AverageHighSpeedForceInN.Clear();
            // Without positive start mass, end mass and CMmin, the lists stay empty, and
            // ValidateOverlappingRegion returns null.
            if (HasNecessarySessionDataForOverlapCalculations(sessionData as CoastdownWLTPSessionData))
            {
                //consider only selected tests.
                var selectedTests = allCompletedTests.Where(c => c.IsSelected).ToList();

                // Only selected tests feed the averages.
                if (selectedTests.Count > 0)
                {
                    var settings = plugin.MySetting as CoastDownWLTPSettings;
                    // Overlap data is grouped by category id, with one list per direction, so each
                    // category's direction 1 group can be paired with its direction 2 group.
                    var overlapingRunsAtLowRange = selectedTests.Where(d => d.LowSpeedOverlappingData != null && d.Direction == 1).Select(c => (c.LowSpeedOverlappingData.Value.categoryId, c.LowSpeedOverlappingData.Value.timeTakenFromStartSpeedToOverlapMaxSpeed, c.LowSpeedOverlappingData.Value.overlapStartSpeed, c.LowSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(f => f.Item1).OrderBy(g => g.Key).ToList();
                    var overlapingRunsAtLowRange2 = selectedTests.Where(d => d.LowSpeedOverlappingData != null && d.Direction == 2).Select(c => (c.LowSpeedOverlappingData.Value.categoryId, c.LowSpeedOverlappingData.Value.timeTakenFromStartSpeedToOverlapMaxSpeed, c.LowSpeedOverlappingData.Value.overlapStartSpeed, c.LowSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(f => f.Item1).OrderBy(g => g.Key).ToList();

                    // High-speed overlap data is grouped the same way as the low-speed data.
                    var overlapingRunsAtHighRange1 = selectedTests.Where(d => d.HighSpeedOverlappingData != null && d.Direction == 1).Select(c => (c.HighSpeedOverlappingData.Value.categoryId, c.HighSpeedOverlappingData.Value.timeTakenFromStartSpeedToOverlapMaxSpeed, c.HighSpeedOverlappingData.Value.overlapStartSpeed, c.HighSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(f => f.Item1).OrderBy(g => g.Key).ToList();
                    var overlapingRunsAtHighRange2 = selectedTests.Where(d => d.HighSpeedOverlappingData != null && d.Direction == 2).Select(c => (c.HighSpeedOverlappingData.Value.categoryId, c.HighSpeedOverlappingData.Value.timeTakenFromStartSpeedToOverlapMaxSpeed, c.HighSpeedOverlappingData.Value.overlapStartSpeed, c.HighSpeedOverlappingData.Value.overlapEndSpeed, c.Direction)).GroupBy(f => f.Item1).OrderBy(g => g.Key).ToList();

                    // Groups with an empty category id are ignored.
                    foreach (var highSpeedGroup1 in overlapingRunsAtHighRange1)
                    {
                        if (!string.IsNullOrEmpty(highSpeedGroup1.Key))
                        {
                            // Finds the condition whose start speed and overlapping high speed
                            // match this group's overlap start and end, within 0.001.
                            var rangeForCurrentOverlap = settings.CoastDownConditions.FirstOrDefault(c => settings.GetOverlappingHighSpeed(c) != null && Math.Abs(c.StartSpeed - highSpeedGroup1.First().overlapStartSpeed) < 0.001 && Math.Abs(settings.GetOverlappingHighSpeed(c).Value - highSpeedGroup1.First().overlapEndSpeed) < 0.001);
                            if (rangeForCurrentOverlap != null)
                            {
                                //find out the orresponding set in opposite direction
                                var groupInOtherDirection = overlapingRunsAtHighRange2.Find(c => c.Key == highSpeedGroup1.Key);
                                // A force is computed only when both directions have data for the
                                // category.
                                if (groupInOtherDirection != null)
                                {
                                    // The times of each direction are averaged separately, then
                                    // combined again inside CalculateForce.
                                    var harmonicallyAveragedTimeFromDirection1 = highSpeedGroup1.ToList().Select(c => (double)c.timeTakenFromStartSpeedToOverlapMaxSpeed).ToList().HarmonicAverage();
                                    var harmonicallyAveragedTimeFromDirection2 = groupInOtherDirection.ToList().Select(c => (double)c.timeTakenFromStartSpeedToOverlapMaxSpeed).ToList().HarmonicAverage();

                                    // Both masses and CMmin are read with .Value; the data check
                                    // above ensures they are present.
                                    var force = CalculateForce(sessionData1.VehicleMassAtStart.Value, sessionData1.VehicleMassAtEnd.Value, sessionData1.CMmin.Value, highSpeedGroup1.First().overlapStartSpeed, highSpeedGroup1.First().overlapEndSpeed, harmonicallyAveragedTimeFromDirection1, harmonicallyAveragedTimeFromDirection2);
                                    // Stored by the matched condition's Id, which
                                    // ValidateOverlappingRegion looks up as its high-speed side.
                                    sessionData1.AverageHighSpeedForceInN.Add((rangeForCurrentOverlap.Id, force));
                                }
                            }
                        }
                    }

                    // The low-speed pass mirrors the high-speed pass, using the overlapping low
                    // speed and the end speed.
                    foreach (var lowSpeedGroup1 in overlapingRunsAtLowRange)
                    {
                        if (!string.IsNullOrEmpty(lowSpeedGroup1.Key))
                        {
                            // Finds the condition whose overlapping low speed matches the overlap
                            // start and whose end speed matches the overlap end.
                            var rangeForCurrentOverlap = settings.CoastDownConditions.FirstOrDefault(c =>
                            {
                                if (settings.GetOverlappingLowSpeed(c) != null)
                                {
                                    return Math.Abs(settings.GetOverlappingLowSpeed(c).Value - lowSpeedGroup1.First().overlapStartSpeed) < 0.001 && Math.Abs(c.EndSpeed - lowSpeedGroup1.First().overlapEndSpeed) < 0.001;
                                }
                                return false;
                            });
                            if (rangeForCurrentOverlap != null)
                            {
                                //find out the orresponding set in opposite direction
                                var groupInOtherDirection = overlapingRunsAtLowRange2.Find(c => c.Key == lowSpeedGroup1.Key);
                                if (groupInOtherDirection != null)
                                {
                                    // These are separate harmonic averages for the two directions,
                                    // as in the high-speed pass.
                                    var harmonicallyAveragedTimeFromDirection1 = lowSpeedGroup1.ToList().Select(c => (double)c.timeTakenFromStartSpeedToOverlapMaxSpeed).ToList().HarmonicAverage();
                                    var harmonicallyAveragedTimeFromDirection2 = groupInOtherDirection.ToList().Select(c => (double)c.timeTakenFromStartSpeedToOverlapMaxSpeed).ToList().HarmonicAverage();

                                    // The result goes into AverageLowSpeedForceInN, the low-speed
                                    // side of the connector check.
                                    var force = CalculateForce(sessionData1.VehicleMassAtStart.Value, sessionData1.VehicleMassAtEnd.Value, sessionData1.CMmin.Value, lowSpeedGroup1.First().overlapStartSpeed, lowSpeedGroup1.First().overlapEndSpeed, harmonicallyAveragedTimeFromDirection1, harmonicallyAveragedTimeFromDirection2);
                                    sessionData1.AverageLowSpeedForceInN.Add((rangeForCurrentOverlap.Id, force));
                                }
                            }
                        }
                    }
                }
            }
            // The base summary runs whether or not any forces were computed.
            return base.OverallTestSummary(plugin, sessionKey, sessionData, allCompletedTests);
        }

        /// <summary>
        /// Force = mass × deceleration. The mass is the mean of the start and end masses plus 3% of
        /// (CMmin + 100), rounded to whole units.
        /// </summary>
        private double CalculateForce(double vehicleMassAtStart, double vehicleMassAtEnd, double cmmin, SpeedKilometresPerHour overlapStartSpeed, SpeedKilometresPerHour overlapEndSpeed, double harmonicAvgOfTimeTakenInOverlapDirection1, double harmonicAvgOfTimeTakenInOverlapDirection2)
        {
            // Example: masses 1500 and 1490 with CMmin 1400 give 1495 + 45 = 1540. Times of 10 s
            // and 15 s combine as 2 / (1/10 + 1/15) = 12 s, and the km/h speed drop is converted
            // to m/s and divided by that time.
            return Math.Round((vehicleMassAtStart + vehicleMassAtEnd) / 2 + (cmmin + 100) * 0.03, 0) * (Math.Abs(overlapEndSpeed - overlapStartSpeed) * SpeedConstants.KilometresPerHourToMetresPerSecond / (2 / (1 / harmonicAvgOfTimeTakenInOverlapDirection1 + 1 / harmonicAvgOfTimeTakenInOverlapDirection2)));
        }

        /// <summary>
        /// ValidationCheck for Overlaping region.
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="categoryId"></param>
        /// <param name="atLowSpeedRange"></param>
        /// <param name="sessionGrid"></param>
        /// <param name="forceValueDifference"></param>
        /// <param name="forcePercentageDifference"></param>
        /// <returns></returns>
        private bool? ValidateOverlappingRegion(CoastdownWLTPTestViewModel plugin, string categoryId, bool atLowSpeedRange, ResultGridAreaViewModel sessionGrid, out double forceValueDifference, out double forcePercentageDifference)
        {
            // The outputs are set to 0 first, so every early return leaves defined values.
            forceValueDifference = 0;
            forcePercentageDifference = 0;
            // null means "not checkable" for an empty grid or incomplete mass data, not a failure.
            if (sessionGrid == null || sessionGrid.IsEmpty || !HasNecessarySessionDataForOverlapCalculations(sessionGrid.SessionData as CoastdownWLTPSessionData))
            {
                return null;
            }

            //Rule - average of CD (Tick Boxes)-2 points > average CD (Tick Boxes)+2 points <= MAX(Average Value of abs [Tick Boxes-2 points], 10N)
            var setting = plugin.MySetting as CoastDownWLTPSettings;
            // The forces were computed by OverallTestSummary.
            var sessionData = (CoastdownWLTPSessionData)sessionGrid.SessionData;

            CoastdownWLTPCondition rangeForLowSpeed = null;
            CoastdownWLTPCondition rangeForHighSpeed = null;
            // The low-speed side is the given category and the high-speed side is the next
            // condition in the list.
            if (atLowSpeedRange)
            {
                rangeForLowSpeed = setting.CoastDownConditions.First(c => c.CategoryID == categoryId);
                var lowIndex = setting.CoastDownConditions.IndexOf(rangeForLowSpeed);
                // The last condition has no next entry, so its connector is not checked.
                if (lowIndex + 1 >= setting.CoastDownConditions.Count)
                {
                    return null;
                }
                rangeForHighSpeed = setting.CoastDownConditions[lowIndex + 1];
            }
            else
            {
                // In the other mode, the given category is the high-speed side, paired with the
                // previous condition.
                rangeForHighSpeed = setting.CoastDownConditions.First(c => c.CategoryID == categoryId);
                var lowIndex = setting.CoastDownConditions.IndexOf(rangeForHighSpeed);
                // The first condition has no previous entry.
                if (lowIndex <= 0)
                {
                    return null;
                }
                rangeForLowSpeed = setting.CoastDownConditions[lowIndex - 1];
            }

            // Both ranges need a stored average force; otherwise the check is skipped.
            if (!(sessionData.AverageLowSpeedForceInN.Any(c => c.categoryId == rangeForLowSpeed.Id) && sessionData.AverageHighSpeedForceInN.Any(c => c.categoryId == rangeForHighSpeed.Id)))
            {
                return null;
            }
            // The tolerance is 5% of the low-speed force, but never less than 10. Example: 300
            // gives 15, and 150 gives max(7.5, 10) = 10.
            var allowableDifference = Math.Max(sessionData.AverageLowSpeedForceInN.Find(c => c.categoryId == rangeForLowSpeed.Id).forceVal * 5.0 / 100, 10);

            //Regions do not overlap by 10/25/100% of lower [user-selectable],Or the Nforce line of one speed range differs from the Nforce line of next higher speed range by more than 10N
            forceValueDifference = sessionData.AverageLowSpeedForceInN.Find(c => c.categoryId == rangeForLowSpeed.Id).forceVal - sessionData.AverageHighSpeedForceInN.Find(c => c.categoryId == rangeForHighSpeed.Id).forceVal;
            // The difference as a percentage of the low-speed force. Example: 300 and 290 give 10
            // × 100 / 300 ≈ 3.3.
            forcePercentageDifference = (forceValueDifference * 100) / sessionData.AverageLowSpeedForceInN.Find(c => c.categoryId == rangeForLowSpeed.Id).forceVal;
            // Example: a tolerance of 15 and a difference of 10 give true (green); a tolerance of
            // 10 and a difference of 12 give false (red).
            return Math.Abs(forceValueDifference) <= allowableDifference;
        }

        /// <summary>
        /// All three values must be present and strictly positive; zero counts as missing.
        /// </summary>
        private bool HasNecessarySessionDataForOverlapCalculations(CoastdownWLTPSessionData sessionData)
        {
            // The null checks come first, so the > 0 comparisons only see values that exist.
            return sessionData.VehicleMassAtStart != null && sessionData.VehicleMassAtStart > 0
                && sessionData.VehicleMassAtEnd != null && sessionData.VehicleMassAtEnd > 0
                && sessionData.CMmin != null && sessionData.CMmin > 0;
        }

        #endregion Validations

        #region Custom Commands

        /// <summary>
        /// The base class handles the command first. "converge" then validates the data, groups the
        /// runs and opens the convergence dialog.
        /// </summary>
        public override void OnPressingPluginSpecificCommand(CoastdownWLTPTestViewModel plugin, string commandKey)
        {
            base.OnPressingPluginSpecificCommand(plugin, commandKey);
            if (commandKey == "converge")
            {
                // The same validation as the report; a failure is shown in a message box, and
                // nothing else runs.
                var errorMessage = ValidateBeforeCalculatingCoEfficients(plugin);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBoxHelper.ShowMessage(errorMessage, Properties.Resources.Convergence, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                    return;
                }

                //Equal number of runs
                var resultsToUse = plugin.SelectedGridArea.Results.Where(c => c.IsSelected && !c.IsAggregateRow).ToList();
                // Grouped from selected, non-aggregate results, the same way as the report.
                var groupCoastDown = GroupTheRuns(plugin, resultsToUse);

                // At least 10 chains are needed before convergence starts.
                if (groupCoastDown.Count < 10)
                {
                    MessageBoxHelper.ShowMessage(string.Format(Properties.Resources.ConvergenceFailedAtStart, 5), Properties.Resources.Convergence, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                    return;
                }

                var convergence = new ConvergenceViewModel();
                // Convergence runs on a background task while the dialog is shown, so the dialog
                // opens without waiting for Converge to finish.
                Task.Run(() => convergence.Converge(this, plugin, groupCoastDown));
                DialogService.MyInstance.ShowDialog(this, convergence);
            }
        }

        #endregion Custom Commands
    }
}

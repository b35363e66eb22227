/*
 * Runs a two-direction coastdown test: it adds derived channels to each incoming record, builds
 * the start and stop conditions for each configured speed range, and grades result categories. It
 * also produces the road-load report from the selected runs. Per-run state lives on the plugin
 * view model and the overrides hand it along in order: the start heading, the in-progress and last
 * completed run, the first run's average heading and a sliding window of speeds.
 * OnSessionScanInitiated sizes the speed window, TestRunInitiated captures the start heading,
 * TestRunCompleted sets the first run's heading once, and OnSessionScanFinished clears it. At
 * report time, selected runs are chained across categories and exported with calibration data to
 * SAE J2263 files. They are then solved either in process or by an external console program, and
 * the coefficients are converted to user units.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.CalibrationSupportEnums;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// Specialises the generic test service for the coastdown view model, result and line-result
    /// types. Apart from the static speed converter, it keeps no fields of its own, so every piece
    /// of run state is read from and written to the plugin passed into each override.
    /// </summary>
    public class CoastDownService : TestServiceBase<CoastdownUSTestViewModel, CoastDownTestResult, CoastDownLineResult>
    {
        protected override void OnPluginInitialise(CoastdownUSTestViewModel plugin)
        {
            base.OnPluginInitialise(plugin);
            // Starts the speed window empty so the quality check, run initiation and run
            // completion can call Count, Clear and Add without checking for null.
            plugin.SpeedsInTimeRange = new List<double>();
        }

        #region Process Start

        /// <summary>
        /// Tells the base which recorded channels each plugin-defined channel is computed from,
        /// chosen by the channel's name. As an iterator it may yield zero, one or two channels, and
        /// nothing runs until the caller enumerates it.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, CoastdownUSTestViewModel plugin, PluginDefinedChannel pluginChannel)
        {
            var settings = (CoastDownSettings)plugin.MySetting;
            switch (pluginChannel.Channel.Name)
            {
                // Both heading-difference channels are computed in OnRecordReceivedPreProcess from
                // the GPS heading alone.
                case "DirectionDeviation":
                case "DirectionDifferenceFromFirstRun":
                    {
                        yield return session.GetSessionChannelInfo(VBoxChannel.Heading, plugin);
                        break;
                    }
                // Force is longitudinal acceleration scaled by rolling weight, so acceleration is
                // its only input.
                case "Force":
                    {
                        yield return session.GetSessionChannelInfo(ChannelNames.LongitudinalAcceleration, plugin);
                        break;
                    }
                case "TriggerChannelOnOff":
                    {
                        // With no trigger channel configured, or one the session does not contain,
                        // nothing is yielded and the on/off channel has no dependency.
                        if (settings.TriggerChannel == null || settings.TriggerChannel.IsEmpty)
                        {
                            break;
                        }
                        var sessionChannelInfo = session.GetSessionChannelInfo(settings.TriggerChannel.Channel, plugin);
                        if (sessionChannelInfo == null)
                            break;
                        yield return sessionChannelInfo;
                        break;
                    }
                case "HeadWind":
                case "CrossWind":
                case "Relative_WindSpeed":
                    {
                        // Each raw wind channel is yielded only when it is set, so a test with
                        // just one of them configured gets a single dependency.
                        if (settings.RelativeWindSpeedChannel != null && !settings.RelativeWindSpeedChannel.IsEmpty)
                        {
                            yield return session.GetSessionChannelInfo(settings.RelativeWindSpeedChannel.Channel, plugin);
                        }
                        if (settings.RelativeWindDirectionChannel != null && !settings.RelativeWindDirectionChannel.IsEmpty)
                        {
                            yield return session.GetSessionChannelInfo(settings.RelativeWindDirectionChannel.Channel, plugin);
                        }
                        break;
                    }
                default:
                    {
                        // The calibrated wind channels are named after their raw channel plus
                        // "_Calibrated", and each depends only on that raw channel. When a raw
                        // wind setting is null, the null-conditional chain makes the compared name
                        // just the suffix.
                        if (pluginChannel.Channel.Name == ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel?.Channel?.Name + "_Calibrated")
                        {
                            var relativeWindSpeedChannel = session.GetSessionChannelInfo(((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel, plugin);
                            yield return relativeWindSpeedChannel;
                        }
                        else if (pluginChannel.Channel.Name == ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel?.Channel?.Name + "_Calibrated")
                        {
                            var relativeWindDirectionChannel = session.GetSessionChannelInfo(((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel, plugin);
                            yield return relativeWindDirectionChannel;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds the derived values to a record before the base processes it. These are heading
        /// deviations, force, calibrated and resolved wind, and the trigger flag.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(CoastdownUSTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            // The heading and force channels are only produced from GNSS-group records, because
            // the GPS heading comes from that group.
            if (record is GNSSGroupChannelsRecord gpsRecord)
            {
                // Stays 0 when no run has started or the record has no heading, so
                // DirectionDeviation is still written on every GNSS record.
                var heading = 0.0;
                if (plugin.TestStartedHeading.HasValue)
                {
                    var gpsHeading = gpsRecord.GetGpsHeading(plugin);
                    if (gpsHeading.HasValue)
                    {
                        // Folds the absolute difference into 0 to 180 degrees. For example, a
                        // heading of 350 against a start of 10 gives 340, which becomes 20.
                        heading = Math.Abs((double)gpsHeading.Value - plugin.TestStartedHeading.Value);
                        if (heading > 180)
                        {
                            heading = 360 - heading;
                        }
                    }
                }
                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDeviation", heading), plugin, false);

                // Measured against InitialTestHeading, the average heading of the first completed
                // run set in TestRunCompleted. Until that exists the value is 0, which passes the
                // start condition's 15-degree test.
                var initialTestHeading = 0.0;
                if (plugin.InitialTestHeading.HasValue)
                {
                    var gpsHeading = gpsRecord.GetGpsHeading(plugin);
                    if (gpsHeading.HasValue)
                    {
                        initialTestHeading = Math.Abs((double)gpsHeading.Value - plugin.InitialTestHeading.Value);
                        if (initialTestHeading > 180)
                        {
                            initialTestHeading = 360 - initialTestHeading;
                        }
                    }
                }
                record.AddOrModifyChannelValue(session, new MelmevoChannel("DirectionDifferenceFromFirstRun", initialTestHeading), plugin, false);

                //Force Calculations
                var acceleration = record.GetChannelValue(ChannelNames.LongitudinalAcceleration, plugin);
                if (acceleration != null)
                {
                    if (plugin?.SelectedGridArea?.SessionData != null)
                    {
                        // Converts acceleration from g to metres per second squared and multiplies
                        // by rolling weight, giving mass times acceleration. It is skipped when no
                        // grid area or session data is selected.
                        var force = acceleration.Value * AccelerationConstants.GToMetresPerSecondSquared * ((CoastdownSessionData)plugin.SelectedGridArea.SessionData).rollingWeight;
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(Sample.ForceChannel.Name, force), plugin, false);
                    }
                }
            }

            // Only the raw wind settings are null-checked here; the resolved values come from
            // channels the calibrations produce.
            if (((PluginViewModelBase)plugin).MySetting is CoastDownSettings settings && settings.RelativeWindSpeedChannel != null && settings.RelativeWindDirectionChannel != null)
            {
                var relativeWindSpeedChannel = settings.RelativeWindSpeedChannel.ChannelName + "_Calibrated";
                var relativeWindDirectionChannel = settings.RelativeWindDirectionChannel.ChannelName + "_Calibrated";
                if (record.IsInSameGroupAsPluginDefinedChannel(relativeWindSpeedChannel, plugin, session))
                {
                    // The input name stacks both calibration postfixes, offset first and then wind
                    // speed. This matches ChannelsToCalibrate, where the wind speed calibration
                    // takes the offset-calibrated channels as input.
                    var windVelocityInTestDirZero = settings.RelativeWindSpeedChannel.ChannelName + ConstantSpeedOffsetAverageValueCalibration.Instance.ChannelPostFix + CoastdownSaeJ2263WindSpeedCalibration.Instance.ChannelPostFix;
                    var windAngleZero = settings.RelativeWindDirectionChannel.ChannelName + ConstantSpeedOffsetAverageValueCalibration.Instance.ChannelPostFix + CoastdownSaeJ2263WindSpeedCalibration.Instance.ChannelPostFix;

                    var windVelocityInTestDirZeroValue = record.GetChannelValue(windVelocityInTestDirZero, plugin);
                    if (windVelocityInTestDirZeroValue != null)
                    {
                        // Copies the doubly calibrated value to the stable "_Calibrated" name,
                        // which the report header and export also use.
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(relativeWindSpeedChannel, windVelocityInTestDirZeroValue.Value), plugin, false);
                    }

                    var windAngleZeroValue = record.GetChannelValue(windAngleZero, plugin);
                    if (windAngleZeroValue != null)
                    {
                        record.AddOrModifyChannelValue(session, new MelmevoChannel(relativeWindDirectionChannel, windAngleZeroValue.Value), plugin, false);
                    }

                    // Head and cross wind need both speed and angle. If either calibrated value is
                    // missing, none of the three wind channels is written for this record.
                    if (windVelocityInTestDirZeroValue != null && windAngleZeroValue != null)
                    {
                        // Uses the plugin's current vehicle speed, so the result depends on the
                        // speed already set when this record arrives.
                        GetHeadAndCrossWind(plugin.CurrentSpeed, windVelocityInTestDirZeroValue.Value, windAngleZeroValue.Value, out var headWind, out var crossWind, out var absoluteWind);
                        record.AddOrModifyChannelValue(session, new MelmevoChannel("HeadWind", headWind), plugin, false);
                        record.AddOrModifyChannelValue(session, new MelmevoChannel("CrossWind", crossWind), plugin, false);
                        record.AddOrModifyChannelValue(session, new MelmevoChannel("Relative_WindSpeed", absoluteWind), plugin, false);
                    }
                }
            }

            // Trigger handling runs for records in the same group as the TriggerChannelOnOff
            // plugin channel, whether or not a trigger is required.
            if (record.IsInSameGroupAsPluginDefinedChannel("TriggerChannelOnOff", plugin, session))
            {
                var settings1 = (CoastDownSettings)plugin.MySetting;
                if (settings1.RequiresTrigger && !settings1.TriggerChannel.IsEmpty)
                {
                    double? triggerVal = null, previousTriggerValue = null;
                    triggerVal = record.GetChannelValue(settings1.TriggerChannel.Channel, plugin);
                    // The previous value is read only for non-integer channels that are not the
                    // log-header channel. The others match on equality alone, while continuous
                    // channels can also match by crossing the threshold between two records.
                    if (settings1.TriggerChannel.StandardChannel != VBoxChannel.Calculated_LogHeader && !settings1.TriggerChannel.Channel.IsIntegerChannel())
                    {
                        if (plugin.PrevRecord != null)
                        {
                            previousTriggerValue = plugin.PrevRecord.GetChannelValue(settings1.TriggerChannel.Channel, plugin);
                        }
                    }
                    var triggerChannelMatch = false;
                    if (triggerVal != null)
                    {
                        // Both the current and previous raw values go through the same user-unit
                        // conversion before being compared with TriggerChannelVal.
                        var newVal = CommonFunctions.Instance.ConvertToUserUnit(triggerVal.Value, settings1.TriggerChannel, false);
                        
                        if (!previousTriggerValue.HasValue)
                        {
                            if (settings1.TriggerChannel.StandardChannel == VBoxChannel.Calculated_LogHeader)
                            {
                                // The log-header channel matches only when its converted value is
                                // exactly 1, whatever TriggerChannelVal is set to.
                                triggerChannelMatch = newVal == 1.0;
                            }
                            else
                            {
                                triggerChannelMatch = newVal == settings1.TriggerChannelVal;
                            }
                        }
                        else
                        {
                            var oldVal = CommonFunctions.Instance.ConvertToUserUnit(previousTriggerValue.Value, settings1.TriggerChannel, false);
                            // With a previous value, the flag is set on exact equality or when the
                            // threshold lies strictly between the two records. With a threshold of
                            // 5, going from 4.8 to 5.3 sets it, while 5.3 to 5.6 does not, so the
                            // flag marks the crossing sample only.
                            if (newVal == settings1.TriggerChannelVal)
                            {
                                triggerChannelMatch = true;
                            }
                            // Cross from bottom
                            else if (oldVal < settings1.TriggerChannelVal && newVal > settings1.TriggerChannelVal)
                            {
                                triggerChannelMatch = true;
                            }
                            // Cross from top
                            else if (oldVal > settings1.TriggerChannelVal && newVal < settings1.TriggerChannelVal)
                            {
                                triggerChannelMatch = true;
                            }
                        }
                    }
                    // Written as 1 or 0. The start conditions in AllTestSetups test for 1 and the
                    // first-run condition tests for 0.
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("TriggerChannelOnOff", triggerChannelMatch ? 1 : 0), plugin, false);
                }
                // Stored after the comparison so the next record in this group compares against
                // this one.
                plugin.PrevRecord = record;
            }
            // The base runs only after all the derived channels above have been added to the
            // record.
            base.OnRecordReceivedPreProcess(plugin, session, record);
        }

        /// <summary>
        /// Resolves the relative wind into components along and across the vehicle, with the angle
        /// in degrees. With a wind of 100 km/h at 0 degrees and a speed of 80, the head wind is 20,
        /// the cross wind 0 and the magnitude 20. At 90 degrees the head wind is -80, the cross
        /// wind 100 and the magnitude is about 128.06.
        /// </summary>
        private void GetHeadAndCrossWind(double speedKmh, double windSpeedKmh, double windDirectionDegree, out double headWindKmh, out double crossWindKmh, out double absoluteWindKmh)
        {
            //Head and Cross Wind Calculations
            var radians = Melmevo.Core.Maths.DegreeToRadian(windDirectionDegree);

            // Subtracts the vehicle's own speed from the longitudinal component of the measured
            // wind.
            headWindKmh = (windSpeedKmh * Math.Cos(radians)) - speedKmh;
            crossWindKmh = (windSpeedKmh * Math.Sin(radians));
            // The magnitude of the head and cross components together, written as
            // Relative_WindSpeed.
            absoluteWindKmh = Math.Sqrt((headWindKmh * headWindKmh) + (crossWindKmh * crossWindKmh));
        }

        /// <summary>
        /// Runs the speed-quality check once the base has processed the record. It only applies
        /// while a run is in progress, has not already failed and has a window longer than 0, so a
        /// failure sticks for the rest of the run.
        /// </summary>
        protected override void OnRecordReceivedAfterTestProcess(CoastdownUSTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedAfterTestProcess(plugin, session, record);
            if (plugin.LastRunInitiated != null && !plugin.LastRunInitiated.SpeedQualityFailed && plugin.SampleRangeLengthForSpeedQuality > 0)
            {
                var settings = (CoastDownSettings)plugin.MySetting;
                if (settings.SpeedQualityCheck)
                {
                    var speed = ((PluginViewModelBase)plugin).CurrentSpeed;
                    // Remove the oldest item
                    if (plugin.SpeedsInTimeRange.Count == plugin.SampleRangeLengthForSpeedQuality)
                    {
                        plugin.SpeedsInTimeRange.RemoveAt(0);

                        if (Math.Abs(((PluginViewModelBase)plugin).CurrentSpeed - plugin.SpeedsInTimeRange[0]) > settings.SpeedQualitySpeedThreshold)
                        {
                            plugin.LastRunInitiated.SpeedQualityFailed = true;
                        }
                    }
                    // Speeds are also added while the window is still filling, during which no
                    // comparison is made.
                    plugin.SpeedsInTimeRange.Add(speed);
                }
            }
        }
        #endregion

        /// <summary>
        /// Counts selected runs in this category that have a nonzero test time, separately for
        /// direction 1 and direction 2. With MinimumSets at 3, counts of 3 and 2 give Started and
        /// counts of 3 and 3 give Complete. An unknown category ID gives None.
        /// </summary>
        protected override ResultCategoryMode GetResultCategoryMode(CoastdownUSTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid)
        {
            var settings = (CoastDownSettings)plugin.MySetting;

            var range = settings.CoastDownConditions.FirstOrDefault(c => c.CategoryID == categoryId);
            if (range != null)
            {
                var leftRuns = sessionGrid.ResultItems.Count(c => c.IsSelected && c.Category == range.CategoryID && c.Direction == 1 && c.TestTime.Value != 0);
                var rightRuns = sessionGrid.ResultItems.Count(c => c.IsSelected && c.Category == range.CategoryID && c.Direction == 2 && c.TestTime.Value != 0);

                var somethingSelected = leftRuns > 0 || rightRuns > 0;

                if (leftRuns >= settings.MinimumSets && rightRuns >= settings.MinimumSets)
                {
                    return ResultCategoryMode.Complete;
                }
                else if (somethingSelected)
                {
                    return ResultCategoryMode.Started;
                }
                else
                {
                    return ResultCategoryMode.None;
                }
            }
            return ResultCategoryMode.None;
        }

        #region Test Setup Creation
        /// <summary>
        /// Builds one test setup per configured speed range, each carrying the range's Id. All of
        /// them share the same channel definitions but use their own start and end speeds.
        /// </summary>
        protected override List<ITestSetup> AllTestSetups(CoastdownUSTestViewModel plugin, SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed)
        {
            List<ITestSetup> testSetups = new List<ITestSetup>();

            var settings = (CoastDownSettings)plugin.MySetting;

            foreach (var range in settings.CoastDownConditions)
            {
                MelmevoChannel triggerChannel = null;
                // A trigger is used only when it is both required and configured. Otherwise the
                // start condition falls back to a heading test.
                if (settings.RequiresTrigger && !settings.TriggerChannel.IsEmpty)
                {
                    triggerChannel = new MelmevoChannel("TriggerChannelOnOff", 0);
                }

                // An empty name with the standard Speed channel binds the condition to the logged
                // vehicle speed.
                var SpeedChannel = new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                var directionDifferenceFromFirstRunChannel = new MelmevoChannel("DirectionDifferenceFromFirstRun", 0, "degrees");

                Condition startCondition, stopCondition, firstRunCondition;
                // A run ends once speed drops to or below the range's EndSpeed.
                Condition endSpeedCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(SpeedChannel, TriggerCondition.LessThanOrEqual, range.EndSpeed, true) });
                Condition intermediateStartSpeedCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(SpeedChannel, TriggerCondition.GreaterThan, range.StartSpeed, true) });

                if (triggerChannel == null)
                {
                    // Without a trigger, a run starts as speed falls through StartSpeed. The
                    // heading must also be within 15 degrees of the first run's heading or of its
                    // reverse (165 degrees or more), so runs in either direction along the same
                    // line qualify.
                    startCondition = new AndCondition(new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(SpeedChannel, TriggerCondition.ValueLessThanOrEqualAndDecreasing, range.StartSpeed, true),
                        new TestCondition(SpeedChannel, TriggerCondition.LessThanOrEqual, range.StartSpeed, true),
                        new OrCondition(new Collection<IEvaluatesToBoolean>(){
                            new TestCondition(directionDifferenceFromFirstRunChannel, TriggerCondition.LessThanOrEqual, 15, true),
                            new TestCondition(directionDifferenceFromFirstRunChannel, TriggerCondition.GreaterThanOrEqual, 165, true),
                        })
                    });

                    // This is true when speed is above StartSpeed or the heading is between 15 and
                    // 165 degrees off the first run. It is the opposite of the direction part of
                    // the start condition.
                    firstRunCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(SpeedChannel, TriggerCondition.GreaterThan, range.StartSpeed, true),
                        new AndCondition(new Collection<IEvaluatesToBoolean>(){
                            new TestCondition(directionDifferenceFromFirstRunChannel, TriggerCondition.GreaterThan, 15, true),
                            new TestCondition(directionDifferenceFromFirstRunChannel, TriggerCondition.LessThan, 165, true)
                        })
                    });
                }
                else
                {
                    // With a trigger, the trigger flag being 1 replaces the heading test. The flag
                    // is set only on the crossing sample from OnRecordReceivedPreProcess.
                    startCondition = new AndCondition(new Collection<IEvaluatesToBoolean>()
                    {
                        new TestCondition(SpeedChannel, TriggerCondition.ValueLessThanOrEqualAndDecreasing, range.StartSpeed, true),
                        new TestCondition(SpeedChannel, TriggerCondition.LessThanOrEqual, range.StartSpeed, true),
                        new TestCondition(triggerChannel, TriggerCondition.Equal, 1, true),
                    });

                    // This is true when speed is above StartSpeed or the trigger flag is 0.
                    firstRunCondition = new OrCondition(new Collection<IEvaluatesToBoolean>() { new TestCondition(SpeedChannel, TriggerCondition.GreaterThan, range.StartSpeed, true),
                        new TestCondition(triggerChannel, TriggerCondition.Equal, 0, true)
                    });
                }

                // The intermediate condition requires speed above StartSpeed. The remaining
                // optional conditions and flags are left as null or false.
                var setup = session.PrepareBasicTestSetup(plugin, startCondition, endSpeedCondition
                    , firstRunCondition, null, intermediateStartSpeedCondition, null, null, null, null, false, null);

                setup.Id = range.Id;
                testSetups.Add(setup);
            }

            return testSetups;
        }

        #endregion


        #region Gauge Values
        /// <summary>
        /// Supplies the SpeedQuality gauge; any other key goes to the base.
        /// </summary>
        protected override object GetCustomGaugeValue(CoastdownUSTestViewModel plugin, string key,
            ChannelsRecord record, SessionBase session, TimeSeconds currentTime, SpeedKilometresPerHour currentSpeed,
            bool isOffline, out DashBoardDataEventArgs.ValueCategory valueCategory)
        {
            switch (key)
            {
                case "SpeedQuality":
                    {
                        if (((CoastDownSettings)plugin.MySetting).SpeedQualityCheck)
                        {
                            CoastDownTestResult coastdownTestResult;
                            // When offline, the run shown is the one whose start and end times
                            // contain this record's UTC time. A result that is not a
                            // CoastDownTestResult is treated as none.
                            if (!plugin.IsInOnlineMode)
                            {
                                double utcTimeOfSample = record.GetUtcTimeIncludingDay();
                                coastdownTestResult = plugin.SelectedGridArea.ResultItems.Find(c => (double)c.StartTime <= utcTimeOfSample && utcTimeOfSample <= (double)c.EndTime)
                                    as CoastDownTestResult;
                            }
                            else
                            {
                                // When online, a run in progress takes precedence over the last
                                // completed one.
                                coastdownTestResult = plugin.LastRunInitiated ?? plugin.LastRunCompleted;
                            }
                            if (coastdownTestResult != null)
                            {

                                if (coastdownTestResult.SpeedQualityFailed)
                                {
                                    valueCategory = DashBoardDataEventArgs.ValueCategory.NotOK;
                                    return Properties.Resources.SpeedQualityFail;
                                }
                                else
                                {
                                    valueCategory = DashBoardDataEventArgs.ValueCategory.OK;
                                    return Properties.Resources.SpeedQualityPass;
                                }
                            }
                        }
                        // Shows "--" with the default category when the check is switched off or
                        // no run matches.
                        valueCategory = DashBoardDataEventArgs.ValueCategory.Default;

                        return "--";
                    }
                default:
                    return base.GetCustomGaugeValue(plugin, key, record, session, currentTime, currentSpeed, isOffline, out valueCategory);
            }
        }
        #endregion


        #region Run Completed Logic

        /// <summary>
        /// Runs when a single run is completed.
        /// </summary>
        protected override void TestRunCompleted(CoastdownUSTestViewModel plugin, string testSetupId, CoastDownTestResult testRun)
        {
            // The first completed run that has both a start and an end heading sets
            // InitialTestHeading. It is not changed again until OnSessionScanFinished clears it.
            if (!plugin.InitialTestHeading.HasValue)
            {
                if (plugin.TestStartedHeading.HasValue)
                {
                    var finalHeading = testRun.GetGPSHeadingAtEndOfTest();
                    if (finalHeading.HasValue)
                    {
                        // For Average
                        plugin.InitialTestHeading = (plugin.TestStartedHeading.Value + (double)finalHeading.Value) / 2.0;
                    }
                }
            }
            // Moves the run from in-progress to completed. Clearing the start heading makes
            // DirectionDeviation fall back to 0 until the next run starts, and clearing the speed
            // window means the next run starts with an empty one.
            plugin.LastRunCompleted = plugin.LastRunInitiated;
            plugin.LastRunInitiated = null;
            plugin.TestStartedHeading = null;
            plugin.SpeedsInTimeRange.Clear();
            base.TestRunCompleted(plugin, testSetupId, testRun);
        }
        #endregion

        ///<Summary>
        ///Runs when Initiate run event for a column.
        ///</Summary>
        protected override void TestRunInitiated(CoastdownUSTestViewModel plugin, string testSetupID, CoastDownTestResult testRun, LineResult? startLine)
        {
            // The base runs first, then the speed window is cleared and the new run is recorded
            // for the quality check and gauge.
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);
            plugin.SpeedsInTimeRange.Clear();
            plugin.LastRunInitiated = testRun;

            // Captures the heading from the most recently processed GPS record as this run's
            // reference. If there is no record, it stays null and DirectionDeviation is written as
            // 0.
            var currentRecord = GetCurrentProcessedGPSRecord(plugin, 0);
            if (currentRecord != null)
            {
                plugin.TestStartedHeading = (double?)currentRecord.GetGpsHeading(plugin);
            }
            else
            {
                plugin.TestStartedHeading = null;
            }
        }

        /// <summary>
        /// Runs when a Reset Run event comes for particular column.
        /// </summary>
        protected override void TestRunWasReset(CoastdownUSTestViewModel plugin, CoastDownTestResult testRun)
        {
            // Clears the start heading and the in-progress run, which stops the quality check. The
            // speed window is cleared at the next initiation instead.
            base.TestRunWasReset(plugin, testRun);
            plugin.TestStartedHeading = null;
            plugin.LastRunInitiated = null;
        }

        protected override void OnSessionScanInitiated(CoastdownUSTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);

            //Calculate sample range length for speed quality based on given time range in seconds
            var settings = (CoastDownSettings)plugin.MySetting;
            // Converts the time range in seconds to a sample count at the session's log rate. For
            // example, 2 s at 10 Hz gives 20 samples, and 0.25 s gives 2.5, which Math.Round makes
            // 2. A result of 0 turns the check off.
            plugin.SampleRangeLengthForSpeedQuality = (int)Math.Round(settings.SpeedQualityTimeRange * sessionInfo.Session.LogRate);
        }

        protected override void OnSessionScanFinished(CoastdownUSTestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);

            // Clears the first-run heading and both run references so the next scan builds them
            // again.
            plugin.InitialTestHeading = null;
            plugin.LastRunInitiated = null;
            plugin.LastRunCompleted = null;
        }


        /// <summary>
        /// Returns null when the report can be produced, otherwise a message. Missing session
        /// values are checked first, followed by the balance of runs per category.
        /// </summary>
        protected override string ReportValidationErrorMessage(CoastdownUSTestViewModel plugin)
        {
            if (plugin.SelectedGridArea.SessionData is CoastdownSessionData sessionData)
            {
                var missingData = new List<string>();

                // Each value counts as missing when it equals zero within 1e-11, and all the
                // missing names are listed together in one message.
                if (sessionData.RollingWeight.Compare(0.0, 1e-11) == ValueIs.Equal)
                {
                    missingData.Add(Properties.Resources.RollingWeight);
                }

                if (sessionData.AtmosphericPressure.Compare(0.0, 1e-11) == ValueIs.Equal)
                {
                    missingData.Add(Properties.Resources.AtmosphericPressure);
                }

                if (sessionData.FrontalArea.Compare(0.0, 1e-11) == ValueIs.Equal)
                {
                    missingData.Add(Properties.Resources.FrontalArea);
                }

                if (missingData.Any())
                {
                    return string.Format(Properties.Resources.SessionInfoRequired, string.Join(", ", missingData));
                }
            }

            double? previousRunCount = null;
            foreach (var cat in plugin.ResultCategoriesAvailable)
            {
                // Aggregate rows are excluded, and only selected rows are counted.
                var leftRuns = plugin.SelectedGridArea.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 1);
                var rightRuns = plugin.SelectedGridArea.ResultItems.Count(c => c.Category == cat.Id && !c.IsAggregateRow && c.IsSelected && c.Direction == 2);
                // Each category needs at least one run in each direction, equal counts in both
                // directions, and the same count as the categories before it. For example, 2/2
                // then 2/1 fails, and so does 2/2 then 3/3.
                if (leftRuns == 0 || leftRuns != rightRuns || (previousRunCount.HasValue && leftRuns != previousRunCount.Value))
                {
                    return string.Format(Properties.Resources.ReportMinimumTestValidation, 1);
                }
                previousRunCount = leftRuns;
            }

            return null;
        }

        /// <summary>
        /// Builds the report header by chaining selected runs, exporting them and the calibration
        /// data to SAE J2263 files, and solving for road-load coefficients. The coefficients are
        /// returned in user units.
        /// </summary>
        protected override ReportHeaderBase FetchReportHeader(CoastdownUSTestViewModel plugin)
        {
            // These are the calibrated wind speed (kmh) and direction (Degree) channels written in
            // OnRecordReceivedPreProcess, resolved for this plugin's context.
            var SpeedVoltageChannel = new MelmevoChannel(((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.ChannelName + "_Calibrated", 0, "kmh").GetContextBasedChannel(plugin);
            var headChannel = new MelmevoChannel(((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.ChannelName + "_Calibrated", 0, "Degree").GetContextBasedChannel(plugin);

            List<Sample> finalResultSamples = new List<Sample>();

            List<IEnumerable<Sample>> bag = new List<IEnumerable<Sample>>();
            double temperatureWeight = 0;
            double totalTime = 0;
            List<List<CoastDownTestResult>> orderedSelectedResultSet = new List<List<CoastDownTestResult>>();
            bool isFirst = true;
            // Categories are taken in ResultCategoriesAvailable order. The first one seeds one
            // chain per selected, non-aggregate result.
            foreach (var cat in plugin.ResultCategoriesAvailable)
            {
                if (isFirst)
                {
                    foreach (var result in plugin.SelectedGridArea.Results.Where(c => c.Category == cat.Id))
                    {
                        if (result.IsSelected && !result.IsAggregateRow)
                        {
                            orderedSelectedResultSet.Add(new List<CoastDownTestResult> { result });
                        }
                    }
                    isFirst = false;
                    continue;
                }

                // For all other passes to get the closest run to the first/other passes
                for (int i = 0; i < orderedSelectedResultSet.Count; i++)
                {
                    // Each chain is extended with the same-direction selected result whose start
                    // time is closest to the chain's current end, compared to 0.01 s. The absolute
                    // difference is used, so a result starting before that end can also be chosen.
                    var lastResult = orderedSelectedResultSet[i][orderedSelectedResultSet[i].Count - 1];
                    var allResultsThisCat = plugin.SelectedGridArea.Results.Where(d => d.Category == cat.Id && d.Direction == lastResult.Direction && d.IsSelected && !d.IsAggregateRow).ToList();
                    // A chain with no same-direction candidate in this category is left without an
                    // entry for it and goes on to the next category.
                    if (allResultsThisCat.Count == 0)
                        continue;
                    var minTimeDiff = Math.Round(allResultsThisCat.Min(c => Math.Abs((double)c.StartTime - (double)lastResult.EndTime)), 2);
                    // On a tie after rounding, the first matching result in Results order wins.
                    // The same result can be appended to more than one chain.
                    var closest = allResultsThisCat.FirstOrDefault(d => Math.Round(Math.Abs((double)d.StartTime - (double)lastResult.EndTime), 2) == minTimeDiff);
                    orderedSelectedResultSet[i].Add(closest);
                }
            }

            foreach (var results in orderedSelectedResultSet)
            {
                double? startTime = null;
                for (int i = 0; i < results.Count; i++)
                {
                    // Marks the start of a span at the first run after a flush.
                    if (startTime == null)
                    {
                        startTime = results[i].StartTime;
                    }
                    // The span stays open when the next category starts at the speed where this
                    // one ends. For example, ranges of 100→80, 80→60 and 50→30 give one span from
                    // 100 down to 60 and a separate one for 50→30.
                    if(i<results.Count-1)
                    {
                        var coastdownCondition = ((CoastDownSettings)plugin.MySetting).CoastDownConditions.FirstOrDefault(c => c.CategoryID == results[i].Category);
                        var nextCoastdownCondition = ((CoastDownSettings)plugin.MySetting).CoastDownConditions.FirstOrDefault(c => c.CategoryID == results[i+1].Category);

                        // Only combine consecutive categories that do not fit into the same category
                        if (nextCoastdownCondition.StartSpeed == coastdownCondition.EndSpeed)
                        {
                            continue;
                        }
                    }

                    var endTime = (double)results[i].EndTime;
                    // A VBB session is asked for an explicit channel list that includes the raw
                    // and calibrated wind channels; other session types are passed null. Every
                    // span in a chain reads from the session of the chain's first result.
                    var records = results[0].Session.GetRecordsInRange(startTime, endTime, ((results[0].Session is Melmevo.SessionManager.VbbSession) ? new List<MelmevoChannel> {
                        new MelmevoChannel(string.Empty, 0, VBoxChannel.Time),
                        new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading),
                        new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                        ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                        ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel,
                        SpeedVoltageChannel,
                        headChannel
                    } : null)).ToList();
                    bag.Add(records.ToSamples(results[i].Session).ToList());
                    // Resetting the start time makes the next run open a new span.
                    startTime = null;
                }
            }

            // The export folder sits under the common application data folder. Files already in it
            // are deleted, and any that cannot be deleted are left in place without error.
            string saefolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Melmevo\VBOXTestSuite\SaeJ2263";
            if (!Directory.Exists(saefolderPath))
                Directory.CreateDirectory(saefolderPath);
            else
            {
                foreach (var f in Directory.GetFiles(saefolderPath))
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch
                    {
                    }
                }
            }
            Directory.CreateDirectory(saefolderPath);

            // Exports the calibration data only when calibration types exist and a calibration
            // manager is available.
            if (((PluginViewModelBase)plugin).CalibrationTypes != null && ((PluginViewModelBase)plugin).CalibrationTypes.Count() != 0 && CalibrationManager.Instance != null)
            {
                var calibrationDic = new Dictionary<Type, List<IEnumerable<Sample>>>();
                foreach (var type in ((PluginViewModelBase)plugin).CalibrationTypes)
                {
                    var calibration = CalibrationManager.Instance(plugin.HostId).GetCalibrationInfo(type);
                    if (calibration != null)
                    {
                        List<IEnumerable<Sample>> cs;
                        // Parts from calibrations with the same concrete type are put together in
                        // one list, which becomes one export.
                        if (calibrationDic.ContainsKey(calibration.Calibration.GetType()))
                        {
                            cs = calibrationDic[calibration.Calibration.GetType()];
                        }
                        else
                        {
                            cs = new List<IEnumerable<Sample>>();
                            calibrationDic.Add(calibration.Calibration.GetType(), cs);
                        }

                        foreach (var item in calibration.GetParts())
                        {
                            // Records for each calibration part come from the selected grid's
                            // session, over that part's start and end time, using the same VBB
                            // channel list as the runs.
                            var records = plugin.SelectedGridArea.Session.Session.GetRecordsInRange((double)item.StartTime.Value, (double)item.EndTime.Value,
                                ((plugin.SelectedGridArea.Session.Session is Melmevo.SessionManager.VbbSession) ? new List<MelmevoChannel> {
                                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Time),
                                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Heading),
                                    new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed),
                                    ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                                    ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel,
                                    SpeedVoltageChannel,
                                    headChannel
                                } : null)).ToList();

                            cs.Add(records.ToSamples(plugin.SelectedGridArea.Session.Session).ToList());
                        }
                    }
                }

                foreach (var calibration in calibrationDic.Keys)
                {
                    string label;
                    // The offset calibration is exported as ZERO and the wind speed calibration as
                    // CAL. Other calibration types are gathered but not exported.
                    if (calibration == typeof(ConstantSpeedOffsetAverageValueCalibration))
                    {
                        label = "ZERO";
                    }
                    else if (calibration == typeof(CoastdownSaeJ2263WindSpeedCalibration))
                    {
                        label = "CAL";
                    }
                    else
                    {
                        continue;
                    }
                    CoastdownSaeJ2263.ExportToSaeJ2263(saefolderPath, calibrationDic[calibration], ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                        ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel, label);
                }
            }

            // The run spans are exported as DATA.
            CoastdownSaeJ2263.ExportToSaeJ2263(saefolderPath, bag, ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel,
                ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel, "DATA");

            foreach (var results in orderedSelectedResultSet)
            {
                foreach (var item in results)
                {
                    // When a temperature channel is configured, each run's average temperature is
                    // weighted by its test time. For example, 20 over 30 s and 22 over 10 s give
                    // (600+220)/40 = 20.5.
                    if (((CoastDownSettings)plugin.MySetting).TemperatureChannel != null && !((CoastDownSettings)plugin.MySetting).TemperatureChannel.IsEmpty)
                    {
                        var temp = item.GetAvgValueFromStartOfTest(((CoastDownSettings)plugin.MySetting).TemperatureChannel.ChannelName);
                        temperatureWeight += temp.Value * (double)item.Time.Value;
                    }
                    // Total time includes every run, so it is only used when weights were added.
                    totalTime += (double)item.Time.Value;
                }
            }

            // bag holds one entry per flushed span, so a group split by non-contiguous categories
            // has more than one; each span is reduced on its own.
            foreach (var samples in bag)
            {
                if (samples != null)
                {
                    // Each span is reduced against the calibrated wind channels, and the reduced
                    // samples from all spans feed the in-process solver.
                    var result = CoastdownSaeJ2263.ReduceRunData(samples, SpeedVoltageChannel, headChannel);
                    finalResultSamples.AddRange(result);
                }
            }

            double temperature = 0;
            // With no temperature channel the weight is 0, and the session's ambient temperature
            // is used instead.
            if (temperatureWeight != 0)
            {
                temperature = temperatureWeight / totalTime;
            }
            else
            {
                temperature = ((CoastdownSessionData)plugin.SelectedGridArea.SessionData).AmbientTemperature;
            }
            double aMechKg, bMechKgPerKmh, cMechKgPerKmhSqr, cAeroKgPerKmhSqr, cTotalKgPerKmhSqr, cD;

            MelmevoChannel outputVar = new MelmevoChannel(Sample.ForceChannel.Name, 0, Sample.ForceChannel.Units);
            // Legacy mode passes rounded values in US units to the external console program
            // through the same folder the files were exported to.
            if (((CoastDownSettings)plugin.MySetting).LegacyMode)
            {
                var datFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Melmevo\VBOXTestSuite\SaeJ2263";
                bool calWindSpeed = !((CoastDownSettings)plugin.MySetting).SkipWindSpeedCallibraion && ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel != null
                    && !((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.IsEmpty;
                bool calWindDir = !((CoastDownSettings)plugin.MySetting).SkipWindDirectionCallibraion && ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel != null
                    && !((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.IsEmpty;
                // Speeds come from the last range's EndSpeed and the first range's StartSpeed,
                // passed to the solver as minimum and maximum. Each value is rounded to its
                // display decimal places.
                double speedInKmh = Math.Round(((CoastDownSettings)plugin.MySetting).CoastDownConditions[((CoastDownSettings)plugin.MySetting).CoastDownConditions.Count - 1].EndSpeed.ConvertFromDefaultSpeedUnit(SpeedUnit.KilometresPerHour),
                    (int)FormatOptions.Instance.Speed.DecimalPlaces);
                double speedInMph = Math.Round(((CoastDownSettings)plugin.MySetting).CoastDownConditions[0].StartSpeed.ConvertFromDefaultSpeedUnit(SpeedUnit.KilometresPerHour),
                    (int)FormatOptions.Instance.Speed.DecimalPlaces);
                double rollingWeightInPounds = Math.Round(((CoastdownSessionData)plugin.SelectedGridArea.SessionData).rollingWeight.ConvertFromDefaultMassUnit(MassUnit.Pounds),
                    (int)FormatOptions.Instance.Mass.DecimalPlaces);
                double temperatureInF = Math.Round(temperature.ConvertFromDefaultTemperatureUnit(TemperatureUnit.Fahrenheit),
                    (int)FormatOptions.Instance.Temperature.DecimalPlaces);
                double atmosphericPressureInHg = Math.Round(((CoastdownSessionData)plugin.SelectedGridArea.SessionData).atmosphericPressure.ConvertFromDefaultPressureUnit(PressureUnit.InchOfMercury),
                    (int)FormatOptions.Instance.Pressure.DecimalPlaces);
                // Converts frontal area from square metres to square feet (10.7639 ft² per m²).
                double totalFrontalAreaInSqFts = Math.Round(((CoastdownSessionData)plugin.SelectedGridArea.SessionData).frontalArea * 10.7639,
                    (int)FormatOptions.Instance.Distance.DecimalPlaces);
                // A drag coefficient is passed only for constrained analysis, and the solver
                // receives an empty last field otherwise.
                double? legacyLegacyCd = !((CoastDownSettings)plugin.MySetting).ConstrainedAnalysis ? null : (double?)((CoastdownSessionData)plugin.SelectedGridArea.SessionData).AerodynamicDragCoefficient;
                SolveByLegacyMode(datFilePath, calWindSpeed, calWindDir, speedInKmh, speedInMph, rollingWeightInPounds, temperatureInF, atmosphericPressureInHg, totalFrontalAreaInSqFts, legacyLegacyCd, out aMechKg, out bMechKgPerKmh, out cMechKgPerKmhSqr, out cAeroKgPerKmhSqr, out cTotalKgPerKmhSqr, out cD);
            }
            else
            {
                // The in-process solver uses the reduced samples, with pressure in kgf per square
                // metre and corrections to standard temperature and pressure. Constrained analysis
                // also takes the session's drag coefficient.
                CoastdownSaeJ2263.Solve(finalResultSamples, SpeedVoltageChannel, headChannel, outputVar, ((CoastDownSettings)plugin.MySetting).ConstrainedAnalysis ? CoastdownSolverType.Constrained : CoastdownSolverType.Standard,
                    temperature, ((CoastdownSessionData)plugin.SelectedGridArea.SessionData).atmosphericPressure.ConvertFromDefaultPressureUnit(PressureUnit.KilogramForcePerSquareMetre),
                    ((CoastdownSessionData)plugin.SelectedGridArea.SessionData).frontalArea, ((CoastdownSessionData)plugin.SelectedGridArea.SessionData).AerodynamicDragCoefficient,
                    true, true, false, true, CorrectToStandard.Temperature | CorrectToStandard.Pressure,
                    ((CoastdownSessionData)plugin.SelectedGridArea.SessionData).rollingWeight.ConvertFromDefaultMassUnit(MassUnit.Pounds),
                    0, 0, out aMechKg, out bMechKgPerKmh, out cMechKgPerKmhSqr, out cAeroKgPerKmhSqr, out cTotalKgPerKmhSqr, out cD, false);
            }

            // The coefficients arrive per kg and km/h. Each is scaled by the mass factor, divided
            // by the speed factor once for B and squared for the C terms, with factors taken by
            // converting 1.0. For user units of lb and mph, for example, B is multiplied by about
            // 2.2046/0.6214.
            aMechKg = CommonFunctions.Instance.ConvertToUserUnit(aMechKg, ParameterUnitType.Mass, true);
            bMechKgPerKmh = (bMechKgPerKmh * CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Mass, true))
                / CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Speed, true);
            cMechKgPerKmhSqr = (cMechKgPerKmhSqr * CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Mass, true))
                / (CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Speed, true)
                * CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Speed, true));
            cAeroKgPerKmhSqr = (cAeroKgPerKmhSqr * CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Mass, true))
                / (CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Speed, true)
                 * CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Speed, true));
            cTotalKgPerKmhSqr = (cTotalKgPerKmhSqr * CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Mass, true))
                / (CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Speed, true)
                 * CommonFunctions.Instance.ConvertToUserUnit(1.0, ParameterUnitType.Speed, true));

            // The heading is passed as a lambda, so the header reads it when it needs it.
            return new CoastDownReportHeader(plugin, () => plugin.HeadingWithParametersToDisplay, temperature,
                aMechKg, bMechKgPerKmh, cMechKgPerKmhSqr, cAeroKgPerKmhSqr, cTotalKgPerKmhSqr, cD);
        }
        /// <summary>
        /// A single static converter instance is shared by all plugins, and Convert is called with
        /// no target type, parameter or culture.
        /// </summary>
        private static SpeedUnitConverter speedConverter = new SpeedUnitConverter();
        /// <summary>
        /// Yields the data rows for the requested report type; any other type yields nothing.
        /// </summary>
        protected override IEnumerable<ReportDataBase> GetReportDataSet(CoastdownUSTestViewModel plugin, Type ReportDatabaseType, ReportHeaderBase header)
        {
            if (ReportDatabaseType == typeof(CoastDownDataSet))
            {
                yield return new CoastDownDataSet(header);
            }
            else if (ReportDatabaseType == typeof(ReportSpeedVsForce))
            {
                // The curve runs from the last range's EndSpeed up to the first range's
                // StartSpeed, converted to display units.
                var minSpeed = ((CoastDownSettings)plugin.MySetting).CoastDownConditions.Last().EndSpeed;
                var maxSpeed = ((CoastDownSettings)plugin.MySetting).CoastDownConditions.First().StartSpeed;

                minSpeed = (double)speedConverter.Convert(minSpeed, null, null, null);
                maxSpeed = (double)speedConverter.Convert(maxSpeed, null, null, null);

                double speed;
                // Steps by ReportSpeedInterval and includes the maximum only if a step lands on it
                // exactly.
                for (speed = minSpeed; speed <= maxSpeed; speed += ((CoastDownSettings)plugin.MySetting).ReportSpeedInterval)
                {
                    // Force is A + B·v + C·v² using the total C. For example, A=10, B=0.1, C=0.02
                    // at v=50 gives 10+5+50 = 65.
                    var forceVal = ((CoastDownReportHeader)header).AMechVal
                            + (((CoastDownReportHeader)header).BMechVal * speed)
                            + (((CoastDownReportHeader)header).CTotalVal * speed * speed);
                    yield return new ReportSpeedVsForce(speed, forceVal);
                }
            }
        }

        #region velocity Calculations
        /// <summary>
        /// Runs the external console solver and reads its coefficients back from a text file. The
        /// results are converted from pound and mph based units to kg and km/h.
        /// </summary>
        void SolveByLegacyMode(string datFilePath, bool calibrateWindSpeed, bool calibrateWindDitrection, double minSpeed, double maxSpeed,
            double rollingWeightInPounds, double temperatureF, double AtmPresInHg, double frontalAreaFtSquare, double? dragCoefficient,
            out double aMechKg, out double bMechKgPerKmh, out double cMechKgPerKmhSqr, out double cAeroKgPerKmhSqr, out double cTotalKgPerKmhSqr, out double cD)
        {
            // The arguments are comma-separated: folder, wind speed flag, wind direction flag,
            // minimum speed, maximum speed, weight, temperature, pressure, area and an optional
            // drag coefficient. When there is no coefficient the string ends in a bare comma, and
            // numbers are formatted in the current culture.
            string args = datFilePath + "," + (calibrateWindSpeed ? "1" : "0") + "," + (calibrateWindDitrection ? "1" : "0") + "," + minSpeed.ToString() + "," + maxSpeed.ToString()
                + "," + rollingWeightInPounds.ToString() + "," + temperatureF.ToString() + "," + AtmPresInHg.ToString() + "," + frontalAreaFtSquare.ToString()
                + (dragCoefficient.HasValue ? "," + dragCoefficient.Value.ToString() : ",");
            Process vb6ConsoleProcess = new Process();
            vb6ConsoleProcess.StartInfo.Arguments = args;
            vb6ConsoleProcess.StartInfo.FileName = CoastdownUSTestViewModel.Vb6ConsoleAppPath;
            vb6ConsoleProcess.Start();
            // Blocks until the program exits, so the output file is read only after it has
            // finished.
            vb6ConsoleProcess.WaitForExit();

            // Every output defaults to 0, which is what a missing output file or missing key
            // leaves.
            aMechKg = 0;
            bMechKgPerKmh = 0;
            cMechKgPerKmhSqr = 0; cAeroKgPerKmhSqr = 0; cTotalKgPerKmhSqr = 0; cD = 0;
            string outputFile = (datFilePath + @"\VB6Output.txt");
            if (File.Exists(outputFile))
            {
                string fileData = File.ReadAllText(outputFile);
                // Each line is expected as "key: value unit". Only lines with exactly one colon
                // are used, and keys are matched case-insensitively.
                string[] data = fileData.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in data)
                {
                    if (line.Contains(":"))
                    {
                        var parts = line.Split(new char[] { ':' });
                        if (parts.Length == 2)
                        {
                            switch (parts[0].ToLower())
                            {
                                case "amech":
                                    // Only the first space-separated token after the colon is
                                    // parsed, which drops the unit.
                                    aMechKg = Convert.ToDouble(parts[1].Trim().Split(new char[] { ' ' })[0]);
                                    break;
                                case "bmech":
                                    bMechKgPerKmh = Convert.ToDouble(parts[1].Trim().Split(new char[] { ' ' })[0]);
                                    break;
                                case "cmech":
                                    cMechKgPerKmhSqr = Convert.ToDouble(parts[1].Trim().Split(new char[] { ' ' })[0]);
                                    break;
                                case "caero":
                                    cAeroKgPerKmhSqr = Convert.ToDouble(parts[1].Trim().Split(new char[] { ' ' })[0]);
                                    break;
                                case "ctotl":
                                    cTotalKgPerKmhSqr = Convert.ToDouble(parts[1].Trim().Split(new char[] { ' ' })[0]);
                                    break;
                                case "cd":
                                    // The drag coefficient is parsed from the whole text after the
                                    // colon.
                                    cD = Convert.ToDouble(parts[1]);
                                    break;
                            }
                        }
                    }
                    // Reading stops once the drag coefficient is nonzero, so keys after it are
                    // ignored.
                    if (cD != 0)
                        break;
                }
            }

            //convert values from US lb unit system to metric kg
            aMechKg = aMechKg / MassConstants.KilogramsToPounds;
            // B is per mph, so after the pound-to-kg division it is multiplied by the mph-per-km/h
            // factor to become per km/h.
            bMechKgPerKmh = bMechKgPerKmh / MassConstants.KilogramsToPounds;
            bMechKgPerKmh = bMechKgPerKmh * SpeedConstants.KilometresPerHourToMilesPerHour;
            cMechKgPerKmhSqr = cMechKgPerKmhSqr / MassConstants.KilogramsToPounds;
            // The C terms are per speed squared, so the speed factor is applied twice. The drag
            // coefficient has no units and is left as it is.
            cMechKgPerKmhSqr = cMechKgPerKmhSqr * Math.Pow(SpeedConstants.KilometresPerHourToMilesPerHour, 2);
            cAeroKgPerKmhSqr = cAeroKgPerKmhSqr / MassConstants.KilogramsToPounds * Math.Pow(SpeedConstants.KilometresPerHourToMilesPerHour, 2);
            cTotalKgPerKmhSqr = cTotalKgPerKmhSqr / MassConstants.KilogramsToPounds * Math.Pow(SpeedConstants.KilometresPerHourToMilesPerHour, 2);
        }

        #endregion


        #region Calibration Interface implementation
        /// <summary>
        /// Skip calibration and leave the calibrated channel as Not Set
        /// </summary>
        public override bool SkipCalibration(CoastdownUSTestViewModel plugin, Type calibrationType)
        {
            // The offset calibration follows the wind direction skip setting and the wind speed
            // calibration follows the wind speed skip setting. Any other type, or other settings,
            // is not skipped.
            if (((PluginViewModelBase)plugin).MySetting is CoastDownSettings settings)
            {
                if (calibrationType == typeof(ConstantSpeedOffsetAverageValueCalibration))
                {
                    return settings.SkipWindDirectionCallibraion;
                }
                else if (calibrationType == typeof(CoastdownSaeJ2263WindSpeedCalibration))
                {
                    return settings.SkipWindSpeedCallibraion;
                }
            }
            return false;
        }

        /// <summary>
        /// Allow the channel being calibrated to have a special calculated title so there can be multiple of the same type of calibration
        /// </summary>
        public override string CalibrationTitle(CoastdownUSTestViewModel plugin, Type calibrationType)
        {
            // Only the two wind calibrations get titles, and any other type gets null.
            if (((PluginViewModelBase)plugin).MySetting is CoastDownSettings settings)
            {
                if (calibrationType == typeof(ConstantSpeedOffsetAverageValueCalibration))
                {
                    return Properties.Resources.WindDirection;
                }
                else if (calibrationType == typeof(CoastdownSaeJ2263WindSpeedCalibration))
                {
                    return Properties.Resources.WindSpeed;
                }
                return null;
            }
            return null;
        }

        public override int CalibrationOrder(CoastdownUSTestViewModel plugin, Type calibrationType)
        {
            // The wind speed calibration is given order 1 and all others keep the base order. Its
            // inputs are the offset calibration's outputs, as ChannelsToCalibrate shows.
            if (calibrationType == typeof(CoastdownSaeJ2263WindSpeedCalibration))
            {
                return 1;
            }

            return base.CalibrationOrder(plugin, calibrationType);
        }

        protected override void CalibrationSettingChangeDefault(CoastdownUSTestViewModel plugin, Type calibrationType)
        {
            if (calibrationType == typeof(CoastdownSaeJ2263WindSpeedCalibration))
            {
                // Copies the test's minimum sets and legacy flag into the shared wind speed
                // calibration settings instance.
                var calibrationSettings = (CoastdownWindSpeedCalibrationSettings)CoastdownWindSpeedCalibrationSettings.Instance;
                calibrationSettings.NumberOfRuns = ((CoastDownSettings)plugin.MySetting).MinimumSets;
                calibrationSettings.LegacyMode = ((CoastDownSettings)plugin.MySetting).LegacyMode;
            }
            if (calibrationType == typeof(ConstantSpeedOffsetAverageValueCalibration))
            {
                ((ConstantSpeedOffsetAverageValueCalibrationSettings)ConstantSpeedOffsetAverageValueCalibrationSettings.Instance).LegacyMode = ((CoastDownSettings)plugin.MySetting).LegacyMode;
            }
        }

        public override IEnumerable<MelmevoChannel> ChannelsToCalibrate(CoastdownUSTestViewModel plugin, Type calibrationType)
        {
            // The offset calibration receives the raw wind direction and speed channels, and only
            // when both are configured.
            if (calibrationType == typeof(ConstantSpeedOffsetAverageValueCalibration))
            {
                if (((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel != null && !((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.IsEmpty
                    && ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel != null && !((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.IsEmpty)
                {
                    yield return ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel;
                    yield return ((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel;
                }
            }
            else if (calibrationType == typeof(CoastdownSaeJ2263WindSpeedCalibration))
            {
                // The wind speed calibration always receives vehicle speed. When both wind
                // channels are configured, it also gets the offset-calibrated speed and direction,
                // named by the raw name plus the offset postfix. These are the names
                // OnRecordReceivedPreProcess extends with this calibration's own postfix.
                yield return new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed);
                if (((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel != null && !((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.IsEmpty
                    && ((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel != null && !((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.IsEmpty)
                {
                    yield return new MelmevoChannel(((CoastDownSettings)plugin.MySetting).RelativeWindSpeedChannel.Channel.Name + ConstantSpeedOffsetAverageValueCalibration.Instance.ChannelPostFix, 0, "kmh");
                    yield return new MelmevoChannel(((CoastDownSettings)plugin.MySetting).RelativeWindDirectionChannel.Channel.Name + ConstantSpeedOffsetAverageValueCalibration.Instance.ChannelPostFix, 0, "Degree");
                }
            }
        }
        #endregion Calibration
    }
}

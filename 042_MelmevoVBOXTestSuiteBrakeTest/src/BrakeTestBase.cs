/*
 * Supplies the brake test's configuration to the multiple-runs test framework: which calibration
 * to run, which derived slip channels to add, which gauges and pass-condition channels to expose,
 * and which extra result columns to show. Most hooks cast MySetting to BrakeTestSettingsBase and
 * yield nothing for their part when the settings or the relevant channel list are null or empty.
 * The custom gauges and the extra pass-condition channel are exceptions and are yielded whatever
 * the settings hold. Every hook is a property, and the iterator ones re-read the settings each
 * time they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager.ViewModel;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Collections;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.Maths;
using Melmevo.Utilities;
using DiagnosticsDebug = System.Diagnostics.Debug;

#nullable disable
namespace Melmevo.VBOXTestSuite.BrakeTest
{
    /// <summary>
    /// Base class for Brake Test.
    /// </summary>
    /// <typeparam name="T">
    /// The test result type.
    /// </typeparam>
    /// <typeparam name="L">
    /// The line result type.
    /// </typeparam>
    [DataContract]
    public abstract class BrakeTestBase<T, L> : MultipleRunsTestViewModel<T, L>
        where T : TestRunResultBase where L : TestRunLineResultBase
    {
        /// <summary>
        /// Key for the gauge yielded first by PluginSpecificCustomGauges; the next constant keys
        /// the extra pass-condition channel from ExtraPassConditionChannels.
        /// </summary>
        internal const string TemperatureCheckGaugeKey = "TemperatureCheck";
        internal const string AverageDecellerationConditionKey = "AverageDeceleration";
        /// <summary>
        /// Appended to each wheel channel name to name its derived slip channel, so a wheel channel
        /// named Wheel_1 yields Wheel_1_Slip.
        /// </summary>
        internal const string SlipAnglePercentageChannelPostfix = "_Slip";

        
        internal MelmevoChannel[] CalibratedWheelSpeedChannels { get; set; }

        /// <summary>
        /// Gets the test conditions associated with each of the sub tests.
        /// </summary>
        public override IEnumerable<Type> CalibrationTypes
        {
            // Because this is an iterator, the wheel-channel check runs on each enumeration and
            // reflects the settings at that moment, not when the property was first read.
            get
            {
                // only wheel speeds need calibration so if we don't have those don't do any steady speed calibration
                if (MySetting != null && ((BrakeTestSettingsBase)MySetting).WheelChannels != null && ((BrakeTestSettingsBase)MySetting).WheelChannels.Count != 0)
                {
                    yield return typeof(SteadySpeedCalibration);
                }
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // For each of the wheel speeds create a plugin defined channel
                if (MySetting != null && ((BrakeTestSettingsBase)MySetting).WheelChannels != null && ((BrakeTestSettingsBase)MySetting).WheelChannels.Count != 0)
                {
                    foreach (var item in ((BrakeTestSettingsBase)MySetting).WheelChannels)
                    {
                        // Entries with no Channel are skipped, so fewer slip channels than
                        // WheelChannels.Count can be produced.
                        if (item.Channel != null)
                        {
                            yield return new PluginDefinedChannel(new MelmevoChannel(item.Channel.ChannelName + SlipAnglePercentageChannelPostfix, 0, "%"));
                        }
                    }
                }
            }
        }
        
        protected override bool ReportOnAllSessions
        {
            get
            {
                return true;
            }
        }

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                // The temperature gauge comes before any gauges from the base class. A null base
                // sequence is tolerated and leaves this gauge as the only one.
                yield return new CustomGaugeInfo(TemperatureCheckGaugeKey, new ResourceMapper(typeof(Resources), "TemperatureCheckGaugeCaption"));
                var gauges = base.PluginSpecificCustomGauges;
                if (gauges != null)
                {
                    foreach (var item in gauges)
                    {
                        yield return item;
                    }
                }
            }
        }
        
        protected override IEnumerable<ChannelInfo> ExtraPassConditionChannels
        {
            get
            {
                yield return new ChannelInfo(AverageDecellerationConditionKey, new ResourceMapper(typeof(Resources), "AverageDecel"), ParameterUnitType.Acceleration);
            }
        }
        
        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // Column order starts at 100 and goes up by one per yielded column, giving time,
                // distance and then temperature columns in settings order. For example,
                // TimeBetweenRuns of 5, DistanceBetweenRuns of 0 and two temperature channels give
                // orders 100, 101 and 102.
                var columnOrder = 100;

                // Add Time & Distance between runs
                if (MySetting != null && ((BrakeTestSettingsBase)MySetting).TimeBetweenRuns > 0)
                {
                    yield return
                        new TestConfigBasedColumnInfo(
                            "TimeSinceLastRun",
                            ParameterUnitType.TimeInterval,
                            new ResultColumnAttribute(columnOrder),
                            new ResourceMapper(typeof(Resources), "TimeSinceLastRun"));
                    ++columnOrder;
                }

                if (MySetting != null && ((BrakeTestSettingsBase)MySetting).DistanceBetweenRuns > 0)
                {
                    yield return
                        new TestConfigBasedColumnInfo(
                            "DistanceSinceLastRun",
                            ParameterUnitType.Distance,
                            new ResultColumnAttribute(columnOrder),
                            new ResourceMapper(typeof(Resources), "DistSinceLastRun"));
                    ++columnOrder;
                }

                // Add temperature channels if they exist with an avg
                if (MySetting != null && ((BrakeTestSettingsBase)MySetting).TemperatureChannels != null && ((BrakeTestSettingsBase)MySetting).TemperatureChannels.Count != 0)
                {
                    foreach (var item in ((BrakeTestSettingsBase)MySetting).TemperatureChannels)
                    {
                        // Each configured temperature channel becomes a result column holding that
                        // channel's average over the run.
                        yield return new TestConfigBasedColumnInfo(item.Channel, new ResultColumnAttribute(columnOrder), eAggregateMode.Average);
                        ++columnOrder;
                    }
                }
            }
        }

        protected override bool IncludePassConditionChannelsAutomaticallyToTestResult
        {
            get
            {
                return true;
            }
        }
    }
}

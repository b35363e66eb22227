using System;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.ParkAssistTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.ParkAssistTest
{
    /// <summary>
    /// A parking manoeuvre from the start of the approach until the car has stood still for the
    /// end time, found by the end condition ParkAssistValidationRegion builds (TimeSinceStationary
    /// over the end value), with TimeSinceStationary counted as the test service's
    /// OnRecordReceivedPreProcess counts it (from the first sample under 0.5 km/h); the run result
    /// takes its time and distance columns from the test setup's result. ParkAssistSettiings
    /// (SurveySettingsBase's colour), the session data (SessionDataBase's brush) and the view
    /// model hold WPF types, so the start (a gate line in the plug-in) is a speed crossing here.
    /// The condition's channel is made as the plug-in makes it (name and units, no standard
    /// channel); the session gives the sample the channel the view model declares (name and "s").
    /// </summary>
    public class ParkAssistRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double timeSinceStationary)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("TimeSinceStationary", timeSinceStationary, "s"));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void ApproachToAStopHeldForTheEndTimeGivesItsTimeAndDistance()
        {
            const double EndOnVal = 0.95;
            var start = new OrCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), TriggerCondition.ValueCrossed, 7.75, true)
            });
            var end = new OrCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(new MelmevoChannel("TimeSinceStationary", 0, "s"), TriggerCondition.GreaterThan, Math.Max(EndOnVal, 0.0001), true)
            });
            var setup = new TestSetup(start, end, null, null, null, null, null, false, new Collection<MelmevoChannel>(), null, null, true, false);

            // 10 Hz, 10 km/h falling by 0.5 km/h a sample: 8 km/h at 0.4 s, 0 km/h (under 0.5 km/h,
            // so the stationary timer starts) at 2.0 s; then standing until 4.0 s.
            var samples = new Collection<Sample>();
            double? stationaryStart = null;
            for (int i = 0; i <= 40; i++)
            {
                double time = 0.1 * i;
                double speed = Math.Max(0, 10 - (0.5 * i));
                if (stationaryStart == null && speed < SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    stationaryStart = time;
                }

                samples.Add(MakeSample(StartTime + time, speed, stationaryStart == null ? 0 : time - stationaryStart.Value));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            var run = new ParkAssistTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // Start: 7.75 km/h is passed half way from 0.4 s (8 km/h) to 0.5 s (7.5 km/h), at 0.45 s.
            // End: TimeSinceStationary is 0.9 at 2.9 s and 1.0 (over 0.95) at 3.0 s, the first
            // sample over the end value. Time 3.0 - 0.45 = 2.55 s; distance: 7.75 km/h = 2.153 m/s
            // falling evenly to 0 at 2.0 s, over 1.55 s: 0.5 x 2.153 x 1.55 = 1.668 m, standing after.
            Assert.Equal(2.55, (double)run.Time.Value, 3);
            Assert.Equal(1.668, (double)run.Distance.Value, 2);
        }
    }
}

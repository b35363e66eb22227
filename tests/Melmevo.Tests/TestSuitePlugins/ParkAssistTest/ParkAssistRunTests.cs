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
    /// A parking manoeuvre as a user sets one up: a new Park Assist test (its settings made by the
    /// plug-in base: start on speed, end once stationary), the start speed and the stationary time
    /// set, the run found by the test setups of the plug-in's own service and read by its run
    /// result. TimeSinceStationary is given to each record as the test service's
    /// OnRecordReceivedPreProcess gives it (by its name alone, counted from the first sample under
    /// 0.5 km/h); the end condition looks for it with its units ("s").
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
            can.Channels.Add(new MelmevoChannel("TimeSinceStationary", timeSinceStationary));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void ApproachToAStopHeldForTheEndTimeGivesItsTimeAndDistance()
        {
            var plugin = VboRun.NewTest(new ParkAssistTestViewModel());
            var settings = VboRun.Settings<ParkAssistSettiings>(plugin);
            settings.StartOnVal = 7.75;
            settings.EndOnVal = 1;

            // 10 Hz: 5 km/h rising by 0.5 km/h a sample to 10 km/h at 1.0 s, falling by 0.5 km/h a
            // sample to 0 km/h at 3.0 s (under 0.5 km/h, so the stationary timer starts), then
            // standing until 5.0 s.
            var samples = new Collection<Sample>();
            double? stationaryStart = null;
            for (int i = 0; i <= 50; i++)
            {
                double time = 0.1 * i;
                double speed = i <= 10 ? 5 + (0.5 * i) : Math.Max(0, 10 - (0.5 * (i - 10)));
                if (stationaryStart == null && speed < SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    stationaryStart = time;
                }

                samples.Add(MakeSample(StartTime + time, speed, stationaryStart == null ? 0 : time - stationaryStart.Value));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin));
            VboRun.Feed(new[] { setup }, samples);

            var run = new ParkAssistTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // Start: the plug-in starts a speed start on the speed being over the start speed, at the
            // first sample over 7.75 km/h, 0.6 s (8 km/h). End: stationary for 1 s at 4.0 s. Time
            // 3.4 s; distance 8 to 10 km/h over 0.4 s (1.000 m) and 10 to 0 km/h over 2 s
            // (2.778 m), standing after: 3.778 m.
            Assert.Equal(3.4, (double)run.Time.Value, 3);
            Assert.Equal(3.778, (double)run.Distance.Value, 2);
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.IIHSFCPTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.IIHSFCPTest
{
    /// <summary>
    /// An IIHS FCP approach to a standing target as a user runs one: a new IIHS FCP test (its
    /// settings made by the plug-in base, left at their defaults: automatic braking), the run found
    /// by the test setups of the plug-in's own service for the session's data (the service's
    /// conditions take the plug-in's session data, which the session's grid gives them): armed while standing with
    /// a time to collision under 5.4 s, started as the speed rises through 20 km/h while the time
    /// to collision falls through 5.4 s with the yaw difference inside -10..10, ended as the range
    /// to the target falls through zero. The file's target channels (T2Csv-st1, LngRtg-st1,
    /// Yawdif-st1) are named channels, each in the units its condition names (a run gives a
    /// condition's channel the units of the session's channel). The run result takes its time,
    /// distance and start speed columns from the test setup's result.
    /// </summary>
    public class IIHSFCPRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double timeToCollision, double range, double yawDifference)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("T2Csv-st1", timeToCollision, "s"));
            can.Channels.Add(new MelmevoChannel("LngRtg-st1", range, "m"));
            can.Channels.Add(new MelmevoChannel("Yawdif-st1", yawDifference));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        // 10 Hz: standing to sample 2 (the target unit logs a time to collision of 0 without a
        // closing speed), then 12.0, 15.2, 18.4 km/h, and 21.6 km/h (6 m/s) from sample 6; the
        // range is 28.5 m at sample 6 and falls by the distance covered; time to collision is range
        // over speed: 5.69 s at sample 5 (29.06 m at 5.11 m/s), 4.75 s at sample 6.
        private static TestSetup Run(double yawDifference)
        {
            var plugin = VboRun.NewTest(new IIHSFCPTestViewModel());
            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin, new IIHSFCPSessionData()));

            var speeds = new double[56];
            var travelled = new double[56];
            for (int i = 0; i < speeds.Length; i++)
            {
                speeds[i] = i <= 2 ? 0 : i <= 5 ? (3.2 * i) + 2.4 : 21.6;
                travelled[i] = i == 0 ? 0 : travelled[i - 1] + (0.1 * (speeds[i - 1] + speeds[i]) / 2 / 3.6);
            }

            var samples = new Collection<Sample>();
            for (int i = 0; i < speeds.Length; i++)
            {
                double range = 28.5 - (travelled[i] - travelled[6]);
                samples.Add(MakeSample(StartTime + (0.1 * i), speeds[i], speeds[i] == 0 ? 0 : range / (speeds[i] / 3.6), range, yawDifference));
            }

            VboRun.Feed(new[] { setup }, samples);
            return setup;
        }

        [Fact]
        public void ApproachStartsAt20KmhAndEndsWhereTheRangeReachesZero()
        {
            var run = new IIHSFCPTestResult();
            run.SetResultContentColumns(Assert.Single(Run(2).Results));

            // Start: 20 km/h is passed half way from 18.4 to 21.6 km/h, at 0.55 s (the time to
            // collision passed 5.4 s earlier in the same step, at 0.53 s; the later time counts).
            // End: 28.5 m at 6 m/s from 0.6 s, at 5.35 s. Run 4.8 s, at a start speed of 20 km/h,
            // over half of the step from 0.5 s (0.556 m at a mean 20 km/h) and 28.5 m: 28.778 m.
            Assert.Equal(4.8, (double)run.Time.Value, 3);
            Assert.Equal(20, (double)run.StartSpeed.Value, 2);
            Assert.Equal(28.778, (double)run.Distance.Value, 3);
        }

        [Fact]
        public void NoRunStartsWithTheYawDifferenceOutsideTheBand()
        {
            Assert.Empty(Run(12).Results);
        }

        [Fact]
        public async Task ARecordAfterARestartIsTakenOnlyOnceTheNextScanStarts()
        {
            // 10 Hz, standing, the target's lateral range (LatRtg-st1) logged on each record.
            string path = Path.Combine(Path.GetTempPath(), "IIHSFCPRestart_" + Guid.NewGuid().ToString("N") + ".vbo");
            var text = "File created on 14/12/2026 @ 10:00:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nLatRtg-st1\r\n\r\n" +
                "[channel units]\r\n\r\n\r\n\r\n\r\n\r\nm\r\n\r\n[column names]\r\nsats time lat long velocity LatRtg-st1\r\n\r\n[data]\r\n" +
                string.Concat(Enumerable.Range(0, 5).Select(i => $"008 100000.{i}0 +03119.09973 +00058.49637 000.000 0.{i}0\r\n"));
            File.WriteAllText(path, text);
            try
            {
                var session = await VboRun.OpenAsync(path);
                var plugin = VboRun.NewTest(new IIHSFCPTestViewModel());
                var service = plugin.GetService();
                MethodInfo scanInitiated = typeof(PluginServiceBase).GetMethod("OnSessionScanInitiated", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(PluginViewModelBase), typeof(SessionBase) }, null);
                MethodInfo preProcess = typeof(PluginServiceBase).GetMethod("OnRecordReceivedPreProcess", BindingFlags.NonPublic | BindingFlags.Instance);
                var records = session.GetAllRecords().ToList();

                // The scan starts and takes a record; the test is restarted (its configuration
                // changed) and a record arrives before the next scan starts.
                scanInitiated.Invoke(service, new object[] { plugin, session });
                preProcess.Invoke(service, new object[] { plugin, session, records[0] });
                service.OnRestart(plugin);
                Assert.Null(Record.Exception(() => preProcess.Invoke(service, new object[] { plugin, session, records[1] })));

                // The next scan takes the records again.
                scanInitiated.Invoke(service, new object[] { plugin, session });
                Assert.Null(Record.Exception(() => preProcess.Invoke(service, new object[] { plugin, session, records[2] })));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

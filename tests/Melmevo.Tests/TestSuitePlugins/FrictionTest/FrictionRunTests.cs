using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.FrictionTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.FrictionTest
{
    /// <summary>
    /// A friction run as a user sets one up: a new Friction test (its settings made by the plug-in
    /// base), the vehicle's mass, its front wheel speed channels and the end slip set, calibration
    /// left out, the run found by the test setups of the plug-in's own service (for a session
    /// data of the plug-in's class, as the session's information makes one) and read by its run
    /// result. The start, pre-start and reset conditions are on speed (start speed zero: standing
    /// still, then moving); the end condition is any wheel's slip reaching the end slip, over the
    /// wheel slip channels the service takes when the configuration changes. Each wheel's slip is
    /// given to each record as the service's OnRecordReceivedPreProcess gives it (named after the
    /// wheel speed channel and "_Slip", by its name alone).
    /// </summary>
    public class FrictionRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double frontLeftSlip, double frontRightSlip)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("WheelSpeed_FL_Slip", frontLeftSlip));
            can.Channels.Add(new MelmevoChannel("WheelSpeed_FR_Slip", frontRightSlip));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        /// <summary>
        /// The settings accepted (the settings dialog's OK, EditOK): the configuration changed, and
        /// the plug-in's service takes the driven wheels' channels (FrictionTestService's
        /// OnConfigurationChanged). Under Mono that path stops at its first step, the base's
        /// clearing of the graphs' marks (PluginServiceBase.OnConfigurationChangedMain,
        /// ClearXAxisEventMarks: GraphAreaViewModel holds WPF mouse types), so the test calls the
        /// service's own handler, which takes the wheel channels and then stops at the same step
        /// when it marks the slip range on the graphs (MarkSlips).
        /// </summary>
        private static void ConfigurationChanged(FrictionTestViewModel plugin)
        {
            MethodInfo handler = typeof(FrictionTestService).GetMethod("OnConfigurationChanged", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(FrictionTestViewModel) }, null);
            try
            {
                handler.Invoke(plugin.GetService(), new object[] { plugin });
            }
            catch (TargetInvocationException e) when (e.InnerException is TypeLoadException)
            {
            }
        }

        [Fact]
        public void RunFromStandstillEndsWhenTheFirstWheelReachesTheEndSlip()
        {
            var plugin = VboRun.NewTest(new FrictionTestViewModel());
            var settings = VboRun.Settings<FrictionTestSettings>(plugin);
            settings.VehicleMass = 1500;
            settings.OmitCalibration = true;
            settings.FLWheelChannel = new ChannelInfo(new MelmevoChannel("WheelSpeed_FL", 0, "km/h"));
            settings.FRWheelChannel = new ChannelInfo(new MelmevoChannel("WheelSpeed_FR", 0, "km/h"));
            settings.EndSlipPercentage = 10;
            ConfigurationChanged(plugin);

            // 10 Hz: standing still to sample 5, then 3 m/s2 (1.08 km/h a sample); the front left
            // wheel's slip rising 1 % a sample from sample 5 (10 % at sample 15), the front right's
            // half as fast.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 25; i++)
            {
                int moving = Math.Max(0, i - 5);
                samples.Add(MakeSample(StartTime + (0.1 * i), 1.08 * moving, moving, 0.5 * moving));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin, new FrictionSessionData()));
            VboRun.Feed(new[] { setup }, samples);

            var run = new FrictionTestResult();
            run.SetResultContentColumns(Assert.Single(setup.Results));

            // The start speed test is strictly greater, so the run starts at the first moving sample,
            // 6 (0.3 m/s), and ends at the front left's 10 % at sample 15: 0.9 s, over
            // 3 x (1.0^2 - 0.1^2) / 2 = 1.485 m.
            Assert.Equal(0.9, (double)run.Time.Value, 2);
            Assert.Equal(1.485, (double)run.Distance.Value, 3);
        }

        [Fact]
        public async Task ThrottleRisingOnePercentASampleAt10HzGivesARateOf10PercentASecond()
        {
            // 10 Hz, standing still, the throttle rising from 20 % by 1 % a sample.
            string path = Path.Combine(Path.GetTempPath(), "FrictionThrottle_" + Guid.NewGuid().ToString("N") + ".vbo");
            var text = "File created on 14/12/2026 @ 10:00:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nthrottle\r\n\r\n" +
                "[channel units]\r\n\r\n\r\n\r\n\r\n\r\n%\r\n\r\n[column names]\r\nsats time lat long velocity throttle\r\n\r\n[data]\r\n" +
                string.Concat(Enumerable.Range(0, 10).Select(i => $"008 100000.{i}0 +03119.09973 +00058.49637 000.000 {20 + i}.0\r\n"));
            File.WriteAllText(path, text);
            try
            {
                var session = await VboRun.OpenAsync(path);
                var plugin = VboRun.NewTest(new FrictionTestViewModel());
                var settings = VboRun.Settings<FrictionTestSettings>(plugin);
                settings.OmitCalibration = true;
                settings.ThrottlePositionChannel = new ChannelInfo(new MelmevoChannel("throttle", 0, "%"));

                // Each record through the pre-processing of the plug-in's service, as the host's
                // RecordsReceivedMain passes it.
                MethodInfo preProcess = typeof(PluginServiceBase).GetMethod("OnRecordReceivedPreProcess", BindingFlags.NonPublic | BindingFlags.Instance);
                var records = session.GetAllRecords().ToList();
                foreach (var record in records)
                {
                    preProcess.Invoke(plugin.GetService(), new object[] { plugin, session, record });
                }

                // 1 % over 0.1 s: 10 %/s from the second record on.
                Assert.Equal(10.0, records[5].GetChannelValue("throttle_Rate", plugin).Value, 6);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

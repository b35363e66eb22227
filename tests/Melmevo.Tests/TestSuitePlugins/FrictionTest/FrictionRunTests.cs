using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.FrictionTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.FrictionTest
{
    /// <summary>
    /// A friction run from standstill to the end slip, found by the start, pre-start and reset
    /// conditions FrictionTestCondition builds from its settings (start speed zero: the
    /// vehicle standing still, then the start as the speed rises above zero). Its end condition reads
    /// the wheel slip channels from the plug-in's view model (WPF), so the end is made here as it
    /// makes it: any wheel's slip percentage reaching the end slip. FrictionSessionData (its base
    /// holds a Brush) and FrictionTestResult (TestRunResultBase's GetBackroundColourOfColumn returns
    /// a Brush, so its overrides fail the vtable) do not load, so the test setup's result is read.
    /// </summary>
    public class FrictionRunTests
    {
        private const double StartTime = 36000.0;

        private static readonly MelmevoChannel FrontLeftSlip = new MelmevoChannel("WheelSlip_FL", 0, "%");
        private static readonly MelmevoChannel FrontRightSlip = new MelmevoChannel("WheelSlip_FR", 0, "%");

        private static Sample MakeSample(double time, double speedKmh, double frontLeftSlip, double frontRightSlip)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel(FrontLeftSlip.Name, frontLeftSlip, FrontLeftSlip.Units));
            can.Channels.Add(new MelmevoChannel(FrontRightSlip.Name, frontRightSlip, FrontRightSlip.Units));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void RunFromStandstillEndsWhenTheFirstWheelReachesTheEndSlip()
        {
            // SettingsBase's constructor makes GateSettings (a WPF Color), so the settings are made
            // without it; the start speed is the default zero.
            var settings = (FrictionTestSettings)FormatterServices.GetUninitializedObject(typeof(FrictionTestSettings));
            settings.EndSlipPercentage = 10;
            var condition = new FrictionTestCondition(settings, null);
            var end = new OrCondition(new Collection<IEvaluatesToBoolean>
            {
                new TestCondition(FrontLeftSlip, TriggerCondition.GreaterThanOrEqual, settings.EndSlipPercentage),
                new TestCondition(FrontRightSlip, TriggerCondition.GreaterThanOrEqual, settings.EndSlipPercentage)
            });
            var setup = new TestSetup(condition.StartCondition, end, condition.ResetCondition, null, condition.PreStartCondition, condition.PreEndCondition, null,
                false, new Collection<MelmevoChannel>(), null, null, true, false);

            // 10 Hz: standing still to sample 5, then 3 m/s2 (1.08 km/h a sample); the front left
            // wheel's slip rising 1 % a sample from sample 5 (10 % at sample 15), the front right's
            // half as fast.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 25; i++)
            {
                int moving = System.Math.Max(0, i - 5);
                samples.Add(MakeSample(StartTime + (0.1 * i), 1.08 * moving, moving, 0.5 * moving));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            ITestResult run = Assert.Single(setup.Results);

            // The start speed test is strictly greater, so the run starts at the first moving sample,
            // 6 (0.3 m/s), and ends at the front left's 10 % at sample 15: 0.9 s, over
            // 3 x (1.0^2 - 0.1^2) / 2 = 1.485 m, at 10.8 km/h.
            Assert.Equal(0.9, (double)run.TestTime, 2);
            Assert.Equal(1.485, (double)run.DistanceTravelled, 3);
            Assert.Equal(10.8, (double)run.EndOfTest.SpeedKmh, 2);
        }
    }
}

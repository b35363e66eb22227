using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Coastdown;
using Melmevo.TestConditions.Mining;
using Xunit;

namespace Melmevo.Tests.TestConditions
{
    public class MultiPartAndModelTests
    {
        private static SplitPoint Gate(double latitude, string name) =>
            SplitPoint.GetEcefSplitPoint(latitude, -60.0, latitude - 0.003, -60.0, 20, SplitType.Gate, name);

        [Fact]
        public void AquaplaneTestTimesTheBathAfterTheValidationRun()
        {
            // Northbound at 72 km/h (2 m a sample at 10 Hz) through three gates 0.05 minutes of
            // latitude apart: validation from the first gate, the bath between the other two.
            var setup = new AquaplaneTestSetup(Gate(3120.00, "Validation"), Gate(3120.05, "Bath start"), Gate(3120.10, "Bath end"), null, 20, 0, 0,
                new OrCondition(new Collection<IEvaluatesToBoolean> { new TestCondition(new MelmevoChannel("Speed", 0, VBoxChannel.Speed), TriggerCondition.Equal, 500) }),
                null, null, null, new Collection<MelmevoChannel>(), null, null);
            var samples = new Collection<Sample>();
            for (int i = 0; i < 130; i++)
            {
                var standard = new StandardChannels();
                standard.Channels.Add(new MelmevoChannel("time", 36000 + (0.1 * i), VBoxChannel.Time));
                standard.Channels.Add(new MelmevoChannel("velocity kmh", 72, VBoxChannel.Speed));
                standard.Channels.Add(new MelmevoChannel("latitude", 3119.99 + (i * 2 / 1853.0), VBoxChannel.Latitude));
                standard.Channels.Add(new MelmevoChannel("longitude", -60.0, VBoxChannel.Longitude));
                samples.Add(new Sample(standard, new CalculatedChannels(), new CanChannels()));
                setup.ProcessData(VBoxType.VBox3i, 0, samples, 10, i);
            }

            MultiPartTestResult result = Assert.Single(setup.Results);
            Assert.Equal(2, result.Results.Count);
            Assert.False(result.TestWasReset);
            // 0.05 minutes of latitude is about 92.7 m, 4.63 s at 20 m/s.
            Assert.Equal(4.63, (double)result.TestTime, 1);
            Assert.Equal(20 * (double)result.TestTime, (double)result.DistanceTravelled, 3);
            Assert.Equal((double)result.Results[0].EndTime, (double)result.StartTime, 6);
        }

        [Fact]
        public void Gtr15AccuracyNeedsFourRunsUnlessTheOldTableIsAsked()
        {
            double[] speeds = { 19.5, 20.5, 20.0 };

            Assert.Null(CoastdownGtr15.StatisticalAccuracy(speeds, 3));
            // 2.48 × population standard deviation 0.408 × 100 / 20.
            Assert.Equal(5.06, CoastdownGtr15.StatisticalAccuracy(speeds, 3, useOldCoefficient: true).Value, 2);
        }

        [Fact]
        public void WltpWindKrIsTheRegressionInterceptInMetresPerSecond()
        {
            // Wind along the track: anemometer 10 and 20 m/s with the vehicle at 11 and 21 m/s
            // give an intercept of 1 m/s.
            var channelValues = new List<double>[2, 2, 3];
            for (int pair = 0; pair < 2; pair++)
            {
                for (int direction = 0; direction < 2; direction++)
                {
                    channelValues[pair, direction, 0] = new List<double> { (11 + (10 * pair)) * 3.6 };
                    channelValues[pair, direction, 1] = new List<double> { (10 + (10 * pair)) * 3.6 };
                    channelValues[pair, direction, 2] = new List<double> { 0 };
                }
            }

            CoastdownWLTPWindSpeedAndDirectionCalibration.ComputeKrFromVehicleSpeedVaCorrelation(channelValues, out _, out double kr);

            Assert.Equal(1, kr, 6);
        }

        [Fact]
        public void TyreSizeIsReadFromItsDesignation()
        {
            var tyre = new Tyre { TyreSize = "46/90R57" };

            Assert.Equal(46, tyre.SectionWidth);
            Assert.Equal(90u, tyre.AspectRatio);
            Assert.Equal(57u, tyre.RimDiameter);
        }
    }
}

using System;
using System.Collections.Generic;
using Melmevo.TestConditions;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.CoastDownAbntNbrTest
{
    /// <summary>
    /// The ABNT NBR coastdown plug-in (082) works out F0 and F2 from each run's speed breaks and
    /// their times through the coefficient solver of the test conditions library.
    /// </summary>
    public class CoastDownCoefficientTests
    {
        [Fact]
        public void RunDownGivesItsRollingAndAerodynamicCoefficients()
        {
            // A run-down from 100 to 80 km/h: 10 km/h lost in 5 s, then 10 km/h in 6 s.
            // By hand, per interval: deceleration = dv / (3.6 dt), mean speed = (v1 + v2) / 7.2 m/s.
            //   1: a1 = 10 / 18 = 0.555556 m/s^2, v1 = 190 / 7.2 m/s, v1^2 = 696.37346
            //   2: a2 = 10 / 21.6 = 0.462963 m/s^2, v2 = 170 / 7.2 m/s, v2^2 = 557.48457
            // Two intervals fit a = A + B v^2 exactly: B = (a1 - a2) / (v1^2 - v2^2) = 0.0925926 / 138.88889
            // = 1/1500, A = a1 - B v1^2 = 0.555556 - 0.464249 = 0.0913066.
            // For 1000 kg: F0 = 1000 A = 91.3066 N, F2 = 1000 B = 0.666667 N/(m/s)^2.
            var run = new List<Tuple<double, double>>
            {
                Tuple.Create(100.0, 0.0),
                Tuple.Create(90.0, 5.0),
                Tuple.Create(80.0, 11.0),
            };

            CoastDownABNT_NBR.DetermineCoEfficients(run, 1000, out double f0, out double f2);

            Assert.Equal(91.3066, f0, 3);
            Assert.Equal(0.666667, f2, 5);
        }
    }
}

using System;
using Melmevo.Geodetics;
using Melmevo.SatGen.Core;
using Xunit;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// The orbital trajectory's inputs as the scenario editor converts them (SatGen.Core's
    /// OrbitalTrajectoryParameters): an epoch given as a year and fractional day, and the orbit's size given as a
    /// semi-major axis or as revolutions a day.
    /// </summary>
    public class OrbitalTrajectoryParametersTests
    {
        [Fact]
        public void FractionalDayOfTheYearIsTheEpochAndBack()
        {
            GnssTime epoch = OrbitalTrajectoryParameters.ConvertToEpochDateTimeMode(2020, 32.5);

            Assert.Equal(new DateTime(2020, 2, 1, 12, 0, 0), epoch.UtcTime(default));
            var (year, day) = OrbitalTrajectoryParameters.ConvertToEpochFractionalMode(epoch);
            Assert.Equal(2020, year);
            Assert.Equal(32.5, day, 9);
        }

        [Fact]
        public void SemiMajorAxisAndRevolutionsADayConvertBothWays()
        {
            double revolutions = OrbitalTrajectoryParameters.ConvertToMetricMode(26_560_000, OrbitalTrajectoryMetricMode.SemiMajorAxis, OrbitalTrajectoryMetricMode.RevolutionsPerDay);
            double semiMajorAxis = OrbitalTrajectoryParameters.ConvertToMetricMode(revolutions, OrbitalTrajectoryMetricMode.RevolutionsPerDay, OrbitalTrajectoryMetricMode.SemiMajorAxis);

            Assert.Equal(26_560_000, semiMajorAxis, 3);
            Assert.Equal(7000.0, OrbitalTrajectoryParameters.ConvertToMetricMode(7000.0, OrbitalTrajectoryMetricMode.SemiMajorAxis, OrbitalTrajectoryMetricMode.SemiMajorAxis));
        }
    }
}

using Melmevo.DataSource;
using Melmevo.LapTiming;
using Melmevo.Maths;
using Xunit;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// The position conversion the local XY plug-in (044) runs per sample: the first fix sets the base point,
    /// later fixes become X/Y metres from it.
    /// </summary>
    public class LocalXYPluginTests
    {
        [Fact]
        public void LocalXYPlugin_PointNorthOfFirstFix_GivesYInMetres()
        {
            // Latitude and longitude in minutes, as the VBOX channels carry them.
            BasePoint.Calculate(3120.0, -60.0);
            Point xy = UniversalTransverseMercator.ConvertLatLongToMetres((LatitudeMinutes)(3120.0 + 100.0 / 1852.0), (LongitudeMinutes)(-60.0));

            Assert.InRange(xy.Y, 99.0, 101.0);
            Assert.InRange(xy.X, -0.01, 0.01);
        }
    }
}

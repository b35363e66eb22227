using GMap.NET.MapProviders;
using Melmevo.MapsLibrary.Win;
using Xunit;

namespace Melmevo.Tests.MapsLibraryWin
{
    public class PointHelperTests
    {
        // A box about 11 km east-west and 0.1 km north-south at 52 degrees north.
        private const double Top = 52.0005, Left = -1.08, Bottom = 51.9995, Right = -0.92;

        [Fact]
        public void WideAreaWidensAThinBoxAcrossItsShortSide()
        {
            // 0.005 degrees (about 0.55 km) north of the box: outside the plain box, inside the
            // widened one (20% of the diagonal, about 2.2 km, is added above and below).
            Assert.False(PointHelper.IsWithinArea(Top, Left, Bottom, Right, 52.005, -1.0));
            Assert.True(PointHelper.IsWithinWideArea(GMapProviders.GoogleMap, Top, Left, Bottom, Right, 52.005, -1.0));
        }

        [Fact]
        public void WideAreaKeepsTheLongSide()
        {
            // The east-west side is longer than 40% of the diagonal, so it is not widened.
            Assert.False(PointHelper.IsWithinWideArea(GMapProviders.GoogleMap, Top, Left, Bottom, Right, 52.0, -0.91));
        }
    }
}

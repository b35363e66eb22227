using System;
using System.IO;
using Melmevo.FileRoutines;
using Xunit;

namespace Melmevo.Tests.FileRoutinesWin
{
    public class KmlFileTests
    {
        [Fact]
        public void KmlCoordinatesAreLoadedAsPoints()
        {
            string path = Path.Combine(Path.GetTempPath(), "frwin-" + Guid.NewGuid().ToString("N") + ".kml");
            File.WriteAllText(path, "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><Placemark><LineString><coordinates>\n" +
                "-0.975,51.9818,12.5\n-0.9745,51.982 </coordinates></LineString></Placemark></Document></kml>");
            KmlFile.LoadCompleteEventArgs loaded = null;
            try
            {
                KmlFile.Load(path, e => loaded = e);
            }
            finally
            {
                File.Delete(path);
            }

            Assert.Equal(2, loaded.Points.Count);
            Assert.Equal(51.9818 * Math.PI / 180, loaded.Points[0].Latitude, 12);
            Assert.Equal(-0.975 * Math.PI / 180, loaded.Points[0].Longitude, 12);
            Assert.Equal(12.5, loaded.Points[0].Altitude);
            Assert.Equal(0, loaded.Points[1].Altitude);
        }
    }
}

using System;
using Melmevo.Geodetics;
using Xunit;

namespace Melmevo.Tests.Gnss
{
    public class GeodeticTests
    {
        [Fact]
        public void GeodeticToEcefToLocalTangentPlaneAndBack()
        {
            Geodetic reference = Geodetic.FromDegrees(51.5007, -0.1246, 45.0);
            Ecef referenceEcef = reference.ToEcef();
            Assert.Equal(3978606.185, referenceEcef.X, 3);
            Assert.Equal(-8652.210, referenceEcef.Y, 3);
            Assert.Equal(4968446.156, referenceEcef.Z, 3);

            Geodetic back = referenceEcef.ToGeodetic();
            Assert.Equal(reference.Latitude, back.Latitude, 12);
            Assert.Equal(reference.Longitude, back.Longitude, 12);
            Assert.Equal(reference.Altitude, back.Altitude, 6);

            // 10 m straight up is 10 m "up" (negative down); a point east of the reference has a positive east.
            LocalTangentPlane above = reference.SetAltitude(55.0).ToNed(ref reference, ref referenceEcef);
            Assert.Equal(0, above.North, 6);
            Assert.Equal(0, above.East, 6);
            Assert.Equal(-10, above.Down, 6);

            Geodetic point = Geodetic.FromDegrees(51.5017, -0.1226, 45.0);
            LocalTangentPlane ned = point.ToNed(reference);
            Assert.True(ned.North > 100 && ned.East > 130);
            Geodetic again = ned.ToEcef(ref reference, ref referenceEcef).ToGeodetic();
            Assert.Equal(point.Latitude, again.Latitude, 12);
            Assert.Equal(point.Longitude, again.Longitude, 12);
            Assert.Equal(point.Altitude, again.Altitude, 6);
        }

        [Fact]
        public void EcefOnTheAxisGivesThePole()
        {
            Geodetic pole = new Ecef(0, 0, -6356752.3142).ToGeodetic();
            Assert.Equal(-Math.PI / 2, pole.Latitude, 12);
            Assert.Equal(0, pole.Altitude, 3);
        }
    }
}

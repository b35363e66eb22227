// Stand-in for the point structures of the set-up program's EEPROM layouts (Melmevo.VBox.Setup):
// a geodetic point in radians and metres, and an east/north/up point in centimetres with a heading.
using System.Runtime.InteropServices;
using Melmevo.Geodetics;

namespace Melmevo.VBox.Setup
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GEODETICpoint_t
    {
        public double LatRad;
        public double LngRad;
        public double Alt;

        public Geodetic ToGeodetic() => new Geodetic(LatRad, LngRad, Alt);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ENUpoint_t
    {
        public float xLng;
        public float yLat;
        public float zUp;
        public float Heading;

        /// <summary>
        /// An unset point has -6500000 cm in x, y and z and a zero heading.
        /// </summary>
        public static readonly ENUpoint_t PointNotSet = new ENUpoint_t { xLng = -6500000.0f, yLat = -6500000.0f, zUp = -6500000.0f, Heading = 0.0f };

        /// <summary>
        /// The point in metres north, east and down.
        /// </summary>
        public LocalTangentPlane ToLocalTangentPlane() => new LocalTangentPlane(yLat / 100.0, xLng / 100.0, -zUp / 100.0);
    }
}

/*
 * Bounding-box tests in latitude/longitude degrees, plus a path-length sum. IsWithinArea compares
 * directly against top-left and bottom-right corners, and IsWithinWideArea first widens narrow
 * sides of the box by a margin tied to its diagonal, then makes the same comparison.
 */
using Melmevo.Geodetics;
using Melmevo.Utilities;
using GMap.NET;
using GMap.NET.MapProviders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.MapsLibrary.Win
{
    public static class PointHelper
    {
        public static bool IsWithinArea(double topLeftLat, double topLeftLong,
            double bottomRightLat, double bottomRightLong,
            double testLat, double testLong)
        {
            // Edges count as inside: latitude must lie between the bottom and top, and longitude
            // between the left and right.
            return (testLat <= topLeftLat) &&
                   (testLat >= bottomRightLat) &&
                   (testLong >= topLeftLong) &&
                   (testLong <= bottomRightLong);
        }

        public static bool IsWithinWideArea(GMapProvider mapProvider,
            double topLeftLat, double topLeftLng,
            double bottomRightLat, double bottomRightLng,
            double testLat, double testlng)
        {
            var diagonalDistKm = mapProvider.Projection.GetDistance(new PointLatLng(topLeftLat, topLeftLng), new PointLatLng(bottomRightLat, bottomRightLng));
            var horizDistKm = mapProvider.Projection.GetDistance(new PointLatLng(topLeftLat, topLeftLng), new PointLatLng(topLeftLat, bottomRightLng));
            var vertDistKm = mapProvider.Projection.GetDistance(new PointLatLng(topLeftLat, topLeftLng), new PointLatLng(bottomRightLat, topLeftLng));

            double R = 6378137; // Earth’s radius
            double d = 0.2;

            // The margin is 20% of the diagonal in metres, so a 10 km diagonal gives 2000 m, which
            // is 2000 / 6378137 ≈ 0.000314 rad ≈ 0.018° of latitude.
            double dNby2 = diagonalDistKm * 1000 * d;
            double dEby2 = diagonalDistKm * 1000 * d;

            double dLat = dNby2 / R;
            // A longitude degree shrinks with the cosine of the test point's latitude, so at 60°
            // the same 2000 m becomes about 0.036°.
            double dLon = dEby2 / (R * Math.Cos(Math.PI * testLat / 180));

            double dLatDegree = dLat * 180 / Math.PI;
            double dLonDegree = dLon * 180 / Math.PI;

            // A side is widened only when it is shorter than 40% of the diagonal (d * 2), and then
            // both of its edges move outward by the margin.
            if (vertDistKm < diagonalDistKm * d * 2)
            {
                topLeftLat = topLeftLat + dLatDegree;
                bottomRightLat = bottomRightLat - dLatDegree;
            }
            if (horizDistKm < diagonalDistKm * d * 2)
            {
                topLeftLng = topLeftLng - dLonDegree;
                bottomRightLng = bottomRightLng + dLonDegree;
            }
            return
                (testLat <= topLeftLat) &&
                (testLat >= bottomRightLat) &&
                (testlng >= topLeftLng) && 
                (testlng <= bottomRightLng);
        }

        internal static double MeasureDistanceKm(List<Geodetic> points)
        {
            // Adds SurfaceDistance over each pair that SelectPair yields, then multiplies the
            // total by 0.001.
            return points.SelectPair((prev, current) => prev.SurfaceDistance(ref current)).Sum() * 0.001;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Geodetics;

namespace Melmevo.Kinematics
{
    public static class RouteSmoothingAlgorithm
    {
        private const int X = 0;
        private const int Y = 1;
        private const int Z = 2;

        /// <summary>
        /// Maximum smoothed distance.
        /// </summary>
        public static double MaxSmoothing = 30;
        /// <summary>
        /// Minimum smoothed distance.
        /// </summary>
        public static double MinSmoothing = 15;
        /// <summary>
        /// Curvature distance.
        /// </summary>
        public static double Variation = 100;

        /// <summary>
        /// Executes the route smoothing algorithm.
        /// </summary>
        /// <param name="points">Points to be smoothed.</param>
        /// <param name="gravitationalModel">Gravitational model.</param>
        /// <returns>An array of <see cref="Geodetic"/>.</returns>
        public static Geodetic[] Execute(IReadOnlyList<Geodetic> points, GravitationalModel gravitationalModel)
        {
            if (points.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(points), "Must contain at least 3 elements");
            }

            var maxSmootheningDistance = MaxSmoothing;
            var minSmootheningDistance = MinSmoothing;
            var baseC = Math.Log(maxSmootheningDistance - minSmootheningDistance);

            var k = Variation;

            var minDistanceRequired = minSmootheningDistance;
            var allPoints = points.Select(p => p.ToEcef(gravitationalModel)).Select(p => new[] { p.Position.X, p.Position.Y, p.Position.Z }).ToArray();
            var totalPath = 0.0;
            double maximumCurvature = 0.0;
            int indexToCutOut = 0;
            for (int i = 1; i < allPoints.Length - 1; i+=1)
            {
                var value = DistanceToLine(allPoints[i], allPoints[0], allPoints[^1]);
                totalPath += value;
                value = Math.Abs(value);

                if (value > maximumCurvature)
                {
                    indexToCutOut = i;
                    maximumCurvature = value;
                }
            }

            double distanceBetweenFirstAndLastPoints = allPoints[0][X] - allPoints[^1][X];
            double yDistance = allPoints[0][Y] - allPoints[^1][Y];
            double zDistance = allPoints[0][Z] - allPoints[^1][Z];
            double lineLength = Math.Sqrt(distanceBetweenFirstAndLastPoints * distanceBetweenFirstAndLastPoints
                                            + yDistance * yDistance
                                            + zDistance * zDistance);
            var averageWavelength = totalPath / lineLength;

            var minimumRequiredCurvature = minDistanceRequired + Math.Exp(baseC - k * averageWavelength);

            if (maximumCurvature > minimumRequiredCurvature)
            {
                Geodetic[] firstHalf = points.Take(indexToCutOut + 1).ToArray();
                Geodetic[] secondHalf = points.Skip(indexToCutOut).ToArray();
                Geodetic[] firstHalfSmoothed = Execute(firstHalf, gravitationalModel);
                Geodetic[] secondHalfSmoothed = Execute(secondHalf, gravitationalModel);

                List<Geodetic> lat = new List<Geodetic>();
                lat.AddRange(firstHalfSmoothed.Take(firstHalfSmoothed.Length - 1));
                lat.AddRange(secondHalfSmoothed);
                Geodetic[] output = lat.ToArray();

                // ensure we didn't crush down to 1 or less items
                if (output.Length < 2)
                {
                    throw new Exception("Smoothing failed");
                }

                return output;
            }
            // output a smoothed single item of two coordinates.
            return new[]
            {
                points[0],
                points[^1],
            };
        }

        /// <summary>
        /// Gets the distance of a cartesian point (x,y,z) from the line through two other points.
        /// </summary>
        /// <param name="point0">Point whose distance is measured.</param>
        /// <param name="point1">First point of the line.</param>
        /// <param name="point2">Second point of the line.</param>
        /// <returns>A <see cref="double"/> that represents the distance.</returns>
        internal static double DistanceToLine(double[] point0, double[] point1, double[] point2)
        {
            double[] vector1 = { point0[X] - point1[X], point0[Y] - point1[Y], point0[Z] - point1[Z] };
            double[] vector2 = { point0[X] - point2[X], point0[Y] - point2[Y], point0[Z] - point2[Z] };
            double[] vector3 = { point2[X] - point1[X], point2[Y] - point1[Y], point2[Z] - point1[Z] };

            double[] crossProduct =
            {
                vector1[Y] * vector2[Z] - vector1[Z] * vector2[Y],
                vector1[Z] * vector2[X] - vector1[X] * vector2[Z],
                vector1[X] * vector2[Y] - vector1[Y] * vector2[X]
            };
            double tempRadius = Math.Sqrt(crossProduct[X] * crossProduct[X]
                                        + crossProduct[Y] * crossProduct[Y]
                                        + crossProduct[Z] * crossProduct[Z]);
            double lengthOfBC = Math.Sqrt(vector3[X] * vector3[X]
                                        + vector3[Y] * vector3[Y]
                                        + vector3[Z] * vector3[Z]);

            // With both ends at one place there is no line: the distance is then to that place.
            return lengthOfBC == 0
                ? Math.Sqrt(vector1[X] * vector1[X] + vector1[Y] * vector1[Y] + vector1[Z] * vector1[Z])
                : tempRadius / lengthOfBC;

        }
    }
}

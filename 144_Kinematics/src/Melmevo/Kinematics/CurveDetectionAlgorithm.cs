/*
 * Simplifies a track of geodetic points by replacing runs that lie near a circular arc with a few
 * points sampled along that arc. Execute converts the points to ECEF and slides a window of at
 * least four consecutive points along them. FitCircle centers each window, finds its best-fit
 * plane by SVD, projects into that plane through a StateModel, fits a circle, samples an arc and
 * scores it, then maps the arc back. Passing windows grow by one point; a failing window emits the
 * last passing arc or one raw point. The static thresholds are read once per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Melmevo.Geodetics;

namespace Melmevo.Kinematics;

public static partial class CurveDetectionAlgorithm
{
    /// <summary>
    /// This bounds CalculateCurveError, the sum over points of squared radial deviation divided by
    /// radius, in coordinate units.
    /// </summary>
    public static double CurveErrorThreshold = 0.2;
    /// <summary>
    /// This is the largest allowed centre angle between neighbouring points, in degrees; Execute
    /// converts 60 to π/3 ≈ 1.047 rad.
    /// </summary>
    public static double MaxAngleThreshold = 60;
    /// <summary>
    /// This is the largest allowed gap between the window polygon's area and the fitted circular
    /// segment's area.
    /// </summary>
    public static double AreaDiffThreshold = 3;
    /// <summary>
    /// This is the arc sampling step used by CreateArc, already in radians.
    /// </summary>
    private const double AngleThreshold = Math.PI / 3;

    public static Geodetic[] Execute(IReadOnlyList<Geodetic> points, GravitationalModel gravitationalModel)
    {
        var curveErrorThreshold = CurveErrorThreshold;
        var maxAngleThreshold = MaxAngleThreshold;
        var areaDiffThreshold = AreaDiffThreshold;

        // Convert angle to radians
        maxAngleThreshold *= Math.PI / 180;

        var ecefCoordinates = new double[points.Count][];
        var ecefVectors = new Vector3D[points.Count];
        // distances[i] is the straight-line length from point i-1 to point i, and distances[0]
        // stays 0.
        var distances = new double[points.Count];
        var previousEcef = Vector3D.Empty;
        for (var i = 0; i < ecefCoordinates.Length; i++)
        {
            var ecef = points[i].ToEcef(gravitationalModel).Position;
            ecefVectors[i] = ecef;
            ecefCoordinates[i] = new[] { ecef.X, ecef.Y, ecef.Z };

            if (i > 0)
            {
                distances[i] = (ecef - previousEcef).Magnitude();
            }

            previousEcef = ecef;
        }

        // result collects output ECEF points, and curveSegment holds the arc of the latest passing
        // window. wasCurve means the previous window passed, while wasBreak means the last thing
        // emitted was an arc whose end is the current start. lastCurveIndex is the last input
        // index already represented.
        var result = new List<double[]>();
        var curveSegment = new List<double[]>();
        var wasCurve = false;
        var wasBreak = false;
        var lastCurveIndex = -1;
        const int minWindowSize = 3;
        var start = 0;
        // A window spans start..end inclusive, so the first one holds four points. With fewer than
        // four inputs the loop never runs and every point is copied raw below.
        var end = start + minWindowSize;
        while (end < ecefCoordinates.Length)
        {
            var segment = ecefCoordinates.Skip(start).Take(end - start + 1).ToArray();
            // The range takes distances start+1 through end, the polyline length of the window.
            // For start 0 and end 3 it sums distances[1], [2] and [3].
            var pathLength = distances[(start + 1)..(end + 1)].Sum();
            var (circleFit, curveError, angle, areaDiff) = FitCircle(segment);

            var linePathLength = 0.0;
            var curveVector = new Vector3D(circleFit[0]);
            for (var j = 1; j < circleFit.Length; j++)
            {
                var vector = new Vector3D(circleFit[j]);
                linePathLength += (vector - curveVector).Magnitude();
                curveVector = vector;
            }

            // An arc more than twice as long as the measured path means the circle went the
            // long way round, so the window fails like any other limit.

            if (angle > maxAngleThreshold || curveError > curveErrorThreshold || areaDiff > areaDiffThreshold
                || linePathLength > 2 * pathLength)
            {
                // The previous, one-shorter window passed, so its arc is final. The search then
                // restarts at end - 1, the last point that arc covered.
                if (wasCurve)
                {
                    if (wasBreak)
                    {
                        //Overlap
                        var overlap = new[]
                        {
                            (curveSegment[0][0] + result[^1][0]) / 2,
                            (curveSegment[0][1] + result[^1][1]) / 2,
                            (curveSegment[0][2] + result[^1][2]) / 2
                        };

                        result.RemoveAt(result.Count - 1);
                        result.Add(overlap);
                        curveSegment.RemoveAt(0);
                    }

                    result.AddRange(curveSegment);
                    lastCurveIndex = end - 1;
                    wasBreak = true;

                    start = end - 1;
                    end = start + minWindowSize;
                }
                else
                {
                    // Right after an arc, the start point is that arc's end and is already
                    // emitted, so it is skipped; otherwise the raw point is added and the window
                    // slides by one.
                    if (!wasBreak)
                    {
                        result.Add(ecefCoordinates[start]);
                        lastCurveIndex = start;
                    }

                    wasBreak = false;

                    start++;
                    end = start + minWindowSize;
                }

                wasCurve = false;
            }
            else
            {
                // Only the latest passing arc is kept, because each longer passing window
                // supersedes the shorter one.
                curveSegment.Clear();
                curveSegment.AddRange(circleFit);

                end++;
                wasCurve = true;
            }
        }

        if (lastCurveIndex < ecefCoordinates.Length)
        {
            // If the input ended inside a passing window, that arc reaches the final point and is
            // appended. Otherwise each point after lastCurveIndex is copied raw.
            if (wasCurve)
            {
                result.AddRange(curveSegment);
            }
            else
            {
                for (var i = lastCurveIndex + 1; i < ecefCoordinates.Length; i++)
                {
                    result.Add(ecefCoordinates[i]);
                }
            }
        }

        Console.WriteLine(lastCurveIndex);

        return result
            .Select(coord => new Ecef(coord[0], coord[1], coord[2]).ToGeodetic(gravitationalModel))
            .ToArray();
    }

    /// <summary>
    /// Returns the arc in ECEF together with three measures taken in the window's plane:
    /// CurveError, the largest centre angle between neighbours, and AreaDiff.
    /// </summary>
    private static (double[][] CircleFit, double CurveError, double Angle, double AreaDiff) FitCircle(double[][] segment)
    {
        var (reducedSegment, centroid) = CenterSegment(segment);
        // The PCA normal fixes a basis for the best-fit plane. AugmentedTranspose maps centred
        // points into that basis, and AugmentedRotation maps them back.
        var stateModel = CreateStateModel(CalculatePCA(reducedSegment));

        var flattenedSegment = new double[segment.Length][];
        for (var i = 0; i < segment.Length; i++)
        {
            var point = new[,]
            {
                { reducedSegment[i][0] },
                { reducedSegment[i][1] },
                { reducedSegment[i][2] },
                { 1.0 }
            };

            // With a zero offset the 4x4 transform is a pure rotation. Dropping the third
            // coordinate flattens each point onto the plane of the first two basis axes.
            var projected = MatrixMath.Multiply(stateModel.AugmentedTranspose, point);
            flattenedSegment[i] = new[] { projected[0, 0], projected[1, 0], 0.0 };
        }

        var (circleX, circleY, radius) = FitCircleLeastSquares(flattenedSegment);
        var (circleFit, invertX) = CreateArc(flattenedSegment, circleX, circleY, radius);
        var angle = CalculateMaxAngle(flattenedSegment, circleX, circleY, invertX);
        var curveError = CalculateCurveError(flattenedSegment, circleX, circleY, radius);
        var areaDiff = CalculateAreaDiff(flattenedSegment, circleFit, circleX, circleY, radius, invertX);

        var points = new double[circleFit.Length][];
        for (var i = 0; i < circleFit.Length; i++)
        {
            var point = new[,]
            {
                { circleFit[i][0] },
                { circleFit[i][1] },
                { circleFit[i][2] },
                { 1.0 }
            };

            var position = MatrixMath.Multiply(stateModel.AugmentedRotation, point);
            points[i] = new[] { position[0, 0], position[1, 0], position[2, 0] };
        }

        // Adding the centroid back undoes CenterSegment.
        return (AddOffset(points, centroid), curveError, angle, areaDiff);
    }

    /// <summary>
    /// Subtracting the mean makes the SVD describe spread about the centroid rather than about the
    /// ECEF origin.
    /// </summary>
    private static (double[][] Reduced, double[] Centroid) CenterSegment(double[][] segment)
    {
        var centroid = new[] { 0.0, 0.0, 0.0 };
        for (var i = 0; i < segment.Length; i++)
        {
            centroid[0] += segment[i][0];
            centroid[1] += segment[i][1];
            centroid[2] += segment[i][2];
        }

        centroid[0] /= segment.Length;
        centroid[1] /= segment.Length;
        centroid[2] /= segment.Length;

        var reducedSegment = new double[segment.Length][];
        for (var i = 0; i < segment.Length; i++)
        {
            reducedSegment[i] = new[]
            {
                segment[i][0] - centroid[0],
                segment[i][1] - centroid[1],
                segment[i][2] - centroid[2]
            };
        }

        return (reducedSegment, centroid);
    }

    private static double[][] AddOffset(double[][] points, double[] offset)
    {
        var results = new double[points.Length][];
        for (var i = 0; i < points.Length; i++)
        {
            results[i] = new[]
            {
                points[i][0] + offset[0],
                points[i][1] + offset[1],
                points[i][2] + offset[2]
            };
        }

        return results;
    }

    private static double[,] CalculatePCA(double[][] coordinates)
    {
        var n = coordinates.Length;
        var coordMatrix = new double[n, 3];
        for (var i = 0; i < n; i++)
        {
            coordMatrix[i, 0] = coordinates[i][0];
            coordMatrix[i, 1] = coordinates[i][1];
            coordMatrix[i, 2] = coordinates[i][2];
        }
        // Math.NET orders singular values in descending order. The third right singular vector
        // (column 2 after transposing VT) is therefore the direction of least spread, the normal
        // of the best-fit plane.
        var svd = DenseMatrix.OfArray(coordMatrix).Svd(true);
        var principalComponents = MatrixMath.Transpose(((Matrix<double>)svd.VT).ToArray());

        var principalComponentsVector = new double[3, 1];
        principalComponentsVector[0, 0] = principalComponents[0, 2];
        principalComponentsVector[1, 0] = principalComponents[1, 2];
        principalComponentsVector[2, 0] = principalComponents[2, 2];

        return MatrixMath.Normalize(principalComponentsVector);
    }

    private static StateModel CreateStateModel(double[,] normal)
    {
        var (axisX, axisY, axisZ) = CalculateBasis(normal);

        // The three basis axes become the columns of the rotation, so its transpose gives a
        // point's coordinates along those axes.
        var rotation = new[,]
        {
            { axisX[0, 0], axisY[0, 0], axisZ[0, 0] },
            { axisX[1, 0], axisY[1, 0], axisZ[1, 0] },
            { axisX[2, 0], axisY[2, 0], axisZ[2, 0] }
        };

        var offset = new double[3, 1];
        return new StateModel(rotation, offset);
    }

    /// <summary>
    /// This is an algebraic least-squares circle fit. After shifting by the mean, the centre (uc,
    /// vc) solves [Suu Suv; Suv Svv][uc; vc] = ½[Suuu + Suvv; Svvv + Suuv], and r² = uc² + vc² +
    /// (Suu + Svv)/N. For the points (±1, 0) and (0, ±1), Suu = Svv = 2 and the other sums are 0,
    /// giving centre (0, 0) and radius 1.
    /// </summary>
    private static (double X, double Y, double Radius) FitCircleLeastSquares(double[][] segment)
    {
        double count = segment.Length;
        double sum1 = 0, sum2 = 0;
        for (var i = 0; i < count; i++)
        {
            sum1 += segment[i][0];
            sum2 += segment[i][1];
        }

        var xOffset = sum1 / count;
        var yOffset = sum2 / count;

        double xx = 0, xy = 0, yy = 0;
        double xxx = 0, xyy = 0, yyy = 0, xxy = 0;
        for (var i = 0; i < count; i++)
        {
            var u = segment[i][0] - xOffset;
            var v = segment[i][1] - yOffset;
            xx += u * u;
            xy += u * v;
            yy += v * v;
            xxx += u * u * u;
            xyy += u * v * v;
            yyy += v * v * v;
            xxy += v * u * u;
        }

        var utilityMatrix = new[,]
        {
            { xx, xy },
            { xy, yy }
        };

        var rightTopVector = new[,]
        {
            { 0.5 * (xxx + xyy) },
            { 0.5 * (yyy + xxy) }
        };

        var inverseMatrix = new double[2, 2];
        // Collinear points make the determinant 0, so Invert2x2 returns false and inverseMatrix
        // stays all zero. The centre then falls on the mean, with the radius equal to the RMS
        // distance from it.
        MatrixMath.Invert2x2(utilityMatrix, ref inverseMatrix);
        var answer = MatrixMath.Multiply(inverseMatrix, rightTopVector);
        var uc = answer[0, 0];
        var vc = answer[1, 0];
        var xc = uc + xOffset;
        var yc = vc + yOffset;

        var radius = Math.Sqrt(uc * uc + vc * vc + (xx + yy) / count);

        return (xc, yc, radius);
    }

    /// <summary>
    /// The first, middle (index Length/2) and last points are pushed radially onto the circle. The
    /// arc then runs from the first to the last through the side that holds the middle one.
    /// </summary>
    private static (double[][] Points, bool InvertX) CreateArc(
        double[][] circleFit,
        double circleX,
        double circleY,
        double radius)
    {
        var circleTail = circleFit.Length - 1;
        var pointSubCircle = new[,]
        {
            { circleFit[0][0] - circleX },
            { circleFit[0][1] - circleY }
        };
        var pointSubCircle2 = new[,]
        {
            { circleFit[circleTail][0] - circleX },
            { circleFit[circleTail][1] - circleY }
        };
        var pointSubCircle3 = new[,]
        {
            { circleFit[circleFit.Length / 2][0] - circleX },
            { circleFit[circleFit.Length / 2][1] - circleY }
        };

        pointSubCircle = MatrixMath.Normalize(pointSubCircle);
        pointSubCircle2 = MatrixMath.Normalize(pointSubCircle2);
        pointSubCircle3 = MatrixMath.Normalize(pointSubCircle3);

        var newPCoordinate = new[]
        {
            circleX + radius * pointSubCircle[0, 0],
            circleY + radius * pointSubCircle[1, 0]
        };

        var newPCoordinate2 = new[]
        {
            circleX + radius * pointSubCircle2[0, 0],
            circleY + radius * pointSubCircle2[1, 0]
        };

        var newPCoordinate3 = new[]
        {
            circleX + radius * pointSubCircle3[0, 0],
            circleY + radius * pointSubCircle3[1, 0]
        };

        var circleCenter = new[] { circleX, circleY };

        var startPoint = new PolarPoint(newPCoordinate, circleCenter);
        var endPoint = new PolarPoint(newPCoordinate2, circleCenter);
        var middlePoint = new PolarPoint(newPCoordinate3, circleCenter);

        // Rotating all three by minus the start angle makes the middle and end angles relative to
        // the start, so comparing them picks the direction.
        var startAngle = startPoint.Angle;
        startPoint.Rotate(-startAngle);
        endPoint.Rotate(-startAngle);
        middlePoint.Rotate(-startAngle);

        var angle = 0.0;
        var invertX = false;
        // If the middle comes first, the sweep is the end angle; otherwise the arc runs the other
        // way, sweeping 2π minus it, and invertX records that. Equal angles leave the sweep at 0.
        if (middlePoint.Angle < endPoint.Angle)
        {
            angle = endPoint.Angle;
        }
        else if (middlePoint.Angle > endPoint.Angle)
        {
            angle = (2 * Math.PI) - endPoint.Angle;
            invertX = true;
        }

        // This keeps each step below π/3. A sweep of 4.71 rad gives floor(4.71/1.047) = 4 interior
        // points spaced about 0.94 apart. Any sweep under 2π/3 gets a single interior point at its
        // midpoint.
        var nrOfPoints = (int)(angle / AngleThreshold);

        if (nrOfPoints <= 1)
        {
            nrOfPoints = 1;
            angle /= 2;
        }
        else
            angle /= nrOfPoints + 1;

        startPoint.Rotate(startAngle);
        endPoint.Rotate(startAngle);
        newPCoordinate = startPoint.ToCartesian();
        newPCoordinate2 = endPoint.ToCartesian();

        // The output has nrOfPoints + 2 points with z = 0. Interior points step in the negative
        // direction when invertX is set.
        var points = new double[nrOfPoints + 2][];
        points[0] = new[] { newPCoordinate[0], newPCoordinate[1], 0.0 };

        for (var i = 0; i < nrOfPoints; i++)
        {
            var arcPoint = new PolarPoint(newPCoordinate, circleCenter);

            if (invertX)
            {
                arcPoint.Rotate(-(angle * (i + 1)));
            }
            else
            {
                arcPoint.Rotate(angle * (i + 1));
            }

            var position = arcPoint.ToCartesian();
            points[i + 1] = new[] { position[0], position[1], 0.0 };
        }

        points[^1] = new[] { newPCoordinate2[0], newPCoordinate2[1], 0.0 };

        return (points, invertX);
    }

    /// <summary>
    /// Compares the area enclosed by the window's points, closed back to the first, with the
    /// circular segment's area r²(θ - sin θ)/2.
    /// </summary>
    private static double CalculateAreaDiff(
        double[][] segment,
        double[][] circleFit,
        double circleX,
        double circleY,
        double radius,
        bool invertX)
    {
        double[][] closedSegment = [.. segment, segment[0]];
        // This is the trapezoid form of the shoelace formula; Math.Abs drops the orientation sign.
        var polygonArea = Math.Abs(closedSegment
            .Take(closedSegment.Length - 1)
            .Select((point, i) => (closedSegment[i + 1][0] - point[0]) * (closedSegment[i + 1][1] + point[1]))
            .Sum() * 0.5);

        var startVector = new[,]
        {
            { circleFit[0][0] - circleX },
            { circleFit[0][1] - circleY }
        };
        var endVector = new[,]
        {
            { circleFit[^1][0] - circleX },
            { circleFit[^1][1] - circleY }
        };

        // invertX serves as SignedAngle's abs flag. For a half circle θ = π, so the segment area
        // is πr²/2.
        var arcAngle = MatrixMath.SignedAngle(startVector, endVector, invertX);
        var segmentArea = (arcAngle - Math.Sin(arcAngle)) * 0.5 * (radius * radius);

        return Math.Abs(polygonArea - segmentArea);
    }

    /// <summary>
    /// Sums (d - r)²/r, where d is each point's Distance from the centre. With radius 10, a point
    /// at distance 11 adds 0.1 against the 0.2 threshold.
    /// </summary>
    private static double CalculateCurveError(double[][] segment, double circleX, double circleY, double radius)
    {
        var curveError = 0.0;
        var circleCenter = new[] { circleX, circleY };
        for (var i = 0; i < segment.Length; i++)
        {
            var point = new[] { segment[i][0], segment[i][1] };
            var polarPoint = new PolarPoint(point, circleCenter);
            var distance = polarPoint.Distance;
            curveError += Math.Pow(distance - radius, 2) / radius;
        }

        return curveError;
    }

    /// <summary>
    /// When invertX is false, a step of -0.1 rad maps to 2π - 0.1 ≈ 6.18, which fails the π/3
    /// limit.
    /// </summary>
    private static double CalculateMaxAngle(double[][] segment, double circleX, double circleY, bool invertX)
    {
        var maxAngle = 0.0;
        for (var i = 0; i < segment.Length - 1; i++)
        {
            var current = new[,]
            {
                { segment[i][0] - circleX },
                { segment[i][1] - circleY }
            };
            var next = new[,]
            {
                { segment[i + 1][0] - circleX },
                { segment[i + 1][1] - circleY }
            };

            var angle = MatrixMath.SignedAngle(current, next, invertX);
            if (angle > maxAngle)
            {
                maxAngle = angle;
            }
        }

        return maxAngle;
    }
}

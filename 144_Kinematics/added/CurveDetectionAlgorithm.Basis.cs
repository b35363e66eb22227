using System;

namespace Melmevo.Kinematics;

public static partial class CurveDetectionAlgorithm
{
    /// <summary>
    /// A right-handed orthonormal basis (three 3x1 column vectors) whose Z axis is the plane's unit normal, so that
    /// the X and Y axes span the best-fit plane of a segment. X is the component of a world axis across the
    /// normal: the world Z axis, or the world X axis when the normal lies close to the world Z axis.
    /// </summary>
    private static (double[,] AxisX, double[,] AxisY, double[,] AxisZ) CalculateBasis(double[,] normal)
    {
        var axisZ = MatrixMath.Normalize(normal);

        var helper = Math.Abs(axisZ[2, 0]) < 0.9
            ? new double[,] { { 0 }, { 0 }, { 1 } }
            : new double[,] { { 1 }, { 0 }, { 0 } };

        var across = new double[3, 1];
        MatrixMath.ComputeCross(axisZ, helper, ref across);
        var axisY = MatrixMath.Normalize(across);

        var axisX = new double[3, 1];
        MatrixMath.ComputeCross(axisY, axisZ, ref axisX);

        return (MatrixMath.Normalize(axisX), axisY, axisZ);
    }
}

using System;
using System.Linq;

internal class PolarPoint
{
    private const int X = 0;
    private const int Y = 1;
    private const double FullTurn = 2 * Math.PI;

    /// <summary>
    /// Property used to store the distance of the point from its offset.
    /// </summary>
    double _distance;
    public double Distance { get { return _distance; } private set { _distance = value; } }
    /// <summary>
    /// Property used to store the angle of the point in radians.
    /// </summary>
    double _angle;
    public double Angle { get { return _angle; } private set { _angle = value; } }

    /// <summary>
    /// Private variable of the x-coordinate of the offset.
    /// </summary>
    double _xOff;
    /// <summary>
    /// Private variable of the y-coordinate of the offset.
    /// </summary>
    double _yOff;

    /// <summary>
    /// This constructor is used to generate a point that is supplied with angle, distance and offset.
    /// </summary>
    /// <param name="angle">Angle of the point in relation to the offset.</param>
    /// <param name="distance">Distance of the point from the offset.</param>
    /// <param name="c">double[length=2] Vector stating the X and Y offset to the origin.</param>
    public PolarPoint(double angle, double distance
                    , double[] c)
    {
        Angle = angle; Distance = distance;
        _xOff = c[X];
        _yOff = c[Y];
    }

    /// <summary>
    /// This constructor is used to generate the point A relative to the point B.
    /// </summary>
    /// <param name="A">double[length=2] Describing the first coordinates.</param>
    /// <param name="B">double[length=2] Describing the second coordinates, used as the offset.</param>
    public PolarPoint(double[] A, double[] B)
    {
        if (A.Length > 2 || B.Length > 2)
        {
            throw new ArgumentException("This segment is 3D please use appropriate segment constructor.");
        }
        double distanceSquared = Math.Pow((A[X] - B[X]), 2) + Math.Pow((A[Y] - B[Y]), 2);
        Distance = Math.Sqrt(distanceSquared);
        double angle = (Math.Atan2(A[Y] - B[Y], A[X] - B[X]));
        if (angle < 0)
        {
            Angle = FullTurn + angle;
        }
        else
        {
            Angle = angle;
        }
        _xOff = B[X];
        _yOff = B[Y];
    }

    /// <summary>
    /// This method is used to return the cartesian position of the point, calculated from the angle, the distance and the offset.
    /// </summary>
    /// <returns>The cartesian coordinates of the point.</returns>
    public double[] ToCartesian()
    {
        double[] point = new double[2];
        point[X] = (Distance * Math.Cos(Angle)) + _xOff;
        point[Y] = (Distance * Math.Sin(Angle)) + _yOff;
        return point;
    }

    /// <summary>
    /// Rotates the point by the given angle, keeping the angle within one full turn.
    /// </summary>
    /// <param name="angle">Angle in radians to add.</param>
    public void Rotate(double angle)
    {
        Angle += angle;
        double fullTurn = FullTurn;
        double zero = 0;
        if (Angle > fullTurn)
        {
            while (Angle > fullTurn)
            {
                Angle -= fullTurn;
            }
            return;
        }
        if (Angle < zero)
        {
            while (Angle < zero)
            {
                Angle += fullTurn;
            }
        }
    }
}

/*
 * Builds the geometry of one transition curve from a bearing, a speed, an acceleration limit and a
 * jerk, and exposes the resulting length, end coordinates, heading and offsets as read-only
 * values. The constructor validates its inputs and clamps the bearing and the scaled acceleration.
 * It then derives a radius scale from speed and jerk, picks a curve parameter, and evaluates
 * SeriesCalculator terms at that parameter to get the end point. GetPositionAt reuses the stored
 * radius and distanceScale to evaluate points along the same curve. TurnSolver builds instances
 * through CreateClothoidData and joins them to a circular arc.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed class ClothoidSegment
{
    /// <summary>
    /// Scale derived from speed and jerk; it multiplies the dimensionless series terms to turn them
    /// into distances.
    /// </summary>
    private readonly double radius;

    /// <summary>
    /// Converts a distance along the curve into the series parameter for GetPositionAt; it is
    /// derived from radius.
    /// </summary>
    private readonly double distanceScale;

    private readonly double length;

    private readonly double heading;

    private readonly double rawX;

    private readonly double rawY;

    /// <summary>
    /// Assigned only in the branches where the acceleration limit replaces the bearing-derived
    /// parameter; otherwise it keeps the default false.
    /// </summary>
    private readonly bool isReversed;

    private readonly double chordLength;

    private readonly double offsetX;

    private readonly double offsetY;

    /// <summary>
    /// Leaves every field at zero or false; TurnSolver's parameterless constructor uses it.
    /// </summary>
    public ClothoidSegment()
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public ClothoidSegment(double bearing, in double speed, double maximumAcceleration, in double jerk)
    {
        // All four inputs must be strictly positive; zero or a negative value throws
        // ArgumentOutOfRangeException.
        if (bearing <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(16451), StringResources.GetString(16517));
        }

        if (speed <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(16635), StringResources.GetString(16626));
        }

        if (maximumAcceleration <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(16594), StringResources.GetString(16672));
        }

        if (jerk <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(16663), StringResources.GetString(16658));
        }

        // A bearing above the constant limit is clamped to that limit rather than rejected.
        if (bearing > Constants.GetDouble(19))
        {
            bearing = Constants.GetDouble(19);
        }

        // The acceleration limit is divided by a factor proportional to the square root of speed
        // times jerk, so that it can be compared with the series parameter and capped below.
        double accelerationFactor = Constants.GetDouble(1) * Math.Sqrt(speed * jerk);
        maximumAcceleration /= accelerationFactor;

        if (maximumAcceleration > SeriesCalculator.ScaledSqrtConstant)
        {
            maximumAcceleration = SeriesCalculator.ScaledSqrtConstant;
        }

        // The radius is the square root of 2·speed³·Seventeen/jerk, so it grows as speed to the
        // power 3/2; TurnSolver relies on this when it rescales speed.
        double c = speed * speed * speed * SeriesCalculator.Seventeen / jerk;
        this.radius = Math.Sqrt(c + c);
        this.distanceScale = Constants.GetDouble(10) / this.radius;
        bool isBearingChangeTooBig;
        double parameter;

        // There are three cases: a bearing below the limit, a bearing at the limit with the
        // acceleration under its cap, or both at their limits.
        if (bearing < Constants.GetDouble(19))
        {
            isBearingChangeTooBig = Constants.GetInt(1) != 0;
            parameter = SeriesCalculator.SquareRoot(in bearing);

            // When SeriesCalculator.Double of the bearing-derived parameter exceeds the scaled
            // acceleration, the acceleration limit governs and the parameter is rebuilt from it.
            if (SeriesCalculator.Double(in parameter) > maximumAcceleration)
            {
                this.isReversed = Constants.GetInt(0) != 0;
                parameter = SeriesCalculator.ScaleByOne(in maximumAcceleration);
            }
        }
        else if (maximumAcceleration < SeriesCalculator.ScaledSqrtConstant)
        {
            isBearingChangeTooBig = Constants.GetInt(1) != 0;
            this.isReversed = Constants.GetInt(0) != 0;
            parameter = SeriesCalculator.ScaleByOne(in maximumAcceleration);
        }
        else
        {
            isBearingChangeTooBig = Constants.GetInt(0) != 0;
            parameter = SeriesCalculator.SqrtConstant;
        }

        length = this.radius * parameter;
        (double first, double second) = SeriesCalculator.ComputeSeriesTerms(in parameter);
        // The first series term becomes Y and the second becomes X; GetPositionAt returns them in
        // the same order.
        rawY = this.radius * first;
        rawX = this.radius * second;
        chordLength = this.radius * SeriesCalculator.Reciprocal(in parameter);
        heading = SeriesCalculator.Square(in parameter);

        // With the flag set, the offsets subtract the chord straight from Y; otherwise the chord
        // is rotated by the end heading.
        if (isBearingChangeTooBig)
        {
            offsetY = rawY - chordLength;
            offsetX = rawX;
            return;
        }

        (double sine, double cosine) = Math.SinCos(heading);
        offsetY = rawY - sine * chordLength;
        offsetX = rawX + cosine * chordLength;
    }

    public double Length => length;

    public double Heading => heading;

    public double RawX => rawX;

    public double RawY => rawY;

    public double ChordLength => chordLength;

    public bool IsReversed => isReversed;

    public double OffsetX => offsetX;

    public double OffsetY => offsetY;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public (double, double) GetPositionAt(in double d)
    {
        // Scales the distance into the series parameter and evaluates the same series the
        // constructor used for the end point.
        double parameter = d * distanceScale;
        (double first, double second) = SeriesCalculator.ComputeSeriesTerms(in parameter);
        return (radius * first, radius * second);
    }
}

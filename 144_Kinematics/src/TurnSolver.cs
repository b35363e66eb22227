/*
 * Sizes a turn made of a clothoid transition (ClothoidSegment) followed by a circular arc, and
 * chooses the speed at which it is driven. After validation it builds a curve at maximumSpeed for
 * halfBearing. It may then adjust currentSpeed so the resulting radius approaches targetRadius,
 * and may lower it further so endPosition does not exceed maximumEndPosition. Each adjustment
 * starts from a cube-root-of-squared-ratio guess and then narrows a speed bracket, rebuilding the
 * curve through CreateClothoidData on every step. The final ClothoidSegment supplies TotalDistance
 * and the coordinates returned by GetPointAtDistance.
 */
using System;
using System.Runtime.CompilerServices;

internal sealed partial class TurnSolver
{
    private readonly double length;

    private readonly double currentSpeed;

    private readonly double endPosition;

    /// <summary>
    /// The most recently built curve; GetPointAtDistance and the length calculation read it.
    /// </summary>
    private readonly ClothoidSegment arcData;

    /// <summary>
    /// endPosition as it stood after radius fitting and before end-position fitting.
    /// </summary>
    private readonly double endPositionSnapshot;

    /// <summary>
    /// Gives an empty curve; every other field stays zero.
    /// </summary>
    public TurnSolver()
    {
        this.arcData = new ClothoidSegment();
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public TurnSolver(in double bearingChange, in double maximumSpeed, in double maximumAcceleration, in double jerk, in double maximumEndPosition, in double targetRadius)
    {
        // bearingChange must lie strictly between zero and a constant bound. maximumEndPosition
        // and targetRadius may be zero, and zero switches off their adjustment.
        if (bearingChange <= Constants.GetDouble(0) || bearingChange >= Constants.GetDouble(16))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18171), StringResources.GetString(18126));
        }

        if (maximumSpeed <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18232), StringResources.GetString(18184));
        }

        if (maximumAcceleration <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18273), StringResources.GetString(18255));
        }

        if (jerk <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18342), StringResources.GetString(18364));
        }

        if (maximumEndPosition < Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18331), StringResources.GetString(18320));
        }

        if (targetRadius < Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(18373), StringResources.GetString(19743));
        }

        double halfBearing = Constants.GetDouble(1) * bearingChange;
        this.currentSpeed = maximumSpeed;
        arcData = CreateClothoidData(in this.currentSpeed, in maximumAcceleration, in jerk, in halfBearing, out endPosition, out double radius);

        // Radius fitting runs only for a targetRadius above zero and below the constant upper
        // sentinel.
        if (targetRadius > Constants.GetDouble(0) && targetRadius < Constants.GetDouble(14))
        {
            double delta = radius - targetRadius;
            // The radius is refitted if it exceeds the target by more than the tolerance, or if
            // delta is below the second threshold while speed is still under maximumSpeed.
            if (delta > Constants.GetDouble(6) || (delta < Constants.GetDouble(20) && this.currentSpeed < maximumSpeed - Constants.GetDouble(21)))
            {
                double radiusRatio = targetRadius / radius;
                // The first guess assumes radius grows as speed to the power 3/2, as in
                // ClothoidSegment; a radius ratio of 8 gives cbrt(64), so speed is multiplied by
                // 4.
                this.currentSpeed *= System.Math.Cbrt(radiusRatio * radiusRatio);
                if (this.currentSpeed > maximumSpeed)
                {
                    this.currentSpeed = maximumSpeed;
                }

                arcData = CreateClothoidData(in this.currentSpeed, in maximumAcceleration, in jerk, in halfBearing, out endPosition, out radius);
                delta = radius - targetRadius;

                double upperSpeed = Constants.GetDouble(14);
                double lowerSpeed = Constants.GetDouble(0);

                // The loop brackets speed: a radius above target lowers upperSpeed, otherwise
                // lowerSpeed rises; it has no iteration limit.
                while (delta > Constants.GetDouble(6) || (delta < Constants.GetDouble(20) && this.currentSpeed < maximumSpeed - Constants.GetDouble(21)))
                {
                    if (delta > Constants.GetDouble(0))
                    {
                        if (this.currentSpeed < upperSpeed)
                        {
                            upperSpeed = this.currentSpeed;
                        }
                    }
                    else if (this.currentSpeed > lowerSpeed)
                    {
                        lowerSpeed = this.currentSpeed;
                    }

                    // Until both bounds have moved off their starting constants, the code keeps
                    // extrapolating by the ratio; after that it uses the constant factor times the
                    // sum of the bounds.
                    if (lowerSpeed == Constants.GetDouble(0) || upperSpeed == Constants.GetDouble(14))
                    {
                        radiusRatio = targetRadius / radius;
                        this.currentSpeed *= System.Math.Cbrt(radiusRatio * radiusRatio);
                    }
                    else
                    {
                        this.currentSpeed = Constants.GetDouble(1) * (lowerSpeed + upperSpeed);
                    }

                    // Speed is never raised above maximumSpeed, even when the target radius would
                    // need more.
                    if (this.currentSpeed > maximumSpeed)
                    {
                        this.currentSpeed = maximumSpeed;
                    }

                    arcData = CreateClothoidData(in this.currentSpeed, in maximumAcceleration, in jerk, in halfBearing, out endPosition, out radius);
                    delta = radius - targetRadius;
                }
            }
        }

        endPositionSnapshot = endPosition;
        // End-position fitting runs only for a positive limit below the sentinel, and only when
        // the curve overshoots that limit.
        if (maximumEndPosition > Constants.GetDouble(0) && maximumEndPosition < Constants.GetDouble(14) && endPosition > maximumEndPosition)
        {
            double positionRatio = maximumEndPosition / endPosition;
            // Remembered so that upward steps stay capped at the pre-fitting speed while no upper
            // bound has been found yet.
            double originalSpeed = this.currentSpeed;
            this.currentSpeed *= System.Math.Cbrt(positionRatio * positionRatio);
            arcData = CreateClothoidData(in this.currentSpeed, in maximumAcceleration, in jerk, in halfBearing, out endPosition, out radius);
            double difference = endPosition - maximumEndPosition;
            positionRatio = maximumEndPosition / endPosition;

            double upperSpeed = Constants.GetDouble(14);
            double lowerSpeed = Constants.GetDouble(0);

            while (difference > Constants.GetDouble(0) || difference < Constants.GetDouble(20))
            {
                if (difference > Constants.GetDouble(0))
                {
                    if (this.currentSpeed < upperSpeed)
                    {
                        upperSpeed = this.currentSpeed;
                    }
                }
                else if (this.currentSpeed > lowerSpeed)
                {
                    lowerSpeed = this.currentSpeed;
                }

                if (lowerSpeed == Constants.GetDouble(0) || upperSpeed == Constants.GetDouble(14))
                {
                    this.currentSpeed *= System.Math.Cbrt(positionRatio * positionRatio);
                    this.currentSpeed = System.Math.Clamp(this.currentSpeed, lowerSpeed, upperSpeed == Constants.GetDouble(14) ? originalSpeed : upperSpeed);
                }
                else
                {
                    // With both bounds set, the next speed is interpolated inside the bracket by
                    // the position ratio and clamped to it.
                    this.currentSpeed = lowerSpeed + positionRatio * Constants.GetDouble(1) * (upperSpeed - lowerSpeed);
                    this.currentSpeed = System.Math.Clamp(this.currentSpeed, lowerSpeed, upperSpeed);
                }

                arcData = CreateClothoidData(in this.currentSpeed, in maximumAcceleration, in jerk, in halfBearing, out endPosition, out radius);
                difference = endPosition - maximumEndPosition;
                positionRatio = maximumEndPosition / endPosition;
            }
        }

        // When the curve is capped by acceleration, the circular arc's length (chord length times
        // the remaining angle halfBearing minus Heading) is added.
        length = arcData.Length;
        if (arcData.IsReversed)
        {
            length += arcData.ChordLength * (halfBearing - arcData.Heading);
        }
    }

    public double TotalDistance => length;

    public double EndPosition => endPosition;

    public double CurrentSpeed => currentSpeed;

    internal double EndPositionSnapshot => endPositionSnapshot;

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private static ClothoidSegment CreateClothoidData(in double speed, in double maximumAcceleration, in double jerk, in double bearing, out double endPosition, out double radius)
    {
        var arcData = new ClothoidSegment(bearing, in speed, maximumAcceleration, in jerk);

        if (arcData.IsReversed)
        {
            // In the capped case the arc radius and end position come from the offset point;
            // otherwise they come from the raw end of the curve alone.
            radius = arcData.OffsetX / System.Math.Cos(bearing) - arcData.ChordLength;
            endPosition = arcData.OffsetY + arcData.OffsetX * System.Math.Tan(bearing);
        }
        else
        {
            radius = arcData.RawX / System.Math.Cos(bearing);
            endPosition = arcData.RawY + arcData.RawX * System.Math.Tan(bearing);
        }

        return arcData;
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public (double, double) GetPointAtDistance(in double d)
    {
        // sm is the distance past the clothoid; zero or less means the point lies on the clothoid
        // itself.
        double sm = d - arcData.Length;

        if (sm <= Constants.GetDouble(0))
        {
            (double y, double x) = arcData.GetPositionAt(in d);
            // Y is measured back from EndPosition, so a distance of zero maps to (EndPosition, 0)
            // only if the series terms are zero at parameter zero.
            return (EndPosition - y, x);
        }

        double chordLength = arcData.ChordLength;

        (double sine, double cosine) = System.Math.SinCos(arcData.Heading + sm / chordLength);
        double arcY = arcData.OffsetY + sine * chordLength;
        double arcX = arcData.OffsetX - cosine * chordLength;
        return (EndPosition - arcY, arcX);
    }
}

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using Melmevo.Maths;

/// <summary>
/// Describes a speed change from an entry speed to an exit speed under constant jerk.  The jerk phases raise the
/// acceleration to its peak and lower it again, with a constant acceleration phase between them when the speed change
/// allows one.  When the resulting distance exceeds the given limit, the entry or exit speed is adjusted (depending on
/// the travel direction) so that the profile ends at the limit.
/// </summary>
internal sealed partial class SpeedProfile {

    /// <summary>
    /// Fields not assigned before the equal-speed early return in the constructor stay zero.
    /// </summary>
    private readonly double entrySpeed;
    private readonly double exitSpeed;
    private readonly double peakAcceleration;
    private readonly double halfPeakAcceleration;
    private readonly double halfJerk;
    private readonly double sixthJerk;
    private readonly double jerkUpDistance;
    private readonly double jerkUpSpeed;
    private readonly double jerkTime;
    private readonly double constantEndDistance;
    private readonly double constantEndSpeed;
    private readonly double constantEndTime;
    private readonly double totalTime;
    private readonly double totalDistance;
    private readonly double unlimitedDistance;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeedProfile"/> class given the provided values.
    /// </summary>
    /// <param name="distanceLimit">A distance in metres equal to or greater than zero that the profile may not
    /// exceed.</param>
    /// <param name="fromSpeed">A speed in metres per second equal to or greater than zero at the start of the
    /// profile.</param>
    /// <param name="toSpeed">A speed in metres per second equal to or greater than <paramref name="fromSpeed"/> at
    /// the end of the profile.</param>
    /// <param name="maximumAcceleration">A positive non-zero value having units of metres per second squared
    /// representing the peak acceleration.</param>
    /// <param name="jerk">A positive non-zero value having units of metres per second cubed.</param>
    /// <param name="direction">Determines whether the exit speed or the entry speed is adjusted when the distance
    /// limit applies.</param>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public SpeedProfile(in double distanceLimit, in double fromSpeed, in double toSpeed, in double maximumAcceleration,
        in double jerk, TravelDirection direction)
    {
        if (distanceLimit < Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(17480), StringResources.GetString(17551));
        }

        if (fromSpeed < Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(17765), StringResources.GetString(17836));
        }

        // Unlike fromSpeed, toSpeed must be strictly positive.
        if (toSpeed <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(17810), StringResources.GetString(17858));
        }

        // This guarantees speedChange is never negative, so the square roots of speedChange / jerk
        // below stay real.
        if (toSpeed < fromSpeed)
        {
            throw new ArgumentException(StringResources.GetString(18395));
        }

        if (maximumAcceleration <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(16414), StringResources.GetString(16492));
        }

        if (jerk <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(16464), StringResources.GetString(16550));
        }

        entrySpeed = fromSpeed;
        exitSpeed = toSpeed;
        peakAcceleration = maximumAcceleration;
        halfPeakAcceleration = Constants.GetDouble(1) * maximumAcceleration;
        halfJerk = Constants.GetDouble(1) * jerk;
        sixthJerk = Constants.GetDouble(4) * jerk;

        // Nearly equal speeds return early with every time and distance field left at zero.
        // TotalTime, TotalDistance and FinalDistance are then zero, and the distance limit is
        // ignored. Direction decides which of the two speeds is kept for both.
        if (FastMath.AlmostEquals(entrySpeed, exitSpeed))
        {
            if (direction == TravelDirection.Forward)
            {
                exitSpeed = entrySpeed;

                return;
            }

            entrySpeed = exitSpeed;

            return;
        }

        double speedChange = exitSpeed - entrySpeed;
        // Time to ramp acceleration from zero to the peak at constant jerk. For example, peak 1
        // m/s² and jerk 0.5 m/s³ give 2 s and a jerkSpeedChange of 2 m/s.
        jerkTime = peakAcceleration / jerk;

        double jerkSpeedChange = peakAcceleration * jerkTime, constantTime, constantDistance;

        // The two jerk phases alone would overshoot the speed change, so the profile has no
        // constant phase. The peak is lowered so that peakAcceleration * jerkTime equals
        // speedChange. For example, speedChange 1 m/s and jerk 0.5 m/s³ give jerkTime ≈1.414 s and
        // peak ≈0.707 m/s². Values within tolerance of each other take the other branch, where
        // constantTime comes out near zero.
        if (jerkSpeedChange > speedChange && !FastMath.AlmostEquals(jerkSpeedChange, speedChange))
        {
            jerkSpeedChange = speedChange;
            jerkTime = Math.Sqrt(speedChange / jerk);
            peakAcceleration = Math.Sqrt(speedChange * jerk);
            halfPeakAcceleration = Constants.GetDouble(1) * peakAcceleration;
            constantTime = Constants.GetDouble(0);
            constantDistance = Constants.GetDouble(0);
        }
        else
        {
            constantTime = (speedChange - jerkSpeedChange) / peakAcceleration;
            constantDistance = (entrySpeed + Constants.GetDouble(1) * speedChange) * constantTime;
        }

        double halfJerkSpeedChange = Constants.GetDouble(1) * jerkSpeedChange;
        double sixthJerkSpeedChange = Constants.GetDouble(4) * jerkSpeedChange;

        jerkUpDistance = (entrySpeed + sixthJerkSpeedChange) * jerkTime;
        jerkUpSpeed = entrySpeed + halfJerkSpeedChange;
        constantEndTime = jerkTime + constantTime;
        constantEndDistance = jerkUpDistance + constantDistance;
        // Taken back from the exit speed so that the jerk-down phase ends exactly on exitSpeed.
        constantEndSpeed = exitSpeed - halfJerkSpeedChange;
        double jerkDownDistance = (constantEndSpeed + Constants.GetDouble(5) * jerkSpeedChange) * jerkTime;
        totalTime = constantEndTime + jerkTime;
        totalDistance = constantEndDistance + jerkDownDistance;
        // Captured before any limiting so FinalDistance can report the unlimited distance.
        unlimitedDistance = totalDistance;

        // The profile is limited only when it overshoots the limit by more than a tolerance, so
        // small rounding excess leaves the unlimited profile in place.
        if (totalDistance > distanceLimit + Constants.GetDouble(6))
        {
            // If the two jerk phases alone fit inside the limit, only the constant-acceleration
            // phase is shortened and the peak acceleration is kept. Otherwise the constant phase
            // is dropped entirely and the peak acceleration is lowered below.
            if ((direction == TravelDirection.Forward ? fromSpeed + fromSpeed + jerkSpeedChange
                : toSpeed + toSpeed - jerkSpeedChange) * jerkTime < distanceLimit - Constants.GetDouble(6))
            {
                // Forward keeps the entry speed and solves for a new exit speed. The other
                // direction keeps the exit speed and solves for a new entry speed.
                if (direction == TravelDirection.Forward)
                {
                    double discriminant = jerkTime * jerkTime + Constants.GetDouble(7)
                        * (fromSpeed * fromSpeed / (peakAcceleration * peakAcceleration) - fromSpeed / jerk
                        + (distanceLimit + distanceLimit) / peakAcceleration);

                    exitSpeed = Constants.GetDouble(1) * peakAcceleration * (Math.Sqrt(discriminant) - jerkTime);
                }
                else
                {
                    double root = Math.Sqrt(jerkTime * jerkTime + Constants.GetDouble(7)
                        * (toSpeed * toSpeed / (peakAcceleration * peakAcceleration) + toSpeed / jerk
                        - (distanceLimit + distanceLimit) / peakAcceleration));

                    // Choosing the difference only when jerkTime exceeds root keeps rootTime
                    // positive in both cases.
                    double rootTime = jerkTime > root ? jerkTime - root : jerkTime + root;

                    entrySpeed = Constants.GetDouble(1) * peakAcceleration * rootTime;
                    // Only this branch changes the entry speed, so only here must the jerk-up
                    // distance and speed be recomputed. The forward branch keeps the values from
                    // the unlimited profile.
                    jerkUpDistance = (entrySpeed + sixthJerkSpeedChange) * jerkTime;
                    jerkUpSpeed = entrySpeed + halfJerkSpeedChange;
                }

                speedChange = exitSpeed - entrySpeed;
                constantTime = (speedChange - jerkSpeedChange) / peakAcceleration;
                constantDistance = (jerkUpSpeed + halfPeakAcceleration * constantTime) * constantTime;
                constantEndTime = jerkTime + constantTime;
                constantEndDistance = jerkUpDistance + constantDistance;
                constantEndSpeed = exitSpeed - halfJerkSpeedChange;
                totalTime = constantEndTime + jerkTime;
                // Set to the limit rather than summed, so PositionAt returns exactly the limit at
                // the end. unlimitedDistance still holds the unlimited value.
                totalDistance = distanceLimit;

                return;
            }

            // No constant phase fits. The new speed is a root of a cubic: forward uses the sum of
            // cube roots, the other direction the cosine of a third of an arccosine.
            if (direction == TravelDirection.Forward)
            {
                double fromSpeedCubed = fromSpeed * fromSpeed * fromSpeed;
                double cubicOffset = Constants.GetDouble(8) * fromSpeedCubed
                    + Constants.GetDouble(1) * jerk * distanceLimit * distanceLimit;

                double cubicRadical = Math.Sqrt(Constants.GetDouble(9) * fromSpeedCubed * fromSpeedCubed
                    + cubicOffset * cubicOffset);

                double cubicSolution = Math.Cbrt(cubicOffset - cubicRadical) + Math.Cbrt(cubicOffset + cubicRadical);

                exitSpeed = cubicSolution - Constants.GetDouble(5) * fromSpeed;
            }
            else
            {
                double toSpeedCubed = toSpeed * toSpeed * toSpeed;

                double angle = Math.Acos(Constants.GetDouble(10) - Constants.GetDouble(11) * jerk
                    * distanceLimit * distanceLimit / toSpeedCubed);

                entrySpeed = Constants.GetDouble(12) * (Math.Cos(Constants.GetDouble(5) * angle) - Constants.GetDouble(13)) * toSpeed;
            }

            speedChange = exitSpeed - entrySpeed;
            // These are recomputed from the new speed change so that peakAcceleration * jerkTime
            // equals it, as in the short-change case above.
            jerkTime = Math.Sqrt(speedChange / jerk);
            peakAcceleration = jerkTime * jerk;
            halfPeakAcceleration = Constants.GetDouble(1) * jerkTime * jerk;
            jerkUpDistance = (entrySpeed + Constants.GetDouble(4) * speedChange) * jerkTime;
            jerkUpSpeed = Constants.GetDouble(1) * (entrySpeed + exitSpeed);
            // The constant phase has zero length, so its end coincides with the end of the jerk-up
            // phase.
            constantEndTime = jerkTime;
            constantEndDistance = jerkUpDistance;
            constantEndSpeed = jerkUpSpeed;
            totalTime = jerkTime + jerkTime;
            totalDistance = distanceLimit;
        }
    }

    /// <summary>
    /// Gets the distance in metres covered by the profile.
    /// </summary>
    public double TotalDistance
    {
        [DebuggerStepThrough]
        get
        {
            return totalDistance;
        }
    }

    /// <summary>
    /// Gets the time in seconds taken by the profile.
    /// </summary>
    public double TotalTime
    {
        [DebuggerStepThrough]
        get
        {
            return totalTime;
        }
    }

    /// <summary>
    /// Gets a speed in metres per second at the start of the speed profile.
    /// </summary>
    public double EntrySpeed
    {
        [DebuggerStepThrough]
        get
        {
            return entrySpeed;
        }
    }

    /// <summary>
    /// Gets a speed in metres per second at the end of the speed profile.
    /// </summary>
    public double ExitSpeed
    {
        [DebuggerStepThrough]
        get
        {
            return exitSpeed;
        }
    }

    /// <summary>
    /// Gets the distance in metres the profile would cover without the distance limit.
    /// </summary>
    internal double FinalDistance
    {
        [DebuggerStepThrough]
        get
        {
            return unlimitedDistance;
        }
    }

    /// <summary>
    /// Calculates the distance covered at the given time.
    /// </summary>
    /// <param name="time">The time (s) from the start of the speed profile.  At or beyond the end of the profile
    /// the total distance is returned.</param>
    /// <returns>The distance (m) covered at the given time.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public double PositionAt(in double time)
    {
        if (time <= Constants.GetDouble(0))
        {
            return Constants.GetDouble(0);
        }

        if (time >= totalTime)
        {
            return totalDistance;
        }

        // Times before jerkTime fall in the jerk-up phase. Times after constantEndTime are in the
        // jerk-down phase, measured from the end of the constant phase. Times exactly on either
        // boundary use the constant-phase formula.
        if (time < jerkTime)
        {
            return (entrySpeed + sixthJerk * time * time) * time;
        }

        double elapsedTime;

        if (time > constantEndTime)
        {
            double remainingTime = time - constantEndTime;

            return constantEndDistance + (constantEndSpeed + (halfPeakAcceleration - sixthJerk * remainingTime)
                * remainingTime) * remainingTime;
        }

        elapsedTime = time - jerkTime;

        return jerkUpDistance + (jerkUpSpeed + halfPeakAcceleration * elapsedTime) * elapsedTime;
    }

    /// <summary>
    /// Calculates the speed at the given time.
    /// </summary>
    /// <param name="time">The time (s) from the start of the speed profile.  At or before the start the entry speed
    /// is returned, at or beyond the end the exit speed.</param>
    /// <returns>The speed (m/s) at the given time.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public double SpeedAt(in double time)
    {
        if (time <= Constants.GetDouble(0))
        {
            return EntrySpeed;
        }

        if (time >= totalTime)
        {
            return ExitSpeed;
        }

        // The phases are chosen on the same boundaries as PositionAt.
        if (time < jerkTime)
        {
            return entrySpeed + halfJerk * time * time;
        }

        double elapsedTime;

        if (time > constantEndTime)
        {
            double remainingTime = time - constantEndTime;

            return constantEndSpeed + (peakAcceleration - halfJerk * remainingTime) * remainingTime;
        }

        elapsedTime = time - jerkTime;

        return jerkUpSpeed + peakAcceleration * elapsedTime;
    }

    /// <summary>
    /// Calculates the speed at the given distance within the constant acceleration phase.
    /// </summary>
    /// <param name="distance">The distance (m) from the start of the speed profile.  At or before the start the
    /// entry speed is returned, at or beyond the end the exit speed.</param>
    /// <returns>The speed (m/s) at the given distance.</returns>
    /// <exception cref="NotImplementedException">The distance lies within one of the jerk phases.</exception>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public double SpeedAtPosition(in double distance)
    {
        if (distance <= Constants.GetDouble(0))
        {
            return EntrySpeed;
        }

        if (distance >= totalDistance)
        {
            return ExitSpeed;
        }

        // Only the constant-acceleration phase is handled, where speed squared is linear in
        // distance. When the profile has no constant phase, every distance strictly inside it
        // throws.
        if (distance < jerkUpDistance)
        {
            throw new NotImplementedException(StringResources.GetString(16942));
        }

        if (distance > constantEndDistance)
        {
            throw new NotImplementedException(StringResources.GetString(16942));
        }

        return Math.Sqrt(jerkUpSpeed * jerkUpSpeed
            + (distance - jerkUpDistance) * (peakAcceleration + peakAcceleration));
    }

    /// <summary>
    /// Estimates a segment for a speed change under the constant jerk model provided.
    /// </summary>
    /// <param name="minimumSpeed">A value greater than or equal to zero with units of metres per second.  This is
    /// the lower speed.</param>
    /// <param name="maximumSpeed">A value greater than or equal to
    /// <paramref name="minimumSpeed"/> with units of metres per second.  This is
    /// the upper speed.</param>
    /// <param name="maximumAcceleration">A positive non-zero value having units of metres per second squared.</param>
    /// <param name="jerk">A positive non-zero value having units of metres per second cubed.</param>
    /// <returns>The segment estimate.</returns>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    public static double EstimateSegmentTime(in double minimumSpeed,
        in double maximumSpeed, in double maximumAcceleration, in double jerk)
    {
        if (minimumSpeed < Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(17009), StringResources.GetString(17026));
        }

        if (maximumSpeed < Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(19554), StringResources.GetString(19571));
        }

        if (maximumSpeed < minimumSpeed)
        {
            throw new ArgumentException(StringResources.GetString(19620));
        }

        if (maximumAcceleration <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(19687), StringResources.GetString(19701));
        }

        if (jerk <= Constants.GetDouble(0))
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(19756), StringResources.GetString(19746));
        }

        double speedChange = maximumSpeed - minimumSpeed;
        double jerkTime = maximumAcceleration / jerk;
        double jerkSpeedChange = maximumAcceleration * jerkTime;

        // Strictly more speed change than the two jerk phases give uses the formula with a
        // constant-acceleration phase. Values within tolerance of each other use the square-root
        // formula.
        if (jerkSpeedChange < speedChange &&
            !FastMath.AlmostEquals(jerkSpeedChange, speedChange))
        {
            // The units of both branches work out to metres. Here that is (v²−u²)/a plus
            // (u+v)·jerkTime, and below it is the square root of (v²−u²)(u+v)/jerk.
            return Constants.GetDouble(1) * ((maximumSpeed * maximumSpeed - minimumSpeed * minimumSpeed)
                / maximumAcceleration + (minimumSpeed + maximumSpeed) * jerkTime);
        }

        return Math.Sqrt((maximumSpeed * maximumSpeed - minimumSpeed * minimumSpeed)
            * (minimumSpeed + maximumSpeed) / jerk);
    }

}

using System.Runtime.CompilerServices;

/// <summary>
/// The names under which <see cref="ArcSection"/> reads a speed profile: the profile from the lower to the higher
/// surface speed, the distance it covers along the arc (its step), and its speed and distance at a time or place.
/// </summary>
internal sealed partial class SpeedProfile
{
    /// <summary>Gets the lower speed (m/s), at the start of the profile.</summary>
    internal double MinVelocity => EntrySpeed;

    /// <summary>Gets the higher speed (m/s), at the end of the profile.</summary>
    internal double MaxVelocity => ExitSpeed;

    /// <summary>Gets the distance (m) along the arc that the speed change takes, at most the arc's length.</summary>
    internal double StepAngle => TotalDistance;

    /// <summary>Gets the distance (m) the speed change would take without the arc's length as a limit.</summary>
    internal double Radius => FinalDistance;

    /// <summary>The distance (m) covered at a time (s) from the start of the profile.</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal double DistanceAtTime(in double time) => PositionAt(in time);

    /// <summary>The speed (m/s) at a time (s) from the start of the profile.</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal double VelocityAtTime(in double time) => SpeedAt(in time);

    /// <summary>The speed (m/s) at a distance (m) from the start of the profile.</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal double VelocityAtDistance(in double distance) => SpeedAtPosition(in distance);

    /// <summary>
    /// The distance (m) a speed change from <paramref name="minVelocity"/> to <paramref name="maxVelocity"/> takes
    /// under the given acceleration and jerk, with no distance limit.
    /// </summary>
    internal static double CalculateRadius(in double minVelocity, in double maxVelocity, in double acceleration, in double jerk)
    {
        double noLimit = double.MaxValue;
        return new SpeedProfile(in noLimit, in minVelocity, in maxVelocity, in acceleration, in jerk, TravelDirection.Forward).FinalDistance;
    }
}

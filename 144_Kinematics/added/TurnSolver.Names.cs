using System.Runtime.CompilerServices;

/// <summary>
/// The names under which <see cref="ApexSection"/> reads the solved turn: the apex section uses the short names
/// that the assembly's other members were compiled to; they are the members of this class.
/// </summary>
internal sealed partial class TurnSolver
{
    /// <summary>The length of half the turn along the curve (the turn is symmetric about the apex).</summary>
    internal double qr => TotalDistance;

    /// <summary>The distance from the apex, along each leg, at which the turn starts and ends.</summary>
    internal double qs => EndPosition;

    /// <summary>The speed the turn is driven at.</summary>
    internal double qt => CurrentSpeed;

    /// <summary>The start distance before it was limited to the shorter leg: how far the turn reaches along the legs.</summary>
    internal double qu => EndPositionSnapshot;

    /// <summary>The point at a distance along half the turn: its offset along the leg and away from it.</summary>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal (double, double) gd(in double distance) => GetPointAtDistance(in distance);
}

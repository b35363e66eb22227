using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Provides an abstract base class for representing a satellite and its orbital parameters.
/// </summary>
public abstract partial class Satellite
{
    internal Ecef GetPosition(in GnssTime tr, in double dt) => (ComputeStateVectors(in tr, in dt, AccuracyLevel.ComputePosition, out _)).Item1;

    internal Ecef GetPositionAndTime(in GnssTime tr, in double dt, out double dtSv) => (ComputeStateVectors(in tr, in dt, AccuracyLevel.ComputeVelocity, out dtSv)).Item1;

    internal (Ecef Position, Vector3D Velocity) GetStateVectors(in GnssTime tr, in double dt, out double dtSv) => ComputeStateVectors(in tr, in dt, AccuracyLevel.ComputeAcceleration, out dtSv);

    /// <summary>
    /// Decrements the satellite identity.
    /// </summary>
    /// <param name="i">The id to be decremented.</param>
    internal static int PreviousIndex(in int i) => i - 1;

    /// <summary>
    /// Increments the satellite identity.
    /// </summary>
    /// <param name="i">The value to increment.</param>
    internal static int NextIndex(in int i) => i + 1;

    internal abstract Datum GeodeticDatum { get; }

    /// <summary>
    /// Gets the constellation to which this satellite is a member.
    /// </summary>
    public abstract ConstellationType ConstellationType { get; }

    internal abstract Satellite? CloneSatellite();

    internal abstract (Ecef Ecef, Vector3D dEcef_Dt) ComputeStateVectors(in GnssTime requiredSignalTime, in double dt, AccuracyLevel what, out double clockOffset);

    internal abstract double ComputeClockBias(GnssTime tr);
}

using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Maths;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Trajectory which is defined at a given location and for a deterministic time interval
/// </summary>
public sealed class StaticTrajectory : Trajectory
{
    private readonly Geodetic _location;
    private readonly Ecef _ecef;

    /// <summary>
    /// Create a fixed length trajectory which is continually returned for the given duration
    /// </summary>
    /// <param name="startTime">Start time of the simulation</param>
    /// <param name="duration">Duration of the simulation</param>
    /// <param name="location">Given location</param>
    /// <param name="gravitationalModel">Gravitational model to be used for the location</param>
    /// <param name="sampleRate">Sample rate used</param>
    public StaticTrajectory(in GnssTime startTime, in GnssTimeSpan duration, in Geodetic location, GravitationalModel gravitationalModel = default, in int sampleRate = 1)
    {
        _location = location;
        _ecef = location.ToEcef(Datum.WGS84, Geoid.FromGravitationalModel(gravitationalModel));
        SampleRate = sampleRate;
        Interval = new(startTime, startTime + duration);
    }

    internal Geodetic GeodeticLocation
    {
        [DebuggerStepThrough]
        get => _location;
    }

    /// <inheritdoc/>
    public override sealed IReadOnlyList<Pvt> GetSamples(in Range<GnssTime, GnssTimeSpan> interval)
    {
        int start = FastMath.SafeCeilingToInt((interval.Start - Interval.Start).SecondsDecimal * SampleRate);
        int end = FastMath.SafeFloorToInt((interval.End - Interval.Start).SecondsDecimal * SampleRate);

        int length = end - start + 1;
        GnssTime startTime = Interval.Start + start * SampleSpan;
        GnssTime endTime = Interval.Start + end * SampleSpan;

        var result = new Pvt[length];

        int resultIndex = 0;
        for (GnssTime time = startTime; time <= endTime; time += SampleSpan)
        {
            result[resultIndex++] = new(in time, in _ecef);
        }

        return result;
    }
}

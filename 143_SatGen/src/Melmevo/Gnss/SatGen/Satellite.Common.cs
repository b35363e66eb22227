using System.Diagnostics;
using Melmevo.DataTypes;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// Provides an abstract base class for representing a satellite and its orbital parameters.
/// </summary>
[DebuggerDisplay("ID={Id} {ConstellationType} {OrbitType} {IsEnabled ? string.Empty : \"Disabled\", nq}")]
public abstract partial class Satellite
{
    /// <summary>
    /// Initializes a new instance of the <see cref="Satellite"/> class.
    /// </summary>
    protected Satellite()
    {
        this.IsTracked = true;
        this.Orbit = OrbitType.Meo;
    }

    /// <summary>
    /// Gets the index of the satellite within its constellation, adjusted to be zero-based.
    /// </summary>
    public virtual int Index => PreviousIndex(this.Id);

    internal SatelliteStatus Signal { get; set; }
    internal bool IsTracked { get; set; }
    internal OrbitType Orbit { get; set; }
    internal Range<GnssTime, GnssTimeSpan> ValidityRange { get; set; }

    internal virtual Satellite WithSignal(SatelliteStatus signal)
    {
        var satellite = (Satellite)this.MemberwiseClone();
        satellite.Signal = signal;
        return satellite;
    }
}

using System.Diagnostics;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A position, velocity and time sample of a trajectory: the time and the ECEF position and velocity at it.
    /// </summary>
    [DebuggerDisplay("{Time} {Ecef}")]
    public readonly struct Pvt
    {
        public Pvt(ref readonly GnssTime time, ref readonly Ecef ecef)
        {
            Time = time;
            Ecef = ecef;
        }

        /// <summary>The time of the sample (a field, so callers can pass it by reference).</summary>
        public readonly GnssTime Time;

        /// <summary>The ECEF position and velocity at that time.</summary>
        public readonly Ecef Ecef;
    }
}

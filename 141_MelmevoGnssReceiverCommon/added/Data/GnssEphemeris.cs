using System;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.Receiver.Common.Data
{
    /// <summary>
    /// Base of the broadcast ephemerides of one satellite.
    /// </summary>
    [Serializable]
    public abstract class GnssEphemeris
    {
        /// <summary>
        /// Gets or sets the satellite id (PRN), from 1.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets the zero-based satellite index (Id - 1).
        /// </summary>
        public int Index => Id - 1;

        /// <summary>
        /// Gets the constellation.
        /// </summary>
        public abstract ConstellationType ConstellationType { get; }

        /// <summary>
        /// Gets the size in bytes of the ephemeris data (the Id here).
        /// </summary>
        public virtual int Size => sizeof(int);

        /// <summary>
        /// Whether the ephemeris may be used at the time.
        /// </summary>
        internal abstract bool IsApplicableTo(GnssTime gnssTime);
    }
}

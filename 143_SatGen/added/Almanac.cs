using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A constellation's almanac: the satellites as read from the almanac file (by index in the constellation,
    /// null where the file has none), the copies that are brought to the simulation time, and the raw text of
    /// the file. The readers (YumaAlmanac, GlonassAlmanac, NavicAlmanac, NavicAlmanac2, BeiDouAlmanac,
    /// FileAlmanac) give the constellation's time steps and orbit propagation through the six overrides.
    /// The navigation message builders ask it for a satellite's ephemeris or almanac entry at a time.
    /// </summary>
    public abstract class Almanac
    {
        private Satellite?[] satellites = Array.Empty<Satellite?>();
        private Satellite?[] satellitesExt = Array.Empty<Satellite?>();

        /// <summary>The satellites as read, by index in the constellation (null where there is none).</summary>
        internal Satellite?[] Satellites
        {
            get => satellites;
            set => satellites = value ?? Array.Empty<Satellite?>();
        }

        /// <summary>The copies of the satellites that are brought to the simulation time (UpdateAlmanacForTime).</summary>
        internal Satellite?[] SatellitesExt
        {
            get => satellitesExt;
            set => satellitesExt = value ?? Array.Empty<Satellite?>();
        }

        /// <summary>Satellites taken from an ephemeris library; they take the place of the almanac's own where set.</summary>
        internal Satellite?[]? Ephemerides { get; set; }

        // The readers name the same arrays in their own words.
        internal Satellite?[] SatelliteByIndex { get => Satellites; set => Satellites = value; }
        internal Satellite?[] AllSatellites { get => Satellites; set => Satellites = value; }
        internal Satellite?[] fbf { get => Satellites; set => Satellites = value; }
        internal Satellite?[] AlmanacArray { get => SatellitesExt; set => SatellitesExt = value; }
        internal Satellite?[] fbg { get => SatellitesExt; set => SatellitesExt = value; }
        internal Satellite?[]? fbe { get => Ephemerides; set => Ephemerides = value; }

        /// <summary>The almanac file's text, stored with a scenario.</summary>
        public string RawAlmanac { get; internal set; } = string.Empty;

        /// <summary>The file the almanac was loaded from.</summary>
        public string? FilePath { get; set; }

        /// <summary>The smallest square root of the semi-major axis that a real orbit has (m^1/2); BeiDou drops entries below it.</summary>
        internal const double SqrtAThreshold = 1000.0;

        /// <summary>The time (leap-second adjusted) at the start of the almanac's update slot that holds <paramref name="time"/>.</summary>
        private protected abstract GnssTime GetLeapAdjustedTime(in GnssTime time, LeapSeconds leapSeconds);

        /// <summary>The reference time of the data that a signal of the given type broadcasts at <paramref name="time"/>.</summary>
        private protected abstract GnssTime ConvertSignalTime(in GnssTime time, SignalType signalType, LeapSeconds leapSeconds);

        /// <summary>The satellite's ephemeris for the reference time, propagated from its almanac data.</summary>
        private protected abstract Satellite PropagateSatellite(in GnssTime time, in GnssTime referenceTime, Satellite satellite, LeapSeconds leapSeconds);

        /// <summary>The satellite's almanac entry for the reference time.</summary>
        private protected abstract Satellite InterpolateSatellite(in GnssTime time, in GnssTime referenceTime, Satellite satellite, LeapSeconds leapSeconds);

        /// <summary>The almanac's reference time for <paramref name="time"/> (for the satellite of the given index).</summary>
        internal abstract GnssTime ComputeTime(in GnssTime time, in int offset = 0);

        /// <summary>Brings one satellite's almanac data to the reference time for <paramref name="time"/>.</summary>
        internal abstract void UpdateSatellite(in GnssTime time, Satellite satellite);

        // The builders name the reference time in their own words.
        internal GnssTime NormalizeWeekTime(in GnssTime time, in int offset = 0) => ComputeTime(in time, in offset);

        /// <summary>
        /// Brings the almanac's satellites to the simulation time: each of the copies is updated in place.
        /// </summary>
        public void UpdateAlmanacForTime(in GnssTime time)
        {
            foreach (Satellite? satellite in SatellitesExt)
            {
                if (satellite != null)
                {
                    UpdateSatellite(in time, satellite);
                }
            }
        }

        /// <summary>The satellite of the given index as brought to the simulation time (null if there is none).</summary>
        internal Satellite? GetAlmanac(int index)
        {
            Satellite?[] source = SatellitesExt.Length > 0 ? SatellitesExt : Satellites;
            return index >= 0 && index < source.Length ? source[index] : null;
        }

        /// <summary>The satellites as read.</summary>
        internal IEnumerable<Satellite> GetSatellites() => Satellites.Where(s => s != null).Select(s => s!);

        /// <summary>
        /// The ephemeris that a signal of the given type broadcasts for the satellite of the given index at
        /// <paramref name="time"/>: an ephemeris library's entry where there is one, else propagated from the almanac.
        /// </summary>
        internal Satellite? GetEphemeris(in int index, SignalType signalType, in GnssTime time, LeapSeconds leapSeconds)
        {
            Satellite? satellite = Ephemerides != null && index >= 0 && index < Ephemerides.Length && Ephemerides[index] != null
                ? Ephemerides[index]
                : GetAlmanac(index);
            if (satellite == null)
            {
                return null;
            }

            GnssTime referenceTime = ConvertSignalTime(in time, signalType, leapSeconds);
            return PropagateSatellite(in time, in referenceTime, satellite, leapSeconds);
        }

        // The builders name the ephemeris look-up in their own words.
        internal Satellite? FindEphemeris(in int index, SignalType signalType, in GnssTime time, LeapSeconds leapSeconds)
            => GetEphemeris(in index, signalType, in time, leapSeconds);

        internal Satellite? QueryInstant(int index, SignalType signalType, GnssTime time, LeapSeconds leapSeconds)
            => GetEphemeris(in index, signalType, in time, leapSeconds);

        /// <summary>
        /// The almanac entry that the satellites broadcast for the satellite of the given index at <paramref name="time"/>.
        /// </summary>
        internal Satellite? GetAlmanacEntry(in int index, in GnssTime time, LeapSeconds leapSeconds)
        {
            Satellite? satellite = GetAlmanac(index);
            if (satellite == null)
            {
                return null;
            }

            GnssTime referenceTime = GetLeapAdjustedTime(in time, leapSeconds);
            return InterpolateSatellite(in time, in referenceTime, satellite, leapSeconds);
        }

        internal Satellite? FindAlmanacEntry(in int index, in GnssTime time, LeapSeconds leapSeconds)
            => GetAlmanacEntry(in index, in time, leapSeconds);

        internal Satellite? GetSmallAlmanac(int index, GnssTime time, LeapSeconds leapSeconds)
            => GetAlmanacEntry(in index, in time, leapSeconds);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Ephemeris;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A simulated GNSS constellation: its type, its geodetic datum and its almanac. Create makes the
    /// constellations that a set of signals needs; each constellation checks that its signals fit, loads and
    /// saves its almanac, maps satellite ids to indices and builds the code chips of one satellite's signal.
    /// </summary>
    public abstract partial class Constellation
    {
        private static readonly ConstellationType[] constellationTypes =
        {
            ConstellationType.GPS, ConstellationType.Glonass, ConstellationType.BeiDou, ConstellationType.Galileo,
            ConstellationType.NavIC, ConstellationType.SBAS,
        };

        private readonly ConstellationType constellationType;
        private readonly Datum datum;

        private protected Constellation(ConstellationType constellationType, Datum datum)
        {
            this.constellationType = constellationType;
            this.datum = datum;
        }

        /// <summary>The constellations that can be simulated, in the order they are shown.</summary>
        public static IReadOnlyList<ConstellationType> ConstellationTypes => constellationTypes;

        /// <summary>The constellation's type.</summary>
        public ConstellationType ConstellationType => constellationType;

        /// <summary>The geodetic datum of the constellation's orbits.</summary>
        public Datum ConstellationDatum => datum;

        /// <summary>The constellation's almanac (null until one is loaded or set).</summary>
        public Almanac? Almanac { get; set; }

        /// <summary>Makes the constellation of the given type.</summary>
        public static Constellation Create(ConstellationType constellationType) => constellationType switch
        {
            ConstellationType.Glonass => new GlonassConstellation(),
            _ => throw new NotSupportedException($"Constellation type '{constellationType}' is not supported."),
        };

        /// <summary>
        /// Makes one constellation for each constellation that the signals belong to, in the order of
        /// ConstellationTypes, each checked against its own signals.
        /// </summary>
        public static IReadOnlyList<Constellation> Create(IEnumerable<SignalType> signalTypes)
        {
            Signal[] signals = Signal.ResolveSignalsFromEnumerable(signalTypes);
            var constellations = new List<Constellation>();
            foreach (ConstellationType type in constellationTypes)
            {
                SignalType[] own = signals.Where(s => s.ConstellationType == type).Select(s => s.SignalType).ToArray();
                if (own.Length == 0)
                {
                    continue;
                }

                Constellation constellation = Create(type);
                constellation.ValidateSignalCodeLength(own);
                constellations.Add(constellation);
            }

            return constellations;
        }

        /// <summary>Loads the almanac from a stream for the given time; other constellations may be referred to (SBAS).</summary>
        public abstract bool LoadAlmanac(Stream stream, in GnssTime time, Constellation[]? constellations = null);

        /// <summary>Loads the almanac from a file for the given time.</summary>
        public bool LoadAlmanac(string path, in GnssTime time, Constellation[]? constellations = null)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                if (!LoadAlmanac(stream, in time, constellations))
                {
                    return false;
                }
            }

            if (Almanac != null)
            {
                Almanac.FilePath = path;
            }

            return true;
        }

        /// <summary>Whether the file is an almanac of the given constellation with satellites in it.</summary>
        public static bool VerifyAlmanac(string path, ConstellationType constellationType, in GnssTime time, Constellation[]? constellations = null)
        {
            try
            {
                return Create(constellationType).LoadAlmanac(path, in time, constellations);
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>Writes the almanac in the constellation's file format (false if it has none to write).</summary>
        public virtual bool SaveAlmanac(Stream stream) => false;

        /// <summary>Takes the satellites' ephemerides from an ephemeris library, where the constellation can.</summary>
        internal virtual void ApplyEphemerisLibrary(EphemerisLibrary library)
        {
        }

        /// <summary>The index in the constellation of the satellite with the given id (-1 if none).</summary>
        public virtual int SatIdToSatIndex(in int id) => Satellite.PreviousIndex(in id);

        /// <summary>The id of the satellite with the given index in the constellation.</summary>
        public virtual int SatIndexToSatId(in int index) => Satellite.NextIndex(in index);

        /// <summary>Throws where the signals' codes together don't fit in the constellation's buffers.</summary>
        private protected abstract void ValidateSignalCodeLength(IEnumerable<SignalType> signalTypes);

        /// <summary>Builds the code chips of one satellite's signal over the receiver time range.</summary>
        private protected abstract SignedByteChunk GenerateSignal(PinnedBufferCache cache, Signal signal, SatelliteContext context, in Range<GnssTime, GnssTimeSpan> range, SimulationParams simulationParams);

        /// <summary>
        /// The range of whole code periods of the signal that holds the receiver time range, and the chip at
        /// which the range starts within it.
        /// </summary>
        private protected static int GetCodeAlignedRange(Signal signal, in int channel, SatelliteContext context, in Range<GnssTime, GnssTimeSpan> range, out Range<GnssTime, GnssTimeSpan> codeRange)
        {
            decimal codePeriod = (decimal)signal.CodeLength / signal.ChipRate;
            GnssTime zero = GnssTime.FromGps(0, 0);
            decimal start = (range.Start - zero).SecondsDecimal;
            decimal end = (range.End - zero).SecondsDecimal;
            decimal alignedStart = Math.Floor(start / codePeriod) * codePeriod;
            decimal alignedEnd = Math.Ceiling(end / codePeriod) * codePeriod;
            codeRange = new Range<GnssTime, GnssTimeSpan>(zero + GnssTimeSpan.FromSeconds(alignedStart), zero + GnssTimeSpan.FromSeconds(alignedEnd));
            return (int)Math.Round((start - alignedStart) * signal.ChipRate);
        }

        // The constellations name the code-aligned range in their own words.
        private protected static int CalculateSamplesWidth(Signal signal, in int channel, SatelliteContext context, in Range<GnssTime, GnssTimeSpan> range, out Range<GnssTime, GnssTimeSpan> codeRange)
            => GetCodeAlignedRange(signal, in channel, context, in range, out codeRange);
    }
}

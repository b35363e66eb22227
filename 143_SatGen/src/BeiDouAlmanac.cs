/*
 * Reads, propagates and writes BeiDou almanac entries held as labelled text. ParseAlmanac gathers
 * blank-line-separated blocks of "key/value" lines into a dictionary, maps them onto AlmanacEntry
 * fields by key prefix, classifies each orbit, stores each entry by its Index, and keeps the whole
 * text as RawAlmanac. The propagation overrides advance an entry from its reference week and
 * second (Toaw, Toa) to an epoch by moving the mean anomaly and node angle linearly with elapsed
 * seconds, then attach a validity window starting at the requested time truncated by
 * TruncateToEpoch. AdjacentTime does the same advance in decimal arithmetic on the entry itself,
 * and WriteAlmanac writes entries back in the format ParseAlmanac reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;
using Melmevo.Utilities;

/// <summary>
/// Represents a BeiDou almanac held in a Yuma-like text format.
/// </summary>
internal sealed class BeiDouAlmanac :
    Almanac
{
    /// <summary>
    /// Reference inclination in radians (55 degrees).
    /// </summary>
    private const double ReferenceInclination = 0.9599310885968813;

    /// <summary>
    /// Length of every validity window; TruncateToEpoch and both propagation methods build their
    /// ranges from it.
    /// </summary>
    private static readonly GnssTimeSpan ValidityDuration = GnssTimeSpan.OneHour;

    /// <summary>
    /// Whole seconds of ValidityDuration, so second-of-week truncation can stay in integer
    /// arithmetic; any fractional second is dropped by the cast.
    /// </summary>
    private static readonly int ValiditySeconds = (int)ValidityDuration.Seconds;

    /// <summary>
    /// Span that NormalizeWeekTime subtracts before rounding the second of week down.
    /// </summary>
    private static readonly GnssTimeSpan WeekTimeOffset = GnssTimeSpan.FromDays(IntConstants.Get(15));

    /// <summary>
    /// Sine and cosine of one fixed angle, computed once and used by the rotated-frame conversion
    /// in PropagateSatellite.
    /// </summary>
    private static readonly double SinReferenceAngle = Math.Sin(IntConstants.GetDouble(337));

    private static readonly double CosReferenceAngle = Math.Cos(IntConstants.GetDouble(337));

    /// <summary>
    /// Ratio used only in the perigee shift of the rotated-frame branch.
    /// </summary>
    private static readonly double ReferenceAngleRatio = IntConstants.GetDouble(9) / Math.Tan(IntConstants.GetDouble(337));

    public static GnssTimeSpan OneHour
    {
        [DebuggerStepThrough]
        get => ValidityDuration;
    }

    private protected override GnssTime TruncateToEpoch(in GnssTime time, LeapSeconds leapSeconds)
    {
        // Integer divide then multiply floors the second of week to a multiple of ValiditySeconds;
        // with a 3600 s window, second 7199 becomes 3600 and 7200 stays 7200. The week is kept as
        // is.
        int secondOfWeek = time.BeiDouSecondOfWeek / ValiditySeconds * ValiditySeconds;
        return GnssTime.FromBeiDou(time.BeiDouWeek, secondOfWeek);
    }

    private protected override GnssTime AdjustForSignal(in GnssTime time, SignalType signalType, LeapSeconds leapSeconds)
    {
        // The signal type has no effect here; the result equals plain truncation.
        return TruncateToEpoch(in time, leapSeconds);
    }

    /// <summary>
    /// Builds a new entry advanced from the satellite's reference time to epoch, with its reference
    /// reset to the epoch's week and second so later propagation starts from there.
    /// </summary>
    private protected override AlmanacEntry PropagateSatellite(in GnssTime time, in GnssTime epoch, Satellite satellite, LeapSeconds leapSeconds)
    {
        AlmanacEntry almanac = (AlmanacEntry)satellite;
        int week = epoch.BeiDouWeek;
        int sow = epoch.BeiDouSecondOfWeek;
        int toaw = almanac.Toaw;
        int toa = almanac.Toa;
        GnssTime tTime = GnssTime.FromBeiDou(toaw, toa);
        // Elapsed seconds from the stored reference to epoch; negative when epoch lies before it,
        // so the angles move backwards.
        double dt = (epoch - tTime).Seconds;
        // Whole-week difference scaled by a constant; multiplied by the datum's angular velocity
        // below to remove rotation accumulated over those weeks from the node angle.
        int weekRollOver = (week - toaw) * IntConstants.Get(249);
        // Issue of data depends only on the epoch's second of week, so every satellite propagated
        // to the same epoch gets the same value.
        int issueOfData = sow / IntConstants.Get(165) % IntConstants.Get(302);
        int issueOfDataLowBits = issueOfData & IntConstants.Get(82);

        // Anomaly rate is the mean motion plus its correction; the anomaly moves linearly over dt
        // and is wrapped by NormalizeRadiansPi.
        double mDot = almanac.MeanMotion + almanac.MotionCorrection;
        double m0 = FastMath.NormalizeRadiansPi(almanac.M0 + mDot * dt);
        // Node angle moves by its rate over dt, then the whole-week rotation term is taken off.
        double pR = almanac.AnomalyZero + dt * almanac.LongitudeCorrection - weekRollOver * almanac.GeodeticDatum.AngularVelocity;
        double inclination, inclinationOffset, argumentOfPerigee;
        // This orbit value is the one ParseAlmanac assigns to large-SqrtA entries with ids at
        // either end of the range; for them the stored node and inclination are converted through
        // a rotation by the fixed reference angle using spherical trigonometry.
        if ((int)almanac.Orbit == IntConstants.Get(10))
        {
            // Earth rotation since the start of the week; it is removed before the conversion and
            // added back to the new node afterwards.
            double rotation = almanac.GeodeticDatum.AngularVelocity * sow;
            (double sinNode, double cosNode) = SinCos(pR - rotation);
            (double sinInclination, double cosInclination) = SinCos(almanac.Inclination);
            double tanInclination = Math.Tan(almanac.Inclination);
            // Spherical cosine rule combining the reference angle, the stored inclination and the
            // node to give the resulting inclination.
            inclination = Math.Acos(CosReferenceAngle * cosInclination + SinReferenceAngle * sinInclination * cosNode);
            // In this branch the offset field carries the full converted inclination.
            inclinationOffset = inclination;
            pR = Math.Atan2(sinNode, cosNode * CosReferenceAngle - SinReferenceAngle / tanInclination) + rotation;
            // The node rotation also moves the perigee, so the argument of perigee is reduced by
            // this shift and wrapped.
            double perigeeShift = Math.Atan2(sinNode, -cosNode * cosInclination + sinInclination * ReferenceAngleRatio);
            argumentOfPerigee = FastMath.NormalizeRadiansPi(almanac.ArgumentOfPerigee - perigeeShift);
        }
        else
        {
            // Other orbits advance the inclination linearly by its rate, and the offset is
            // measured from the same constant ParseAlmanac adds by default.
            inclination = FastMath.NormalizeRadiansPi(almanac.Inclination + almanac.InclinationRate * dt);
            inclinationOffset = inclination - IntConstants.GetDouble(446);
            argumentOfPerigee = almanac.ArgumentOfPerigee;
        }
        // Wrapped once more because either branch can leave the node outside the normalized range.
        pR = FastMath.NormalizeRadiansPi(pR);

        // The validity window starts at the requested time, not at epoch, so both can differ.
        GnssTime start = TruncateToEpoch(in time, leapSeconds);
        var validity = new Range<GnssTime, GnssTimeSpan>(start, ValidityDuration);
        // Orbit-shape fields are copied unchanged; the angles are replaced by the propagated ones,
        // and Toa and Toaw become the epoch's second and week.
        AlmanacEntry propagated = new AlmanacEntry
        {
            Signal = (SatelliteStatus)IntConstants.Get(8),
            Eccentricity = almanac.Eccentricity,
            Id = almanac.Id,
            IsEnabled = almanac.IsEnabled,
            IsTracked = almanac.IsTracked,
            MotionCorrection = almanac.MotionCorrection,
            Orbit = almanac.Orbit,
            InclinationRate = almanac.InclinationRate,
            LongitudeCorrection = almanac.LongitudeCorrection,
            SqrtA = almanac.SqrtA,
            ArgumentOfPerigee = argumentOfPerigee,
            Inclination = inclination,
            InclinationOffset = inclinationOffset,
            AnomalyZero = pR,
            M0 = m0,
            IssueOfData = issueOfData,
            IssueOfDataLowBits = issueOfDataLowBits,
            Toa = sow,
            Toaw = week
        };
        ((Satellite)propagated).ValidityRange = validity;
        // The input entry is not modified; the caller receives a separate object.
        return propagated;
    }

    /// <summary>
    /// Shifts the time back by WeekTimeOffset, then a right shift followed by a left shift by the
    /// same count clears the low bits of the second of week, rounding it down to a multiple of a
    /// power of two within the shifted week.
    /// </summary>
    internal override GnssTime NormalizeWeekTime(in GnssTime time, in int offset = 0)
    {
        GnssTime rounded = time - WeekTimeOffset;
        int week = rounded.BeiDouWeek;
        int seconds = rounded.BeiDouSecondOfWeek;
        seconds >>= IntConstants.Get(40);
        seconds <<= IntConstants.Get(40);
        return GnssTime.FromBeiDou(week, seconds);
    }

    /// <summary>
    /// Like PropagateSatellite, but clones the whole entry, keeps its inclination and perigee, and
    /// also advances the clock bias.
    /// </summary>
    private protected override AlmanacEntry PropagateCopy(in GnssTime time, in GnssTime epoch, Satellite satellite, LeapSeconds leapSeconds)
    {
        AlmanacEntry almanac = (AlmanacEntry)satellite;
        int week = epoch.BeiDouWeek;
        int sow = epoch.BeiDouSecondOfWeek;
        int toaw = almanac.Toaw;
        int toa = almanac.Toa;
        GnssTime tTime = GnssTime.FromBeiDou(toaw, toa);
        double dt = (epoch - tTime).Seconds;
        int weekRollOver = (week - toaw) * IntConstants.Get(249);

        double mDot = almanac.MeanMotion + almanac.MotionCorrection;
        double m0 = FastMath.NormalizeRadiansPi(almanac.M0 + mDot * dt);
        double pR = almanac.AnomalyZero + dt * almanac.LongitudeCorrection - weekRollOver * almanac.GeodeticDatum.AngularVelocity;
        pR = FastMath.NormalizeRadiansPi(pR);
        // Clock bias advanced by the polynomial af0 + af1·dt + af2·dt², written in nested form.
        double af0 = almanac.Af0 + dt * (almanac.Af1 + dt * almanac.Af2);

        GnssTime start = TruncateToEpoch(in time, leapSeconds);
        var validity = new Range<GnssTime, GnssTimeSpan>(start, ValidityDuration);
        // Working on a clone leaves the caller's entry untouched.
        AlmanacEntry copy = almanac.CloneSatellite();
        copy.Signal = (SatelliteStatus)IntConstants.Get(15);
        copy.AnomalyZero = pR;
        copy.M0 = m0;
        copy.Af0 = af0;
        copy.Toa = sow;
        copy.Toaw = week;
        ((Satellite)copy).ValidityRange = validity;
        return copy;
    }

    /// <summary>
    /// Moves the satellite's almanac reference time forward to the given time.
    /// </summary>
    /// <param name="time">The time we are interested in</param>
    /// <param name="satellite">The satellite to update</param>
    internal override void AdjacentTime(in GnssTime time, Satellite satellite)
    {
        // Satellites that are not AlmanacEntry instances are left unchanged.
        if (satellite is not AlmanacEntry almanac)
        {
            return;
        }

        int offset = IntConstants.Get(2);
        GnssTime round = NormalizeWeekTime(in time, in offset);
        int week = round.BeiDouWeek, sow = round.BeiDouSecondOfWeek, toaw = almanac.Toaw, toa = almanac.Toa;

        // Already referenced to this rounded time, so there is nothing to advance and the angles
        // are not recomputed.
        if (sow == toa && week == toaw)
        {
            return;
        }

        GnssTime tTime = GnssTime.FromBeiDou(toaw, toa);
        // The advance is computed in decimal, and each angle is converted back to double only when
        // it is stored.
        decimal dt = (round - tTime).SecondsDecimal;
        var weekRollOver = (week - toaw) * IntConstants.Get(249);

        // The reference is overwritten before the angles, which is sound because dt and
        // weekRollOver were already taken from the old values.
        almanac.Toaw = week;
        almanac.Toa = sow;

        decimal Mdot = (decimal)almanac.MeanMotion + (decimal)almanac.MotionCorrection;
        almanac.M0 = (double)FastMath.NormalizeRadiansPi((decimal)almanac.M0 + (Mdot * dt));
        decimal pR = (decimal)almanac.AnomalyZero + (dt * (decimal)almanac.LongitudeCorrection) - (decimal)weekRollOver * (decimal)almanac.GeodeticDatum.AngularVelocity;
        almanac.AnomalyZero = (double)FastMath.NormalizeRadiansPi(pR);
    }

    /// <summary>
    /// Parses an almanac from the given stream.
    /// </summary>
    /// <param name="stream">The stream of the almanac file.</param>
    /// <param name="reciever">Tells us what week to look for.</param>
    internal static BeiDouAlmanac ParseAlmanac(Stream stream, in GnssTime reciever)
    {
        // One slot per cache slot; parsed entries are placed by their Index, and unfilled slots
        // stay null.
        var beiDous = new AlmanacEntry[BeiDouConstellation.CacheSlotCount];

        string result;
        // The stream is read twice, first line by line into entries, then whole as raw text after
        // a seek, so it has to support seeking.
        using (TextReader reader = new StreamReader(stream, Encoding.UTF8, IntConstants.Get(1) != 0, IntConstants.Get(155), IntConstants.Get(1) != 0))
        {
            string line;
            var values = new Dictionary<string, string>();
            // At end of stream line is null, which the whitespace test treats as a blank line, so
            // a final block without a trailing blank line is still turned into an entry.
            while ((line = reader.ReadLine()) != null || values.Count != 0)
            {
                if (!string.IsNullOrWhiteSpace(line?.Trim()))
                {
                    // Only lines that split into exactly the expected number of parts are kept,
                    // stored under a trimmed, lower-case key.
                    string[] parts = line.Split((char)IntConstants.Get(255), (StringSplitOptions)IntConstants.Get(2));
                    if (parts.Length == IntConstants.Get(10))
                    {
                        // Dictionary.Add throws if the same key appears twice within one block.
                        values.Add(parts[IntConstants.Get(2)].Trim().ToLowerInvariant(), parts[IntConstants.Get(1)].Trim());
                    }
                }
                else if (values.Count > IntConstants.Get(2))
                {
                    var beiDou = new AlmanacEntry { Signal = (SatelliteStatus)IntConstants.Get(1) };
                    double d;
                    // Each field is set only when a key with the given prefix has a value that
                    // parses; otherwise it keeps its initial value.
                    if (TryGetValue(StringTable.Get("", 62849), values, out d))
                    {
                        beiDou.Id = (int)d;
                        // Ids above the slot count are replaced by -1.
                        if (beiDou.Id > BeiDouConstellation.CacheSlotCount)
                        {
                            beiDou.Id = -1;
                        }
                    }
                    if (TryGetValue(StringTable.Get("", 57652), values, out d))
                    {
                        int health = (int)d;
                        beiDou.SvHealth = health;
                        // IsTracked is true only for one health value; the raw health is kept
                        // either way.
                        beiDou.IsTracked = health == IntConstants.Get(2);
                    }
                    if (TryGetValue(StringTable.Get("", 60698), values, out d))
                    {
                        beiDou.Eccentricity = d;
                    }
                    if (TryGetValue(StringTable.Get("", 60887), values, out d))
                    {
                        beiDou.Toa = (int)d;
                    }
                    if (TryGetValue(StringTable.Get("", 58591), values, out d))
                    {
                        beiDou.InclinationOffset = d;
                    }
                    if (TryGetValue(StringTable.Get("", 62782), values, out d))
                    {
                        beiDou.LongitudeCorrection = d;
                    }
                    if (TryGetValue(StringTable.Get("", 57971), values, out d))
                    {
                        beiDou.SqrtA = d;
                    }
                    if (TryGetValue(StringTable.Get("", 62009), values, out d))
                    {
                        beiDou.AnomalyZero = d;
                    }
                    if (TryGetValue(StringTable.Get("", 62943), values, out d))
                    {
                        beiDou.ArgumentOfPerigee = d;
                    }
                    if (TryGetValue(StringTable.Get("", 60963), values, out d))
                    {
                        beiDou.M0 = d;
                    }
                    if (TryGetValue(StringTable.Get("", 61178), values, out d))
                    {
                        beiDou.Af0 = d;
                    }
                    if (TryGetValue(StringTable.Get("", 59955), values, out d))
                    {
                        beiDou.Af1 = d;
                    }
                    if (TryGetValue(StringTable.Get("", 62941), values, out d))
                    {
                        // The file's week number can be stored modulo a fixed count, so that count
                        // is added until the week is no longer more than a set margin below the
                        // receiver's week.
                        int week = (int)d;
                        int currentWeek = reciever.BeiDouWeek;
                        while (week < currentWeek - IntConstants.Get(144))
                        {
                            week += IntConstants.Get(145);
                        }
                        beiDou.Toaw = week;
                    }

                    // Entries whose Index falls below the threshold are dropped.
                    if (beiDou.Index >= IntConstants.Get(2))
                    {
                        double inclinationOffset = IntConstants.GetDouble(446);
                        // SqrtA above the shared threshold splits orbits by id, with the low and
                        // high id ranges using a different default offset; otherwise a third orbit
                        // type is assigned.
                        if (beiDou.SqrtA > Almanac.SqrtAThreshold)
                        {
                            if (beiDou.Id <= IntConstants.Get(19) || beiDou.Id >= IntConstants.Get(150))
                            {
                                beiDou.Orbit = (OrbitType)IntConstants.Get(10);
                                inclinationOffset = IntConstants.GetDouble(3);
                            }
                            else
                            {
                                beiDou.Orbit = (OrbitType)IntConstants.Get(15);
                            }
                        }
                        else
                        {
                            beiDou.Orbit = (OrbitType)IntConstants.Get(1);
                        }
                        // A stored value below the bound is taken as an offset and the default is
                        // added; larger values are taken as the full inclination.
                        beiDou.Inclination = beiDou.InclinationOffset < IntConstants.GetDouble(447) ? beiDou.InclinationOffset + inclinationOffset : beiDou.InclinationOffset;
                        // A later block with the same Index overwrites an earlier one.
                        beiDous[beiDou.Index] = beiDou;
                    }

                    // Emptied so the next block starts fresh.
                    values.Clear();
                }
            }

            stream.Seek(IntConstants.Get(2), (SeekOrigin)IntConstants.Get(2));
            using (TextReader rawReader = new StreamReader(stream, Encoding.UTF8, IntConstants.Get(1) != 0, IntConstants.Get(155), IntConstants.Get(1) != 0))
            {
                result = rawReader.ReadToEnd();
            }
        }

        // With no entry parsed, an empty almanac is returned without the raw text.
        if (beiDous.Any(x => x != null))
        {
            // Satellites holds copies made by WithSignal with a different status, in the same
            // slots; null slots stay null.
            AlmanacEntry[] satellites = beiDous.Select(x => x?.WithSignal((SatelliteStatus)IntConstants.Get(10))).ToArray(beiDous.Length);
            return new BeiDouAlmanac { AllSatellites = beiDous, Satellites = satellites, RawAlmanac = result };
        }

        return new BeiDouAlmanac();
    }

    /// <summary>
    /// Any stops at the first key starting with the prefix whose value parses, so that value wins;
    /// StartsWith here uses the current culture.
    /// </summary>
    private static bool TryGetValue(string keyPrefix, Dictionary<string, string> values, out double value)
    {
        double parsed = IntConstants.GetDouble(3);
        bool found = values.Any(pair => pair.Key.StartsWith(keyPrefix)
            && double.TryParse(pair.Value, (NumberStyles)IntConstants.Get(173), CultureInfo.InvariantCulture, out parsed));
        value = parsed;
        return found;
    }

    /// <summary>
    /// Writes the almanac to the given stream.
    /// </summary>
    /// <returns>False when there is nothing to write.</returns>
    internal static bool WriteAlmanac(Stream stream, BeiDouAlmanac almanac)
    {
        // A null almanac or one with only null slots returns before the stream is touched.
        if (almanac is null || !almanac.AllSatellites.Any(x => x is not null))
        {
            return IntConstants.Get(2) != 0;
        }

        // Disposing the StreamWriter also closes the underlying stream.
        using (var writer = new StreamWriter(stream))
        {
            // Null slots are dropped, so entries are written in slot order with no gaps.
            AlmanacEntry[] beiDous = almanac.AllSatellites.Select(x => x as AlmanacEntry).Where(x => x != null).ToArray();
            for (var i = IntConstants.Get(2); i < beiDous.Length; i += IntConstants.Get(1))
            {
                AlmanacEntry b = beiDous[i];
                // Writing the week modulo the same count that ParseAlmanac adds back lets a reread
                // restore the full week.
                int week = b.Toaw % IntConstants.Get(145);
                writer.WriteLine($"{StringTable.Get("", 58039)}{week}{StringTable.Get("", 62385)}{b.Id.ToString(StringTable.Get("", 63503))}{StringTable.Get("", 62132)}");
                writer.WriteLine($"ID:\t\t\t{b.Id.ToString(StringTable.Get("", 62929))}");
                writer.WriteLine($"Health:\t\t{b.SvHealth.ToString(StringTable.Get("", 59795))}");
                writer.WriteLine($"Eccentricity:\t\t{b.Eccentricity.ToString(StringTable.Get("", 61962))}");
                writer.WriteLine($"Time of Applicability(s):\t{b.Toa.ToString(StringTable.Get("", 57804))}");
                // InclinationOffset is written, the value ParseAlmanac reads back and from which
                // it derives Inclination.
                writer.WriteLine($"Orbital Inclination(rad):\t{b.InclinationOffset.ToString(StringTable.Get("", 61158))}");
                writer.WriteLine($"Rate of Right Ascen(r/s):\t{b.LongitudeCorrection.ToString(StringTable.Get("", 61962))}");
                writer.WriteLine($"SQRT(A)  (m 1/2):\t\t{b.SqrtA.ToString(StringTable.Get("", 60237))}");
                writer.WriteLine($"Right Ascen at Week(rad):\t{b.AnomalyZero.ToString(StringTable.Get("", 61962))}");
                writer.WriteLine($"Argument of Perigee(rad):\t{b.ArgumentOfPerigee.ToString(StringTable.Get("", 59064))}");
                writer.WriteLine($"Mean Anom(rad):\t{b.M0.ToString(StringTable.Get("", 61962))}");
                writer.WriteLine($"Af0(s):\t{b.Af0.ToString(StringTable.Get("", 61962))}");
                writer.WriteLine($"Af1(s/s):\t{b.Af1.ToString(StringTable.Get("", 61962))}");
                writer.WriteLine($"week:\t{week}");
                // A blank line separates blocks but does not follow the last one; ParseAlmanac
                // still closes that block at end of stream.
                if (i < beiDous.Length - IntConstants.Get(1))
                {
                    writer.WriteLine();
                }
            }

            return IntConstants.Get(1) != 0;
        }
    }
}

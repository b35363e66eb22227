/*
 * Reads, writes and propagates a NavIC almanac held as Keplerian satellite records in two-hour
 * validity windows. Load parses blocks of "key: value" lines into an array indexed by satellite,
 * keeps the raw text, and Save writes the same key layout back. PropagateSatellite and
 * PropagateWithClockTerms return a new record re-anchored at a given system time, with mean
 * anomaly, right ascension and, in the second, clock bias advanced. UpdateRanges instead changes
 * the stored record in place, re-anchoring it at the start of the day. FloorToWindow supplies the
 * validity range of every propagated record.
 */
using System;
using System.Collections.Generic;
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

internal sealed class NavicAlmanac : Almanac
{
    /// <summary>
    /// Width of the window in which one propagated record is valid; the integer copy below is used
    /// in the window arithmetic.
    /// </summary>
    private static readonly GnssTimeSpan validityWindow = GnssTimeSpan.FromHours(2);

    private static readonly int validityWindowSeconds = (int)validityWindow.Seconds;

    public static GnssTimeSpan ValidityWindow => validityWindow;

    private protected override GnssTime FloorToWindow(in GnssTime gnssTime, LeapSeconds leapSeconds)
    {
        // Dividing by the 7200-second window and multiplying back drops the remainder, e.g. second
        // 10000 becomes 7200, so every time in one two-hour slot maps to the same start.
        var sow = gnssTime.GalileoNavicSecondOfWeek / validityWindowSeconds * validityWindowSeconds; // Start of the validity window
        return GnssTime.FromGalileoNavic(gnssTime.GalileoNavicWeek, sow);
    }

    private protected override GnssTime ToSignalTime(in GnssTime gnssTime, SignalType signal, LeapSeconds leapSeconds)
    {
        // The signal is not used here, so every signal maps to the start of the current window.
        var satelliteTime = this.FloorToWindow(gnssTime, leapSeconds);

        return satelliteTime;
    }

    private protected override KeplerSatellite PropagateSatellite(in GnssTime gnssTime, in GnssTime systemTime, Satellite satellite, LeapSeconds leapSeconds)
    {
        // Builds a new record and leaves the input untouched; the cast throws if the satellite is
        // not Keplerian.
        var eph = (KeplerSatellite)satellite;

        var systemWeek = systemTime.GalileoNavicWeek;
        var systemHow = systemTime.GalileoNavicSecondOfWeek;

        var toeWeek = eph.WeekNumber;
        var toeHow = eph.TimeOfEphemeris;

        var toe = GnssTime.FromGalileoNavic(toeWeek, toeHow);

        // Elapsed seconds from the stored reference epoch to the system time, negative if the
        // system time is earlier.
        var t = (systemTime - toe).Seconds;              // t - toe

        // Normalising compensation for the week rollovers
        var weekCompensation = (systemWeek - toeWeek) * (7 * 24 * 3600);

        // Corrected mean motion
        var meanMotion = eph.MeanMotion + eph.MeanMotionCorrection;

        // Mean anomaly at reference time
        var M = eph.MeanAnomalyAtEpoch + meanMotion * t;
        M = FastMath.NormalizeRadiansPi(M);

        // Right ascension moves by its rate over t and is corrected for Earth rotation over whole
        // weeks only; both angles are wrapped back into range after each update.
        var rAscension = eph.RightAscension + t * eph.RightAscensionRate - weekCompensation * eph.GeodeticDatum.AngularVelocity;
        rAscension = FastMath.NormalizeRadiansPi(rAscension);

        var windowStart = this.FloorToWindow(gnssTime, leapSeconds);

        // The new record is valid for two hours from the window holding gnssTime, not from
        // systemTime.
        var range = new Range<GnssTime, GnssTimeSpan>(windowStart, validityWindow);

        var sat = new KeplerSatellite
        {
            Signal = SatelliteStatus.Propagated,
            ArgumentOffset = eph.ArgumentOffset,
            Eccentricity = eph.Eccentricity,
            Id = eph.Id,
            ArgumentOfPerigee = eph.ArgumentOfPerigee,
            IsEnabled = eph.IsEnabled,
            IsTracked = eph.IsTracked,
            MeanMotionCorrection = eph.MeanMotionCorrection,
            Orbit = eph.Orbit,
            PerigeeRate = eph.PerigeeRate,
            RightAscensionRate = eph.RightAscensionRate,
            SemiMajorAxis = eph.SemiMajorAxis,
            RightAscension = rAscension,
            MeanAnomalyAtEpoch = M,
            TimeOfEphemeris = systemHow,
        };

        ((Satellite)sat).ValidityRange = range;
        sat.WeekNumber = systemWeek;

        return sat;
    }

    internal override GnssTime StartOfDay(in GnssTime gnssTime, in int satelliteIndex = 0)
    {
        // Day index times 86400, e.g. day 3 becomes second 259200 of the same week.
        var correctedTime = GnssTime.FromGalileoNavic(gnssTime.GalileoNavicWeek, gnssTime.GalileoNavicDayOfWeek * 24 * 3600);

        return correctedTime;
    }

    private protected override KeplerSatellite PropagateWithClockTerms(in GnssTime gnssTime, in GnssTime systemTime, Satellite satellite, LeapSeconds leapSeconds)
    {
        // Same orbit steps as PropagateSatellite, but starts from a clone of the input so clock
        // terms and the other fields carry over.
        var eph = (KeplerSatellite)satellite;

        var systemWeek = systemTime.GalileoNavicWeek;
        var systemHow = systemTime.GalileoNavicSecondOfWeek;

        var toeWeek = eph.WeekNumber;
        var toeHow = eph.TimeOfEphemeris;

        var toe = GnssTime.FromGalileoNavic(toeWeek, toeHow);

        var t = (systemTime - toe).Seconds;              // t - toe

        // Normalising compensation for the week rollovers
        var weekCompensation = (systemWeek - toeWeek) * (7 * 24 * 3600);

        // Corrected mean motion
        var meanMotion = eph.MeanMotion + eph.MeanMotionCorrection;

        // Mean anomaly at reference time
        var M = FastMath.NormalizeRadiansPi(eph.MeanAnomalyAtEpoch + meanMotion * t);

        var rAscension = eph.RightAscension + t * eph.RightAscensionRate - weekCompensation * eph.GeodeticDatum.AngularVelocity;
        rAscension = FastMath.NormalizeRadiansPi(rAscension);

        // Clock polynomial evaluated at t
        var clockBias = eph.ClockBias + t * (eph.ClockDrift + t * eph.ClockDriftRate);

        var windowStart = this.FloorToWindow(gnssTime, leapSeconds);

        var range = new Range<GnssTime, GnssTimeSpan>(windowStart, validityWindow);

        var sat = eph.CloneSatellite();
        sat.Signal = SatelliteStatus.ClockPropagated;
        sat.RightAscension = rAscension;
        sat.MeanAnomalyAtEpoch = M;
        sat.ClockBias = clockBias;
        sat.TimeOfEphemeris = systemHow;
        sat.WeekNumber = systemWeek;
        ((Satellite)sat).ValidityRange = range;

        return sat;
    }

    internal override void UpdateRanges(in GnssTime gnssTime, Satellite satellite)
    {
        // Records that are not Keplerian are left as they are.
        if (satellite is not KeplerSatellite eph)
        {
            return;
        }

        var systemTime = this.StartOfDay(gnssTime);

        var systemWeek = systemTime.GalileoNavicWeek;
        var systemHow = systemTime.GalileoNavicSecondOfWeek;

        var toeWeek = eph.WeekNumber;
        var toeHow = eph.TimeOfEphemeris;

        // Only need to update if a week or second of week has changed
        if (systemHow == toeHow && systemWeek == toeWeek)
        {
            return;
        }

        eph.Signal = SatelliteStatus.Updated;

        // The old epoch is built before the week and time fields are overwritten below; doing it
        // later would give t of zero.
        var toe = GnssTime.FromGalileoNavic(toeWeek, toeHow);

        // Decimal arithmetic is used here, and results are cast back to double when stored.
        var t = (systemTime - toe).SecondsDecimal;              // t - toe

        // Normalising compensation for the week rollovers
        var weekCompensation = (systemWeek - toeWeek) * (7 * 24 * 3600);

        eph.WeekNumber = systemWeek;
        eph.TimeOfEphemeris = systemHow;

        // Corrected mean motion
        var meanMotion = (decimal)eph.MeanMotion + (decimal)eph.MeanMotionCorrection;

        // Mean anomaly at reference time
        var M = (decimal)eph.MeanAnomalyAtEpoch + (meanMotion * t);
        eph.MeanAnomalyAtEpoch = (double)FastMath.NormalizeRadiansPi(M);

        var rAscension = (decimal)eph.RightAscension + (t * (decimal)eph.RightAscensionRate) - ((decimal)weekCompensation * (decimal)eph.GeodeticDatum.AngularVelocity);
        eph.RightAscension = (double)FastMath.NormalizeRadiansPi(rAscension);
    }

    internal static NavicAlmanac Load(Stream stream, in GnssTime gnssTime)
    {
        // Slots are indexed by the record's Index; empty slots stay null.
        var shortRangeEphemeris
            = new KeplerSatellite[AlmanacConstellation.CacheSize];

        var almanac = string.Empty;
        
        // leaveOpen is true so the stream survives for the second read below.
        using (System.IO.TextReader reader = new System.IO.StreamReader(stream, Encoding.UTF8, true, 1024, true))
        {
            string line;
            var data = new Dictionary<string, string>();

            // The loop keeps running after end of file while a block is pending, so a final block
            // with no trailing blank line is still parsed.
            while ((line = reader.ReadLine()) != null || data.Count != 0)
            {
                if (!string.IsNullOrWhiteSpace(line?.Trim()))
                {
                    // Only lines with exactly one colon are kept, so header lines with no colon
                    // are skipped; a repeated key in one block makes Add throw.
                    var lineArray = line.Split(':');

                    // Make sure that it is a valid line
                    if (lineArray.Length == 2)
                    {
                        data.Add(lineArray[0].Trim().ToLowerInvariant(), lineArray[1].Trim());
                    }

                    continue;
                }

                // blank line
                // Is it a new satellite block?
                if (data.Count <= 2)
                {
                    if (line == null)
                    {
                        data.Clear();
                    }

                    continue;
                }

                var eph = new KeplerSatellite { Signal = SatelliteStatus.Almanac };

                double doubleValue;

                // Each lookup matches a key by prefix, so "Time" finds "time of applicability(s)";
                // fields with no match keep their defaults.
                if (TryGetDoubleValue("ID", data, out doubleValue))
                {
                    eph.Id = (int)doubleValue;
                    // Trap out-of-range identifiers
                    if (eph.Id > AlmanacConstellation.CacheSize)
                    {
                        eph.Id = -1;
                    }
                }

                if (TryGetDoubleValue("Time", data, out doubleValue))
                {
                    eph.TimeOfEphemeris = (int)doubleValue;
                }

                if (TryGetDoubleValue("Eccentricity", data, out doubleValue))
                {
                    eph.Eccentricity = doubleValue;
                }

                if (TryGetDoubleValue("Af1", data, out doubleValue))
                {
                    eph.ClockDrift = doubleValue;
                }

                if (TryGetDoubleValue("Af0", data, out doubleValue))
                {
                    eph.ClockBias = doubleValue;
                }

                if (TryGetDoubleValue("Argument of Perigee", data, out doubleValue))
                {
                    eph.ArgumentOffset = doubleValue;
                }

                if (TryGetDoubleValue("Right Ascen at Week", data, out doubleValue))
                {
                    eph.RightAscension = doubleValue;
                }

                if (TryGetDoubleValue("Rate of Right Ascen", data, out doubleValue))
                {
                    eph.RightAscensionRate = doubleValue;
                }

                if (TryGetDoubleValue("SQRT(A)", data, out doubleValue))
                {
                    eph.SemiMajorAxis = doubleValue;
                }

                if (TryGetDoubleValue("Mean Anom", data, out doubleValue))
                {
                    eph.MeanAnomalyAtEpoch = doubleValue;
                }

                // The parsed "Orbital Inclination" value goes into ArgumentOfPerigee, and the
                // "Argument of Perigee" value above into ArgumentOffset; Save writes them back
                // under the same labels.
                if (TryGetDoubleValue("Orbital Inclination", data, out doubleValue))
                {
                    eph.ArgumentOfPerigee = doubleValue;
                }

                if (TryGetDoubleValue("WEEK", data, out doubleValue))
                {
                    var week = (int)doubleValue;
                    // The file week is unwrapped by 1024 until it is no more than 155 weeks behind
                    // the current week, e.g. week 250 at current week 1300 becomes 1274.
                    while (week < gnssTime.GalileoNavicWeek - 155)
                    {
                        week += 1024;
                    }

                    eph.WeekNumber = week;
                }

                // Records outside the array bounds are dropped rather than stored.
                if (eph.Index >= 0 && eph.Index < shortRangeEphemeris.Length)
                {
                    // Classify the orbit from its size and inclination
                    if (eph.SemiMajorAxis > SqrtAThreshold)
                    {
                        if (eph.ArgumentOfPerigee < 0x3d)
                        {
                            eph.Orbit = OrbitType.Geostationary;
                        }
                        else
                        {
                            eph.Orbit = OrbitType.InclinedGeosynchronous;
                        }
                    }
                    else
                    {
                        eph.Orbit = OrbitType.MediumEarth;
                    }

                    shortRangeEphemeris[eph.Index] = eph;
                }

                data.Clear();
            }

            // The stream must be seekable; the whole text is read again from the start and kept as
            // RawAlmanac.
            stream.Seek(0, SeekOrigin.Begin);
            using (System.IO.TextReader textReader = new System.IO.StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                almanac = textReader.ReadToEnd();
            }
        }

        if (shortRangeEphemeris.Any(x => x != null))
        {
            // The short-range set mirrors the long-range one slot for slot, with each record given
            // the Updated signal and nulls kept.
            var shortRange = shortRangeEphemeris.Select(x => x?.WithSignal(SatelliteStatus.Updated)).ToArray(shortRangeEphemeris.Length);

            return new NavicAlmanac()
            {
                LongRange = shortRangeEphemeris,
                ShortRange = shortRange,
                RawAlmanac = almanac,
            };
        }

        // With no parsed satellites an empty almanac is returned instead of null.
        return new NavicAlmanac();
    }

    private static bool TryGetDoubleValue(string key, Dictionary<string, string> dictionary, out double value)
    {
        var parsedValue = 0d;
        // The first entry whose key starts with the prefix and whose value parses wins; values are
        // read with the invariant culture, so exponent forms such as 1.5E-03 are accepted.
        var found = dictionary.Any(x => x.Key.StartsWith(key, StringComparison.OrdinalIgnoreCase)
            && double.TryParse(x.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue));
        // The value is 0 when nothing matched.
        value = parsedValue;
        return found;
    }

    internal static bool Save(Stream stream, NavicAlmanac value)
    {
        // Returns false, writing nothing, for a null almanac or one with no satellites.
        if (value == null || !value.LongRange.Any(x => x != null))
        {
            return false;
        }

        using System.IO.StreamWriter writer = new(stream);
        var satellites = value.LongRange.Select(x => x as KeplerSatellite).Where(x => x != null).ToArray();

        for (var i = 0; i < satellites.Length; i++)
        {
            var satellite = satellites[i];

            // The week is written modulo 1024, and Load unwraps it against the current week.
            var intWeek = satellite.WeekNumber % 1024;

            writer.WriteLine($"******** Week {intWeek} almanac for PRN-{satellite.Id:00} ********");
            writer.WriteLine($"ID:                         {satellite.Id:00}");
            writer.WriteLine($"Health:                     {satellite.IssueOfData:000}");
            writer.WriteLine($"Eccentricity:               {satellite.Eccentricity:E15}");
            // This field is written in exponent form and cut to an integer when Load reads it.
            writer.WriteLine($"Time of Applicability(s):   {satellite.TimeOfEphemeris:E15}");
            writer.WriteLine($"Orbital Inclination(rad):   {satellite.ArgumentOfPerigee:E15}");
            writer.WriteLine($"Rate of Right Ascen(r/s):   {satellite.RightAscensionRate:E15}");
            writer.WriteLine($"SQRT(A)  (m 1/2):           {satellite.SemiMajorAxis:E15}");
            writer.WriteLine($"Right Ascen at Week(rad):   {satellite.RightAscension:E15}");
            writer.WriteLine($"Argument of Perigee(rad):   {satellite.ArgumentOffset:E15}");
            writer.WriteLine($"Mean Anom(rad):             {satellite.MeanAnomalyAtEpoch:E15}");
            writer.WriteLine($"Af0(s):                     {satellite.ClockBias:E15}");
            writer.WriteLine($"Af1(s/s):                   {satellite.ClockDrift:E15}");
            writer.WriteLine($"week:                       {intWeek}");
            
            // Blocks are separated by one blank line, with none after the last, which Load handles
            // at end of file.
            if (i < satellites.Length - 1)
            {
                writer.WriteLine();
            }
        }

        return true;
    }
}

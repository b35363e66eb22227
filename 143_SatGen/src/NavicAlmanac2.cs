/*
 * Loads a NavIC satellite almanac from XML and propagates its Kepler elements in fixed 7-minute
 * steps. ParseXmlAlmanac reads each satellite's orbit, clock and health values, resolves the
 * two-bit week against the file's date and stores the results in a per-slot array.
 * CalculateSatellite, ProjectSatellite and Update all advance the same elements from their
 * reference time: the argument of latitude moves at KeplerScale plus MeanMotionCorrection, and the
 * node moves at its own rate minus Earth rotation over whole elapsed weeks. Epochs snap down to
 * 420-second boundaries, and some callers step back one further interval.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;
using Melmevo.Utilities;

internal sealed class NavicAlmanac2 : Almanac
{
    /// <summary>
    /// Sets the epoch grid, the validity span and the IOD step, which all come from this 7-minute
    /// value (420 s).
    /// </summary>
    private static readonly GnssTimeSpan RefreshInterval = GnssTimeSpan.FromMinutes(7.0);
    private static readonly int RefreshIntervalSec = (int)RefreshInterval.Seconds;
    private static readonly int IodIntervalSec = RefreshIntervalSec;
    private static readonly GnssTimeSpan AlignmentInterval = GnssTimeSpan.FromMinutes(7.0);
    private static readonly int AlignmentIntervalSec = (int)AlignmentInterval.Seconds;
    /// <summary>
    /// Almanac angles are multiplied by the reference datum's PI to convert them to radians.
    /// </summary>
    private static readonly double DoubleToRadiansFactor = GalileoConstellation.ReferenceDatum.PI;

    /// <summary>
    /// Keeps six bits, so IOD values fall in 0..63.
    /// </summary>
    private const int IodMask = 0x3F;
    /// <summary>
    /// The file carries only the two low bits of the week number, and these are resolved against
    /// the parsed file date.
    /// </summary>
    private const int WeekMask = 3;

    public static GnssTimeSpan ValidityInterval
    {
        [DebuggerStepThrough]
        get => RefreshInterval;
    }

    /// <summary>
    /// Floors the second of week to a 420 s boundary within the same week; for example, SoW 1000
    /// gives 1000/420=2, so the result is 840.
    /// </summary>
    private protected override GnssTime AlignToEpoch(in GnssTime dateTime, LeapSeconds leapSeconds)
    {
        var sod = dateTime.GalileoNavicSecondOfWeek / RefreshIntervalSec * RefreshIntervalSec;
        return GnssTime.FromGalileoNavic(dateTime.GalileoNavicWeek, sod);
    }

    /// <summary>
    /// Uses the epoch one interval before the aligned one; for example, SoW 1000 aligns to 840,
    /// giving 420.
    /// </summary>
    private protected override GnssTime GetSignalTime(in GnssTime haTime, SignalType signalType, LeapSeconds leapSeconds)
    {
        var epoch = AlignToEpoch(in haTime, leapSeconds);
        return epoch - RefreshInterval;
    }

    /// <summary>
    /// Builds a new satellite whose elements refer to haTime instead of the almanac's own reference
    /// time.
    /// </summary>
    private protected override KeplerSatellite4 CalculateSatellite(in GnssTime epoch, in GnssTime haTime, Satellite sat, LeapSeconds leapSeconds)
    {
        var kepler = (KeplerSatellite4)sat;

        var eventWeek = haTime.GalileoNavicWeek;
        var eventSow = haTime.GalileoNavicSecondOfWeek;

        var toa = kepler.ToeWeek;
        var toaSoW = kepler.ToeSeconds;
        var toaTime = GnssTime.FromGalileoNavic(toa, toaSoW);
        // deltaT is the full signed time since the reference, while deltaW counts only whole-week
        // seconds and so scales the Earth-rotation term.
        var deltaT = (haTime - toaTime).Seconds;
        var deltaW = (eventWeek - toa) * GnssTime.SecondsPerWeek;

        var rate = kepler.KeplerScale + kepler.MeanMotionCorrection;
        var argLat = FastMath.NormalizeRadiansPi(kepler.ArgumentOfLatitudeAtEpoch + rate * deltaT);
        var lan = kepler.RightAscensionAtEpoch + deltaT * kepler.RightAscensionRate - deltaW * kepler.GeodeticDatum.AngularVelocity;
        lan = FastMath.NormalizeRadiansPi(lan);

        var utcTime = AlignToEpoch(in epoch, leapSeconds);
        // Validity starts at the epoch floored to the 420 s grid and lasts one refresh interval.
        var toaRange = new Range<GnssTime, GnssTimeSpan>(utcTime, RefreshInterval);

        // create and return the calculated satellite
        var start = new KeplerSatellite4
        {
            Signal = SatelliteStatus.Calculated,
            ArgumentOfPerigee = kepler.ArgumentOfPerigee,
            Eccentricity = kepler.Eccentricity,
            Id = kepler.Id,
            ArgumentOfLatitude = kepler.ArgumentOfLatitude,
            IsEnabled = kepler.IsEnabled,
            IsTracked = kepler.IsTracked,
            MeanMotionCorrection = kepler.MeanMotionCorrection,
            Orbit = kepler.Orbit,
            ArgumentRate = kepler.ArgumentRate,
            RightAscensionRate = kepler.RightAscensionRate,
            MeanMotion = kepler.MeanMotion,
            RightAscensionAtEpoch = lan,
            ArgumentOfLatitudeAtEpoch = argLat,
            ToeSeconds = eventSow
        };
        ((Satellite)start).ValidityRange = toaRange;
        // The reference time becomes haTime, so later propagation starts from here.
        start.ToeWeek = eventWeek;
        return start;
    }

    /// <summary>
    /// Throws if the slot holds no KeplerSatellite4; the message shows svid+1.
    /// </summary>
    internal KeplerSatellite4 BuildSatellite(in Range<GnssTime, GnssTimeSpan> timeRange, in GnssTime simInTime, in int svid, LeapSeconds leapSeconds)
    {
        if (GetAlmanacBySvid(in svid) is not KeplerSatellite4 start)
        {
            throw new InvalidOperationException($"PRN {svid + 1} was not found in almanac data");
        }

        var haTime = timeRange.Start;

        // The range start serves as the epoch and simInTime as the propagation time.
        var satellite = CalculateSatellite(in haTime, in simInTime, start, leapSeconds);
        ((Satellite)satellite).ValidityRange = timeRange;

        // Zeroing these rates drops the node drift and the correction terms from any later
        // propagation, leaving only KeplerScale to advance latitude.
        satellite.RightAscensionRate = 0;
        satellite.MeanMotionCorrection = 0;
        satellite.ArgumentRate = 0;

        return satellite;
    }

    internal override GnssTime GetAlignedTime(in GnssTime dateTime, in int refreshRate = 0)
    {
        var sod = dateTime.GalileoNavicSecondOfWeek / AlignmentIntervalSec * AlignmentIntervalSec;
        return GnssTime.FromGalileoNavic(dateTime.GalileoNavicWeek, sod) - AlignmentInterval;
    }

    /// <summary>
    /// Works like CalculateSatellite but clones the whole source, so all other fields carry over,
    /// and it also propagates the clock and assigns an IOD.
    /// </summary>
    private protected override KeplerSatellite4 ProjectSatellite(in GnssTime epoch, in GnssTime haTime, Satellite sat, LeapSeconds leapSeconds)
    {
        var kepler = (KeplerSatellite4)sat;
        var eventWeek = haTime.GalileoNavicWeek;
        var eventSow = haTime.GalileoNavicSecondOfWeek;

        var toa = kepler.ToeWeek;
        var toaSoW = kepler.ToeSeconds;
        var toaTime = GnssTime.FromGalileoNavic(toa, toaSoW);
        var deltaT = (haTime - toaTime).Seconds;
        var deltaW = (eventWeek - toa) * GnssTime.SecondsPerWeek;

        // The IOD counts 420 s steps into the week, modulo 64; for example, SoW 84000 gives 200,
        // and 200&63 is 8.
        var iode = eventSow / IodIntervalSec & IodMask;
        var rate = kepler.KeplerScale + kepler.MeanMotionCorrection;
        var argLat = FastMath.NormalizeRadiansPi(kepler.ArgumentOfLatitudeAtEpoch + rate * deltaT);
        var lan = kepler.RightAscensionAtEpoch + deltaT * kepler.RightAscensionRate - deltaW * kepler.GeodeticDatum.AngularVelocity;
        lan = FastMath.NormalizeRadiansPi(lan);
        // Uses a quadratic clock model, bias + drift·dt + driftRate·dt², written in nested form.
        var clockBias = kepler.ClockBias + deltaT * (kepler.ClockDrift + deltaT * kepler.ClockDriftRate);

        var utcTime = AlignToEpoch(in epoch, leapSeconds);
        var toaRange = new Range<GnssTime, GnssTimeSpan>(utcTime, RefreshInterval);

        // create and return the projected satellite
        var start = kepler.CloneSatellite();
        start.Signal = SatelliteStatus.Projected;
        start.RightAscensionAtEpoch = lan;
        start.ArgumentOfLatitudeAtEpoch = argLat;
        start.ClockBias = clockBias;
        start.Iode = iode;
        start.ToeSeconds = eventSow;
        start.ToeWeek = eventWeek;
        ((Satellite)start).ValidityRange = toaRange;
        return start;
    }

    /// <summary>
    /// Moves the satellite's reference time in place to the grid point one interval before epoch's
    /// aligned time, and ignores non-Kepler satellites.
    /// </summary>
    internal override void Update(in GnssTime epoch, Satellite start)
    {
        if (start is not KeplerSatellite4 keplerStart)
        {
            return;
        }

        var nextEpoch = GetAlignedTime(in epoch, 0);

        var nextWeek = nextEpoch.GalileoNavicWeek;
        var nextSow = nextEpoch.GalileoNavicSecondOfWeek;
        var toeWeek = keplerStart.ToeWeek;
        var toeSow = keplerStart.ToeSeconds;

        // If the reference time already matches, nothing changes, so repeated calls for the same
        // epoch are harmless.
        if (nextSow == toeSow && nextWeek == toeWeek)
        {
            return;
        }

        keplerStart.Signal = SatelliteStatus.Updated;

        var toaTime = GnssTime.FromGalileoNavic(toeWeek, toeSow);
        // Decimal arithmetic is used for the long propagation, and the result is converted back to
        // double after normalising.
        var deltaSec = (nextEpoch - toaTime).SecondsDecimal;
        var deltaW = (nextWeek - toeWeek) * GnssTime.SecondsPerWeek;
        // The new week and second are written before the elements are advanced, because the deltas
        // above have already captured the old reference.
        keplerStart.ToeWeek = nextWeek;
        keplerStart.ToeSeconds = nextSow;
        // Uses the same IOD rule as ProjectSatellite, so both give the same IOD for the same
        // reference second.
        keplerStart.Iode = nextSow / IodIntervalSec & IodMask;

        var rate = (decimal)keplerStart.KeplerScale + (decimal)keplerStart.MeanMotionCorrection;
        keplerStart.ArgumentOfLatitudeAtEpoch = (double)FastMath.NormalizeRadiansPi((decimal)keplerStart.ArgumentOfLatitudeAtEpoch + rate * deltaSec);
        var lan = (decimal)keplerStart.RightAscensionAtEpoch + deltaSec * (decimal)keplerStart.RightAscensionRate - (decimal)deltaW * (decimal)keplerStart.GeodeticDatum.AngularVelocity;
        keplerStart.RightAscensionAtEpoch = (double)FastMath.NormalizeRadiansPi(lan);
    }

    /// <summary>
    /// Loads almanac data from <paramref name="stream"/>.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="time">A default time to use if one was not successfully parsed from the stream.</param>
    internal static NavicAlmanac2 ParseXmlAlmanac(Stream stream, in GnssTime time)
    {
        // An empty almanac is returned for XML that cannot be loaded.
        var xmlDoc = new XmlDocument();
        try
        {
            xmlDoc.Load(stream);
        }
        catch (XmlException)
        {
            return new NavicAlmanac2();
        }

        // Holds one slot per signal, and slots without a valid satellite stay null.
        var almanacSats = new KeplerSatellite4[GalileoConstellation.DefaultSignalLimit];

        const string GpsAlmanacPath = "./gps-almanac";
        const string AlmanacCollectionFilenamePath = GpsAlmanacPath + "/filename-collection";
        const string SatAlmanacPath = GpsAlmanacPath + "/sat-almanacs";

        string rawAlmanac;

        try
        {
            // The file date is the week reference, and the time argument is used when it is
            // missing or does not match the format.
            var gpsTime = DateTime.TryParseExact(
                xmlDoc.DocumentElement?.SelectSingleNode(AlmanacCollectionFilenamePath)?.SelectSingleNode("gps-almanac-information")?.SelectSingleNode("date-time")?.FirstChild?.Value,
                format: "dd-MMM-yyyy HH:mm:ss zzz",
                provider: CultureInfo.InvariantCulture,
                style: DateTimeStyles.AssumeUniversal,
                out DateTime parsedTime)
                ? GnssTime.FromUtc(parsedTime, null)
                : time;

            var sats = xmlDoc.DocumentElement?.SelectSingleNode(SatAlmanacPath)?.SelectSingleNode("sat-almanac-collection");
            if (sats != null)
            {
                // Loop through all sat-almanac nodes.
                foreach (XmlNode node in sats.ChildNodes.Cast<XmlNode>().Where(x => x.Name == "sat-almanac"))
                {
                    try
                    {
                        // A fractional prn is truncated by the cast, so 12.7 becomes 12.
                        var prn = (int?)GetDoubleValue(node, "prn");
                        if (prn is null)
                            continue;

                        // A PRN above the limit is set to -1.
                        if (prn > GalileoConstellation.DefaultSignalLimit)
                            prn = -1;

                        var clock = node.SelectSingleNode("clock");
                        if (clock is null)
                            continue;

                        var almanacSat = new KeplerSatellite4
                        {
                            Signal = SatelliteStatus.Parsed,
                            Id = prn.Value
                        };
                        // A missing or unparsable element defaults to 0.
                        almanacSat.MeanMotionDelta = GetDoubleValue(clock, "sqrt-A") ?? 0;
                        almanacSat.Eccentricity = GetDoubleValue(clock, "e") ?? 0;
                        almanacSat.ArgumentOfLatitudeOffset = (GetDoubleValue(clock, "i") ?? 0) * DoubleToRadiansFactor;
                        almanacSat.RightAscensionAtEpoch = (GetDoubleValue(clock, "Omega") ?? 0) * DoubleToRadiansFactor;
                        almanacSat.RightAscensionRate = (GetDoubleValue(clock, "Omegadot") ?? 0) * DoubleToRadiansFactor;
                        almanacSat.ArgumentOfPerigee = (GetDoubleValue(clock, "omega") ?? 0) * DoubleToRadiansFactor;
                        almanacSat.ArgumentOfLatitudeAtEpoch = (GetDoubleValue(clock, "Mo") ?? 0) * DoubleToRadiansFactor;
                        almanacSat.ClockBias = GetDoubleValue(clock, "af0") ?? 0;
                        almanacSat.ClockDrift = GetDoubleValue(clock, "af1") ?? 0;
                        almanacSat.Iode = (int)(GetDoubleValue(clock, "iod") ?? 0);
                        almanacSat.ToeSeconds = (int)(GetDoubleValue(clock, "toa") ?? 0);
                        almanacSat.ToeWeek = (int)(GetDoubleValue(clock, "wn") ?? 0);

                        var healthNode = node.SelectSingleNode("health");
                        // Health values are cast through byte, so a missing node or value gives
                        // code 0.
                        almanacSat.SecondaryMessage = (HealthCode)(byte)(healthNode == null ? 0d : GetDoubleValue(healthNode, "e5b-health") ?? 0);

                        var signalHealthNode = node.SelectSingleNode("signal-health");
                        almanacSat.TertiaryMessage = (HealthCode)(byte)(signalHealthNode == null ? 0d : GetDoubleValue(signalHealthNode, "e5a-health") ?? 0);

                        var primaryHealthNode = node.SelectSingleNode("signal-health");
                        almanacSat.PrimaryMessage = (HealthCode)(byte)(primaryHealthNode == null ? 0d : GetDoubleValue(primaryHealthNode, "e1b-health") ?? 0);

                        var parsedWeek = almanacSat.ToeWeek;
                        // Resolves the two-bit week: with a file week of 1026 (low bits 2), parsed
                        // 3 gives 1027, parsed 1 gives 1025, and parsed 2 gives 1026. For parsed 0
                        // the entry is logged and skipped. The mask also handles wrap, so a
                        // reference of 3 with parsed 0 counts as the next week.
                        var referenceWeek = gpsTime.GalileoNavicWeek & WeekMask;
                        almanacSat.ToeWeek = gpsTime.GalileoNavicWeek;
                        if (parsedWeek != referenceWeek)
                        {
                            if (((referenceWeek + 1) & WeekMask) == parsedWeek)
                            {
                                almanacSat.ToeWeek++;
                            }
                            else if (((referenceWeek + WeekMask) & WeekMask) == parsedWeek)
                            {
                                almanacSat.ToeWeek--;
                            }
                            else
                            {
                                RLLogger.GetLogger().LogMessage($"Almanac week does not match the reference week for PRN {almanacSat.Id}");
                                continue;
                            }
                        }

                        // Only a non-negative index is stored, and a later entry with the same
                        // index overwrites an earlier one.
                        if (almanacSat.Index >= 0)
                        {
                            almanacSats[almanacSat.Index] = almanacSat;
                        }
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
        }
        catch (XPathException)
        {
            // XPath errors anywhere in the parse return an empty almanac.
            return new NavicAlmanac2();
        }

        // Rewinds to keep the full text, which requires a seekable stream; the reader leaves the
        // stream open for the caller.
        stream.Seek(0, SeekOrigin.Begin);
        using (TextReader streamReader = new StreamReader(stream, Encoding.UTF8, true, 163, true))
        {
            rawAlmanac = streamReader.ReadToEnd();
        }

        // With no satellite parsed, an empty almanac is returned.
        if (almanacSats.Any(x => x != null))
        {
            // Every non-null entry is copied with Updated status, and the nulls keep their slot
            // positions.
            var unprocessed = almanacSats.Select(x => x?.WithSignal(SatelliteStatus.Updated)).ToArray(almanacSats.Length);
            return new NavicAlmanac2
            {
                Almanac = almanacSats,
                UnprocessedAlmanac = unprocessed,
                RawAlmanac = rawAlmanac,
            };
        }

        return new NavicAlmanac2();
    }

    /// <summary>
    /// Returns null when the node or path is missing or the text is not an invariant-culture float.
    /// </summary>
    private static double? GetDoubleValue(XmlNode? node, string path) => double.TryParse(node?.SelectSingleNode(path)?.FirstChild?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;
}

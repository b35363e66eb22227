/*
 * Parses a line-based almanac text into satellites held by slot index, keeps the full raw text
 * alongside, and writes such an almanac back out as text. Load reads the stream once line by line,
 * tracking the current section heading in local state that is stamped onto each satellite it
 * builds. It then rewinds the same stream to capture the raw text, so the stream must be seekable.
 * Save orders the satellites by section key and then by Id, and writes a heading line whenever the
 * key changes. Time and propagation overrides all throw; only UpdateSatellite does work.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Utilities;

internal sealed class FileAlmanac : Almanac
{
    /// <summary>
    /// Time computation is not supported here; any call throws, so callers must not route time
    /// queries through this almanac.
    /// </summary>
    internal override GnssTime ComputeTime(in GnssTime time, in int offset = 0)
    {
        throw new InvalidOperationException();
    }

    private protected override Satellite PropagateSatellite(in GnssTime time, in GnssTime referenceTime, Satellite satellite, LeapSeconds leapSeconds)
    {
        throw new InvalidOperationException();
    }

    private protected override Satellite InterpolateSatellite(in GnssTime time, in GnssTime referenceTime, Satellite satellite, LeapSeconds leapSeconds)
    {
        throw new InvalidOperationException();
    }

    private protected override GnssTime GetLeapAdjustedTime(in GnssTime time, LeapSeconds leapSeconds)
    {
        throw new InvalidOperationException();
    }

    private protected override GnssTime ConvertSignalTime(in GnssTime time, SignalType signalType, LeapSeconds leapSeconds)
    {
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Only GeostationarySatellite instances are handled; anything else returns silently. A
    /// satellite built from a plain PRN has no wrapped satellite and is left unchanged.
    /// </summary>
    internal override void UpdateSatellite(in GnssTime time, Satellite satellite)
    {
        if (satellite is not GeostationarySatellite fileSatellite)
        {
            return;
        }

        if (fileSatellite.WrappedSatellite != null)
        {
            // Forwards the update to the almanac of the constellation the wrapped satellite came
            // from; if either the constellation or its almanac is null, nothing happens.
            fileSatellite.OwningConstellation?.Almanac?.UpdateSatellite(in time, fileSatellite.WrappedSatellite);
        }
    }

    internal static Almanac Load(Stream almanacStream, Constellation[] constellations)
    {
        // Slots are indexed by Satellite.Index; entries outside this length are dropped rather
        // than resizing the array.
        var prns = new Satellite[SbasConstellation.SatelliteIndexFloor];

        // Section state carried between lines: the heading in effect and its text, which becomes
        // the Label of every satellite parsed after it.
        Opcode currentConstellation = Opcode.Navstar;
        var lastAlmanacConstellation = Opcode.Navstar;
        string lastAlmanacComment = string.Empty;
        string rawAlmanac;

        // The final true leaves the stream open, which the rewind and second read below depend on.
        using (var reader = new StreamReader(almanacStream, Encoding.UTF8, true, -1, true))
        {
            string? line;
            // Lines are trimmed before testing, so indented comments starting with ';' are also
            // skipped; a null from ReadLine ends the loop.
            while ((line = reader.ReadLine()?.Trim()) != null)
            {
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith(';'))
                {
                    continue;
                }

                // Split() with no arguments splits on whitespace, and because of the upper-casing,
                // keys and the P/M suffix match case-insensitively.
                string[] keyValue = line.ToUpperInvariant().Split();

                // Section heading?
                if (keyValue.Length == 1)
                {
                    // A single token that names a constellation starts a new section and becomes
                    // the label for the satellites that follow.
                    if (tryParseConstellation(keyValue[0]) is Opcode constellation)
                    {
                        lastAlmanacComment = line;
                        currentConstellation = constellation;
                    }
                    else if (lastAlmanacConstellation != Opcode.Navstar)
                    {
                        lastAlmanacComment = line;
                        // This range test relies on the declared order of the Opcode values;
                        // outside it the section falls back to GLONASS.
                        currentConstellation = lastAlmanacConstellation is >= Opcode.GLONASS and <= Opcode.Navstar
                            ? lastAlmanacConstellation
                            : Opcode.GLONASS;

                        lastAlmanacConstellation = currentConstellation;
                    }
                }
                // Label and value?
                else if (keyValue.Length >= 3 && int.TryParse(keyValue[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                {
                    switch (keyValue[1])
                    {
                        case "ID":
                            string value = keyValue[2];
                            string increment = keyValue.Length > 3 ? keyValue[3] : string.Empty;

                            // A trailing P or M on the number overrides any fourth token as the
                            // increment, for example "12.5M" gives value "12.5" and increment "M".
                            if (keyValue[2].EndsWith('P') || keyValue[2].EndsWith('M'))
                            {
                                value = keyValue[2][..^1];
                                increment = keyValue[2][^1..];
                            }

                            // The Dutch culture is the fallback for comma decimals: "12,5" fails
                            // under the invariant culture because Float does not allow a thousands
                            // separator, then parses as 12.5.
                            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var doublePrn) ||
                                double.TryParse(value, NumberStyles.Float, CultureInfo.GetCultureInfo("nl-NL"), out doublePrn))
                            {
                                // The sign comes only from the increment, so "-7" and "7P" both
                                // give 7 while "7M" gives -7.
                                doublePrn = Math.Abs(doublePrn);
                                if (increment == "M")
                                {
                                    doublePrn = -doublePrn;
                                }

                                var satellite = new GeostationarySatellite(doublePrn)
                                {
                                    Signal = SatelliteStatus.Healthy,
                                    Id = id,
                                    Orbit = OrbitType.Geostationary,
                                    Key = currentConstellation,
                                    Label = lastAlmanacComment,
                                };

                                // A later line that maps to the same index overwrites the earlier
                                // satellite.
                                if (satellite.Index >= 0 && satellite.Index < prns.Length)
                                {
                                    prns[satellite.Index] = satellite;
                                }
                            }

                            break;
                        default:
                            // The second token is matched against upper-cased short names; if none
                            // match, FirstOrDefault yields the enum's default value, which is
                            // still used in the lookup below.
                            var constellationType = Enum.GetValues<ConstellationType>().FirstOrDefault(c => c.ToShortName().ToUpperInvariant() == keyValue[1]);
                            var constellation = constellations.FirstOrDefault(c => c.ConstellationType == constellationType);
                            if (constellation != null && int.TryParse(keyValue[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var constPrnval))
                            {
                                // A negative index from SatIdToSatIndex, or one past the end of
                                // that constellation's SatelliteByIndex, skips the line.
                                var prnindex = constellation.SatIdToSatIndex(constPrnval);
                                if (prnindex >= 0)
                                {
                                    if (prnindex < (constellation.Almanac?.SatelliteByIndex.Count ?? 0))
                                    {
                                        Satellite? consSat = constellation.Almanac?.SatelliteByIndex[prnindex];
                                        if (consSat != null)
                                        {
                                            // The new satellite wraps an existing satellite from
                                            // another constellation's almanac instead of being
                                            // built from a PRN, so it takes the current section
                                            // key and label but no explicit orbit type.
                                            var satellite = new GeostationarySatellite(consSat, constellation)
                                            {
                                                Signal = SatelliteStatus.Healthy,
                                                Id = id,
                                                Key = currentConstellation,
                                                Label = lastAlmanacComment,
                                            };

                                            if (satellite.Index >= 0 && satellite.Index < prns.Length)
                                            {
                                                prns[satellite.Index] = satellite;
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                    }
                }
            }

            // The rewind makes the raw text start at the beginning of the stream even though the
            // first reader has already consumed it.
            almanacStream.Seek(0, SeekOrigin.Begin);
            using (StreamReader yumaReader = new StreamReader(almanacStream, Encoding.UTF8, true, -1, true))
            {
                rawAlmanac = yumaReader.ReadToEnd();
            }
        }

        if (prns.Any(p => p != null))
        {
            // AlmanacArray holds the same satellites marked Unhealthy, while SatelliteByIndex
            // keeps them Healthy.
            var almanacArray = prns
                .Select(p => (GeostationarySatellite?)p?.WithSignal(SatelliteStatus.Unhealthy))
                .ToArray(prns.Length);

            return new FileAlmanac
            {
                SatelliteByIndex = prns,
                AlmanacArray = almanacArray,
                RawAlmanac = rawAlmanac,
            };
        }

        // With no satellite parsed, an empty almanac is returned and the raw text is discarded.
        return new FileAlmanac();
    }

    internal static bool Save(Stream stream, FileAlmanac almanac)
    {
        // Returns false without writing anything when there is nothing to save.
        if (almanac == null || !almanac.SatelliteByIndex.Any(p => p != null))
        {
            return false;
        }

        // This StreamWriter is created without a leave-open flag, so disposing it also closes the
        // caller's stream.
        using (StreamWriter writer = new StreamWriter(stream))
        {
            writer.WriteLine("Yuma # Please adjust the https://celestrak.org/GPS/about.php parameters to meet your needs.");
            writer.WriteLine("# https://celestrak.org/GPS/GPS-constellation-status.php");
            writer.WriteLine(";********************************************************************************");
            writer.WriteLine("; Week:");
            writer.WriteLine("; GPS Navstar");
            writer.WriteLine(";********************************************************************************");
            writer.WriteLine("; Navstar GNSS almanac");
            writer.WriteLine("; http://www.navcen.uscg.gov/?Do=constellationStatus");
            writer.WriteLine("; And https://www.schriever.spaceforce.mil/Units/Space-Delta-8/GPS2/");
            writer.WriteLine("***************************************************************************");
            writer.WriteLine(";");
            writer.WriteLine(";********************************************************************************");
            writer.WriteLine(";");
            writer.WriteLine("; http://www.navcen.uscg.gov/?Do=constellationStatus");
            writer.WriteLine(";");
            writer.WriteLine(";");
            writer.WriteLine("Yuma # Please adjust the https://celestrak.org/GPS/about.php parameters to meet your needs.");

            // Starting at Navstar means the Navstar group gets no heading line or blank line of
            // its own before its entries.
            var preferredConstellation = Opcode.Navstar;
            // GroupBy keeps the input order inside each group, so after the outer sort by key each
            // section stays sorted by Id.
            foreach (var satellite in almanac.SatelliteByIndex
                .Select(s => s as GeostationarySatellite)
                .Where(s => s != null)
                .Select(s => s!)
                .OrderBy(s => s.Id)
                .GroupBy(s => s.Key)
                .OrderBy(c => c.Key)
                .SelectMany(c => c))
            {
                if (satellite.Key != preferredConstellation)
                {
                    preferredConstellation = satellite.Key;
                    writer.WriteLine();
                    writer.WriteLine(satellite.Label);
                }

                if (satellite.WrappedSatellite == null)
                {
                    // Satellites without a wrapped source are written as a longitude taken from
                    // their position at the current time, converted to geodetic on the WGS84
                    // datum.
                    var time = GnssTime.Now(null);
                    var offset = 0.0;
                    var geodetic = satellite.GetPosition(in time, in offset);
                    var longitude = geodetic.ToGeodetic(SbasConstellation.Wgs84Datum, null).Longitude.ToDegrees();
                    // Rounds the longitude to the nearest 1/32 degree, for example 12.34 becomes
                    // 394.88, rounds to 395, and gives 12.34375; Math.Round breaks exact halves
                    // towards the even number.
                    longitude = Math.Round(32.0 * longitude) * 0.03125;
                    var sign = longitude >= 0 ? " " : " -";

                    // The magnitude is printed with three decimals, for example 12.34375 as
                    // "012.344", and the sign is carried separately in the trailing text.
                    writer.WriteLine($"{satellite.Id:00}. GPS Week No.{Math.Abs(longitude):000.000} {sign}");
                }
                else
                {
                    // Wrapped satellites are written as Id, source short name and source Id, the
                    // three-token form that Load's default branch reads back.
                    writer.WriteLine($"{satellite.Id:00} {satellite.WrappedSatellite.ConstellationType.ToShortName()} {satellite.WrappedSatellite.Id}");
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Expects the upper-cased heading token; any other text returns null, which Load handles in
    /// its fallback branch.
    /// </summary>
    private static Opcode? tryParseConstellation(string value) => value switch
    {
        "GLONASS" => Opcode.GLONASS,
        "GALILEO" => Opcode.Galileo,
        "BEIDOU" => Opcode.BDS,
        "SBAS" => Opcode.SBAS,
        "QZSS" => Opcode.QZSS,
        "NAVIC" => Opcode.NavIC,
        "GPS" => Opcode.Navstar,
        _ => null,
    };
}

/*
 * Reads a RINEX 2.11 observation file from a StreamReader into an ObservationData. ReadHeader
 * consumes header lines up to END OF HEADER, keyed by the label after column 60. Parse then calls
 * ParseRecord once per epoch until the stream ends. The header pass stores the observation-type
 * count in a field, and ParseRecord relies on it to know how many lines each satellite's values
 * span, so ReadHeader must run first on the same instance. Numbers and dates use TryParse, so a
 * malformed value leaves zero or DateTime.MinValue instead of raising.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Melmevo.Gnss.Rinex.V2
{
    using System.Collections.Generic;
    using System.Linq;

    public class ObservationDataV2Parser : ParsingStrategy
    {
        /// <summary>
        /// Set from the header's type count; while it is zero, ParseRecord reads only one line per
        /// satellite.
        /// </summary>
        private int observationTypeCount;

        public override object Parse(StreamReader reader)
        {
            var message = new ObservationData();
            this.ReadHeader(reader, message);

            message.Records = new List<ObservationDataRecord>();
            while (!reader.EndOfStream)
            {
                message.Records.Add(this.ParseRecord(reader));
            }

            return message;
        }

        internal void ReadHeader(StreamReader reader, ObservationData message)
        {
            // n counts satellites filled so far; obsTypeIndex and prnObsIndex carry a position
            // across continuation lines so their entries append instead of restarting.
            var n = 0;
            var obsTypeIndex = 0;
            var prnObsIndex = 0;
            Tuple<ObservationType, int>[] observationTypes = null;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Unrecognised labels fall through the switch and are ignored.
                var ll = line.Substring(60, line.Length - 60).Trim();
                switch (ll)
                {
                    case "PGM / RUN BY / DATE":
                        message.GeneratingProgram = line.Substring(0, 20).Trim();
                        message.RunBy = line.Substring(20, 20).Trim();
                        DateTime.TryParseExact(line.Substring(40, 15), "yyyyMMdd HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var timestamp);
                        message.Timestamp = timestamp;
                        break;

                    case "COMMENT":
                        message.Comment = line.Substring(0, 60).Trim();
                        break;

                    case "OBSERVER / AGENCY":
                        message.Observer = line.Substring(0, 20).Trim();
                        message.Agency = line.Substring(20, 40).Trim();
                        break;

                    case "MARKER NAME":
                        message.MarkerName = line.Substring(0, 60).Trim();
                        break;

                    case "REC # / TYPE / VERS":
                        message.RecorderId = line.Substring(0, 20).Trim();
                        message.RecorderType = line.Substring(20, 20).Trim();
                        message.RecorderVersion = line.Substring(40, 20).Trim();
                        break;

                    case "APPROX POSITION XYZ":
                        _ = double.TryParse(line.AsSpan(0, 14), NumberStyles.Float, CultureInfo.InvariantCulture, out var approxPosX);
                        _ = double.TryParse(line.AsSpan(14, 14), NumberStyles.Float, CultureInfo.InvariantCulture, out var approxPosY);
                        _ = double.TryParse(line.AsSpan(28, 14), NumberStyles.Float, CultureInfo.InvariantCulture, out var approxPosZ);
                        message.ApproximatePosition = new Tuple<double, double, double>(approxPosX, approxPosY, approxPosZ);
                        break;

                    case "ANT # / TYPE":
                        message.AntennaId = line.Substring(0, 20).Trim();
                        message.AntennaType = line.Substring(20, 20).Trim();
                        break;

                    case "ANTENNA: DELTA H/E/N":
                        _ = double.TryParse(line.AsSpan(0, 14), NumberStyles.Float, CultureInfo.InvariantCulture, out var deltaH);
                        _ = double.TryParse(line.AsSpan(14, 14), NumberStyles.Float, CultureInfo.InvariantCulture, out var deltaE);
                        _ = double.TryParse(line.AsSpan(28, 14), NumberStyles.Float, CultureInfo.InvariantCulture, out var deltaN);
                        message.AntennaDelta = new Tuple<double, double, double>(deltaH, deltaE, deltaN);
                        break;

                    case "WAVELENGTH FACT L1/2":
                        _ = int.TryParse(line.AsSpan(0, 6), NumberStyles.Integer, CultureInfo.InvariantCulture, out var wLenFactL1);
                        _ = int.TryParse(line.AsSpan(6, 6), NumberStyles.Integer, CultureInfo.InvariantCulture, out var wLenFactL2);
                        message.WavelengthFactorL1 = wLenFactL1;
                        message.WavelengthFactorL2 = wLenFactL2;
                        break;

                    case "# / TYPES OF OBSERV":
                        // The count field is blank on continuation lines, so TryParse fails and
                        // the existing array and index are kept. A new array is made when a count
                        // parses, or when none exists yet, in which case a failed count gives a
                        // zero-length array.
                        if (int.TryParse(line.AsSpan(0, 6), NumberStyles.Integer, CultureInfo.InvariantCulture, out var numObsTypes) || observationTypes == null)
                        {
                            observationTypes = new Tuple<ObservationType, int>[numObsTypes];
                            obsTypeIndex = 0;
                        }

                        // Up to nine types per line, each 6 columns wide, with the letter at
                        // column 10 + i*6 and its digit one column later. For example, the third
                        // entry (i = 2) reads the letter at 22 and the digit at 23. The letter is
                        // upper-cased before the cast to ObservationType.
                        for (var i = 0; i < 9 && obsTypeIndex < observationTypes.Length; ++i, ++obsTypeIndex)
                        {
                            var observationTypeLocation = 10 + i * 6;
                            var typeByte = line.ToUpperInvariant()[observationTypeLocation];
                            var indicatorByte = line.AsSpan(observationTypeLocation + 1, 1);
                            _ = int.TryParse(indicatorByte, NumberStyles.Integer, CultureInfo.InvariantCulture, out var indicator);
                            observationTypes[obsTypeIndex] = new Tuple<ObservationType, int>((ObservationType)typeByte, indicator);
                        }

                        message.ObservationTypes = observationTypes;
                        this.observationTypeCount = observationTypes.Length;
                        break;

                    case "TIME OF FIRST OBS":
                        // Fixed columns: four-digit year, then month, day, hour and minute in
                        // 6-column fields, then seconds with seven decimals.
                        DateTime.TryParseExact(line.Substring(0, 44), "  yyyy     M     d     H     m    s.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var firstObs);
                        message.FirstObservationTime = firstObs;
                        break;

                    case "TIME OF LAST OBS":
                        DateTime.TryParseExact(line.Substring(0, 44), "  yyyy     M     d     H     m    s.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var lastObs);
                        message.LastObservationTime = lastObs;
                        break;

                    case "# OF SATELLITES":
                        // Only sizes the array; the PRN / # OF OBS lines that follow fill it in
                        // order through n.
                        message.Satellites = new Tuple<SatelliteSystem, int, int[]>[ParseInteger(line.Substring(0, 6))];
                        break;

                    case "PRN / # OF OBS":
                        // A blank satellite number at columns 3-5 marks a continuation of the
                        // previous satellite's counts, which resume at prnObsIndex.
                        if (n > 0 && string.IsNullOrWhiteSpace(line.Substring(3, 3)))
                        {
                            var prevObsArray = message.Satellites[n - 1].Item3;
                            for (var i = 0; i < 9 && prnObsIndex < prevObsArray.Length; i++, prnObsIndex++)
                            {
                                prevObsArray[prnObsIndex] = ParseInteger(line.Substring((i * 6) + 6, 6));
                            }

                            break;
                        }

                        // System letter at column 3, two-digit number at columns 4-5, and counts
                        // in 6-column fields from column 6. The count array is sized from
                        // ObservationTypes, so the types line must come earlier in the header.
                        var satSystem = (SatelliteSystem)line[3];
                        var sgpNum = ParseInteger(line.Substring(4, 2));
                        var obsArray = new int[message.ObservationTypes.Count()];
                        for (var i = 0; i < obsArray.Length && i < 9; i++)
                        {
                            obsArray[i] = ParseInteger(line.Substring((i * 6) + 6, 6));
                        }

                        // Marks where a continuation line resumes: with 12 types this line fills
                        // indices 0-8, prnObsIndex becomes 9, and the next line fills 9-11.
                        prnObsIndex = Math.Min(obsArray.Length, 9);

                        message.Satellites[n] = new Tuple<SatelliteSystem, int, int[]>(satSystem, sgpNum, obsArray);

                        n++;
                        break;

                    case "END OF HEADER":
                        // Leaves the reader positioned on the first epoch line.
                        return;
                }
            }
        }

        public ObservationDataRecord ParseRecord(StreamReader reader)
        {
            var record = new ObservationDataRecord();

            var blockHeaderLine = reader.ReadLine();
            if (blockHeaderLine == null)
            {
                return null;
            }
            // Columns 1-25 hold a two-digit year, month, day, hour, minute and fractional seconds.
            var epochPart = blockHeaderLine.Substring(1, 25);

            DateTime.TryParseExact(epochPart, " y  M  d  H  m  s.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var epoch);
            // Any parsed year before 1980 is moved forward a century; a failed parse leaves year
            // 1, which becomes year 101.
            if (epoch.Year < 1980)
            {
                epoch = epoch.AddYears(100);
            }

            record.Epoch = epoch;
            // Epoch flag at column 28; the satellite count follows at columns 29-31.
            record.Flag = ParseInteger(blockHeaderLine.Substring(28, 1));

            // Padding to 80 columns means a line without a clock offset yields a blank span at
            // columns 68-79, so TryParse fails and the offset is 0.
            _ = double.TryParse(blockHeaderLine.PadRight(80).AsSpan(68, 12), NumberStyles.Float, CultureInfo.InvariantCulture, out var clockOffset);
            record.ClockOffset = clockOffset;

            record.Satellites = new Tuple<SatelliteSystem, int>[ParseInteger(blockHeaderLine.Substring(29, 3))];
            var satelliteLine = blockHeaderLine;
            for (var i = 0; i < record.Satellites.Length; i++)
            {
                // Satellite ids come 12 per line in 3-column slots from column 32. Each further 12
                // needs a continuation line; for example, satellite i = 13 sits on the second line
                // at column 35 with its number at 36-37.
                if (i > 0 && i % 12 == 0)
                {
                    satelliteLine = reader.ReadLine();
                }

                var ch = (ushort)satelliteLine[32 + ((i % 12) * 3)];
                record.Satellites[i] = new Tuple<SatelliteSystem, int>((SatelliteSystem)ch, ParseInteger(satelliteLine.Substring(33 + ((i % 12) * 3), 2)));
            }

            for (var i = 0; i < record.Satellites.Length; i++)
            {
                if ((blockHeaderLine = reader.ReadLine()) == null)
                {
                    break;
                }

                var obsLine = blockHeaderLine;
                // Each satellite's values span (observationTypeCount + 4) / 5 lines of up to five
                // values, so 7 types give 2 lines. Each earlier piece is padded to k * 80 before
                // appending so every value keeps its 16-column stride.
                for (var k = 1; k < (this.observationTypeCount + 4) / 5 && (blockHeaderLine = reader.ReadLine()) != null; k++)
                {
                    obsLine = obsLine.PadRight(k * 80) + blockHeaderLine;
                }

                // Observation lines carry no satellite id; they are paired with the satellite list
                // purely by position.
                record.Observables.Add(record.Satellites[i], ParseObservable(obsLine));
            }

            return record;
        }

        private double[] ParseObservable(string line)
        {
            var observable = new List<double>();
            var p = 0;
            // Scans 16-column fields until the rest of the line is blank. It takes the first 14
            // columns as the value and skips the two indicator columns. A blank field in the
            // middle gives 0.
            while (line.Length >= p && !string.IsNullOrEmpty(line.Substring(p, line.Length - p).Trim()))
            {
                _ = double.TryParse(line.AsSpan(p, 14), NumberStyles.Float, CultureInfo.InvariantCulture, out var x);
                observable.Add(x);
                p += 16;
            }

            return observable.ToArray();
        }
    }
}

/*
 * Writes an ObservationData in the RINEX 2.11 observation layout. WriteHeader emits 60-column data
 * fields, each followed by a 20-column label, then WriteRecord is called once per epoch. Lists
 * longer than one line wrap onto continuation lines at the widths the parser reads. The last
 * wrapped line is padded so its label or value lands in the expected columns. All numbers are
 * formatted with invariant culture.
 */
using System;
using System.IO;
using System.Linq;
using static System.FormattableString;

namespace Melmevo.Gnss.Rinex.V2
{
    using System.Linq;

    public class ObservationDataV2Writer : IDisposable
    {
        private StreamWriter streamWriter;

        public ObservationDataV2Writer(Stream stream)
        {
            this.streamWriter = new StreamWriter(stream);
        }

        public void WriteHeader(ObservationData observationData)
        {
            // The version line is fixed at 2.11 with mixed satellite systems, whatever the data
            // holds.
            this.streamWriter.WriteLine("     2.11           OBSERVATION DATA    M (MIXED)           RINEX VERSION / TYPE");
            this.streamWriter.WriteLine(Invariant($"{TrimOrPad(observationData.GeneratingProgram, 20)}{TrimOrPad(observationData.RunBy, 20)}{observationData.Timestamp:yyyyMMdd HHmmss} UTC PGM / RUN BY / DATE "));
            if (!string.IsNullOrEmpty(observationData.Comment))
            {
                this.streamWriter.WriteLine(Invariant($"{TrimOrPad(observationData.Comment, 60)}COMMENT             "));
            }

            this.streamWriter.WriteLine(Invariant($"{TrimOrPad(observationData.Observer, 20)}{TrimOrPad(observationData.Agency, 40)}OBSERVER / AGENCY   "));
            this.streamWriter.WriteLine(Invariant($"{TrimOrPad(observationData.MarkerName, 60)}MARKER NAME         "));
            this.streamWriter.WriteLine(Invariant($"{TrimOrPad(observationData.RecorderId, 20)}{TrimOrPad(observationData.RecorderType, 20)}{TrimOrPad(observationData.RecorderVersion, 20)}REC # / TYPE / VERS "));
            this.streamWriter.WriteLine(Invariant($"{TrimOrPad(observationData.AntennaId, 20)}{TrimOrPad(observationData.AntennaType, 20)}                    ANT # / TYPE        "));
            this.streamWriter.WriteLine(Invariant($"{observationData.ApproximatePosition.Item1,14:0.0000}{observationData.ApproximatePosition.Item2,14:0.0000}{observationData.ApproximatePosition.Item3,14:0.0000}                  APPROX POSITION XYZ "));
            this.streamWriter.WriteLine(Invariant($"{observationData.AntennaDelta.Item1,14:0.0000}{observationData.AntennaDelta.Item2,14:0.0000}{observationData.AntennaDelta.Item3,14:0.0000}                  ANTENNA: DELTA H/E/N"));
            this.streamWriter.WriteLine(Invariant($"{observationData.WavelengthFactorL1,6}{observationData.WavelengthFactorL2,6}                                                WAVELENGTH FACT L1/2"));

            var observationTypes = observationData.ObservationTypes.ToArray();
            this.streamWriter.Write(Invariant($"{observationTypes.Length,6}"));
            for (var i = 0; i < observationTypes.Length; i++)
            {
                if (i > 0 && (i % 9) == 0)
                {
                    this.streamWriter.Write("# / TYPES OF OBSERV \r\n      ");
                }

                this.streamWriter.Write(Invariant($"    {(char)(byte)observationTypes[i].Item1}{observationTypes[i].Item2}"));
            }

            // Pads the last types line to 60 columns: with 11 types the last line holds 2, so 54 -
            // 12 = 42 spaces follow. The 6-column count or indent makes up the rest.
            this.streamWriter.WriteLine(Invariant($"{new string(' ', 54 - ((((observationTypes.Length - 1) % 9) + 1) * 6))}# / TYPES OF OBSERV "));

            this.streamWriter.WriteLine(Invariant($"{observationData.Interval,10:0.000}{new string(' ', 50)}INTERVAL            "));

            // Seconds include milliseconds only, so ticks below a millisecond are dropped; the
            // time system is always written as GPS.
            this.streamWriter.WriteLine(Invariant($"{observationData.FirstObservationTime.Year,6}{observationData.FirstObservationTime.Month,6}{observationData.FirstObservationTime.Day,6}{observationData.FirstObservationTime.Hour,6}{observationData.FirstObservationTime.Minute,6}{observationData.FirstObservationTime.Second + (observationData.FirstObservationTime.Millisecond / 1000.0),13:0.0000000}     {"GPS",3}         TIME OF FIRST OBS   "));

            this.streamWriter.WriteLine(Invariant($"{observationData.Satellites.Length,6}{new string(' ', 54)}# OF SATELLITES     "));

            for (var i = 0; i < observationData.Satellites.Length; i++)
            {
                // Each satellite is written as its system letter and a 2-wide number after three
                // spaces. Its counts follow nine per line with the same padding rule as the types
                // list.
                this.streamWriter.Write(Invariant($"   {(char)(ushort)observationData.Satellites[i].Item1}{observationData.Satellites[i].Item2,2}"));
                for (var j = 0; j < observationData.Satellites[i].Item3.Length; j++)
                {
                    if (j > 0 && (j % 9) == 0)
                    {
                        this.streamWriter.Write($"PRN / # OF OBS      \r\n      ");
                    }

                    this.streamWriter.Write(Invariant($"{observationData.Satellites[i].Item3[j],6}"));
                }

                this.streamWriter.WriteLine(Invariant($"{new string(' ', 54 - ((((observationData.Satellites[i].Item3.Length - 1) % 9) + 1) * 6))}PRN / # OF OBS      "));
            }

            this.streamWriter.WriteLine($"{new string(' ', 60)}END OF HEADER       ");
        }

        /// <summary>
        /// Only flushes; the StreamWriter and the underlying stream stay open for the caller to
        /// close.
        /// </summary>
        public void Dispose()
        {
            this.streamWriter.Flush();
        }

        /// <summary>
        /// Forces a string to exactly maxLength columns by cutting or right-padding; null input
        /// throws, so every text field WriteHeader uses must be set.
        /// </summary>
        public static string TrimOrPad(string input, int maxLength)
        {
            return input.Length > maxLength ?
                input.Substring(0, maxLength) :
                input.PadRight(maxLength);
        }

        public void WriteRecord(ObservationDataRecord record)
        {
            // Year is reduced to two digits (2023 - 2000 = 23); the epoch flag is always written
            // as 0.
            this.streamWriter.Write(Invariant($" {record.Epoch.Year - (Math.Floor(record.Epoch.Year / 100.00) * 100.00),2} {record.Epoch.Month,2} {record.Epoch.Day,2} {record.Epoch.Hour,2} {record.Epoch.Minute,2} {record.Epoch.Second + (record.Epoch.Millisecond / 1000.0),10:0.0000000}  {0}{record.Satellites.Length,3}"));

            for (var i = 0; i < record.Satellites.Length; i++)
            {
                // Satellites go 12 per line, with continuation lines indented 32 columns to match
                // the parser's column 32.
                if (i > 0 && (i % 12) == 0)
                {
                    // The clock offset ends the first line; continuation lines hold satellites only.
                    if (i == 12)
                    {
                        this.streamWriter.Write(Invariant($"{record.ClockOffset,12:0.000000000}"));
                    }

                    this.streamWriter.Write($"\r\n{new string(' ', 32)}");
                }

                this.streamWriter.Write(Invariant($"{(char)(ushort)record.Satellites[i].Item1}{record.Satellites[i].Item2,2}"));
            }

            // With 12 or fewer satellites, the offset follows padding out to 36 columns of ids.
            // For example, 8 satellites take 24 columns plus 12 spaces, putting the offset at
            // column 68 where the parser reads it.
            this.streamWriter.WriteLine(record.Satellites.Length > 12 ? string.Empty : Invariant($"{new string(' ', 36 - ((((record.Satellites.Length - 1) % 12) + 1) * 3))}{record.ClockOffset,12:0.000000000}"));

            // Value blocks carry no satellite id, so Observables must enumerate in the same order
            // as Satellites for a reader to pair them by position.
            foreach (var observable in record.Observables.Values)
            {
                for (var i = 0; i < observable.Length; i++)
                {
                    if (i > 0 && (i % 5) == 0)
                    {
                        this.streamWriter.WriteLine();
                    }

                    this.streamWriter.Write(Invariant($"{observable[i],14:0.000}  "));
                }

                // Pads a partly filled last line to 80 columns: 7 values leave 2 on the last line,
                // so 80 - 32 = 48 spaces follow.
                this.streamWriter.WriteLine($"{new string(' ', 80 - ((observable.Length % 5) * 16))}");
            }
        }
    }
}

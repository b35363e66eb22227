/*
 * Reads and writes a sectioned text reference file made of bracketed headers such as [Info],
 * [Points], [BasePoint], [Start], [Finish], [Start Finish] and [Split n], each followed by lines
 * of space-separated numbers. Loading shares one StreamReader between the main loop and the
 * section parsers. The main loop only looks for headers, and each parser pulls its own body lines
 * from the same reader. Anything a parser leaves unread goes back to the header search and is
 * skipped unless it is a header. Saving first checks that there is a Start Finish split, or both a
 * Start and a Finish, and then writes splits, base point, info and points in that order.
 */
using System.IO;
using System.Globalization;
using Melmevo.DataSource;
using System;
using System.Linq;

namespace Melmevo.LapTiming
{
    public static class RefFileParser
    {
        /// <summary>
        /// Scale between the integers on split lines and coordinate minutes: one file unit is
        /// 0.00001 minute, so a stored 123456 reads as 1.23456 minutes.
        /// </summary>
        private const int Multiplier = 100000;

        /// <summary>
        /// Extension on the path string. Returns null when the file does not exist or when anything
        /// throws while reading or parsing, so a missing file and a malformed one look the same to
        /// the caller. Otherwise it returns a RefFile holding whatever sections were recognised,
        /// which may be none.
        /// </summary>
        public static RefFile LoadRefFile(this string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                using (StreamReader textReader = File.OpenText(filePath))
                {
                    string line;
                    RefFile refFile = new RefFile();

                    while ((line = textReader.ReadLine()) != null)
                    {
                        // FindSection may read more lines from textReader, so the next ReadLine
                        // here resumes after the body that section consumed.
                        FindSection(line, refFile, textReader);
                    }                    
                    return refFile;
                }
            }
            catch
            {
                return null;
            }
        }

        private static void FindSection(string line, RefFile refFile, StreamReader streamReader)
        {
            // Blank lines are skipped. Non-blank lines that are not bracketed headers fall through
            // below and are ignored too, which is how the bodies of unrecognised sections are
            // passed over.
            if (string.IsNullOrWhiteSpace(line))
            {
                return;
            }

            // It is a Section ?
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                // The brackets must be the first and last characters, so " [Info]" is not a
                // header. They are stripped, so "[Split 2]" arrives as "Split 2", and that text
                // becomes the split's name.
                ParseSection(line.Substring(1, line.Length - 2), refFile, streamReader);
            }                
        }
 
        private static void ParseSection(string line, RefFile refFile, StreamReader streamReader)
        {
            // Matching is case-insensitive. "START FINISH" maps to SplitFinish, while plain FINISH
            // maps to SplitEnd. Unknown headers do nothing, which leaves their body lines to the
            // main loop.
            switch (line.ToUpperInvariant())
            {
                case "BASEPOINT":
                    ParseBasePointSection(refFile, streamReader);
                    break;
                case "INFO":
                    ParseInfoSection(refFile, streamReader);
                    break;
                case "POINTS":
                    ParsePointsSection(refFile, streamReader);
                    break;
                case "START FINISH":
                    ParseSplitPointSetion(SplitType.SplitFinish, line, refFile, streamReader);
                    break;
                case "START":
                    // Start Only.
                    ParseSplitPointSetion(SplitType.SplitStart, line, refFile, streamReader);
                    break;
                case "FINISH":
                    // Finish
                    ParseSplitPointSetion(SplitType.SplitEnd, line, refFile, streamReader);
                    break;

                default:
                    // Any header beginning with SPLIT qualifies, including a bare "Split". The
                    // number after it is never parsed and is kept only as part of the name.
                    if (line.ToUpperInvariant().StartsWith("SPLIT"))
                    {
                        // Normal Split.
                        ParseSplitPointSetion(SplitType.SplitNormal, line, refFile, streamReader);                        
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads exactly one line after the header and expects four integers. Each is divided by
        /// Multiplier and passed to SplitPoint in file order: longitude, latitude, longitude,
        /// latitude. If the line is missing, has a different field count or holds a bad number, no
        /// split is added, but that line has still been consumed, so the coordinates must sit
        /// directly under the header.
        /// </summary>
        private static void ParseSplitPointSetion(
            SplitType splitType,
            string line,
            RefFile refFile,
            StreamReader streamReader)
        {
            bool TryParseSegments(int[] outputArray, string[] inputArray)
            {
                // Both arrays must have four entries. int.TryParse uses its default integer style
                // here, so a decimal point or a value beyond int range rejects the whole line.
                if (outputArray.Length != 4 || inputArray.Length != 4)
                {
                    return false;
                }

                for (int index = 0; index < inputArray.Length; index++)
                {
                    if (!int.TryParse(inputArray[index], out outputArray[index]))
                    {
                        return false;
                    }
                }

                return true;
            }

            // Check Next Line.
            string nextLine = streamReader.ReadLine();

            if (nextLine == null)
            {
                // Reached End Of File.
                return;
            }

            // Splits on spaces only, so tab-separated fields stay joined and fail the count check
            // below.
            string[] split = nextLine.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (split.Length != 4)
            {
                return;
            }

            int[] splitPointArray = new int[4];

            if (!TryParseSegments(splitPointArray, split))
            {
                return;
            }

            // The name is the header text trimmed, with its original casing, e.g. "Start Finish".
            refFile.Splits.Add(new SplitPoint(
                splitType,
                line.Trim(),
                ((LongitudeMinutes)(splitPointArray[0] / (double)Multiplier)),
                ((LatitudeMinutes)(splitPointArray[1] / (double)Multiplier)),
                ((LongitudeMinutes)(splitPointArray[2] / (double)Multiplier)),
                ((LatitudeMinutes)(splitPointArray[3] / (double)Multiplier))));
        }

        /// <summary>
        /// Sizes the array from DataPointCount, so [Info] must come before [Points] in the file.
        /// Otherwise the array has whatever length DataPointCount holds at that moment, and surplus
        /// point lines fall back to the main loop, which skips them.
        /// </summary>
        private static void ParsePointsSection(RefFile refFile, StreamReader streamReader)
        {
            string line;
            RefFileDataPoint[] refFileDataPoints = new RefFileDataPoint[refFile.DataPointCount];

            int index = 0;

            // Stops at the first blank line, at end of file or when the array is full, whichever
            // comes first. If there are fewer lines than NumPoints, the remaining slots keep their
            // default value.
            while(string.IsNullOrWhiteSpace((line = streamReader.ReadLine())) == false
                && index < refFileDataPoints.Length)
            {
                // Fields are x offset, y offset, time, then an optional sample number and speed.
                // The first three are indexed without a length check, so a line with fewer than
                // three fields throws, and LoadRefFile's catch turns that into a null result for
                // the whole file.
                string[] split = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                uint? sampleNumber = null;
                double? speedKph = null;
                // Offsets are parsed with invariant culture, so "12.5" reads the same on any
                // machine; the uint fields use the default culture.
                if (double.TryParse(split[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var xOffset)
                    && double.TryParse(split[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var yOffset)
                    && uint.TryParse(split[2], out var time))
                {
                    // Sample number and speed are read independently, so a fifth field is taken as
                    // speed even when the fourth failed to parse.
                    if (split.Length >= 4 && uint.TryParse(split[3], out var numberValue))
                    {
                        sampleNumber = numberValue;
                    }

                    if (split.Length >= 5 && double.TryParse(split[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var speedKphResult))
                    {
                        speedKph = speedKphResult;
                    }

                    refFileDataPoints[index] = new RefFileDataPoint(xOffset,yOffset,time, sampleNumber, speedKph);
                }
                // Advances even when the line failed to parse, leaving that slot at its default so
                // that slot positions keep matching line positions.
                index++;
            }

            // Replaces any earlier DataPoints, so a second [Points] section overwrites the first.
            refFile.DataPoints = refFileDataPoints;
        }

        private static void ParseInfoSection(RefFile refFile, StreamReader streamReader)
        {
            string line;
            // Reads until a blank line or end of file and scans every token as a keyword followed
            // by its value. For example, "Time 95000 NumPoints 1200" sets LapTime to 95000 and
            // DataPointCount to 1200, whether the pairs share a line or not.
            while (string.IsNullOrWhiteSpace((line = streamReader.ReadLine())) == false)
            {
                string[] split = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                for (int index = 0; index < split.Length; index++)
                {
                    // Keywords match case-insensitively. A keyword with a missing or unparsable
                    // value is ignored, and a repeated keyword overwrites the earlier value.
                    if (string.Equals(split[index], "Time", StringComparison.InvariantCultureIgnoreCase)
                        && (index + 1) < split.Length && uint.TryParse(split[index + 1], out var result))
                    {
                        refFile.LapTime = result;
                    }
                    else if (string.Equals(split[index], "NumPoints", StringComparison.InvariantCultureIgnoreCase)
                        && (index + 1) < split.Length && uint.TryParse(split[index + 1], out var result2))
                    {
                        refFile.DataPointCount = result2;
                    }
                    else if (string.Equals(split[index], "FixedReference", StringComparison.InvariantCultureIgnoreCase)
                        && (index + 1) < split.Length && bool.TryParse(split[index + 1], out var isFixedReferenceResult))
                    {
                        refFile.IsFixedReference = isFixedReferenceResult;
                    }
                }
            }            
        }

        /// <summary>
        /// Expects one line with exactly three fields: latitude and longitude as whole numbers
        /// (long), then height as an invariant-culture double. Any failure returns without touching
        /// BasePoint, and the consumed line is not re-read.
        /// </summary>
        private static void ParseBasePointSection(RefFile refFile, StreamReader streamReader)
        {
            // Check Next Line.
            string nextLine = streamReader.ReadLine();

            if (nextLine == null)
            {
                // Reached End Of File.
                return;
            }

            string[] split = nextLine.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (split.Length != 3)
            {
                return;
            }

            if (!long.TryParse(split[0], out long latitude))
            {
                return;
            }

            if (!long.TryParse(split[1], out long longitude))
            {
                return;
            }

            if (!double.TryParse(split[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double height))
            {
                return;
            }

            // Latitude comes first here, whereas split lines start with longitude.
            refFile.BasePoint = (latitude, longitude, height);
        }

        /// <summary>
        /// Returns false without creating a file when refFile is null, the path is blank, or the
        /// split rule is not met. Any exception also returns false. Because File.CreateText has
        /// already created or truncated the file by then, a throw mid-write leaves whatever was
        /// written so far.
        /// </summary>
        public static bool Save(this RefFile refFile, string filePath)
        {
            try
            {
                if (refFile == null || string.IsNullOrWhiteSpace(filePath)
                    || (
                        refFile.Splits.Any(x => x.Type == SplitType.SplitFinish) == false
                        && (
                            refFile.Splits.Any(x => x.Type == SplitType.SplitStart) == false
                            || refFile.Splits.Any(x => x.Type == SplitType.SplitEnd) == false
                            )))
                {
                    return false;
                }

                using (StreamWriter streamWriter = File.CreateText(filePath))
                {
                    // Each writer ends with a blank line, which is what ParseInfoSection and
                    // ParsePointsSection stop on when the file is read back.
                    WriteSplitsSection(streamWriter, refFile);

                    WriteBasePointSection(streamWriter, refFile);

                    WriteInfoSection(streamWriter, refFile);

                    WritePointsSection(streamWriter, refFile);
                }
            }
            catch 
            {
                return false;
            }

            return true;
        }

        private static void WritePointsSection(StreamWriter streamWriter, RefFile refFile)
        {
            streamWriter.WriteLine($"[Points]");

            foreach (RefFileDataPoint refFileDataPoint in refFile.DataPoints)
            {
                // Positive offsets get at least three integer digits and negative ones a minus
                // sign plus at least two, with four decimals either way: 1.5 gives "001.5000" and
                // -1.5 gives "-01.5000". Time is zero-padded to five digits, so 1234 gives
                // "01234", and larger values simply widen.
                streamWriter.Write(FormattableString.Invariant($"{refFileDataPoint.XOffset:000.0000;-#00.0000} {refFileDataPoint.YOffset:000.0000;-#00.0000} {refFileDataPoint.MillisecondsSinceStart:00000}"));

                if (!refFileDataPoint.SampleNumber.HasValue)
                {
                    streamWriter.WriteLine();
                    continue;
                }

                streamWriter.Write(FormattableString.Invariant($" {refFileDataPoint.SampleNumber.Value:00000}"));

                // Speed is written only after a sample number, because the reader finds speed by
                // position as the fifth field. A speed without a sample number is therefore
                // dropped.
                if (!refFileDataPoint.SpeedKph.HasValue)
                {
                    streamWriter.WriteLine();
                    continue;
                }

                streamWriter.Write(FormattableString.Invariant($" {refFileDataPoint.SpeedKph.Value:000.00}"));
                streamWriter.WriteLine();
            }

            // This blank line ends the section for the reader's loop.
            streamWriter.WriteLine();
        }

        private static void WriteInfoSection(StreamWriter streamWriter, RefFile refFile)
        {
            streamWriter.WriteLine($"[Info]");
            // DataPointCount is written as stored, not taken from DataPoints.Length, and on reload
            // this value sets the size of the point array.
            streamWriter.WriteLine(FormattableString.Invariant($"Time {refFile.LapTime} NumPoints {refFile.DataPointCount}"));
            // bool.ToString gives "True" or "False"; it is lowercased here, and bool.TryParse
            // accepts either case on reload.
            streamWriter.WriteLine(FormattableString.Invariant($"FixedReference {refFile.IsFixedReference.ToString().ToLowerInvariant()}"));            
            streamWriter.WriteLine();
        }

        private static void WriteBasePointSection(StreamWriter streamWriter, RefFile refFile)
        {
            streamWriter.WriteLine($"[BasePoint]");
            // Written as latitude, longitude, altitude, the order ParseBasePointSection reads
            // back.
            streamWriter.WriteLine(FormattableString.Invariant($"{refFile.BasePoint.Latitude} {refFile.BasePoint.Longitude} {refFile.BasePoint.Altitude}"));
            streamWriter.WriteLine();
        }

        private static void WriteSplitsSection(StreamWriter streamWriter, RefFile refFile)
        {
            // Only the first split of each start/finish type is written; any further ones of the
            // same type are dropped.
            SplitPoint start = refFile.Splits.FirstOrDefault(x => x.Type == SplitType.SplitStart);
            SplitPoint startFinish = refFile.Splits.FirstOrDefault(x => x.Type == SplitType.SplitFinish);
            SplitPoint finish = refFile.Splits.FirstOrDefault(x => x.Type == SplitType.SplitEnd);

            if (start != null)
            {
                WriteSplit(streamWriter, start);
            }

            if (startFinish != null)
            {
                WriteSplit(streamWriter, startFinish);
            }

            // Given Save's check, a missing Finish means a Start Finish exists. A placeholder
            // Finish with an empty name is then written only when there is no Start.
            if (finish != null)
            {
                WriteSplit(streamWriter, finish);
            }
            else if(start == null || startFinish == null)
            {
                // Write a blank Finish.
                WriteSplit(streamWriter, new SplitPoint(SplitType.SplitEnd, string.Empty, new LongitudeMinutes(21474.83647), new LatitudeMinutes(21474.83647), new LongitudeMinutes(21474.83647), new LatitudeMinutes(21474.83647)));
            }

            // Lastly Write the Normal Splits.
            int index = 1;
            // Normal splits are renumbered 1, 2 and so on in list order. Their own names are not
            // written, so after a reload they are named "Split 1", "Split 2" and so on.
            foreach (SplitPoint splitPoint in refFile.Splits.Where(x => x.Type == SplitType.SplitNormal).ToArray()
                )
            {
                WriteSplit(streamWriter, splitPoint, index);
                index++;
            }
        }

        /// <summary>
        /// Builds the header from the split type alone and appends " n]" when a number is given. It
        /// then writes one line of four scaled integers and a blank line. A type outside the four
        /// cases writes nothing at all.
        /// </summary>
        private static void WriteSplit(StreamWriter streamWriter, SplitPoint split, int? number = null)
        {
            switch (split.Type)
            {
                case SplitType.SplitNormal:
                    streamWriter.Write("[Split");
                    break;

                case SplitType.SplitEnd:
                    streamWriter.Write("[Finish");
                    break;

                case SplitType.SplitStart:
                    streamWriter.Write("[Start");
                    break;

                case SplitType.SplitFinish:
                    streamWriter.Write("[Start Finish");
                    break;

                default:
                    return;
            }

            if (number.HasValue)
            {
                streamWriter.WriteLine(FormattableString.Invariant($" {number}]"));
            }
            else
            {
                streamWriter.WriteLine("]");
            }
            // Each coordinate is multiplied by Multiplier and cast to int, which truncates toward
            // zero rather than rounding. The field order matches what ParseSplitPointSetion passes
            // to the SplitPoint constructor.
            streamWriter.WriteLine(FormattableString.Invariant(
                $"{((int)((double)split.LongitudeMinutes * Multiplier))} {((int)((double)split.LatitudeMinutes * Multiplier))} {((int)((double)split.LongitudeMinutesMinus10 * Multiplier))} {((int)((double)split.LatitudeMinutesMinus10 * Multiplier))}"));
            streamWriter.WriteLine();
        }        
    }
}

/*
 * Reads a sectioned text log into a parsedData object, usually on a BackgroundWorker thread, and
 * reports progress as bytes are consumed. readFileSections scans the lines and hands each
 * bracketed section to its own reader. The header, units and comments readers return the header
 * line that stopped them through an out parameter, so the scan can act on that line at once.
 * readHeader gives each column a position in a vboDataIndex, and readData then turns each row into
 * values appended to the enabled channel lists. Repeated times and failed rows are trimmed so the
 * lists stay in step with FileDetails.LineCount.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Melmevo.DataTypes;
using System.IO;
using System.ComponentModel;
using Melmevo.Global;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// State is filled by a constructor and shared by every reader method; index is only created in
    /// the constructor, so its channel positions persist across calls on the same instance.
    /// </summary>
    internal class vboFiles
    {
        /// <summary>
        /// Worker used by the BytesRead setter and Save to report progress; only the two
        /// constructors that take it set it.
        /// </summary>
        private BackgroundWorker bw;

        /// <summary>
        /// Source log: its Length is the denominator of the progress percentage, and Load and
        /// ReadFileSection open its FullName.
        /// </summary>
        private FileInfo file;
        /// <summary>
        /// Column position of each recognised channel within a data row, where -1 means the header
        /// did not list that channel; only the constructor that also takes parsedData creates it.
        /// </summary>
        private vboDataIndex index;
        /// <summary>
        /// Receives everything parsed; its Load flags decide which channel lists readHeader creates
        /// and readData fills.
        /// </summary>
        private parsedData ParsedData;

        private Int64 bytesRead;
        /// <summary>
        /// Approximate count of bytes consumed. Every reader adds the line length plus 2 for the
        /// line break, so progress assumes two-character line endings.
        /// </summary>
        private Int64 BytesRead
        {
            get
            {
                return bytesRead;
            }
            set
            {
                bytesRead = value;
                // Converts to a percentage of the file length; for example 5,000 of 200,000 bytes
                // gives 2.5, which Math.Round rounds to 2 because it rounds halves to even.
                percentComplete = bytesRead;
                percentComplete /= file.Length;
                percentComplete *= 100.00;
                if (Math.Round(percentComplete) > oldPercent)
                {
                    DateTime newTime = DateTime.Now;
                    // A report needs both a higher rounded percentage and more than one second
                    // since the last report, which keeps ReportProgress calls infrequent on large
                    // files; OldTimeSpan starts at zero ticks, so the first rise is reported at
                    // once.
                    if (TimeSpan.FromTicks(newTime.Ticks - OldTimeSpan) > TimeSpan.FromSeconds(1))
                    {
                        // oldPercent moves only when a report is actually sent, so a rise held
                        // back by the one-second rule is still reported on a later call.
                        oldPercent = Convert.ToInt32(Math.Round(percentComplete));
                        OldTimeSpan = DateTime.Now.Ticks;
                        bw.ReportProgress(oldPercent);
                    }                    
                }
            }
        }
        /// <summary>
        /// Progress state kept between setter calls: the unrounded percentage, the last percentage
        /// reported and the tick count of the last report.
        /// </summary>
        private double percentComplete;
        private int oldPercent;
        private Int64 OldTimeSpan;

        /// <summary>
        /// Remove tabs and trailing spaces when saving to excel
        /// </summary>
        /// <param name="line">string to check</param>
        /// <returns></returns>
        private string CheckLineForExcelFormatting(string line)
        {
            // Every section test works on lines that pass through here, so a header such as
            // "[data]" followed by a tab and spaces still equals "[data]"; leading whitespace is
            // kept.
            line = line.Replace('\t', ' ');
            line = line.TrimEnd();
            return line;
        }

        /// <summary>
        /// Sets only the file, which is all ReadFileSection uses; Load needs the constructor that
        /// also supplies parsedData and creates index.
        /// </summary>
        internal vboFiles(FileInfo file)
        {
            this.file = file;
        }

        /// <summary>
        /// The only constructor that prepares everything Load needs: the worker for progress, the
        /// output object and a fresh channel index.
        /// </summary>
        internal vboFiles(BackgroundWorker bw, FileInfo file, parsedData ParsedData)
        {
            this.bw = bw;
            this.file = file;
            this.ParsedData = ParsedData;
            this.index = new vboDataIndex();
        }

        /// <summary>
        /// Supplies a worker without parsedData or index, which suits ReadFileSection run as
        /// DoWork, and Save.
        /// </summary>
        internal vboFiles(BackgroundWorker bw, FileInfo file)
        {
            this.bw = bw;
            this.file = file;
        }

        /// <summary>
        /// DoWork handler: opens the file as Windows code page 1252 and parses it into ParsedData
        /// rather than e.Result; the using block closes the reader even if parsing throws.
        /// </summary>
        internal void Load(object sender, DoWorkEventArgs e)
        {
            using (TextReader reader = new StreamReader(file.FullName, Encoding.GetEncoding(1252)))
            {
                readFileSections(reader);
            }
        }

        /// <summary>
        /// The checks below run in order on the same line, and the section readers replace line
        /// with the header that ended them; for example, a header block ending at [comments] is
        /// followed by readComments in the same pass, without losing that line.
        /// </summary>
        private void readFileSections(TextReader reader)
        {
            // Stays -1 until readHeader ends on a following section; readHeader also returns -1 at
            // end of file, and in either case the [data] section is ignored.
            int channelsFound = -1;
            string line = null;

            // Cleared first, so ReadAVIFiles builds no file list when the log has no [avi]
            // section.
            ParsedData.FileDetails.AviFileBaseName = string.Empty;
            // Resets progress for this pass; the setter also runs its report check.
            BytesRead = 0;
            while ((line = reader.ReadLine()) != null)
            {
                // Counted before trimming, so trailing tabs and spaces still count toward
                // progress.
                BytesRead += line.Length + 2;
                line = CheckLineForExcelFormatting(line);
                if (line.ToLower().Contains("[header]"))
                {
                    channelsFound = readHeader(reader, out line);
                }

                if (line.ToLower().Contains("[channel units]"))
                {
                    readUnits(reader, out line);
                }

                if (line.ToLower().Contains("[comments]"))
                {
                    readComments(reader, out line);
                }

                if (line.ToLower().Contains("[avi]"))
                {
                    // The first line after [avi] is taken whole as the base name. Each following
                    // non-blank line sets the extension, so the last one before a blank line or a
                    // section header wins; breaking on a "[" line leaves that header in line for
                    // the checks below.
                    ParsedData.FileDetails.AviFileBaseName = reader.ReadLine();
                    while ((line = reader.ReadLine()) != null && line != string.Empty)
                    {
                        BytesRead += line.Length + 2;
                        if (line.Contains("["))
                        {
                            break;
                        }
                        // Stored with a leading dot, for example "avi" becomes ".avi", so
                        // ReadAVIFiles can append it directly.
                        ParsedData.FileDetails.AviFileExtension = "." + line;
                    }
                }
                // readData consumes the rest of the file, so the log rate and the AVI names are
                // worked out only after every row is stored; the outer loop then reads null and
                // ends.
                if (line.ToLower().Contains("[data]") && channelsFound > 0)
                {
                    readData(reader, channelsFound);
                    CalculateLogRate();
                    ReadAVIFiles(ParsedData.FileDetails.AviFileBaseName);
                }
                // The whole trimmed line is kept, not just the text after the phrase.
                if (line.ToLower().Contains("file created on"))
                {
                    ParsedData.FileDetails.CreationDateTime = line;
                }
            }
        }

        /// <summary>
        /// Runs the shared log-rate calculation on this load's ParsedData once all rows are in
        /// place.
        /// </summary>
        private void CalculateLogRate()
        {
            LoadMelmevoDataFile.CalculateLogRate(ParsedData);
        }

        /// <summary>
        /// With an empty SectionHeader it returns every line that starts with "[", stopping after
        /// the [data] line, which is included. Otherwise it finds the line equal to SectionHeader,
        /// ignoring case, and returns the lines after it up to the next "[" line or end of file. If
        /// [data] comes first, it returns an empty list. The file is opened from the file field.
        /// </summary>
        internal List<string> ReadFileSection(string FileName, string SectionHeader)
        {
            List<string> sectionLines = new List<string>();
            string line = null;
            bool Found = false;
            using (TextReader reader = new StreamReader(file.FullName, Encoding.GetEncoding(1252)))
            {
                while ((line = reader.ReadLine()) != null && !Found)
                {
                    line = CheckLineForExcelFormatting(line);
                    if (SectionHeader == string.Empty)
                    {
                        if (sectionLines == null)
                        {
                            sectionLines = new List<string>();
                        }
                        // Allow multiple sections to be loaded
                        if (line.StartsWith("["))
                        {
                            sectionLines.Add(line);
                        }
                        // Stops at the first line starting with [data]; that line was already
                        // added just above.
                        if (line.ToLower().StartsWith("[data]"))
                        {
                            Found = true;
                        }
                    }
                    else
                    {
                        // Whole-line comparison after trimming: "[Comments] " matches
                        // "[comments]", but "[comments] extra" does not.
                        if (line.ToLower() == SectionHeader.ToLower())
                        {
                            sectionLines = new List<string>();
                            Found = true;
                            // Lines inside the section are trimmed, but blank ones are kept, so
                            // callers see the section's layout.
                            while ((line = reader.ReadLine()) != null && !line.StartsWith("["))
                            {
                                line = CheckLineForExcelFormatting(line);
                                sectionLines.Add(line);
                            }
                        }
                        else if (line.ToLower().StartsWith("[data]"))
                        {
                            // We've reached the file section, so no need to continue...
                            Found = true;
                        }
                    }
                }
            }
            return sectionLines;
        }

        internal void ReadFileSection(object sender, DoWorkEventArgs e)
        {
            // e.Argument must be the section header string, or empty for the list of headers, and
            // the list becomes e.Result for RunWorkerCompleted.
            e.Result = ReadFileSection(file.FullName, (string)e.Argument);
        }

        /// <summary>
        /// Each header line names one column of the data rows, in order, and channels counts the
        /// columns so far, so a channel's index is its zero-based token position in every row.
        /// Returns the column count when a "[" line ends the section, leaving that line in line, or
        /// -1 at end of file.
        /// </summary>
        private int readHeader(TextReader reader, out string line)
        {
            int channels = 0;
            // oldChannels lets the check after the switch see whether this line took a column.
            int oldChannels = 0;
            line = null;
            while ((line = reader.ReadLine()) != null)
            {                
                BytesRead += line.Length + 2;
                line = CheckLineForExcelFormatting(line);
                // Tested before the switch, so any name containing "[" ends the section rather
                // than becoming a channel.
                if (line.Contains("["))
                {
                    return channels;
                }
                // Names are matched lowercased and trimmed. A known name records its position only
                // the first time; a repeat leaves channels unchanged, so the check after the
                // switch turns it into a CAN channel instead.
                switch (line.ToLower())
                {
                    case "satellites":
                        // Only the first satellites line claims a column. Lists are created only
                        // when their Load flag is set; the others stay null, and readData skips
                        // them by the same flags.
                        if (index.sats == -1)
                        {
                            index.sats = channels++;
                            if (ParsedData.SatellitesLoad == true)
                            {
                                // Five lists are created together because readData fills all of
                                // them from the one satellites token.
                                ParsedData.Satellites = new List<Melmevo.DataTypes.satellites>();
                                ParsedData.DGPS = new List<Melmevo.DataTypes.status>();
                                ParsedData.BrakeTrigger = new List<Melmevo.DataTypes.status>();
                                ParsedData.WAVFile = new List<bool>();
                                ParsedData.RTK = new List<Melmevo.DataTypes.status>();
                            }
                        }
                        break;
                    case "time":
                        if (index.utcTime == -1)
                        {
                            index.utcTime = channels++;
                            if (ParsedData.UTCTimeLoad == true)
                            {
                                ParsedData.UTCTime = new List<Melmevo.DataTypes.time>();
                            }
                        }
                        break;
                    case "latitude":
                        if (index.latitude == -1)
                        {
                            index.latitude = channels++;
                            if (ParsedData.LatitudeLoad == true)
                            {
                                ParsedData.LatitudeY_minutes = new List<Melmevo.DataTypes.latitude>();
                            }
                        }
                        break;
                    case "longitude":
                        if (index.longitude == -1)
                        {
                            index.longitude = channels++;
                            if (ParsedData.LongitudeLoad == true)
                            {
                                ParsedData.LongitudeX_minutes = new List<Melmevo.DataTypes.longitude>();
                            }
                        }
                        break;
                    case "velocity kmh":
                        if (index.speed == -1)
                        {
                            index.speed = channels++;
                            if (ParsedData.SpeedLoad == true)
                            {
                                // Speed already in km/h uses factor 1.0; the other velocity cases
                                // store a factor that readData divides each value by before
                                // storing it in SpeedKmh.
                                index.speedMultiplier = 1.0;
                                ParsedData.SpeedKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                    case "velocity mph":
                        if (index.speed == -1)
                        {
                            index.speed = channels++;
                            if (ParsedData.SpeedLoad == true)
                            {
                                // Shares the slot with velocity kmh. Whichever velocity line comes
                                // first claims index.speed, and any later one becomes a CAN
                                // channel.
                                index.speedMultiplier = Melmevo.Global.Constants.Velocity.KMHtoMPH();
                                ParsedData.SpeedKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                    case "velocity knots":
                        if (index.speed == -1)
                        {
                            index.speed = channels++;
                            if (ParsedData.SpeedLoad == true)
                            {
                                index.speedMultiplier = Melmevo.Global.Constants.Velocity.KMHtoKnots();
                                ParsedData.SpeedKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                	case "velocity quality":
                        if (index.speedQuality == -1)
                        {
                            index.speedQuality = channels++;
                            if (ParsedData.SpeedQualityLoad == true)
                            {
                                ParsedData.SpeedQualityKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                    case "heading":
                        if (index.heading == -1)
                        {
                            index.heading = channels++;
                            if (ParsedData.HeadingLoad == true)
                            {
                                ParsedData.Heading = new List<Melmevo.DataTypes.heading>();
                            }
                        }
                        break;
                    case "height":
                        if (index.height == -1)
                        {
                            index.height = channels++;
                            if (ParsedData.HeightLoad == true)
                            {
                                ParsedData.HeightM = new List<Melmevo.DataTypes.distance>();
                            }
                        }
                        break;
                    case "vertical velocity kmh":
                        if (index.verticalVelocity == -1)
                        {
                            index.verticalVelocity = channels++;
                            if (ParsedData.VerticalVelocityLoad == true)
                            {
                                // Same scheme as speed with its own factor, so vertical velocity
                                // can be logged in a different unit from speed.
                                index.verticalVelocityMultiplier = 1.0;
                                ParsedData.VerticalVelocityKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                    case "vertical velocity mph":
                        if (index.verticalVelocity == -1)
                        {
                            index.verticalVelocity = channels++;
                            if (ParsedData.VerticalVelocityLoad == true)
                            {
                                index.verticalVelocityMultiplier = Melmevo.Global.Constants.Velocity.KMHtoMPH();
                                ParsedData.VerticalVelocityKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                    case "vertical velocity knots":
                        if (index.verticalVelocity == -1)
                        {
                            index.verticalVelocity = channels++;
                            if (ParsedData.VerticalVelocityLoad == true)
                            {
                                index.verticalVelocityMultiplier = Melmevo.Global.Constants.Velocity.KMHtoKnots();
                                ParsedData.VerticalVelocityKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                    case "vertical velocity m/s":
                        if (index.verticalVelocity == -1)
                        {
                            index.verticalVelocity = channels++;
                            if (ParsedData.VerticalVelocityLoad == true)
                            {
                                index.verticalVelocityMultiplier = Melmevo.Global.Constants.Velocity.KMHtoMetresPerSecond();
                                ParsedData.VerticalVelocityKmh = new List<Melmevo.DataTypes.speed>();
                            }
                        }
                        break;
                    case "event 1 time":
                    // Two header spellings share one slot, and whichever appears first claims it.
                    case "trigger event time in clock counts":                    
                        if (index.event1time == -1)
                        {
                            index.event1time = channels++;
                            if (ParsedData.TriggerEventTimeLoad == true)
                            {
                                ParsedData.TriggerEventTime = new List<triggerEventTime>();
                            }
                        }
                        break;
                    case "gps_sats":
                        if (index.gpsSats == -1)
                        {
                            index.gpsSats = channels++;
                            if (ParsedData.GPSSatellitesLoad == true)
                            {
                                ParsedData.GPSSatellites = new List<satellites>();
                            }
                        }
                        break;
                    case "glonass_sats":
                        if (index.glonassSats == -1)
                        {
                            index.glonassSats = channels++;
                            if (ParsedData.GlonassSatellitesLoad == true)
                            {
                                ParsedData.GlonassSatellites = new List<satellites>();
                            }
                        }
                        break;
                    case "long accel g":
                    // Either spelling claims the longitudinal acceleration slot; a second one
                    // becomes a CAN channel.
                    case "gps_longacc":
                        if (index.gpsLongAcc == -1)
                        {
                            index.gpsLongAcc = channels++;
                            if (ParsedData.GPSLatAccLoad == true)
                            {
                                ParsedData.GPSLongAcc = new List<Acceleration>();
                            }
                        }
                        break;
                    case "lat accel g":
                    case "gps_latacc":
                        if (index.gpsLatAcc == -1)
                        {
                            index.gpsLatAcc = channels++;
                            if (ParsedData.GPSLatAccLoad == true)
                            {
                                ParsedData.GPSLatAcc = new List<Acceleration>();
                            }
                        }
                        break;
                    case "solution type":
                        if (index.solutionType == -1)
                        {
                            index.solutionType = channels++;
                            if (ParsedData.SolutionTypeLoad == true)
                            {
                                ParsedData.SolutionType = new List<solutionType>();
                            }
                        }
                        break;
                    case "avifileindex":
                        if (index.aviFile == -1)
                        {
                            // Both the AVI file index and the sync time are governed by
                            // AVIFilesLoad.
                            index.aviFile = channels++;
                            if (ParsedData.AVIFilesLoad == true)
                            {
                                ParsedData.AVIFileIndex = new List<int>();
                            }
                        }
                        break;
                    case "avisynctime":
                        if (index.aviSyncTime == -1)
                        {
                            index.aviSyncTime = channels++;
                            if (ParsedData.AVIFilesLoad == true)
                            {
                                ParsedData.AVISyncTime = new List<int>();
                            }
                        }
                        break;
                    case "yaw rate":
                    case "yaw_rate":
                        {
                            if (index.CAN01Yaw == -1)
                            {
                                // Records the column without counting it, so channels is unchanged
                                // and the check after the switch adds this line as a CAN channel
                                // at that same position. For example, if yaw rate is the twelfth
                                // column, CAN01Yaw is 11 and index.can gets 11, which readData
                                // compares to apply the yaw scaling.
                                index.CAN01Yaw = channels;
                            }
                        }
                        break;
                    case "latacc":
                        {
                            if (index.CAN01Latacc == -1)
                            {
                                // Handled like yaw rate; readData gives it a range of ±2 instead
                                // of ±100.
                                index.CAN01Latacc = channels;
                            }
                        }
                        break;
                    case "yaw rate deg/s":
                    case "yaw rate 2":
                    case "yaw_rate2":
                    case "lateral accel (yaw sensor)":
                    case "latacc 2":
                    case "latacc_2":
                    case "radius of turn":
                    case "distance m":
                    case "distance feet":
                    case "gps distance from start point in metres":
                    case "gps distance from start point in feet":
                    case "incremental time in seconds":
                    case "long acc calc":
                    case "lat acc calc":
                    case "x position in metres":
                    case "x position in feet":
                    case "y position in metres":
                    case "y position in feet":
                    case "relative height":
                    case "centre line deviation":
                    case "absolute heading":
                        {
                            // These columns are counted but neither stored nor added as CAN
                            // channels, so the positions of later columns still line up with the
                            // row tokens.
                            channels++;
                        }
                        break;
                    default:
                        // Any other non-blank name becomes a CAN channel; a blank line leaves
                        // channels unchanged.
                        channels = ProcessCANChannel(line, channels);
                        break;

                }
                // Catches lines that took no column: repeats of known names, yaw rate and latacc.
                // For a blank line ProcessCANChannel adds nothing, so a blank line takes no
                // column.
                if(oldChannels == channels)
                {
                    channels = ProcessCANChannel(line, channels);
                }
                oldChannels = channels;
            }
            // End of file came before any other section, and readFileSections then ignores [data].
            return -1;
        }

        /// <summary>
        /// Appends a named CAN channel, records its column and returns the count plus one. The CAN
        /// list is created with the first channel, so names and columns stay paired by position;
        /// for example, CAN[3] is read from token index.can[3].
        /// </summary>
        private int ProcessCANChannel(string line, int channelsFound)
        {
            if (line != "")
            {
                if (index.can.Count == 0)
                {
                    ParsedData.CAN = new List<parsedCANData>();
                }
                // An empty string is passed with the name; readUnits fills in units later.
                ParsedData.CAN.Add(new parsedCANData(line, string.Empty));
                index.can.Add(channelsFound++);
            }
            return channelsFound;
        }

        /// <summary>
        /// Keeps every non-blank line of the section in CommentsSection and pulls unit details from
        /// lines with known labels. Matching uses the lowercased line, so values such as the serial
        /// number come back lowercase. Ends on a "[" line, which is left in line.
        /// </summary>
        private void readComments(TextReader reader, out string line)
        {
            string[] secondArray;
            string[] splitVar = new string[1];
            // Two separate copies of the current culture: one is edited to parse the log rate, and
            // the other restores the thread afterwards.
            CultureInfo parserCulture = new CultureInfo(Application.CurrentCulture.Name);
            CultureInfo currentCulture = new CultureInfo(Application.CurrentCulture.Name);
            ParsedData.FileDetails.CommentsSection = new List<string>();
            line = null;
            while ((line = reader.ReadLine()) != null)
            {
                BytesRead += line.Length + 2;
                line = CheckLineForExcelFormatting(line);
                if (line.Contains("["))
                {
                    return;
                }
                if (line != "")
                {
                    ParsedData.FileDetails.CommentsSection.Add(line);

                    splitVar[0] = "log rate (hz) : ";
                    secondArray = line.ToLower().Split(splitVar, StringSplitOptions.None);
                    // Exactly two parts means the label occurs once, and the second part is the
                    // value text.
                    if (secondArray.Length == 2)
                    {
                        // The number's own separator is used, so "log rate (hz) : 20,00" sets ','
                        // as the decimal separator and parses to 20 whatever the user's culture.
                        // If neither '.' nor ',' appears, the thread's culture parses the value as
                        // it stands.
                        for (int i = 0; i < secondArray[1].Length; i++)
                        {
                            if (secondArray[1][i] == '.' || secondArray[1][i] == ',')
                            {
                                currentCulture.NumberFormat.NumberDecimalSeparator = secondArray[1][i].ToString();
                                Thread.CurrentThread.CurrentCulture = currentCulture;
                                break;
                            }
                        }
                        ParsedData.FileDetails.LogRateHz = Double.Parse(secondArray[1]);
                        Thread.CurrentThread.CurrentCulture = parserCulture;
                    }

                    splitVar[0] = "serial number : ";
                    secondArray = line.ToLower().Split(splitVar, StringSplitOptions.None);
                    if (secondArray.Length == 2)
                    {
                        ParsedData.FileDetails.UnitSerialNumber = secondArray[1];
                    }
                    // This label has no colon, so the stored value keeps everything after the
                    // words; for example, "software version : 1.2" stores " : 1.2".
                    splitVar[0] = "software version";
                    secondArray = line.ToLower().Split(splitVar, StringSplitOptions.None);
                    if (secondArray.Length == 2)
                    {
                        ParsedData.FileDetails.SoftwareVersion = secondArray[1];
                    }
                    // The model checks run in sequence and later matches overwrite earlier ones. A
                    // line with "vbii sx-10" first matches "vbii sx" and gets 39, then ends as 48
                    // with VBOX_II_SX_10. "driftbox" and "vb20sl3" set only the model number.
                    if (line.ToLower().Contains("vbox3"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 22;
                        ParsedData.FileDetails.VBOXType = VBOXTypes.VBOX3;
                    }
                    if (line.ToLower().Contains("vbox mini"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 34;
                        ParsedData.FileDetails.VBOXType = VBOXTypes.VBOX_Mini;
                    }
                    if (line.ToLower().Contains("driftbox"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 34;
                    }
                    if (line.ToLower().Contains("vbii sx"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 39;
                        ParsedData.FileDetails.VBOXType = VBOXTypes.VBOX_II_SX;
                    }
                    if (line.ToLower().Contains("vbii sl"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 41;
                        ParsedData.FileDetails.VBOXType = VBOXTypes.VBOX_Sport;
                    }
                    if (line.ToLower().Contains("vbii sx-10") || line.ToLower().Contains("vbii sx10"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 48;
                        ParsedData.FileDetails.VBOXType = VBOXTypes.VBOX_II_SX_10;
                    }
                    if (line.ToLower().Contains("vb20sl3"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 58;
                    }
                    if (line.ToLower().Contains("vb3i"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 60;
                        ParsedData.FileDetails.VBOXType = VBOXTypes.VBOX_3i;
                    }

                    splitVar[0] = "gps firmware : ";
                    secondArray = line.ToLower().Split(splitVar, StringSplitOptions.None);
                    if (secondArray.Length == 2)
                    {
                        ParsedData.FileDetails.UnitGPSFirmware = secondArray[1];
                    }
                    splitVar[0] = "firmware revision : ";
                    secondArray = line.ToLower().Split(splitVar, StringSplitOptions.None);
                    if (secondArray.Length == 2)
                    {
                        // int.Parse throws on text that is not a whole number, and nothing in this
                        // method catches it.
                        ParsedData.FileDetails.UnitFirmwareRevision = int.Parse(secondArray[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the names of the video files the log spans from the AVIFileIndex channel. The
        /// first positive value from the front and the first from the back give the range; for
        /// example, indexes 0,0,3,3,4,5,0 give 3 to 5 and the names base0003.ext, base0004.ext and
        /// base0005.ext. Nothing is built if the base name is empty, the channel was not loaded or
        /// no index is positive.
        /// </summary>
        private void ReadAVIFiles(string aviBaseName)
        {
            if (aviBaseName != string.Empty)
            {
                int fileStart = 0;
                int fileEnd = 0;
                int i = 0;
                // AVIFileIndex exists only if the header listed avifileindex and AVI loading was
                // enabled.
                if (ParsedData.AVIFilesLoad == true && ParsedData.AVIFileIndex != null && ParsedData.AVIFileIndex.Count > 0)
                {
                    while (fileStart <= 0 && i < ParsedData.AVIFileIndex.Count)
                    {
                        fileStart = ParsedData.AVIFileIndex[i++];
                    }
                    i = ParsedData.AVIFileIndex.Count - 1;
                    while (fileEnd <= 0 && i >= 0)
                    {
                        fileEnd = ParsedData.AVIFileIndex[i--];
                    }

                    if (fileStart > 0 && fileEnd >= 0)
                    {
                        ParsedData.FileDetails.AVIFiles = new List<string>();
                        for (int t = fileStart; t <= fileEnd; t++)
                        {
                            // The "0000" format pads to four digits, and a value above 9999 simply
                            // gets more digits.
                            ParsedData.FileDetails.AVIFiles.Add(aviBaseName + t.ToString("0000") + ParsedData.FileDetails.AviFileExtension);
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Unit lines are matched, in order, to the CAN channels readHeader created. Names in the
        /// switch get fixed units and consume no line; every other channel takes the next line, and
        /// a blank line leaves its units unchanged. A "[" line ends the section early and stays in
        /// line; otherwise the remaining unit lines are skipped up to the next header.
        /// </summary>
        private void readUnits(TextReader reader, out string line)
        {
            line = null;

            bool endSection = false;

            // Without CAN channels there is nothing to label, and the loop below only skips the
            // section.
            if (ParsedData.CAN != null)
            {
                for (int i = 0; i < ParsedData.CAN.Count; i++)
                {
                    if (endSection) break;
                    switch (ParsedData.CAN[i].Name.ToLower())
                    {
                        case "_velocity kmh":
                            ParsedData.CAN[i].Units = "km/h";
                            // continue moves to the next channel without reading, so no units line
                            // is consumed for these names.
                            continue;
                        case "_vertical velocity m/s":
                            ParsedData.CAN[i].Units = "m/s";
                            continue;
                        case "_height":
                            ParsedData.CAN[i].Units = "metres";
                            continue;
                        case "_heading":
                            ParsedData.CAN[i].Units = "degrees";
                            continue;
                        case "_pitch":
                        case "_roll":
                        case "_yaw":
                            ParsedData.CAN[i].Units = "°/s";
                            continue;
                        case "_latitude":
                        case "_longitude":
                            ParsedData.CAN[i].Units = string.Empty;
                            continue;
                        default:
                            line = reader.ReadLine();
                            // End of file stops the loop and also skips the drain at the end.
                            if (line == null) endSection = true;
                            break;
                    }
                    if (!endSection)
                    {
                        BytesRead += line.Length + 2;
                        line = CheckLineForExcelFormatting(line);
                        // A header line ends the units early, and channels not yet reached keep
                        // their current units.
                        if (line.Contains("["))
                        {
                            endSection = true;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(line) && !endSection)
                            {
                                ParsedData.CAN[i].Units = line;
                            }
                        }
                    }
                }
            }
            // Reached when every channel took its units without meeting a header. Any extra unit
            // lines are read and dropped, so line ends on the next section header, or null at end
            // of file.
            if (!endSection)
            {
                while ((line = reader.ReadLine()) != null)
                {
                    BytesRead += line.Length + 2;
                    if (line.Contains("["))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Treats every remaining line as a data row. A row is used only if its token count equals
        /// channelsFound. Each loaded channel takes the token at its index and appends it to its
        /// list, and FileDetails.LineCount counts accepted rows; CheckLineCount trims the lists
        /// back to LineCount after a row fails.
        /// </summary>
        private void readData(TextReader reader, int channelsFound)
        {
            // The log file might be using the wrong culture, so we need to check it...

            byte byte_value;
            double double_value;
            float single_value;
            int integer_value;
            // Holds the current row's values and is built with the CAN channel count.
            temporaryStorage stuff = new temporaryStorage(index.can.Count);
            string strTime;
            bool errorDetected;
            bool cultureFixed = false;
            string line = reader.ReadLine();
            // Tokens are runs of non-whitespace, so any mix of spaces and tabs separates columns.
            Regex regexObj = new Regex(@"(\S+)");
            MatchCollection matchResults;
            try
            {
                if (line != null)
                {
                    // Starts below any parsed HHMMSS value, so the first row is not taken as a
                    // repeat.
                    time lastTime = -1.0;
                    Boolean removeLastEntry = false;

                    while (line != null)
                    {
                        // An exception from one row is caught just below: CheckLineCount removes
                        // what that row had already appended, and parsing continues with the next
                        // line.
                        try
                        {
                            if (cultureFixed == false)
                            {
                                // CheckCulture.IsOK is called on each row until it returns true,
                                // and then no more.
                                cultureFixed = CheckCulture.IsOK(line);
                            }
                            errorDetected = false;

                            BytesRead += line.Length + 2;
                            line = CheckLineForExcelFormatting(line);
                            matchResults = regexObj.Matches(line);
                            // A row with missing or extra tokens is dropped without touching any
                            // list; with 10 header channels, a row of 9 tokens is ignored.
                            if (matchResults.Count == channelsFound)
                            {
                                // Time is parsed first because it decides both the skip and the
                                // duplicate handling that every channel below relies on.
                                if (index.utcTime != -1)
                                {
                                    if (ParsedData.UTCTimeLoad == true)
                                    {
                                        // HHMMSS.MMMM
                                        double_value = 0;
                                        strTime = matchResults[index.utcTime].Value;
                                        // Time is HHMMSS with an optional fraction. A value with
                                        // no decimal separator gets the culture's separator and
                                        // "00" so the padding loop below has a separator to
                                        // measure against. For example, "123456" becomes
                                        // "123456.00".
                                        if (strTime.IndexOf(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator) == -1)
                                        {
                                            strTime += Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator + "00";
                                        }
                                        // Left-pads until the separator sits at position 6, giving
                                        // two digits each for hours, minutes and seconds. For
                                        // example, "93000.5" becomes "093000.5", which parses to
                                        // 9×3600 + 0×60 + 0.5 = 32400.5 seconds.
                                        while (strTime.IndexOf(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator) < 6)
                                        {
                                            strTime = "0" + strTime;
                                        }
                                        // Use double - Use by rounding tests
                                        double_value = Double.Parse(strTime.Substring(0, 2)) * 3600;
                                        double_value += Double.Parse(strTime.Substring(2, 2)) * 60;
                                        // Seconds take everything from position 4, fraction
                                        // included, so "123456.78" gives 43200 + 2040 + 56.78 =
                                        // 45296.78.
                                        double_value += Double.Parse(strTime.Substring(4));
                                        stuff.UTC = double_value;
                                        // A zero time with a zero satellite count in stuff marks
                                        // the row as having no fix. errorDetected then keeps the
                                        // other channels from being added and keeps LineCount from
                                        // rising.
                                        if ((double)stuff.UTC == 0.00 && index.sats != -1 && ParsedData.SatellitesLoad == true && (byte)stuff.Satellites == 0)
                                        {
                                            // There are no satellites and everything is zero - Therefore skip this line.
                                            errorDetected = true;
                                        }
                                        else
                                        {
                                            // A row whose time equals the previous row's replaces
                                            // it. Every list drops its last item below before
                                            // adding, and LineCount is lowered here and raised
                                            // again at the end, leaving the count unchanged.
                                            // removeLastEntry is only recomputed when the time
                                            // channel is loaded.
                                            removeLastEntry = MathsFunctions.Compare((double)lastTime, (double)stuff.UTC) == ValueIs.Equal;
                                            lastTime = stuff.UTC;
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.UTCTime.RemoveAt(ParsedData.UTCTime.Count - 1);
                                                ParsedData.FileDetails.LineCount--;
                                            }
                                            ParsedData.UTCTime.Add(stuff.UTC);
                                        }
                                    }
                                }
                                if (errorDetected == false)
                                {
                                    if (index.sats != -1)
                                    {
                                        if (ParsedData.SatellitesLoad == true)
                                        {
                                            // matchResults[index.sats].Value - XXXYZ
                                            // X - Number of satellites
                                            // Y - FIX
                                            // Z - Had to remove F as it didn't save the right number of sats, so there is now no
                                            // way of knowing if you are in a DGPS Zone, but it's not that important especially as
                                            // no-one uses it now.
                                            if (removeLastEntry == true)
                                            {
                                                // All five status lists are trimmed together because
                                                // one token fed all of them for the previous row.
                                                ParsedData.WAVFile.RemoveAt(ParsedData.WAVFile.Count - 1);
                                                ParsedData.DGPS.RemoveAt(ParsedData.DGPS.Count - 1);
                                                ParsedData.BrakeTrigger.RemoveAt(ParsedData.BrakeTrigger.Count - 1);
                                                ParsedData.RTK.RemoveAt(ParsedData.RTK.Count - 1);
                                                ParsedData.Satellites.RemoveAt(ParsedData.Satellites.Count - 1);
                                            }

                                            // Bits come off the low byte from the top. 0x100 in
                                            // the integer, or 0xA0 in the byte, marks a WAV file;
                                            // 0x80 marks DGPS, 0x40 the brake trigger and 0x20
                                            // RTK, and the rest is the satellite count. For
                                            // example, 200 (0xC8) gives WAV false, DGPS true,
                                            // brake true, RTK false and 8 satellites.
                                            integer_value = int.Parse(matchResults[index.sats].Value);
                                            // The cast keeps only the low eight bits, so 264
                                            // (0x108) becomes 8, while the 0x100 test below still
                                            // uses the full integer.
                                            byte_value = (byte)integer_value;
                                            if ((integer_value & 0x0100) == 0x0100)
                                            {
                                                ParsedData.WAVFile.Add(true);
                                            }
                                            else if ((byte_value & 0xA0) == 0xA0)
                                            {
                                                ParsedData.WAVFile.Add(true);
                                                // With both 0xA0 bits set, 0x20 is removed here so
                                                // it is not then read as RTK; 0xA8 leaves 0x88,
                                                // which gives DGPS true and 8 satellites.
                                                byte_value -= 0x20;
                                            }
                                            else
                                            {
                                                ParsedData.WAVFile.Add(false);
                                            }

                                            if ((byte_value & 0x80) == 0x80)
                                            {
                                                stuff.statusFlags = true;
                                                ParsedData.DGPS.Add(stuff.statusFlags);
                                                byte_value -= 0x80;
                                            }
                                            else
                                            {
                                                stuff.statusFlags = false;
                                                ParsedData.DGPS.Add(stuff.statusFlags);
                                            }

                                            // Each flag is subtracted once tested, so only the
                                            // satellite count remains in byte_value.
                                            stuff.statusFlags = (byte_value & 0x40) == 0x40;
                                            ParsedData.BrakeTrigger.Add(stuff.statusFlags);
                                            if ((bool)stuff.statusFlags == true)
                                            {
                                                byte_value -= 0x40;
                                            }                                            

                                            stuff.statusFlags = (byte_value & 0x20) == 0x20;
                                            ParsedData.RTK.Add(stuff.statusFlags);
                                            if ((bool)stuff.statusFlags == true)
                                            {
                                                byte_value -= 0x20;
                                            }
                                            stuff.Satellites = byte_value;
                                            ParsedData.Satellites.Add(stuff.Satellites);
                                            if ((byte)stuff.Satellites == 99)
                                            {
                                                errorDetected = true;
                                            }
                                        }
                                    }

                                    if (index.latitude != -1)
                                    {
                                        if (ParsedData.LatitudeLoad == true)
                                        {
                                            stuff.Latitude = double.Parse(matchResults[index.latitude].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.LatitudeY_minutes.RemoveAt(ParsedData.LatitudeY_minutes.Count - 1);
                                            }
                                            ParsedData.LatitudeY_minutes.Add(stuff.Latitude);
                                        }
                                    }

                                    if (index.longitude != -1)
                                    {
                                        if (ParsedData.LongitudeLoad == true)
                                        {
                                            stuff.Longitude = double.Parse(matchResults[index.longitude].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.LongitudeX_minutes.RemoveAt(ParsedData.LongitudeX_minutes.Count - 1);
                                            }
                                            // Stored negated, so every longitude's sign is flipped
                                            // relative to the file.
                                            ParsedData.LongitudeX_minutes.Add(-stuff.Longitude);
                                        }
                                    }
                                    if (index.speed != -1)
                                    {
                                        if (ParsedData.SpeedLoad == true)
                                        {
                                            double_value = double.Parse(matchResults[index.speed].Value);
                                            // Divided by the factor readHeader chose for the
                                            // velocity unit; with km/h it is 1.0 and the value is
                                            // unchanged.
                                            double_value /= index.speedMultiplier;
                                            stuff.Speed = double_value;
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.SpeedKmh.RemoveAt(ParsedData.SpeedKmh.Count - 1);
                                            }
                                            ParsedData.SpeedKmh.Add(stuff.Speed);
                                        }
                                    }
                                    if (index.speedQuality != -1)
                                    {
                                        if (ParsedData.SpeedQualityLoad == true)
                                        {
                                            double_value = double.Parse(matchResults[index.speedQuality].Value);
                                            // Uses the speed channel's factor, so the quality
                                            // value is scaled by the unit named for speed.
                                            double_value /= index.speedMultiplier;
                                            stuff.Speed = double_value;
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.SpeedQualityKmh.RemoveAt(ParsedData.SpeedQualityKmh.Count - 1);
                                            }
                                            ParsedData.SpeedQualityKmh.Add(stuff.Speed);
                                        }
                                    }
                                    if (index.heading != -1)
                                    {
                                        if (ParsedData.HeadingLoad == true)
                                        {
                                            stuff.Heading = double.Parse(matchResults[index.heading].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.Heading.RemoveAt(ParsedData.Heading.Count - 1);
                                            }
                                            ParsedData.Heading.Add(stuff.Heading);
                                        }
                                    }
                                    if (index.height != -1)
                                    {
                                        if (ParsedData.HeightLoad == true)
                                        {
                                            stuff.Height = double.Parse(matchResults[index.height].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.HeightM.RemoveAt(ParsedData.HeightM.Count - 1);
                                            }
                                            ParsedData.HeightM.Add(stuff.Height);
                                        }
                                    }
                                    if (index.verticalVelocity != -1)
                                    {
                                        if (ParsedData.VerticalVelocityLoad == true)
                                        {
                                            double_value = double.Parse(matchResults[index.verticalVelocity].Value);
                                            double_value /= index.verticalVelocityMultiplier;
                                            stuff.VerticalVelocity = double_value;
                                            if (removeLastEntry ==true)
                                            {
                                                ParsedData.VerticalVelocityKmh.RemoveAt(ParsedData.VerticalVelocityKmh.Count - 1);
                                            }
                                            ParsedData.VerticalVelocityKmh.Add(stuff.VerticalVelocity);
                                        }
                                    }
                                    if (index.event1time != -1)
                                    {
                                        if (ParsedData.TriggerEventTimeLoad == true)
                                        {
                                            stuff.TriggerEventTime = double.Parse(matchResults[index.event1time].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.TriggerEventTime.RemoveAt(ParsedData.TriggerEventTime.Count - 1);
                                            }
                                            ParsedData.TriggerEventTime.Add(stuff.TriggerEventTime);
                                        }
                                    }
                                    if (index.gpsSats != -1)
                                    {
                                        if (ParsedData.GPSSatellitesLoad == true)
                                        {
                                            // byte.Parse accepts only whole numbers from 0 to 255;
                                            // anything else throws, and CheckLineCount undoes the
                                            // row.
                                            stuff.Satellites = byte.Parse(matchResults[index.gpsSats].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.GPSSatellites.RemoveAt(ParsedData.GPSSatellites.Count - 1);
                                            }
                                            ParsedData.GPSSatellites.Add(stuff.Satellites);
                                        }
                                    }

                                    if (index.glonassSats != -1)
                                    {
                                        if (ParsedData.GlonassSatellitesLoad == true)
                                        {
                                            stuff.Satellites = byte.Parse(matchResults[index.glonassSats].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.GlonassSatellites.RemoveAt(ParsedData.GlonassSatellites.Count - 1);
                                            }
                                            ParsedData.GlonassSatellites.Add(stuff.Satellites);
                                        }
                                    }

                                    if (index.gpsLongAcc != -1)
                                    {
                                        if (ParsedData.GPSLatAccLoad == true)
                                        {
                                            stuff.GPSAcceleration = double.Parse(matchResults[index.gpsLongAcc].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.GPSLongAcc.RemoveAt(ParsedData.GPSLongAcc.Count - 1);
                                            }
                                            ParsedData.GPSLongAcc.Add(stuff.GPSAcceleration);
                                        }
                                    }
                                    if (index.gpsLatAcc != -1)
                                    {
                                        if (ParsedData.GPSLatAccLoad == true)
                                        {
                                            stuff.GPSAcceleration = double.Parse(matchResults[index.gpsLatAcc].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.GPSLatAcc.RemoveAt(ParsedData.GPSLatAcc.Count - 1);
                                            }
                                            ParsedData.GPSLatAcc.Add(stuff.GPSAcceleration);
                                        }
                                    }
                                    if (index.solutionType != -1)
                                    {
                                        if (ParsedData.SolutionTypeLoad == true)
                                        {
                                            stuff.SolutionType = int.Parse(matchResults[index.solutionType].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.SolutionType.RemoveAt(ParsedData.SolutionType.Count - 1);
                                            }
                                            ParsedData.SolutionType.Add(stuff.SolutionType);
                                        }
                                    }
                                    if (index.aviFile != -1)
                                    {
                                        if (ParsedData.AVIFilesLoad == true)
                                        {
                                            // The per-row video file number that ReadAVIFiles
                                            // later scans for its first and last positive values.
                                            stuff.aviFileIndex = int.Parse(matchResults[index.aviFile].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.AVIFileIndex.RemoveAt(ParsedData.AVIFileIndex.Count - 1);
                                            }
                                            ParsedData.AVIFileIndex.Add(stuff.aviFileIndex);
                                        }
                                    }
                                    if (index.aviSyncTime != -1)
                                    {
                                        if (ParsedData.AVIFilesLoad == true)
                                        {
                                            stuff.aviSyncTime = int.Parse(matchResults[index.aviSyncTime].Value);
                                            if (removeLastEntry == true)
                                            {
                                                ParsedData.AVISyncTime.RemoveAt(ParsedData.AVISyncTime.Count - 1);
                                            }
                                            ParsedData.AVISyncTime.Add(stuff.aviSyncTime);
                                        }
                                    }


                                    // Each CAN channel gets exactly one value per accepted row,
                                    // NaN when the token cannot be read, so CAN lists keep the
                                    // same length as the other lists.
                                    if (ParsedData.CANLoad == true)
                                    {
                                        for (int i = 0; i < index.can.Count; i++)
                                        {
                                            if (index.can[i] != -1)
                                            {
                                                if (index.can[i] == index.CAN01Yaw
                                                 || index.can[i] == index.CAN01Latacc)
                                                {
                                                    // Yaw rate and latacc hold raw 16-bit counts: values
                                                    // above 32767 wrap to negative, count/500 scales to
                                                    // the range (100 for yaw, 2 for latacc), and the
                                                    // result is clamped. A yaw count of 65036 becomes
                                                    // -500, then -100; a latacc count of 250 gives 1.0;
                                                    // a yaw count of 1000 gives 200, clamped to 100.
                                                    integer_value = index.can[i] == index.CAN01Yaw ? 100 : 2;

                                                    // float.Parse throws on non-numeric text, unlike the
                                                    // TryParse path below, so a bad yaw or latacc token
                                                    // undoes the whole row.
                                                    double_value = float.Parse(matchResults[index.can[i]].Value);

                                                    if (double_value > 32767)
                                                    {
                                                        double_value = double_value - 65536;
                                                    }
                                                    double_value = (double_value / 500) * integer_value;

                                                    if (double_value > integer_value) double_value = integer_value;
                                                    if (double_value < -integer_value) double_value = -integer_value;

                                                    stuff.CAN[i] = (canData)double_value;
                                                }
                                                else if (float.TryParse(matchResults[index.can[i]].Value, out single_value))
                                                {
                                                    stuff.CAN[i] = (canData)single_value;
                                                }
                                                else if (matchResults[index.can[i]].Value.ToUpper() == "+INF")
                                                {
                                                    stuff.CAN[i] = (canData)double.PositiveInfinity;
                                                }
                                                else if (matchResults[index.can[i]].Value.ToUpper() == "-INF")
                                                {
                                                    stuff.CAN[i] = (canData)double.NegativeInfinity;
                                                }
                                                else
                                                {
                                                    stuff.CAN[i] = (canData)double.NaN;
                                                }
                                                
                                                // Same replacement as the other channels when the
                                                // row repeats the previous time.
                                                if (removeLastEntry == true)
                                                {
                                                    ParsedData.CAN[i].Data.RemoveAt(ParsedData.CAN[i].Data.Count - 1);
                                                }
                                                ParsedData.CAN[i].Data.Add(stuff.CAN[i]);
                                            }
                                        }
                                    }
                                    // Counted only for rows that pass the token-count test and are
                                    // not skipped as having no fix.
                                    ParsedData.FileDetails.LineCount++;
                                }
                            }
                            
                        }
                        catch (Exception) { CheckLineCount(); }
                        // Read outside the inner try, so a bad row costs only that row.
                        line = reader.ReadLine();
                        matchResults = null;
                    }
                }
            }
            catch (System.OutOfMemoryException)
            {
                // Out of memory stops the whole read with a message box; rows already stored are
                // kept, and the culture is still reset below.
                MessageBox.Show(Resources.OutOfMemoryExceptionErrorLoadingFile);
            }
            catch (Exception) { CheckLineCount(); }
            regexObj = null;
            // Runs after any outcome of the loop, because both catches fall through to here.
            CheckCulture.ResetDefaultCulture();
        }

        /// <summary>
        /// Removes the item at position LineCount from every list longer than LineCount, which
        /// undoes a row that failed part way. Net of any duplicate-time removals, a row adds at
        /// most one item per list before LineCount rises, so one removal per list brings the
        /// lengths back to match. CAN lists are checked only when CANLoad is set.
        /// </summary>
        private void CheckLineCount()
        {
            // Loop through all channels reported in the file, even if they aren't loaded to ensure they all have the same
            // number of elements.
            if (ParsedData.Satellites != null && ParsedData.Satellites.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.Satellites.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.BrakeTrigger != null && ParsedData.BrakeTrigger.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.BrakeTrigger.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.WAVFile != null && ParsedData.WAVFile.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.WAVFile.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.DGPS != null && ParsedData.DGPS.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.DGPS.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.RTK != null && ParsedData.RTK.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.RTK.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.UTCTime != null && ParsedData.UTCTime.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.UTCTime.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.SpeedKmh != null && ParsedData.SpeedKmh.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.SpeedKmh.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.LatitudeY_minutes != null && ParsedData.LatitudeY_minutes.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.LatitudeY_minutes.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.LongitudeX_minutes != null && ParsedData.LongitudeX_minutes.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.LongitudeX_minutes.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.SpeedQualityKmh != null && ParsedData.SpeedQualityKmh.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.SpeedQualityKmh.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.Heading != null && ParsedData.Heading.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.Heading.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.HeightM != null && ParsedData.HeightM.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.HeightM.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.VerticalVelocityKmh != null && ParsedData.VerticalVelocityKmh.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.VerticalVelocityKmh.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.TriggerEventTime != null && ParsedData.TriggerEventTime.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.TriggerEventTime.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.GPSSatellites != null && ParsedData.GPSSatellites.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.GPSSatellites.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.GlonassSatellites != null && ParsedData.GlonassSatellites.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.GlonassSatellites.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.GPSLongAcc != null && ParsedData.GPSLongAcc.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.GPSLongAcc.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.GPSLatAcc != null && ParsedData.GPSLatAcc.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.GPSLatAcc.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.SolutionType != null && ParsedData.SolutionType.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.SolutionType.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.AVIFileIndex != null && ParsedData.AVIFileIndex.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.AVIFileIndex.RemoveAt(ParsedData.FileDetails.LineCount);
            }
            if (ParsedData.AVISyncTime != null && ParsedData.AVISyncTime.Count > ParsedData.FileDetails.LineCount)
            {
                ParsedData.AVISyncTime.RemoveAt(ParsedData.FileDetails.LineCount);
            }

            if (ParsedData.CANLoad == true && ParsedData.CAN != null)
            {
                for (int i = 0; i < index.can.Count; i++)
                {
                    if (ParsedData.CAN[i].Data != null && ParsedData.CAN[i].Data.Count > ParsedData.FileDetails.LineCount)
                    {
                        ParsedData.CAN[i].Data.RemoveAt(ParsedData.FileDetails.LineCount);
                    }
                }
            }
        }
        
        public void Save(object sender, DoWorkEventArgs e)
        {
            for (int i = 0; i < 10; i++)
            {
                bw.ReportProgress(i);
                Thread.Sleep(1000);
            }
        }
    }
}

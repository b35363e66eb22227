/*
 * Static helpers for a logged data format, in three parts: starting a background read of a file's
 * video file names, deciding whether a data file needs a config file for parsing, and exporting to
 * CSV. The read request goes to one shared worker; a request that arrives while the worker is busy
 * is held in two shared fields and the running job is asked to cancel. CSV export has two paths.
 * One writes a sequence of samples, with a header taken from the first sample and values formatted
 * in fixed standard units. The other writes several parsed files side by side under bracketed
 * section lines. Both paths write values through AppendString, whose quoting choice is computed
 * once and cached in a static field.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class MelmevoDataFile
    {
        #region Read Avi Files

        /// <summary>
        /// Starts reading the video file names for fileName on the shared background worker, or
        /// parks the request when the worker is busy. The callback gets the results; when the file
        /// does not exist it runs at once, on the calling thread, with a null first argument and an
        /// empty list.
        /// </summary>
        public static void ReadAviFiles(string fileName, Action<ReadAviFilesCompleteEventArgs> readElapsedTimeAndAviFileNamesComplete)
        {
            // The lock makes the busy check, the pending fields and the worker start one step, so
            // two callers cannot both start the worker or overwrite each other halfway.
            lock (readAviFilesLock)
            {
                if (ReadAviFilesWorker.IsBusy)
                {
                    // Only one pending request is kept: a later call made while the worker is
                    // still busy replaces the name and callback stored here.
                    nextReadAviFilesFileName = fileName;
                    nextReadAviFilesComplete = readElapsedTimeAndAviFileNamesComplete;
                    // CancelAsync only sets a cancellation request, so IsBusy normally stays true
                    // until the running job finishes. In that case this call returns with the
                    // request parked in the pending fields.
                    ReadAviFilesWorker.CancelAsync();
                    if (ReadAviFilesWorker.IsBusy)
                        return;
                }

                // Reaching here means this call's own request is about to be served, so any parked
                // request is cleared.
                nextReadAviFilesComplete = null;
                nextReadAviFilesFileName = null;

                // A null callback does nothing at all: no worker is started and no result is
                // reported.
                if (readElapsedTimeAndAviFileNamesComplete != null)
                {
                    // The results list starts empty and goes to the worker inside the args object.
                    if (System.IO.File.Exists(fileName))
                    {
                        ReadAviFilesWorker.RunWorkerAsync(new ReadAviFilesArgs(fileName, new List<string>(), readElapsedTimeAndAviFileNamesComplete));
                    }
                    else
                    {
                        readElapsedTimeAndAviFileNamesComplete(new ReadAviFilesCompleteEventArgs(null, new List<string>()));
                    }
                }
            }
        }

        #endregion

        #region Get Config File Needed

        /// <summary>
        /// Returns a config file path only for an existing file with the .vbo extension (any case)
        /// whose [comments] section has a line matching the Type pattern. Every other case,
        /// including a missing file, returns an empty string.
        /// </summary>
        public static string GetConfigFileRequiredForParsing(string fileName)
        {
            if (System.IO.File.Exists(fileName))
            {
                FileInfo fi = new FileInfo(fileName);
                if (string.Equals(fi.Extension, ".vbo", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the "[comments]" section is read. Each section returned holds its own
                    // lines, and all of them are searched.
                    List<File.Section> comments = ReadDataFileSection.ReadFileSection(fi, "[comments]");

                    // The pattern is anchored at both ends and is case-sensitive, so the whole
                    // line must match. Spaces around the colon are optional: "Type:..." and "Type
                    // : ..." both match, but a trailing space or a lower-case "type" does not.
                    Regex typeRegex = new Regex(@"^Type\s*:\s*HD Lite$");
                    // The directory search runs only after a match is found, so files without that
                    // comment line never touch the file system beyond reading the section.
                    if (comments.Any(s => s.Lines.Any(l => typeRegex.IsMatch(l))))
                        return FindConfigFileInDirectory(fi.Directory);
                }
            }

            return string.Empty;
        }

        #endregion

        #region CSV

        /// <summary>
        /// Runs the multi-file SaveToCsv on a new BackgroundWorker and reports the final path
        /// through saveComplete. The path is empty on failure. An exception thrown inside the save
        /// reaches the completed handler as e.Error rather than the caller.
        /// </summary>
        public static void SaveToCsvAsync(List<ParsedData> files, string saveFileName, Action<string> saveComplete, List<string> prefix = null, bool includeCalculatedChannels = false)
        {
            BackgroundWorker bw = new BackgroundWorker();
            // The extension is added here, before the lambdas capture saveFileName. That way the
            // existence check in the completed handler tests the same name that gets written.
            // SaveToCsv then sees ".CSV" already present and adds nothing. For example, "run1"
            // becomes "run1.CSV".
            if (!saveFileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase)) saveFileName += ".CSV";

            // Create the anonymous methods.
            DoWorkEventHandler worker = (s, e) =>
            {
                // This runs on a thread-pool thread, so files and prefix must not be changed by
                // the caller until saveComplete fires.
                SaveToCsv(files, saveFileName, prefix, includeCalculatedChannels);
            };
            bw.DoWork += worker;

            // This runs whether or not the work finished without error, so the path is passed on
            // only when no error occurred and the file exists.
            RunWorkerCompletedEventHandler completed = (s, e) =>
            {
                if (saveComplete != null) saveComplete(e.Error == null && System.IO.File.Exists(saveFileName) ? saveFileName : string.Empty);
            };
            bw.RunWorkerCompleted += completed;

            // The completed handler runs on the synchronization context captured here, if there is
            // one.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Writes samples as CSV rows and overwrites any existing file. The order is: optional
        /// free-text header, one column-header line built from the first sample, then one value
        /// line per sample. Column order is set only by the first sample, so every later sample
        /// must carry the same channels in the same order or its values shift under the wrong
        /// headings.
        /// </summary>
        public static void SaveToCsv(string saveFileName, string headerInformation, IEnumerable<Sample> samples, int? totalSampleCount = null, Action<double> ProgressCallBack = null,
            CultureInfo cultureTouse = null)
        {
            if (cultureTouse == null)
            {
                // The default culture decides both the list separator used between fields and the
                // number formatting of values.
                cultureTouse = new CultureInfo("en-GB"); // We want the English standards of a decimal being a full stop
            }

            // This overload adds a lower-case ".csv" extension, while the other two paths add
            // ".CSV".
            if (!saveFileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase)) saveFileName += ".csv";
            // Encoding.UTF8 makes StreamWriter write a byte-order mark at the start of the file.
            using (TextWriter tw = new StreamWriter(saveFileName, false, System.Text.Encoding.UTF8))
            {
                // When the header text is written, a line break always follows it, so it never
                // runs into the column-header line.
                if (!string.IsNullOrEmpty(headerInformation))
                {
                    tw.Write(headerInformation);
                    tw.WriteLine();        
                }

                // With an empty sequence no column-header line is written, and the file holds at
                // most the header text.
                bool first = true;
                int sampleNumber = 0;
                foreach (Sample sam in samples)
                {
                    if (first)
                    {                        
                        // The column headings come from the first sample only.
                        string headers = BuildHeaderStringForCsv(sam, cultureTouse);
                        tw.WriteLine(headers);
                        first = false;
                    }

                    // The value line is built in the same channel order as
                    // BuildHeaderStringForCsv, so the two methods must be changed together.
                    string channelValues = BuildValueStringForCsvInUserUnit(sam, cultureTouse);
                    tw.WriteLine(channelValues);

                    sampleNumber++;

                    //Calculate progress as a percentage
                    if (totalSampleCount.HasValue && ProgressCallBack != null)
                    {
                        // For example, sample 50 of a total of 200 gives (50 / 200.0) * 100 = 25.
                        // Casting to double first avoids integer division, which would report 0
                        // until the last sample. Progress is reported after each row.
                        double progress = (sampleNumber / (double)totalSampleCount.Value) * 100;
                        ProgressCallBack(progress);
                    }
                }
            }
        }

        /// <summary>
        /// Appends " (unit)" after a column name. For types the user can configure, the unit comes
        /// from the current FormatOptions setting. The two fixed time types get "minutes" and "s".
        /// </summary>
        private static void AppendUserUnitType(StringBuilder str, MelmevoChannel channel)
        {
            ChannelToUnitTypeConverter converter = new ChannelToUnitTypeConverter();
            // The converter is a general value converter, so the extra arguments are passed as
            // null. Its result is cast to the unit type that selects the suffix.
            ParameterUnitType type = (ParameterUnitType)converter.Convert(channel, null, null, null);

            switch (type)
            {
                case ParameterUnitType.Acceleration:
                    str.Append(" (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.Angle:
                    str.Append(" (" + FormatOptions.Instance.Angle.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.Distance:
                    str.Append(" (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.Mass:
                    str.Append(" (" + FormatOptions.Instance.Mass.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.Pressure:
                    str.Append(" (" + FormatOptions.Instance.Pressure.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.Sound:
                    str.Append(" (" + FormatOptions.Instance.Sound.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.Speed:
                    str.Append(" (" + FormatOptions.Instance.Speed.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.Temperature:
                    str.Append(" (" + FormatOptions.Instance.Temperature.Units.LocalisedString() + ")");
                    break;
                case ParameterUnitType.TimeAlwaysInMinutes:
                    str.Append(" (minutes)");
                    break;
                case ParameterUnitType.TimeAlwaysInSeconds:
                    str.Append(" (s)");
                    break;
                // Latitude, Longitude, IntegerDataWithoutUnit, TimeSeconds and any other type end
                // up here. They use the channel's own Units text, and an empty or null Units adds
                // no suffix at all.
                default:
                    if (!string.IsNullOrEmpty(channel.Units))
                        str.Append(" (" + channel.Units + ")");
                    break;
            }
        }

        /// <summary>
        /// Appends one channel value followed by the list separator. Each unit type is cast to its
        /// fixed unit type (for example speed to kilometres per hour) before formatting, so
        /// exported values do not depend on the user's display units.
        /// </summary>
        private static void AppendValueInUserUnit(StringBuilder str, MelmevoChannel channel, CultureInfo culture)
        {
            // NaN is written as the literal text "NaN" and skips the unit conversion entirely.
            if (double.IsNaN(channel.Value))
            {
                AppendString(str, "NaN", culture.TextInfo.ListSeparator);
            }
            else
            {

                // The same converter call as in AppendUserUnitType chooses the case, so a header
                // suffix and its value column come from the same unit type.
                ChannelToUnitTypeConverter converter = new ChannelToUnitTypeConverter();
                ParameterUnitType type = (ParameterUnitType)converter.Convert(channel, null, null, null);

                //We always want standard conversions of each type to lei for consistent export - the unit and data conversion nightmare!!!

                switch (type)
                {
                    case ParameterUnitType.Acceleration:
                        AppendString(str, ((AccelerationG)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Angle:
                        AppendString(str, ((AngleDegrees)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Distance:
                        AppendString(str, ((DistanceMetres)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Mass:
                        AppendString(str, ((MassKilogram)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Pressure:
                        AppendString(str, ((PressurePsi)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Sound:
                        AppendString(str, ((SoundDb)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Latitude:
                        AppendString(str, ((LatitudeMinutes)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Longitude:
                        AppendString(str, ((LongitudeMinutes)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Speed:
                        AppendString(str, ((SpeedKilometresPerHour)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.Temperature:
                        AppendString(str, ((TemperatureDegreeC)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.IntegerDataWithoutUnit:
                        AppendString(str, ((IntegerDataWithoutUnit)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.TimeAlwaysInMinutes:
                        AppendString(str, ((TimeAlwaysInMinutes)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                    case ParameterUnitType.TimeAlwaysInSeconds:

                        // Values outside the range a TimeSpan can hold (about ±9.22e11 seconds)
                        // skip the typed formatting and are written as the plain double in the
                        // given culture.
                        if (channel.Value >= TimeSpan.MinValue.TotalSeconds && channel.Value <= TimeSpan.MaxValue.TotalSeconds)
                        {
                            //We always want standard conversions
                            AppendString(str, ((TimeAlwaysInSeconds)channel.Value).ToString(culture), culture.TextInfo.ListSeparator);
                        }
                        else
                        {
                            AppendString(str, channel.Value.ToString(culture), culture.TextInfo.ListSeparator);
                        }
                        break;
                    case ParameterUnitType.TimeSeconds:
                        // Unlike the other cases, this value is formatted with
                        // TimeUnit.DecimalSeconds instead of the culture argument.
                        AppendString(str, ((TimeSeconds)channel.Value).ToString(TimeUnit.DecimalSeconds), culture.TextInfo.ListSeparator);
                        break;
                    // Any unit type not listed above is written as the raw double, formatted with
                    // the culture.
                    default:
                        AppendString(str, channel.Value.ToString(culture), culture.TextInfo.ListSeparator);
                        break;
                }

            }
        }

        /// <summary>
        /// Builds the header line in a fixed order: Time, Satellites, Speed, Heading, Latitude,
        /// Longitude, then every other standard channel in list order, then CAN channels that have
        /// a name. Each part appears only if the sample has that channel.
        /// </summary>
        private static string BuildHeaderStringForCsv(Sample sample, CultureInfo culture)
        {
            StringBuilder str = new StringBuilder(string.Empty);

            // The six leading columns are looked up by channel type, so their position in the
            // sample's list does not change the column order.
            if (sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Time))
            {
                str.Append(VBoxChannel.Time.LocalisedString());
            }
            if (sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Satellites))
            {
                // A separator goes in only when something is already written, so the header line
                // has no leading or trailing separator. The header parts are not passed through
                // AppendString and are never quoted.
                if (str.Length != 0) str.Append(culture.TextInfo.ListSeparator);
                str.Append(VBoxChannel.Satellites.LocalisedString());
            }
            if (sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Speed))
            {
                if (str.Length != 0) str.Append(culture.TextInfo.ListSeparator);
                str.Append(VBoxChannel.Speed.LocalisedString());
                AppendUserUnitType(str, sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed));
            }
            if (sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Heading))
            {
                if (str.Length != 0) str.Append(culture.TextInfo.ListSeparator);
                str.Append(VBoxChannel.Heading.LocalisedString());
                AppendUserUnitType(str, sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading));
            }
            if (sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Latitude))
            {
                if (str.Length != 0) str.Append(culture.TextInfo.ListSeparator);
                str.Append(VBoxChannel.Latitude.LocalisedString());
            }
            if (sample.StandardChannels.Channels.Any(c => c.StandardChannel == VBoxChannel.Longitude))
            {
                if (str.Length != 0) str.Append(culture.TextInfo.ListSeparator);
                str.Append(VBoxChannel.Longitude.LocalisedString());
            }

            // This mask holds the six channels already written above. Any channel whose flag
            // overlaps it is skipped in the loop, so none of them appears twice.
            const VBoxChannel ignoreMask = VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Heading;
            foreach (MelmevoChannel channel in sample.StandardChannels.Channels)
            {
                if ((channel.StandardChannel & ignoreMask) == 0)
                {
                    if (str.Length != 0) str.Append(culture.TextInfo.ListSeparator);
                    str.Append(channel.StandardChannel.LocalisedString());
                    AppendUserUnitType(str, channel);
                }
            }

            // Unnamed CAN channels are left out here and also in BuildValueStringForCsvInUserUnit,
            // which keeps the column counts equal.
            foreach (MelmevoChannel channel in sample.CanChannels.Channels)
            {
                if (!string.IsNullOrEmpty(channel.Name))
                {
                    if (str.Length != 0) str.Append(culture.TextInfo.ListSeparator);
                    str.Append(channel.Name);
                    AppendUserUnitType(str, channel);
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Builds one value line in the same column order as BuildHeaderStringForCsv.
        /// AppendValueInUserUnit follows each value with a separator, so one trailing separator is
        /// removed at the end.
        /// </summary>
        private static string BuildValueStringForCsvInUserUnit(Sample sample, CultureInfo culture)
        {
            StringBuilder str = new StringBuilder(string.Empty);

            // If a sample lacks a channel that the first sample had, its column is skipped here,
            // and every value after it moves one column left.
            MelmevoChannel channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Time);
            if (channel != null) AppendValueInUserUnit(str, channel, culture);
            channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Satellites);
            if (channel != null) AppendValueInUserUnit(str, channel, culture);
            channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Speed);
            if (channel != null) AppendValueInUserUnit(str, channel, culture);
            channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Heading);
            if (channel != null) AppendValueInUserUnit(str, channel, culture);
            channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Latitude);
            if (channel != null) AppendValueInUserUnit(str, channel, culture);
            channel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == VBoxChannel.Longitude);
            if (channel != null) AppendValueInUserUnit(str, channel, culture);

            // This must stay the same as the mask in BuildHeaderStringForCsv, or header and value
            // columns fall out of step.
            const VBoxChannel ignoreMask = VBoxChannel.Satellites | VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Heading;

            foreach (MelmevoChannel c in sample.StandardChannels.Channels)
            {
                if ((c.StandardChannel & ignoreMask) == 0)
                {
                    AppendValueInUserUnit(str, c, culture);
                }
            }

            foreach (MelmevoChannel c in sample.CanChannels.Channels)
            {
                if (!string.IsNullOrEmpty(c.Name))
                {
                    AppendValueInUserUnit(str, c, culture);
                }
            }

            string result = str.ToString();
            //If last character is a comma or has a comma at the end, remove it
            if (result.EndsWith(culture.TextInfo.ListSeparator))
            {
                // For example, with separator "," the text "12.5,8,90.1," becomes "12.5,8,90.1".
                // When values are quoted, the trailing separator still follows the closing quote,
                // so it is removed the same way.
                result = result.Substring(0, result.Length - culture.TextInfo.ListSeparator.Length);
            }
            return result;
        }

        /// <summary>
        /// Writes several parsed files into one CSV in three steps that must stay in this order:
        /// the [Files] and [Information] lines, then [Unit] and [Column name], then the data rows.
        /// </summary>
        public static void SaveToCsv(List<ParsedData> files, string saveFileName, List<string> prefix = null, bool includeCalculatedChannels = false)
        {
            if (!saveFileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase)) saveFileName += ".CSV";
            using (TextWriter tw = new StreamWriter(saveFileName, false, System.Text.Encoding.UTF8))
            {
                // These steps write in turn to the same writer, and the using block closes the
                // file only after all three are done.
                WriteCsvFileInformation(tw, files);
                WriteCsvFileColumnHeaders(tw, files, prefix, includeCalculatedChannels);
                WriteCsvFileData(tw, files, includeCalculatedChannels);
            }
        }

        /// <summary>
        /// Appends value and then delim. The value is wrapped in double quotes when the current UI
        /// culture's decimal separator equals the delimiter. For example, with decimal "," and
        /// delimiter ",", the value 12,5 is written as "12,5", with quotes.
        /// </summary>
        private static void AppendString(StringBuilder sb, string value, string delim)
        {
            // needQuotes is static and set only on the first call. Every later call reuses that
            // answer, even if it passes a different delimiter or the UI culture has changed since.
            if(!needQuotes.HasValue)
            {
                // The check uses the thread's UI culture. SaveToCsv with samples may pass a
                // different culture, so the quoting choice and the separator can come from
                // different cultures.
                needQuotes = Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberDecimalSeparator == delim;
            }

            if (needQuotes.Value)
            {
                value = string.Format("\"{0}\"", value);
            }                
            sb.Append(value);
            sb.Append(delim);
        }

        /// <summary>
        /// Writes two section lines, each followed by one line that joins a field of every file
        /// with " - ". An empty file list still writes both section lines, each followed by an
        /// empty line.
        /// </summary>
        private static void WriteCsvFileInformation(TextWriter writer, List<ParsedData> files)
        {
            writer.WriteLine("[Files]");
            for (int i = 0; i < files.Count; i++)
            {
                // Only the file name is written, not its directory.
                writer.Write(files[i].Details.TheFile.Name);
                if (i < files.Count - 1) writer.Write(" - ");
            }
            writer.WriteLine();

            //Information Section
            writer.WriteLine("[Information]");
            for (int i = 0; i < files.Count; i++)
            {
                // The creation time is written through TextWriter.Write(object), so its format
                // follows the writer's format provider and is not fixed.
                writer.Write(files[i].Details.CreationDateTime);
                if (i < files.Count - 1) writer.Write(" - ");
            }
            writer.WriteLine();
        }

        /// <summary>
        /// Collects units and column names for every file in the same pass, so the n-th unit
        /// belongs to the n-th column name. It then writes the [Unit] section before [Column name].
        /// </summary>
        private static void WriteCsvFileColumnHeaders(TextWriter writer, List<ParsedData> files, List<string> prefix, bool includeCalculatedChannels = false)
        {
            //Column Headers
            //-------------------
            StringBuilder columns = new StringBuilder();
            StringBuilder units = new StringBuilder();

            // With no prefix list given, a new list is made with room for one entry per file.
            if (prefix == null) prefix = new List<string>(files.Count);
            // files.Count empty entries are always added, including to a list the caller passed
            // in. That list is changed, and the added entries come after the caller's own, so
            // caller prefixes at indexes 0 to n-1 are still the ones used.
            for (int i = 0; i < files.Count; i++) prefix.Add(string.Empty);

            // For each file the columns go standard, then CAN, then calculated. WriteCsvFileData
            // must produce values in the same order.
            for (int iFile = 0; iFile < files.Count; iFile++)
            {
                //Standard Channels
                //-------------------
                GetStandardChannelsHeader(files[iFile], includeCalculatedChannels, columns, units, prefix[iFile]);

                //Can Channels
                //------------------
                GetCanChannelsHeader(files[iFile], columns, units, prefix[iFile]);

                //Calculated Channels
                //--------------------
                if (includeCalculatedChannels) GetCalculatedChannelsHeader(files[iFile], columns, units, prefix[iFile]);
            }

            writer.WriteLine("[Unit]");
            // The last character is dropped to remove the final separator, which assumes a
            // one-character separator. At least one column is needed: with none, the length passed
            // to Substring is -1 and it throws ArgumentOutOfRangeException.
            writer.WriteLine(units.ToString().Substring(0, units.ToString().Length - 1));
            writer.WriteLine("[Column name]");
            writer.WriteLine(columns.ToString().Substring(0, columns.ToString().Length - 1));
        }

        /// <summary>
        /// Adds a column and a unit for each calculated series the file has, in a fixed order. A
        /// null CalculatedData adds nothing.
        /// </summary>
        private static void GetCalculatedChannelsHeader(ParsedData file, StringBuilder columnList, StringBuilder unitList, string prefix = "")
        {
            // Each series is checked on its own, so a file can add anywhere from zero to five
            // calculated columns.
            if (file.CalculatedData != null)
            {
                if (file.CalculatedData.DistanceMetres != null)
                {
                    // The prefix is joined directly to the column name, for example "A_" +
                    // "Distance" gives "A_Distance". Both lists use the UI culture's list
                    // separator.
                    AppendString(columnList, prefix + "Distance", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                    AppendString(unitList, FormatOptions.Instance.Distance.Units.LocalisedString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }

                if (file.CalculatedData.ElapsedTimeSeconds != null)
                {
                    AppendString(columnList, prefix + "ElapsedTimeInSeconds", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                    AppendString(unitList, "s", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }

                if (file.CalculatedData.CombinedAcceleration != null)
                {
                    AppendString(columnList, prefix + "CombinedAcceleration", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                    AppendString(unitList, FormatOptions.Instance.Acceleration.Units.LocalisedString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }

                if (file.CalculatedData.LateralAcceleration != null)
                {
                    AppendString(columnList, prefix + "LateralAcceleration", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                    AppendString(unitList, FormatOptions.Instance.Acceleration.Units.LocalisedString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }

                if (file.CalculatedData.LongitudinalAcceleration != null)
                {
                    AppendString(columnList, prefix + "LongitudinalAcceleration", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                    AppendString(unitList, FormatOptions.Instance.Acceleration.Units.LocalisedString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }
        }

        /// <summary>
        /// Collects the standard channels present in the file as a flag set, then passes it to the
        /// flag-based overload, which writes the names and units.
        /// </summary>
        private static void GetStandardChannelsHeader(ParsedData file, bool includeCalculatedChannels, StringBuilder columnList, StringBuilder unitList, string prefix = "")
        {
            // The flags are combined with OR, so the order of the statements below does not change
            // the result.
            VBoxChannel channelsToInclude = VBoxChannel.None;

            //Base channels
            //-------------------
            if (file.Data.Satellites != null) channelsToInclude |= VBoxChannel.Satellites;

            //Include extended output of sat data if requested
            //---------------------------------------
            if (includeCalculatedChannels)
            {
                // These four channels are added only when calculated channels are requested, so
                // one flag controls both these extra columns and the calculated ones.
                if (file.Data.BrakeTrigger != null) channelsToInclude |= VBoxChannel.BrakeTrigger;
                if (file.Data.Dgps != null) channelsToInclude |= VBoxChannel.Dgps;
                if (file.Data.DualAntenna != null) channelsToInclude |= VBoxChannel.DualAntenna;
                if (file.Data.WavFile != null) channelsToInclude |= VBoxChannel.WavFileIndex;
            }

            //Rest of the channels
            //------------------------------
            if (file.Data.UtcTime != null) channelsToInclude |= VBoxChannel.Time;
            // Each channel is included when its data series is non-null.
            if (file.Data.LatitudeMinutes != null) channelsToInclude |= VBoxChannel.Latitude;
            if (file.Data.LongitudeMinutes != null) channelsToInclude |= VBoxChannel.Longitude;
            if (file.Data.SpeedKilometresPerHour != null) channelsToInclude |= VBoxChannel.Speed;
            if (file.Data.Heading != null) channelsToInclude |= VBoxChannel.Heading;
            if (file.Data.HeightMetres != null) channelsToInclude |= VBoxChannel.Height;
            if (file.Data.VerticalVelocityKilometresPerHour != null) channelsToInclude |= VBoxChannel.VerticalVelocity;
            if (file.Data.SolutionType != null) channelsToInclude |= VBoxChannel.SolutionType;
            if (file.Data.SpeedQualityKilometresPerHour != null) channelsToInclude |= VBoxChannel.SpeedQuality;
            if (file.Data.TriggerEventTimeSeconds != null) channelsToInclude |= VBoxChannel.TriggerTimeSec;
            if (file.Data.GpsSatellites != null) channelsToInclude |= VBoxChannel.GpsSatellites;
            if (file.Data.GlonassSatellites != null) channelsToInclude |= VBoxChannel.GlonassSatellites;
            if (file.Data.GpsLongitudinalAcceleration != null) channelsToInclude |= VBoxChannel.LongAccelerationG;
            if (file.Data.GpsLateralAcceleration != null) channelsToInclude |= VBoxChannel.LatAccelerationG;

            // A null AviFiles adds neither video column. Each of its two parts adds its own
            // column.
            if (file.Data.AviFiles != null)
            {
                if (file.Data.AviFiles.FileIndex != null)
                    channelsToInclude |= VBoxChannel.VideoFileName;
                if (file.Data.AviFiles.SyncTime != null)
                    channelsToInclude |= VBoxChannel.VideoSyncTime;
            }

            // This call goes to the overload that takes the flag set instead of a ParsedData.
            GetStandardChannelsHeader(channelsToInclude, columnList, unitList, prefix);
        }
        #endregion
    }
}

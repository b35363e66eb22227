/*
 * Reads a comma-separated log file and exposes it as a mergeable input file.
 * PopulateAvailableChannels scans the whole file once, on construction or after deserialization.
 * The first line that names a known channel becomes the header, an optional units row may follow,
 * and the data rows after it give the start time, end time and log rate. The header scan fills two
 * parallel lists, availableChannels and channelColumns, which map each kept CSV column to a
 * channel; the property getters and the Samples iterator both rely on them. Samples reads the file
 * again on every enumeration and yields one Sample per numeric row.
 */
namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile.File;
    using Melmevo.Utilities;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;

    [DataContract]
    [CLSCompliant(false)]
    public class CsvFile : MergeableFileBase
    {
        /// <summary>
        /// Static, so it is read once from the culture of the thread that first uses the type. It
        /// is used both to detect a fraction in time text and to pad that text.
        /// </summary>
        private static string numberDecimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        /// <summary>
        /// One entry per kept header column, in column order. Recognised columns carry their
        /// VBoxChannel and an empty name; other columns carry VBoxChannel.None and their header
        /// text as the name.
        /// </summary>
        private List<MelmevoChannel> availableChannels;
        /// <summary>
        /// Parallel to availableChannels: element i is the raw CSV column index of
        /// availableChannels[i]. IndexOf on this list maps a split field back to its channel, or to
        /// -1 when the column was dropped.
        /// </summary>
        private List<int> channelColumns;
        /// <summary>
        /// Stays -1 until a Time header is found; data rows are rejected while it is -1.
        /// </summary>
        private int utcTimeColIndex = -1;
        private List<CanChannel> availableCanChannels;
        private TimeSeconds? startUtcTime;
        private TimeSeconds? endUtcTime;
        /// <summary>
        /// Stays 0 until a second data row is seen.
        /// </summary>
        private double logRate;
        private string timeRange;
        /// <summary>
        /// Lazily cached OR of the standard channel flags; null until AvailableChannels is first
        /// read.
        /// </summary>
        private VBoxChannel? availableStandardChannels;

        public CsvFile(string csvFileName)
            : base(csvFileName)
        {
            this.availableChannels = new List<MelmevoChannel>();

            // When the file is absent, the channel list stays empty, so HasData is false and no
            // times or range are set.
            if (File.Exists(this.FileName))
            {
                this.PopulateAvailableChannels();
            }
        }

        // Validate the file as it's loaded
        private void PopulateAvailableChannels()
        {
            this.channelColumns = new List<int>();
            using (var sampleReader = new StreamReader(this.FileName))
            {
                var nextLine = sampleReader.ReadLine();
                bool headerRowLoaded = false, unitsRowLoaded = false, convertedToDouble = true;

                while (nextLine != null)
                {
                    // Header phase. A line with commas that matches no channel name leaves
                    // headerRowLoaded false, so the next line is tried as the header instead.
                    if (!headerRowLoaded)
                    {
                        // A non-blank line without any comma means the file is not CSV; blank
                        // lines are skipped.
                        if (!string.IsNullOrEmpty(nextLine.Trim()) && !nextLine.Contains(","))
                        {
                            throw new Exception(Properties.Resources.CsvWrongFileFormat);
                        }

                        if (nextLine.Contains(","))
                        {
                            var headerValues = nextLine.Split(new[] { ',' });
                            var colIndex = -1;
                            foreach (var item in headerValues)
                            {
                                colIndex++;
                                // Empty header cells get no channel, so their column index never
                                // enters channelColumns and their data is skipped.
                                if (!string.IsNullOrEmpty(item))
                                {
                                    bool channelMatch = false;
                                    foreach (VBoxChannel channelType in Enum.GetValues(typeof(VBoxChannel)))
                                    {
                                        // Replace space and _ and then trim it via expression inside the if statement (two passes)
                                        // Compare ignoring spaces
                                        if (channelType.ToString().ToLower() == item.Replace(" ", string.Empty).Trim().ToLower()
                                            || channelType.ToString().ToLower() == item.Replace(" ", string.Empty).Replace("_", string.Empty).Trim().ToLower())
                                        {
                                            // Only the first column for each standard channel is
                                            // taken as that channel. A repeat leaves channelMatch
                                            // false, so once the header is loaded it is kept as a
                                            // custom column named by its header text.
                                            if (!this.availableChannels.Any(d => d.StandardChannel == channelType))
                                            {
                                                headerRowLoaded = true;
                                                channelMatch = true;
                                                this.availableChannels.Add(new MelmevoChannel(string.Empty, 0, channelType));
                                                this.channelColumns.Add(colIndex);

                                                if (channelType == VBoxChannel.Time)
                                                {
                                                    this.utcTimeColIndex = colIndex;
                                                }
                                            }
                                        }
                                    }

                                    // Custom columns are kept only after the first recognised name
                                    // in the row. For "Foo,Time,Bar", where Foo and Bar match no
                                    // channel, Foo is dropped, Time maps to column 1 and Bar
                                    // becomes a custom column 2, so channelColumns is [1, 2].
                                    if (headerRowLoaded && !channelMatch)
                                    {
                                        this.availableChannels.Add(new MelmevoChannel(item, 0, VBoxChannel.None));
                                        this.channelColumns.Add(colIndex);
                                    }
                                }
                            }
                        }
                    }
                    else if (headerRowLoaded && !unitsRowLoaded)
                    {
                        // The line after the header is tested as a units row; a blank line here
                        // also counts as one and is consumed.
                        if (!string.IsNullOrEmpty(nextLine.Trim()) && !nextLine.Contains(","))
                        {
                            throw new Exception(Properties.Resources.CsvWrongFileFormat);
                        }

                        if (nextLine.Contains(","))
                        {
                            string[] unitsRow = nextLine.Split(new[] { ',' });
                            int rawColumn = 0;
                            foreach (var item in unitsRow)
                            {
                                // Each unit field belongs to the channel of its header column;
                                // fields under no channel are ignored.
                                int index = this.channelColumns.IndexOf(rawColumn++);
                                // Empty unit cells leave that channel's units unchanged.
                                if (!string.IsNullOrEmpty(item))
                                {
                                    double parsedVal = 0.0;
                                    // try to convert value to double - if succeed nothing should be placed in units
                                    if (double.TryParse(item, out parsedVal))
                                    {
                                        // A numeric field means the line is data, not units. The
                                        // scan stops here, and any units already set from earlier
                                        // fields are cleared below.
                                        convertedToDouble = false;
                                        break;
                                    }

                                    // Units are stored only for custom columns; standard channels
                                    // carry none.
                                    if (index != -1 && this.availableChannels[index].StandardChannel == VBoxChannel.None)
                                    {
                                        this.availableChannels[index].Units = item;
                                    }
                                }
                            }
                        }

                        unitsRowLoaded = true;
                        if (!convertedToDouble)
                        {
                            foreach (var channel in this.availableChannels)
                            {
                                if (channel.StandardChannel == VBoxChannel.None)
                                {
                                    channel.Units = string.Empty;
                                }
                            }

                            // The line holds data, so handle it again as a data row
                            continue;
                        }
                    }
                    else if (headerRowLoaded & unitsRowLoaded)
                    {
                        // The Time column is required. The first line after the units row that
                        // reaches this branch fails when no Time header was found, including a
                        // data line handed back from the units branch.
                        if (this.utcTimeColIndex == -1)
                        {
                            throw new Exception(Properties.Resources.CsvWrongFileFormat);
                        }

                        // Blank lines and lines without a comma are ignored between data rows.
                        if (!string.IsNullOrEmpty(nextLine) && nextLine.Contains(","))
                        {
                            var line = nextLine.Split(new[] { ',' });
                            TimeSeconds lineTime;
                            try
                            {
                                // A row too short to reach the time column throws here as well, so
                                // it is reported as the same format error as unparsable time text.
                                lineTime = this.ConvertTimeStringToUtc(line[this.utcTimeColIndex]);
                            }
                            catch
                            {
                                throw new Exception(Properties.Resources.CsvWrongFileFormat);
                            }

                            // The first data row fixes the start time.
                            if (!this.startUtcTime.HasValue)
                            {
                                this.startUtcTime = lineTime;
                            }
                            else
                            {
                                // The rate comes only from the first two rows: times 10.00 and
                                // 10.05 give 1 / 0.05 = 20 Hz. Later changes in spacing are not
                                // reflected.
                                if (this.logRate == 0)
                                {
                                    this.logRate = 1 / ((double)lineTime - (double)this.startUtcTime.Value);
                                }
                            }

                            // Updated on every data row, so it ends as the time of the last data
                            // row.
                            this.endUtcTime = lineTime;
                        }
                    }

                    nextLine = sampleReader.ReadLine();
                }
            }

            // Setting the time range
            if (this.StartUtcTime.HasValue)
            {
                // Set only when at least one data row was read; otherwise TimeRange stays null.
                this.timeRange = this.StartUtcTime.Value.ToString(TimeUnit.Long) + "-" + this.EndUtcTime.Value.ToString(TimeUnit.Long);
            }
        }

        /// <summary>
        /// Converts hhmmss[.fff] text in the current culture into seconds of the day. For "93015.5"
        /// with a '.' separator, the text is padded to "093015.5" and gives 9*3600 + 30*60 + 15.5 =
        /// 34215.5.
        /// </summary>
        private TimeSeconds ConvertTimeStringToUtc(string timeVal)
        {
            string hhmmss = timeVal;

            // Ensure there is a decimal separator in the file - were added when converted by pad_left below due to the char count
            if (hhmmss.IndexOf(numberDecimalSeparator) == -1)
            {
                hhmmss += numberDecimalSeparator + "00";
            }

            // Pads zeros on the left until six digits come before the separator: "5.00" becomes
            // "000005.00", which is 5 seconds.
            while (hhmmss.IndexOf(numberDecimalSeparator) < 6)
            {
                hhmmss = "0" + hhmmss;
            }

            // Hours come from characters 0–1 and minutes from 2–3; the rest, including any
            // fraction, is seconds. For "120000.00" this gives 43200.
            return (TimeSeconds)(double.Parse(hhmmss.Substring(0, 2)) * 3600 + double.Parse(hhmmss.Substring(2, 2)) * 60 + double.Parse(hhmmss.Substring(4)));
        }

        /// <summary>
        /// The data-contract serializer builds the object without running the constructor, and only
        /// the base file name is serialized. The channel list is therefore recreated here and the
        /// file read again.
        /// </summary>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            this.availableChannels = new List<MelmevoChannel>();
            if (!string.IsNullOrEmpty(this.FileName) && File.Exists(this.FileName))
            {
                this.PopulateAvailableChannels();
            }
        }

        public override VBoxChannel AvailableChannels
        {
            get
            {
                // Computed on first read and then cached; later changes to availableChannels do
                // not refresh it.
                if (!this.availableStandardChannels.HasValue && this.availableChannels != null)
                {
                    var channel = VBoxChannel.None;
                    foreach (var item in this.availableChannels)
                    {
                        if (item.StandardChannel != VBoxChannel.None)
                        {
                            // Flags are OR-ed, so the result holds every standard channel found in
                            // the header.
                            channel |= item.StandardChannel;
                        }
                    }

                    this.availableStandardChannels = channel;
                }

                return this.availableStandardChannels.Value;
            }
        }

        public override string TimeRange
        {
            get
            {
                // Null when the file had no data rows.
                return this.timeRange;
            }
        }

        public override string Display
        {
            get
            {
                // Returns the text after the last backslash, or the whole name when there is none,
                // since -1 + 1 = 0.
                return this.FileName.Substring(this.FileName.LastIndexOf(@"\") + 1);
            }
        }

        public override bool HasData
        {
            get
            {
                // True when any column was mapped, even if the file has no data rows.
                return this.availableChannels != null && this.availableChannels.Count != 0;
            }
        }

        public override List<CanChannel> AvailableCanChannels
        {
            get
            {
                if (this.availableCanChannels == null && this.availableChannels != null)
                {
                    // Custom columns are projected once to name-and-units pairs and cached.
                    this.availableCanChannels = this.availableChannels.Where(c => c.StandardChannel == VBoxChannel.None).Select(d => new CanChannel(d.Name, d.Units)).ToList();
                }

                return this.availableCanChannels;
            }
        }

        public override TimeSeconds? StartUtcTime
        {
            get
            {
                return this.startUtcTime;
            }
        }

        public override TimeSeconds? EndUtcTime
        {
            get
            {
                return this.endUtcTime;
            }
        }

        public override double LogRateHz
        {
            get
            {
                // 0 when the file has fewer than two data rows.
                return this.logRate;
            }
        }

        /// <summary>
        /// Gets a sample list as key-value channel pairs with channel name and value. It skips file headers and units and proceed only with the data captured.
        /// </summary>
        public override IEnumerable<Sample> Samples
        {
            get
            {
                // The file is opened again each time the sequence is enumerated, and the reader
                // stays open across yields.
                StreamReader samplesReader = new StreamReader(this.FileName);
                var nextLine = samplesReader.ReadLine();

                // Header and units lines go through the same parsing. Their first field is not
                // numeric, so they add no channels and yield no sample.
                while (nextLine != null)
                {
                    var sampleDataChannels = new StandardChannels();
                    var eachSampleCanChannels = new CanChannels();
                    // The calculated-channel list is always empty for CSV samples.
                    var calculations = new CalculatedChannels();

                    sampleDataChannels.Channels = new List<MelmevoChannel>();
                    eachSampleCanChannels.Channels = new List<MelmevoChannel>();
                    calculations.Channels = new List<MelmevoChannel>();

                    if (nextLine.Contains(","))
                    {
                        var sampleValue = nextLine.Split(new[] { ',' });
                        var columnId = 0;
                        var rawColumn = 0;
                        double parsedVal = 0;

                        foreach (string sampleVal in sampleValue)
                        {
                            // Parsing stops at the first non-numeric or empty field, so every
                            // field to its right is dropped for that row.
                            if (!double.TryParse(sampleVal, out parsedVal))
                            {
                                break;
                            }

                            // rawColumn advances only for parsed fields, so it matches the split
                            // position until the break.
                            columnId = this.channelColumns.IndexOf(rawColumn++);
                            if (columnId == -1)
                            {
                                continue;
                            }

                            if (this.availableChannels[columnId].StandardChannel != VBoxChannel.None)
                            {
                                // The time field is converted again from its hhmmss text, because
                                // the plain parse would read "093015.5" as 93015.5.
                                if (this.availableChannels[columnId].StandardChannel == VBoxChannel.Time)
                                {
                                    parsedVal = (double)this.ConvertTimeStringToUtc(sampleVal);
                                }

                                sampleDataChannels.Channels.Add(new MelmevoChannel(string.Empty, parsedVal, this.availableChannels[columnId].StandardChannel));
                            }
                            else
                            {
                                // Custom columns become named values with the units read from the
                                // units row.
                                eachSampleCanChannels.Channels.Add(new MelmevoChannel(this.availableChannels[columnId].Name, parsedVal, this.availableChannels[columnId].Units));
                            }
                        }
                    }

                    // Lines that produce no channel values, such as header, units or blank lines,
                    // yield nothing.
                    if (sampleDataChannels.Channels.Count != 0 || eachSampleCanChannels.Channels.Count != 0)
                    {
                        yield return new Sample(sampleDataChannels, calculations, eachSampleCanChannels);
                    }

                    nextLine = samplesReader.ReadLine();
                }

                samplesReader.Close();
            }
        }
    }
}

/*
 * Aligns logged samples with video using VBO files the user picks. Each incoming sample gets a
 * video file index and a video sync time, taken from or derived from the VBO samples around its
 * GPS time. Two lazily built commands add and remove files; each change raises notifications and
 * calls OutgoingDataChanged. UpdateOutgoingData reads the leap-second offset from the data's
 * comments, assigns AVI names to the details or to multi-file entries, builds the time range text
 * and advertises the two video channels. DoWork streams the samples using the same time-ordered
 * file list and the LeapSeconds setting.
 */
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.VBoxFileProcessor.VideoSyncPlugin.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace Melmevo.VBoxFileProcessor.VideoSyncPlugin
{
    /// <summary>
    /// Shares ProductIdentifier "AAS" with the view's plugin UI attribute and needs no
    /// registration, as PluginRequiresMainSoftwareRegistration also reports.
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAS", ProductName = "Video Sync", RequiresRegistration = false)]
    [DataContract]
    [CLSCompliant(false)]
    public class VideoSyncPluginViewModel : VBoxFileProcessorPluginBase
    {
        #region Fields
        /// <summary>
        /// Together with the suffix, this marks a comment line such as "GPS Time offset by 18
        /// seconds"; the text between the two is parsed as the offset.
        /// </summary>
        private const string LeapSecondsCommentSectionPrefix = "GPS Time offset by";
        private const string LeapSecondsCommentSectionSuffix = "seconds";

        /// <summary>
        /// Serialized with the plugin, so chosen files persist; OnDeserialized drops any that no
        /// longer have data.
        /// </summary>
        [DataMember]
        private MergeableFiles files = new MergeableFiles(true, true, false);

        private MelmevoCommand addVboFileCommand;
        private MelmevoCommand clearFileCommand;
        /// <summary>
        /// User switch; while false, DoWork compares VBO times without any offset.
        /// </summary>
        private bool leapSeconds;
        private string timeRange;
        /// <summary>
        /// Found by UpdateOutgoingData and stored already negated, so adding it to a VBO time
        /// applies the offset.
        /// </summary>
        private double leapSecondsIdentified;
        #endregion

        #region Properties

        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get { return false; }
        }
        public MelmevoCommand AddVboFileCommand
        {
            get
            {
                // Built on first access and then reused, so bindings always get the same command
                // instance.
                if (this.addVboFileCommand == null)
                {
                    this.addVboFileCommand = new Melmevo.Core.Win.MelmevoCommand(this.AddVboFile, this.CanAddVboFile) as MelmevoCommand;
                }

                return this.addVboFileCommand;
            }
        }

        public override Category Category
        {
            get
            {
                return Category.Video;
            }
        }

        public MelmevoCommand ClearFileCommand
        {
            get
            {
                if (this.clearFileCommand == null)
                {
                    this.clearFileCommand = new Melmevo.Core.Win.MelmevoCommand(this.ClearFile, this.CanClearFile) as MelmevoCommand;
                }

                return this.clearFileCommand;
            }
        }

        public override string Description
        {
            get
            {
                return Resources.Description;
            }
        }

        public MergeableFiles Files
        {
            get { return this.files; }
            internal set { files = value; }
        }

        public bool LeapSeconds
        {
            get
            {
                return this.leapSeconds;
            }
            set
            {
                if (this.leapSeconds != value)
                {
                    this.leapSeconds = value;
                    OnPropertyChanged(nameof(LeapSeconds));
                }
            }
        }

        public double LeapSecondsIdentified
        {
            get
            {
                return this.leapSecondsIdentified;
            }
            set
            {
                if (this.leapSecondsIdentified != value)
                {
                    this.leapSecondsIdentified = value;
                    OnPropertyChanged(nameof(LeapSecondsIdentified));
                }
            }
        }

        /// <summary>
        /// Offset added to every VBO time in DoWork: the identified value only while LeapSeconds is
        /// on, otherwise 0. Example: identified -18 with LeapSeconds on makes a VBO time of 100.0
        /// compare as 82.0.
        /// </summary>
        private double LeapSecondsToUse
        {
            get
            {
                return this.leapSeconds ? this.leapSecondsIdentified : 0;
            }
        }

        /// <summary>
        /// These are the two channels DoWork writes, so the input need not already contain them.
        /// </summary>
        public override VBoxChannel NotRequiredStandardChannel
        {
            get
            {
                return VBoxChannel.VideoFileName | VBoxChannel.VideoSyncTime;
            }
        }

        public override VBoxChannel RequiredStandardChannel
        {
            get
            {
                return VBoxChannel.Time | VBoxChannel.Speed;
            }
        }

        /// <summary>
        /// Has no setter; UpdateOutgoingData writes the field and raises the change.
        /// </summary>
        public string TimeRange
        {
            get
            {
                return this.timeRange;
            }
        }

        public override string Title
        {
            get
            {
                return Resources.Title;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Yields samples lazily and, when files exist, writes VideoFileName and VideoSyncTime on
        /// each; with no files, samples pass through untouched. The per-file enumerators, the
        /// pending merge sample and the count of exhausted files persist across input samples. As a
        /// result, VBO samples are only walked forward and each one is read once.
        /// </summary>
        public override IEnumerable<Sample> DoWork(
            Details details, IEnumerable<Sample> data,
            AdditionalFileInformations additionalFilesUsed)
        {
            // Sorted by start time; once a file runs out of samples, fileSkipCount keeps it out of
            // every later pass.
            var filesInOrder = files.OrderBy(c => c.StartUtcTime);
            // Fallback index is the VideoFileName value of the earliest file's first sample, or 0
            // with no files. First() throws if that file has no samples or no such channel.
            var defaultAviFileIndex = files.Count != 0 ? filesInOrder.First().Samples.First().StandardChannels.
                Channels.First(c => c.StandardChannel == VBoxChannel.VideoFileName).Value : 0;
            int fileSkipCount = 0;
            Sample mergeSampleToUse = null;
            // Keyed by file Id, so a file resumes where the previous input sample left it instead
            // of starting over.
            var vboFileSamples = new Dictionary<string, IEnumerator<Sample>>();
            Sample previoussample = null;
            foreach (var sample in data)
            {
                if (this.files.Count != 0)
                {
                    var gpsTimeChannel = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);
                    // Values written when nothing matches: the last index written and a sync time
                    // of -1.
                    var procesingFileVboIndex = defaultAviFileIndex;
                    var procesingFileVboTime = -1.0;
                    var sampleMatch = false;
                    foreach (var vboFile in filesInOrder.Skip(fileSkipCount))
                    {
                        IEnumerator<Sample> vboFileSamplesEnumerator;
                        if (vboFileSamples.ContainsKey(vboFile.Id.ToString()))
                            vboFileSamplesEnumerator = vboFileSamples[vboFile.Id.ToString()];
                        else
                        {
                            vboFileSamplesEnumerator = vboFile.Samples.GetEnumerator();
                            vboFileSamples.Add(vboFile.Id.ToString(), vboFileSamplesEnumerator);
                        }

                        // A new VBO sample is fetched only when none is pending; otherwise the one
                        // left from the previous input sample is reused.
                        if (mergeSampleToUse == null && vboFileSamplesEnumerator.MoveNext())
                            mergeSampleToUse = vboFileSamplesEnumerator.Current;

                        while (mergeSampleToUse != null)
                        {
                            // At the start of a file, its first VBO sample acts as its own
                            // predecessor.
                            if (previoussample == null)
                                previoussample = mergeSampleToUse;

                            var prevtime = previoussample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time).Value + LeapSecondsToUse;
                            // The predecessor is already later than this input sample, so nothing
                            // can bracket it and the fallback values are kept. Example:
                            // predecessor at 82.5 against an input at 82.3.
                            if (prevtime > gpsTimeChannel.Value)
                            {
                                sampleMatch = true;
                                break;
                            }

                            var procesingtime = mergeSampleToUse.StandardChannels.
                                  Channels.First(c => c.StandardChannel == VBoxChannel.Time).Value + LeapSecondsToUse;

                            // This is the first VBO sample at or after the input time; together
                            // with previoussample it brackets that time.
                            if (procesingtime >= gpsTimeChannel.Value)
                            {
                                if (vboFile.HasData)
                                    AddAdditionalFileInfo(ref additionalFilesUsed, vboFile.FileName);

                                var procesingVboTime = mergeSampleToUse.StandardChannels.
                                    Channels.First(c => c.StandardChannel == VBoxChannel.VideoFileName).Value;
                                var prevVboTime = previoussample.StandardChannels.
                                    Channels.First(c => c.StandardChannel == VBoxChannel.VideoFileName).Value;
                                var procesingPortA9Time = mergeSampleToUse.StandardChannels.
                                    Channels.First(c => c.StandardChannel == VBoxChannel.VideoSyncTime).Value;
                                procesingFileVboIndex = procesingVboTime;

                                // An exact hit, within 1e-11, takes this sample's sync time as is.
                                if (Maths.Compare(procesingtime, gpsTimeChannel.Value, 0.00000000001) == ValueIs.EqualTo)
                                {
                                    procesingFileVboTime = procesingPortA9Time;
                                }
                                else if (Maths.Compare(procesingPortA9Time, -1, 0.00000000001) != ValueIs.EqualTo)
                                {
                                    // Reached when the current sync time is not -1. Interpolation
                                    // needs both samples to belong to the same video file; if the
                                    // predecessor's sync time is -1, the current one is used for
                                    // both ends.
                                    if (Maths.Compare(procesingVboTime, prevVboTime, 0.00000000001) == ValueIs.EqualTo)
                                    {
                                        var prevPortA9Time = previoussample.StandardChannels.
                                            Channels.First(c => c.StandardChannel == VBoxChannel.VideoSyncTime).Value;
                                        // Example: predecessor at 82.0 with sync 10.0, current at
                                        // 82.2 with sync 10.2, input at 82.1. FindExactValue
                                        // receives 82.2, 82.0, 82.1, 10.2 and 10.0.
                                        procesingFileVboTime = Maths.FindExactValue(procesingtime, prevtime,
                                             gpsTimeChannel.Value, procesingPortA9Time,
                                             Maths.Compare(prevPortA9Time, -1, 0.00000000001) == ValueIs.EqualTo ? procesingPortA9Time : prevPortA9Time);
                                    }
                                    else
                                    {
                                        // The bracketing samples straddle a change of video file,
                                        // so no time is derived and the fallback index is used.
                                        procesingFileVboTime = -1;
                                        procesingFileVboIndex = defaultAviFileIndex;
                                    }
                                }
                                else
                                {
                                    // A sync time of -1 means this VBO sample has no video
                                    // position, so the fallback values are written instead.
                                    procesingFileVboTime = -1;
                                    procesingFileVboIndex = defaultAviFileIndex;
                                }
                                sampleMatch = true;
                                break;
                            }

                            // Still before the input time, so advance; a null here means this file
                            // is exhausted.
                            previoussample = mergeSampleToUse;
                            mergeSampleToUse = vboFileSamplesEnumerator.MoveNext() ? vboFileSamplesEnumerator.Current : null;
                        }

                        if (sampleMatch)
                            break;
                        // The file ran out without a match, so it is skipped for this and all
                        // later input samples, and the next file starts with no predecessor.
                        fileSkipCount++;
                        previoussample = null;
                    }

                    // Updates an existing VideoFileName channel or appends a new one;
                    // VideoSyncTime below is handled the same way.
                    var portA24Channel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.VideoFileName);
                    if (portA24Channel == null)
                    {
                        portA24Channel = new MelmevoChannel(string.Empty, procesingFileVboIndex, VBoxChannel.VideoFileName);
                        sample.StandardChannels.Channels.Add(portA24Channel);
                    }
                    else
                    {
                        portA24Channel.Value = procesingFileVboIndex;
                    }
                    // Carries the index forward, so later unmatched samples keep the most recent
                    // video file rather than the first one.
                    defaultAviFileIndex = procesingFileVboIndex;

                    var timeOffsetChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.VideoSyncTime);
                    if (timeOffsetChannel == null)
                    {
                        timeOffsetChannel = new MelmevoChannel(string.Empty, procesingFileVboTime, VBoxChannel.VideoSyncTime);
                        sample.StandardChannels.Channels.Add(timeOffsetChannel);
                    }
                    else
                    {
                        timeOffsetChannel.Value = procesingFileVboTime;
                    }
                }

                yield return sample;
            }
        }

        /// <summary>
        /// Only the whole-object check, with a null or empty property name, can fail. It returns
        /// the fixed NonDisplayedError marker when any file's indexer for the empty key yields
        /// text; every other case returns an empty string.
        /// </summary>
        public override string Validate(string propertyName)
        {
            string error = string.Empty;
            if (string.IsNullOrEmpty(propertyName))
            {
                if (this.files != null && this.files.Any(c => !string.IsNullOrEmpty(c[string.Empty])))
                    return "NonDisplayedError";
            }

            return error;
        }

        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);

            if (this.files != null)
            {
                // Walks backwards so RemoveAt never shifts entries that are still to be visited.
                for (var fileCounter = files.Count - 1; fileCounter >= 0; fileCounter--)
                {
                    if (this.files[fileCounter].HasData == false)
                    {
                        this.files.RemoveAt(fileCounter);
                    }
                }

                // Reapplies the same three flags the field initializer passes to the constructor.
                this.files.SetConditions(true, true, false);
            }
        }

        /// <summary>
        /// Modifies the incoming details in place and returns the same instance.
        /// </summary>
        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            // Files get the incoming details only when the change did not start from this plugin
            // itself.
            if (changedBySelf == false)
            {
                this.files.SetIncomingData(incomingData);
            }

            var multipleFile = incomingData.CustomObject as MultipleFileInfo;

            if (multipleFile?.FileInfos != null)
            {
                // For each loaded file with both UTC times, candidates are multi-file entries with
                // both times set, overlapping the file's span and still lacking an AVI base name.
                foreach (var vboFile in files.Where(f => f.HasData && f.StartUtcTime != null && f.EndUtcTime != null))
                {
                    var applicableFiles = multipleFile.FileInfos.Where(
                            c => c.StartTime != null && c.EndTime != null
                            && c.EndTime >= vboFile.StartUtcTime && c.StartTime <= vboFile.EndUtcTime
                            && string.IsNullOrEmpty(c.AviFileBase)).ToList();

                    if (applicableFiles.Count == 0)
                        continue;

                    var timeDifferences = new List<Tuple<double, double>>();
                    applicableFiles.ForEach(t => timeDifferences.Add(new Tuple<double, double>(
                        Math.Abs((vboFile.StartUtcTime ?? 0) - (t.StartTime ?? 0)), Math.Abs((vboFile.EndUtcTime ?? 0) - (t.EndTime ?? 0)))));

                    // Chooses the candidate with the smallest sum of start and end differences.
                    // IndexOf compares tuples by value, so ties go to the earliest candidate.
                    // Example: file 100–200, A 90–210 scores 20 and B 150–300 scores 150, so A
                    // wins.
                    var applicableFileInfo = applicableFiles[timeDifferences.IndexOf(
                        timeDifferences.OrderBy(t => t.Item1 + t.Item2).First())];

                    if (applicableFileInfo != null)
                    {
                        // Once an entry gets a non-empty base, the empty-base filter excludes it
                        // from later files' candidates.
                        applicableFileInfo.AviFileBase = ((VBOFile)vboFile).Details.AVIFileBase;
                        applicableFileInfo.AviFileExt = ((VBOFile)vboFile).Details.AVIFileExtension;
                    }
                }
            }

            if (incomingData != null)
            {
                // Reset before scanning, so data without the comment line clears any earlier
                // offset; only the first matching line counts.
                this.leapSecondsIdentified = 0;
                if (incomingData.Comments != null && incomingData.Comments.Lines != null)
                {
                    foreach (string line in incomingData.Comments.Lines)
                    {
                        if (line.ToLower().StartsWith(LeapSecondsCommentSectionPrefix.ToLower()) &&
                            line.ToLower().EndsWith(LeapSecondsCommentSectionSuffix.ToLower()))
                        {
                            string strippedLine = line.Substring(LeapSecondsCommentSectionPrefix.Length);
                            string strippedNumber = strippedLine.Substring(0, strippedLine.Length - LeapSecondsCommentSectionSuffix.Length);

                            this.leapSecondsIdentified = -Convert.ToDouble(strippedNumber);
                            break;
                        }
                    }
                }

                // The field was set directly rather than through the property, so the change is
                // announced here unconditionally.
                this.OnPropertyChanged(nameof(LeapSecondsIdentified));

                if (this.Files != null && Files.Any())
                {
                    // Takes the first file in list order, not the earliest by time.
                    VBOFile file = Files.Cast<VBOFile>().First();
                    if (multipleFile?.FileInfos != null && multipleFile.FileInfos.Any())
                    {
                        // Only entries still without a base name after the time matching above
                        // receive the first file's names.
                        foreach (var fileInfo in multipleFile.FileInfos.Where(c => string.IsNullOrEmpty(c.AviFileBase)))
                        {
                            fileInfo.AviFileBase = file.AviFileBaseName;
                            fileInfo.AviFileExt = file.AviFileExtension;
                        }
                    }
                    else
                    {
                        // Without multi-file entries, the names go straight onto the details.
                        incomingData.AVIFileBase = ((VBOFile)Files[0]).AviFileBaseName;
                        incomingData.AVIFileExtension = ((VBOFile)Files[0]).AviFileExtension;
                    }
                }

                TimeSeconds? startTime = this.files.StartTime;
                TimeSeconds? endTime = this.files.EndTime;
                if (startTime.HasValue && endTime.HasValue)
                {
                    // Formatted as "start - end" in milliseconds, with a suffix added when the
                    // input is a multi-file set.
                    this.timeRange = startTime.Value.ToString(TimeUnit.Milliseconds) + " - " + endTime.Value.ToString(TimeUnit.Milliseconds);
                    if (incomingData.CustomObject is MultipleFileInfo)
                    {
                        this.timeRange += " " + Resources.TimeRangeMultipleFileSuffix;
                    }
                }
                else
                {
                    this.timeRange = string.Empty;
                }

                this.OnPropertyChanged(nameof(TimeRange));

                // Advertises the two channels DoWork will add, but only while files are loaded.
                if (files.Count != 0)
                {
                    if ((incomingData.AvailableChannels & VBoxChannel.VideoFileName) == 0)
                        incomingData.AvailableChannels |= VBoxChannel.VideoFileName;
                    if ((incomingData.AvailableChannels & VBoxChannel.VideoSyncTime) == 0)
                        incomingData.AvailableChannels |= VBoxChannel.VideoSyncTime;
                }
            }

            return incomingData;
        }

        private void AddVboFile(object param)
        {
            // Callers such as TestLoadAdditonalVboFile pass names directly; a null or empty array
            // opens a multi-select .vbo dialog instead. Cancelling the dialog adds nothing.
            string[] filenames = (string[])param;
            if (filenames == null || filenames.Length == 0)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog() { Multiselect = true, Filter = "(*.vbo)|*.vbo" };
                if (openFileDialog.ShowDialog() == true)
                    filenames = openFileDialog.FileNames;
            }

            if (filenames != null && filenames.Length != 0)
            {
                foreach (var f in filenames)
                {
                    // Files are appended in the order given; DoWork sorts them by start time
                    // later.
                    VBOFile file = new VBOFile(f, VBoxChannel.Time | VBoxChannel.Time | VBoxChannel.VideoSyncTime | VBoxChannel.VideoFileName);
                    this.files.Add(file);
                }

                // Requeries command state, refreshes Files bindings and signals that the outgoing
                // data changed.
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged(nameof(Files));
                OutgoingDataChanged();
            }
        }
        /// <summary>
        /// Adds files by name without showing the dialog.
        /// </summary>
        public void TestLoadAdditonalVboFile(string[] additionalVboFilenames)
        {
            AddVboFile(additionalVboFilenames);
        }
        /// <summary>
        /// Both commands are always enabled.
        /// </summary>
        private bool CanAddVboFile(object param)
        {
            return true;
        }

        private bool CanClearFile(object parameter)
        {
            return true;
        }

        private void ClearFile(object parameter)
        {
            // Removes the command parameter as a VBOFile, then sends the same notifications as
            // adding.
            this.files.Remove(parameter as VBOFile);
            CommandManager.InvalidateRequerySuggested();
            OnPropertyChanged(nameof(Files));
            OutgoingDataChanged();
        }
        #endregion
    }
}

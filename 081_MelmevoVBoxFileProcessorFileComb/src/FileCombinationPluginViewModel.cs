/*
 * Copies chosen channels from one or more extra logged files into every sample of the main data
 * stream, matching samples by the Time channel. Files are added through AddVboFile, and
 * LoadOtherChannels builds the standard and CAN channel choices from the first added file,
 * reconciling them with selections restored from saved settings. UpdateOutgoingData adds the
 * chosen channels to the outgoing file details. DoWork walks the input samples in order, advancing
 * one enumerator per merge file (taken in start-time order) to find the two merge samples around
 * each input time. SelectionsChanged is detached while the channel lists are rebuilt and
 * reinstated afterwards, even when an exception occurs.
 */
namespace Melmevo.VBoxFileProcessor.FileCombinationPlugin
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows.Input;
    using Core;
    using Core.Win;
    using DataSource;
    using Microsoft.Win32;
    using WPF.Controls;

    /// <summary>
    /// The view model for Merge Plugin.
    /// </summary>
    [DataContract]
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAH", ProductName = "File Combination", RequiresRegistration = false)]
    [CLSCompliant(false)]
    public class FileCombinationPluginViewModel : VBoxFileProcessorPluginBase
    {
        /// <summary>
        /// My Command bound to button click event.
        /// </summary>
        private Core.MelmevoCommand addVboFileCommand;

        /// <summary>
        /// My Command bound to button click event.
        /// </summary>
        private Core.MelmevoCommand clearFileCommand;

        /// <summary>
        /// It is a duplicate channel name.
        /// </summary>
        private string duplicateChannelName;

        /// <summary>
        /// The files to be loaded.
        /// </summary>
        private string[] filesToLoad;

        /// <summary>
        /// Incoming channel selections
        /// </summary>
        private ReadOnlyCollection<string> incomingAdditionalChannels;

        /// <summary>
        /// Incoming channel selections
        /// </summary>
        private ReadOnlyCollection<string> incomingStandardChannels;

        /// <summary>
        /// Whether or not to interpolate between prime and merge file values.
        /// </summary>
        private bool interpolate;

        /// <summary>
        /// Are we currently loading a file?
        /// </summary>
        private bool loading;

        /// <summary>
        /// Whether or not a merge is possible, if the merge files are log rate is lower that the incoming files. <see langword="true" /> if merge is not possible.
        /// </summary>
        private bool mergeFileHaveLowerLogRate;

        /// <summary>
        /// Other CAN channel selections
        /// </summary>
        [DataMember]
        private ChannelSelections otherCanChannels;

        /// <summary>
        /// Other standard channel selections
        /// </summary>
        [DataMember]
        private ChannelSelections otherStandardChannels;

        /// <summary>
        /// The name of the file.
        /// </summary>
        private string otherVboFile;

        /// <summary>
        /// The files to merge.
        /// </summary>
        [DataMember]
        private MergeableFiles otherVboFiles = new MergeableFiles(true, true, true);

        /// <summary>
        /// Other selections changed
        /// </summary>
        private Action selectionsChanged;

        /// <summary>
        /// Gets a value indicating whether this PluginIsAvailable depends on Main Software Registration based on IsMainSoftwareRegistrationRequired
        /// and require to be registered by Main Software Registration.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration
        {
            // Always false, matching RequiresRegistration = false in the class attribute.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets AddVboFileCommand.
        /// </summary>
        public Core.MelmevoCommand AddVboFileCommand
        {
            get
            {
                // Created on first access and then reused, so every binding gets the same
                // instance; CanAddVboFile always returns true, so the command is never disabled.
                if (this.addVboFileCommand == null)
                {
                    this.addVboFileCommand = new Core.Win.MelmevoCommand(this.AddVboFile, this.CanAddVboFile);
                }

                return this.addVboFileCommand;
            }
        }

        /// <summary>
        /// Gets the Category of this plugin.
        /// </summary>
        public override Category Category
        {
            get
            {
                return Category.DataManipulation;
            }
        }

        /// <summary>
        /// Gets ClearFileCommand.
        /// </summary>
        public Core.MelmevoCommand ClearFileCommand
        {
            get
            {
                if (this.clearFileCommand == null)
                {
                    // Created on first access like AddVboFileCommand; ClearFile treats the command
                    // parameter as the MergeableFileBase to remove.
                    this.clearFileCommand = new Core.Win.MelmevoCommand(this.ClearFile, this.CanClearFile);
                }

                return this.clearFileCommand;
            }
        }

        /// <summary>
        /// Gets the Description of this plugin.
        /// </summary>
        public override string Description
        {
            get
            {
                return Properties.Resources.Description;
            }
        }

        /// <summary>
        /// Gets or sets the duplicate channel name.
        /// </summary>
        public string DuplicateChannelName
        {
            get
            {
                return this.duplicateChannelName;
            }

            set
            {
                this.duplicateChannelName = value;
                this.OnPropertyChanged("DuplicateChannelName");
            }
        }

        /// <summary>
        /// Gets the incoming standard channel selections
        /// </summary>
        public ReadOnlyCollection<string> IncomingAdditionalChannels
        {
            get
            {
                return this.incomingAdditionalChannels;
            }
        }

        /// <summary>
        /// Gets the incoming standard channel selections
        /// </summary>
        public ReadOnlyCollection<string> IncomingStandardChannels
        {
            get
            {
                return this.incomingStandardChannels;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to interpolate between prime and merge file values.
        /// </summary>
        public bool Interpolate
        {
            get
            {
                return this.interpolate;
            }

            set
            {
                this.interpolate = value;
                this.OnPropertyChanged("Interpolate");
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not loading a file.
        /// </summary>
        public bool Loading
        {
            get
            {
                return this.loading;
            }

            set
            {
                // Raises the change notification only when the value actually changes, so
                // assigning the same value again stays silent.
                if (this.loading != value)
                {
                    this.loading = value;
                    this.OnPropertyChanged("Loading");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not a merge is possible, if the merge files are log rate is lower that the incoming files.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if merge is not possible.
        /// </value>
        public bool MergeFileHaveLowerLogRate
        {
            get
            {
                return this.mergeFileHaveLowerLogRate;
            }

            set
            {
                if (this.mergeFileHaveLowerLogRate != value)
                {
                    this.mergeFileHaveLowerLogRate = value;
                    this.OnPropertyChanged("MergeFileHaveLowerLogRate");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not Multiple Input Files need still need to be loaded to have the same channel available.
        /// </summary>
        /// <value>
        /// <see langword="true" /> if we need Multiple Input Files to have the same channels available.
        /// </value>
        public override bool MultipleInputFilesNeedToHaveSameChannels
        {
            get
            {
                // Always true: inputs combined from several files must share their channels before
                // this plugin can use them.
                return true;
            }
        }

        /// <summary>
        /// Gets the OtherCanChannels
        /// </summary>
        public ChannelSelections OtherCanChannels
        {
            get
            {
                return this.otherCanChannels;
            }
        }

        /// <summary>
        /// Gets the OtherStandardChannels
        /// </summary>
        [CLSCompliant(false)]
        public ChannelSelections OtherStandardChannels
        {
            get
            {
                return this.otherStandardChannels;
            }
        }

        /// <summary>
        /// Gets or sets the name of merge XXX.VBO file.
        /// </summary>
        public string OtherVboFile
        {
            get
            {
                return this.otherVboFile;
            }

            set
            {
                this.otherVboFile = value;
                this.OnPropertyChanged("OtherVboFile");
            }
        }

        /// <summary>
        /// Gets OtherVboFiles.
        /// </summary>
        public MergeableFiles OtherVboFiles
        {
            get
            {
                return this.otherVboFiles;
            }
        }

        /// <summary>
        /// Gets the require standard channel from incoming VBO File.
        /// </summary>
        /// <value>
        /// The require standard channel from incoming VBO File.
        /// </value>
        public override VBoxChannel RequiredStandardChannel
        {
            get
            {
                // DoWork looks up the Time channel in every input sample and every merge sample
                // with First, which throws if it is absent.
                return VBoxChannel.Time;
            }
        }

        /// <summary>
        /// Gets or sets SelectionsChanged Action.
        /// </summary>
        public Action SelectionsChanged
        {
            get
            {
                return this.selectionsChanged;
            }

            set
            {
                // LoadOtherChannels and UpdateOutgoingData set this to null while they rebuild,
                // then reset it to ChannelSelectionChanged in their finally blocks.
                this.selectionsChanged = value;
                this.OnPropertyChanged("SelectionsChanged");
            }
        }

        /// <summary>
        /// Gets the Title of this plugin.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.Title;
            }
        }

        /// <summary>
        /// Performs the main work of this plugin, given the details and the data
        /// of the input file.
        /// </summary>
        /// <param name="details">
        /// Details of the input file. This may be modified by this plugin if required.
        /// </param>
        /// <param name="data">
        /// Enumeration of each sample of data in the input file.
        /// </param>
        /// <returns>
        /// Enumeration of each sample of data that will be written to the output file.
        /// </returns>
        public override IEnumerable<FileRoutines.Sample> DoWork(
            FileRoutines.MelmevoDataFile.File.Details details,
            IEnumerable<FileRoutines.Sample> data,
            AdditionalFileInformations additionalFilesUsed)
        {
            // Merge files are visited in order of ascending start time. The ordering is lazy, so
            // each Skip below sorts again and drops the files already used up (fileSkipCount).
            IOrderedEnumerable<MergeableFileBase> filesInOrder = this.otherVboFiles.OrderBy(c => c.StartUtcTime);
            int fileSkipCount = 0;
            // The next merge sample not yet passed by the input; it carries over from one input
            // sample to the next.
            FileRoutines.Sample mergeSampleToUse = null;
            // One enumerator per merge file, keyed by its Id text, so each file's read position
            // survives between input samples instead of restarting.
            Dictionary<string, IEnumerator<FileRoutines.Sample>> vboFileSamples = new Dictionary<string, IEnumerator<FileRoutines.Sample>>();
            // The merge sample just before mergeSampleToUse; together the two bracket the input
            // time. It is reset to null when moving on to another file.
            FileRoutines.Sample previousSample = null;
            // Time of the previous input sample, used to predict the next one and to detect gaps
            // or backward jumps.
            double? previousInputFileUtcTime = null;
            // When set, the merge enumerator is fast-forwarded to this input time before matching
            // resumes. The midnight flag additionally forces skipping until the merge file's own
            // time wraps.
            double? advanceMergeToUtcTime = null;
            bool midnight = false;
            foreach (FileRoutines.Sample i in data)
            {
                // Created fresh for each input sample and filled only when a bracketing merge
                // sample is found, so selected channels without a match are written as 0 below.
                Dictionary<VBoxChannel, double> mergedFileStandardChannelValues = new Dictionary<VBoxChannel, double>();
                Dictionary<string, double> mergedFileCanChannelValues = new Dictionary<string, double>();
                // With no merge files the input sample passes through unchanged.
                if (this.otherVboFiles.Count != 0)
                {
                    MelmevoChannel sample = i.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);
                    // Set once this input sample is resolved, either merged or found to lie before
                    // the current merge pair. This stops the walk through further files.
                    bool finishedMerging = false;
                    foreach (MergeableFileBase mergeFile in filesInOrder.Skip(fileSkipCount))
                    {
                        IEnumerator<FileRoutines.Sample> version;
                        if (vboFileSamples.ContainsKey(mergeFile.Id.ToString()))
                        {
                            version = vboFileSamples[mergeFile.Id.ToString()];
                        }
                        else
                        {
                            // The enumerator is created on the first visit to a file and stored;
                            // it is never recreated.
                            version = mergeFile.Samples.GetEnumerator();
                            vboFileSamples.Add(mergeFile.Id.ToString(), version);
                        }

                        // A new merge sample is read only when none is pending. A sample left over
                        // from the previous input sample is reused, and for a newly reached file
                        // this reads its first sample.
                        if (mergeSampleToUse == null && version.MoveNext())
                        {
                            mergeSampleToUse = version.Current;
                        }

                        // Ends by a break once the input sample is resolved, or when the file runs
                        // out of samples, which leaves mergeSampleToUse null for the next file.
                        while (mergeSampleToUse != null)
                        {
                            ////Ensure the previous sample is saved
                            if (previousSample == null)
                            {
                                // At the start of a file the first sample serves as both ends of
                                // the bracket, so its time is compared with itself.
                                previousSample = mergeSampleToUse;
                            }

                            MelmevoChannel previousSampleUtcTime = previousSample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);
                            MelmevoChannel utcTimeUsedInMerge = mergeSampleToUse.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Time);

                            // Fast-forward phase after a jump: merge samples are skipped while
                            // they are earlier than the target input time, or while midnight is
                            // set.
                            if (advanceMergeToUtcTime.HasValue)
                            {
                                // A merge time lower than the one before means the merge file's
                                // time wrapped. This ends the midnight skip, and the plain time
                                // comparison then applies in this same pass.
                                if (previousSampleUtcTime.Value > utcTimeUsedInMerge.Value)
                                {
                                    midnight = false;
                                }

                                if (midnight || advanceMergeToUtcTime.Value > utcTimeUsedInMerge.Value)
                                {
                                    previousSample = mergeSampleToUse;
                                    // If the file has no further sample, the last one stays in
                                    // mergeSampleToUse and control falls through to the normal
                                    // comparison.
                                    if (version.MoveNext())
                                    {
                                        mergeSampleToUse = version.Current;
                                        continue;
                                    }
                                }
                                else
                                {
                                    // The target time is reached, so the fast-forward ends and
                                    // normal matching runs from here.
                                    advanceMergeToUtcTime = null;
                                }
                            }

                            // Predicted time of this input sample: the previous time plus one log
                            // interval, wrapped at 86400 seconds and rounded to 3 decimals.
                            // Example at 10 Hz: a previous time of 86399.95 gives 86400.05 % 86400
                            // = 0.05. Before the first sample, the previous time counts as 0.
                            double inputSampleUtcTimePlusDelta = Math.Round(((previousInputFileUtcTime.GetValueOrDefault() + (1 / details.LogRateHz)) % 86400), 3);
                            // A jump is either a forward gap or a backward step. A forward gap is
                            // later than predicted, not the first sample, and not a repeat of the
                            // previous time. A backward step is below both the prediction and the
                            // previous time. Example at 10 Hz: a previous time of 100.0 predicts
                            // 100.1, so an input at 105.0 is a forward gap.
                            if ((sample.Value > inputSampleUtcTimePlusDelta && previousInputFileUtcTime.HasValue && Maths.Compare(previousInputFileUtcTime.Value, sample.Value) != ValueIs.Equal) ||
                                (sample.Value < inputSampleUtcTimePlusDelta && sample.Value < previousInputFileUtcTime.GetValueOrDefault()))
                            {
                                // Nothing is merged yet; the while loop repeats with the merge
                                // file fast-forwarded to this time. On the next pass the previous
                                // time equals the sample time, so the sample no longer counts as a
                                // jump and is matched normally.
                                advanceMergeToUtcTime = sample.Value;
                                // Set for any backward step whose prediction is at least 1 second.
                                // Example at 10 Hz: a previous time of 86000.0 and an input of
                                // 10.0 give a prediction of 86000.1. The merge file must then wrap
                                // its own time before catching up to 10.0.
                                midnight = sample.Value < inputSampleUtcTimePlusDelta && Math.Truncate(inputSampleUtcTimePlusDelta) > 0;
                                previousInputFileUtcTime = sample.Value;
                            }
                            else
                            {
                                previousInputFileUtcTime = sample.Value;
                                // The earlier end of the bracket is already later than the input,
                                // so the input lies before this merge pair. The sample finishes
                                // with no merged values, and the merge position is kept for the
                                // next input sample.
                                if (previousSampleUtcTime.Value > sample.Value)
                                {
                                    finishedMerging = true;
                                    break;
                                }
                                else if (utcTimeUsedInMerge.Value >= sample.Value)
                                {
                                    // Bracket found: previous merge time <= input time <= current
                                    // merge time. The file is recorded as used, and the merge
                                    // position is kept so the next input sample starts from this
                                    // same pair.
                                    this.AddAdditionalFileInfo(ref additionalFilesUsed, mergeFile.FileName);

                                    foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
                                    {
                                        // Only channels selected in the standard list are merged;
                                        // a selected channel missing from either merge sample
                                        // makes First throw.
                                        ChannelSelection selectedChannel = this.OtherStandardChannels.FirstOrDefault(c => c.StandardChannel == channel && c.Selected);
                                        if (selectedChannel != null)
                                        {
                                            double previousValue = previousSample.StandardChannels.Channels.First(c => c.StandardChannel == selectedChannel.StandardChannel).Value;
                                            double valueToUse = mergeSampleToUse.StandardChannels.Channels.First(c => c.StandardChannel == selectedChannel.StandardChannel).Value;

                                            //// Let's now do the calculation
                                            double finalValue;
                                            // An exact time match takes the current merge value.
                                            // Otherwise the earlier merge value is held, or, with
                                            // Interpolate on, Maths.FindExactValue computes it
                                            // from both merge times, the input time and both
                                            // values. Example without interpolation: merge samples
                                            // at 1.00 (value 5) and 1.10 (value 7) with an input
                                            // at 1.05 give 5.
                                            if (Maths.Compare(utcTimeUsedInMerge.Value, sample.Value) == ValueIs.Equal)
                                            {
                                                finalValue = valueToUse;
                                            }
                                            else if (!this.Interpolate)
                                            {
                                                finalValue = previousValue;
                                            }
                                            else
                                            {
                                                finalValue = Maths.FindExactValue(utcTimeUsedInMerge.Value, previousSampleUtcTime.Value, sample.Value, valueToUse, previousValue);
                                            }

                                            mergedFileStandardChannelValues.Add(channel, finalValue);
                                        }
                                    }

                                    foreach (ChannelSelection channelSelection in this.OtherCanChannels.Where(o => o.Selected))
                                    {
                                        // A merge sample with no CAN channels at all contributes
                                        // 0; otherwise the channel is looked up by Name and
                                        // combined by the same rules as standard channels.
                                        double previousValue = previousSample.CanChannels.Channels.Any() ? previousSample.CanChannels.Channels.First(c => c.Name == channelSelection.Name).Value : 0;
                                        double valueToUse = mergeSampleToUse.CanChannels.Channels.Any() ? mergeSampleToUse.CanChannels.Channels.First(c => c.Name == channelSelection.Name).Value : 0;

                                        //// Let's now do the calculation
                                        double finalValue;
                                        if (Maths.Compare(utcTimeUsedInMerge.Value, sample.Value) == ValueIs.Equal)
                                        {
                                            finalValue = valueToUse;
                                        }
                                        else if (!this.Interpolate)
                                        {
                                            finalValue = previousValue;
                                        }
                                        else
                                        {
                                            finalValue = Maths.FindExactValue(utcTimeUsedInMerge.Value, previousSampleUtcTime.Value, sample.Value, valueToUse, previousValue);
                                        }

                                        mergedFileCanChannelValues.Add(channelSelection.Name, finalValue);
                                    }

                                    finishedMerging = true;
                                    break;
                                }
                                else
                                {
                                    //// if we didn't merge anything at all, save previousSample, to be sure we merge next time
                                    previousSample = mergeSampleToUse;
                                    // The merge sample is still earlier than the input, so the
                                    // bracket slides forward by one sample. At the end of the file
                                    // this becomes null and the while loop exits.
                                    mergeSampleToUse = version.MoveNext() ? version.Current : null;
                                }
                            }
                        }

                        if (finishedMerging)
                        {
                            break;
                        }

                        // The file is used up without resolving the input. Later input samples
                        // skip it, and the bracket restarts at the next file's first sample.
                        fileSkipCount++;
                        previousSample = null;
                    }

                    // Writes every selected standard channel into the input sample, using 0 when
                    // no value was merged. Without an alternate name the value goes into the
                    // standard channel of that type; with one it is stored as a CAN channel under
                    // the alternate name and units. Existing channels are overwritten; missing
                    // ones are appended.
                    foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
                    {
                        ChannelSelection selectedChannel = this.OtherStandardChannels.FirstOrDefault(c => c.StandardChannel == channel && c.Selected);
                        if (selectedChannel != null)
                        {
                            double valueToUse = mergedFileStandardChannelValues.ContainsKey(channel) ? mergedFileStandardChannelValues[channel] : 0;
                            if (string.IsNullOrEmpty(selectedChannel.AlternateName))
                            {
                                MelmevoChannel existingDataChannel = i.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == selectedChannel.StandardChannel);

                                if (existingDataChannel == null)
                                {
                                    existingDataChannel = new MelmevoChannel(string.Empty, valueToUse, selectedChannel.StandardChannel);
                                    i.StandardChannels.Channels.Add(existingDataChannel);
                                }
                                else
                                {
                                    existingDataChannel.Value = valueToUse;
                                }
                            }
                            else
                            {
                                MelmevoChannel existingDataChannel = i.CanChannels.Channels.FirstOrDefault(c => c.Name == selectedChannel.AlternateName);

                                if (existingDataChannel == null)
                                {
                                    existingDataChannel = new MelmevoChannel(selectedChannel.AlternateName, valueToUse, selectedChannel.Units);
                                    i.CanChannels.Channels.Add(existingDataChannel);
                                }
                                else
                                {
                                    existingDataChannel.Value = valueToUse;
                                }
                            }
                        }
                    }

                    // Selected CAN channels are written the same way, looked up and created by
                    // DisplayName, with 0 for unmatched samples.
                    foreach (ChannelSelection channelSelection in this.OtherCanChannels)
                    {
                        if (channelSelection.Selected)
                        {
                            double valueToUse = mergedFileCanChannelValues.ContainsKey(channelSelection.Name) ? mergedFileCanChannelValues[channelSelection.Name] : 0;

                            MelmevoChannel existingDataChannel = i.CanChannels.Channels.FirstOrDefault(c => c.Name == channelSelection.DisplayName);

                            if (existingDataChannel == null)
                            {
                                existingDataChannel = new MelmevoChannel(channelSelection.DisplayName, valueToUse, channelSelection.Units);
                                i.CanChannels.Channels.Add(existingDataChannel);
                            }
                            else
                            {
                                existingDataChannel.Value = valueToUse;
                            }
                        }
                    }
                }

                // Each sample is changed in place and yielded one at a time, so the merge
                // enumerators advance only as far as the consumer reads.
                yield return i;
            }
        }

        /// <summary>
        /// Validates the model.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property to validate. Should be null or empty string if validating whole class.
        /// </param>
        /// <returns>
        /// A <see cref="string"/> representation of the error.
        /// </returns>
        public override string Validate(string propertyName)
        {
            // Whole-object checks: a duplicate channel name is an error. So is any merge file
            // returning a non-empty error from its string indexer for the empty name. Both give a
            // fixed code rather than a shown message.
            if (string.IsNullOrEmpty(propertyName))
            {
                if (!string.IsNullOrEmpty(this.DuplicateChannelName))
                {
                    return "NonDisplayedError";
                }

                if (this.otherVboFiles != null)
                {
                    if (this.otherVboFiles.Any(c => !string.IsNullOrEmpty(c[string.Empty])))
                    {
                        return "NonDisplayedError";
                    }
                }
            }

            // A selection still marked IsComingFromPersistence was restored from saved settings
            // but not confirmed by LoadOtherChannels as present in the first merge file. If it is
            // selected, the user sees SelectedChannelsNotAvailable.
            if (string.IsNullOrEmpty(propertyName) || propertyName == "OtherCanChannels")
            {
                if (this.OtherCanChannels != null)
                {
                    if (this.OtherCanChannels.Any(c => c.Selected && c.IsComingFromPersistence))
                    {
                        return Melmevo.VBoxFileProcessor.Properties.Resources.SelectedChannelsNotAvailable;
                    }
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == "OtherStandardChannels")
            {
                if (this.OtherStandardChannels != null)
                {
                    if (this.OtherStandardChannels.Any(c => c.Selected && c.IsComingFromPersistence))
                    {
                        return Melmevo.VBoxFileProcessor.Properties.Resources.SelectedChannelsNotAvailable;
                    }
                }
            }

            // An empty string means no error; the checks run in order and only the first failure
            // is returned.
            return string.Empty;
        }

        /// <summary>
        /// Load available other channels
        /// </summary>
        /// <param name="fileChanged">Has file changed?</param>
        internal void LoadOtherChannels(bool fileChanged)
        {
            // Detached for the rebuild and restored in finally, even if an exception is thrown.
            this.SelectionsChanged = null;
            try
            {
                if (this.otherVboFiles != null && this.otherVboFiles.Count != 0)
                {
                    // Works on the current lists when they exist, so existing Selected flags and
                    // names survive; a new list is used only when none is loaded.
                    ChannelSelections availableStandardChannels = this.OtherStandardChannels == null ? new ChannelSelections() : this.OtherStandardChannels;
                    ChannelSelections availableCanChannels = this.OtherCanChannels == null ? new ChannelSelections() : this.OtherCanChannels;

                    //// First add.
                    foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
                    {
                        ChannelSelection selectedChannel = availableStandardChannels.FirstOrDefault(c => c.StandardChannel == channel);
                        // Available standard channels are a bit set taken from the first merge
                        // file only. A set bit either adds a new selection or confirms a restored
                        // one by clearing IsComingFromPersistence.
                        if ((this.otherVboFiles[0].AvailableChannels & channel) != 0)
                        {
                            if (selectedChannel == null)
                            {
                                selectedChannel = new ChannelSelection(channel);
                                availableStandardChannels.Add(selectedChannel);
                            }
                            else
                            {
                                selectedChannel.IsComingFromPersistence = false;
                            }
                        }
                    }

                    //// Then remove.
                    for (int i = availableStandardChannels.Count - 1; i >= 0; i--)
                    {
                        // Iterates backwards so RemoveAt does not shift entries not yet checked.
                        // Entries still marked as restored are kept even though the file lacks
                        // them, so Validate can report them if selected.
                        if (!availableStandardChannels[i].IsComingFromPersistence && (this.otherVboFiles[0].AvailableChannels & availableStandardChannels[i].StandardChannel) == 0)
                        {
                            availableStandardChannels.RemoveAt(i);
                        }
                    }

                    //// First add.
                    foreach (FileRoutines.MelmevoDataFile.File.CanChannel canChannel in this.otherVboFiles[0].AvailableCanChannels)
                    {
                        // CAN channels are matched by Name, with the same add-or-confirm rule.
                        ChannelSelection selectedChannel = availableCanChannels.FirstOrDefault(c => c.Name == canChannel.Name);

                        if (selectedChannel == null)
                        {
                            selectedChannel = new ChannelSelection(canChannel.Name, canChannel.Units);
                            availableCanChannels.Add(selectedChannel);
                        }
                        else
                        {
                            selectedChannel.IsComingFromPersistence = false;
                        }
                    }

                    //// Then remove.
                    for (int i = availableCanChannels.Count - 1; i >= 0; i--)
                    {
                        // Same removal rule: unconfirmed restored entries stay, and other entries
                        // absent from the first file are removed.
                        if (!availableCanChannels[i].IsComingFromPersistence)
                        {
                            if (this.otherVboFiles[0].AvailableCanChannels.All(c => c.Name != availableCanChannels[i].Name))
                            {
                                availableCanChannels.RemoveAt(i);
                            }
                        }
                    }

                    // New collections sorted by Name replace both fields; the renaming flag and
                    // alternate name prefix are copied across so they are kept.
                    this.otherStandardChannels = new ChannelSelections(availableStandardChannels.Cast<ChannelSelection>().OrderBy(c => c.Name)) { AllowRenamingOfAdditionalChannels = availableStandardChannels.AllowRenamingOfAdditionalChannels, AlternateNamePrefix = availableStandardChannels.AlternateNamePrefix };
                    this.otherCanChannels = new ChannelSelections(availableCanChannels.Cast<ChannelSelection>().OrderBy(c => c.Name)) { AllowRenamingOfAdditionalChannels = availableCanChannels.AllowRenamingOfAdditionalChannels, AlternateNamePrefix = availableCanChannels.AlternateNamePrefix };
                }
                else
                {
                    // No merge files: only restored entries are kept, so saved selections survive
                    // until a file is loaded, while channels taken from a removed file disappear.
                    if (this.OtherStandardChannels != null)
                    {
                        for (int i = this.OtherStandardChannels.Count - 1; i >= 0; i--)
                        {
                            if (!this.OtherStandardChannels[i].IsComingFromPersistence)
                            {
                                this.OtherStandardChannels.RemoveAt(i);
                            }
                        }

                        this.otherStandardChannels = new ChannelSelections(this.OtherStandardChannels.Cast<ChannelSelection>().OrderBy(c => c.Name)) { AllowRenamingOfAdditionalChannels = this.OtherStandardChannels.AllowRenamingOfAdditionalChannels, AlternateNamePrefix = this.OtherStandardChannels.AlternateNamePrefix };
                    }

                    if (this.OtherCanChannels != null)
                    {
                        for (int i = this.OtherCanChannels.Count - 1; i >= 0; i--)
                        {
                            if (!this.OtherCanChannels[i].IsComingFromPersistence)
                            {
                                this.OtherCanChannels.RemoveAt(i);
                            }
                        }

                        this.otherCanChannels = new ChannelSelections(this.OtherCanChannels.Cast<ChannelSelection>().OrderBy(c => c.Name)) { AllowRenamingOfAdditionalChannels = this.OtherCanChannels.AllowRenamingOfAdditionalChannels, AlternateNamePrefix = this.OtherCanChannels.AlternateNamePrefix };
                    }
                }

                this.OnPropertyChanged("OtherStandardChannels");
                this.OnPropertyChanged("OtherCanChannels");
                this.OnPropertyChanged("OtherVboFile");
                // Asks WPF to re-evaluate CanExecute on all commands.
                CommandManager.InvalidateRequerySuggested();
            }
            finally
            {
                // Restored here so the handler is active again even after an exception. Only
                // AddVboFile passes true, which also recalculates the outgoing data.
                this.SelectionsChanged = new Action(this.ChannelSelectionChanged);
                if (fileChanged)
                {
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Override this to be notified when Deserialization is done.
        /// </summary>
        /// <param name="context">The 
        /// <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        ///  for the deserialization.
        ///            </param>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // DataContractSerializer runs neither constructors nor field initializers, so
            // otherVboFiles can be null when it is absent from the stored data.
            if (this.otherVboFiles != null)
            {
                // Drops restored files that have no data, iterating backwards so removals skip no
                // entry.
                for (int i = this.otherVboFiles.Count - 1; i >= 0; i--)
                {
                    if (!this.otherVboFiles[i].HasData)
                    {
                        this.otherVboFiles.RemoveAt(i);
                    }
                }

                // Reapplies the same conditions the field initializer uses.
                this.otherVboFiles.SetConditions(true, true, true);
            }
        }

        /// <summary>
        /// Update the outgoing channels.
        /// </summary>
        /// <param name="incomingData">The incoming data details.</param>
        /// <param name="changedBySelf">Whether we are changing our own outgoing data</param>
        /// <returns>
        /// The outgoing data details.
        /// </returns>
        protected override FileRoutines.MelmevoDataFile.File.Details UpdateOutgoingData(FileRoutines.MelmevoDataFile.File.Details incomingData, bool changedBySelf)
        {
            // Detached during the update and reinstated in finally.
            this.SelectionsChanged = null;
            try
            {
                // Makes sure the list exists, since selected channels are appended to it below.
                if (incomingData.AvailableCanChannels == null)
                {
                    incomingData.AvailableCanChannels = new List<FileRoutines.MelmevoDataFile.File.CanChannel>();
                }

                MultipleFileInfo multi = incomingData.CustomObject as MultipleFileInfo;
                if (multi != null)
                {
                    // With several inputs, the flag is set when every input log rate is known
                    // (non-zero) and any merge file with a known rate logs slower than the fastest
                    // input. Example: inputs at 10 and 20 Hz with a 10 Hz merge file give true,
                    // because 10 < 20.
                    this.MergeFileHaveLowerLogRate = multi.FileInfos.All(f => f.LogRate != 0) && this.otherVboFiles != null && this.otherVboFiles.Any(c => c.LogRateHz != 0 && c.LogRateHz < multi.FileInfos.Max(f => f.LogRate));
                }
                else
                {
                    // Single input: the same test against its own rate. A rate of 0 on either side
                    // counts as unknown and never sets the flag.
                    this.MergeFileHaveLowerLogRate = incomingData.LogRateHz != 0 && this.otherVboFiles != null && this.otherVboFiles.Any(c => c.LogRateHz != 0 && c.LogRateHz < incomingData.LogRateHz);
                }

                // When the change came from this plugin's own outgoing data, the merge files and
                // the incoming channel lists are left as they are.
                if (!changedBySelf)
                {
                    this.otherVboFiles.SetIncomingData(incomingData);

                    // Names of the standard channels whose bit is set in the incoming details, in
                    // enum order and localised, plus the incoming CAN channel names, both exposed
                    // read-only.
                    List<string> standardChannels = ((VBoxChannel[])Enum.GetValues(typeof(VBoxChannel))).Where(channel => (incomingData.AvailableChannels & channel) != 0).Select(channel => channel.LocalisedString()).ToList();
                    List<string> additionalChannels = incomingData.AvailableCanChannels.Select(canChannel => canChannel.Name).ToList();
                    this.incomingStandardChannels = new ReadOnlyCollection<string>(standardChannels);
                    this.incomingAdditionalChannels = new ReadOnlyCollection<string>(additionalChannels);

                    this.OnPropertyChanged("IncomingStandardChannels");
                    this.OnPropertyChanged("IncomingAdditionalChannels");
                }

                // Refreshes the channel choices; false keeps LoadOtherChannels from calling
                // OutgoingDataChanged from within this update.
                this.LoadOtherChannels(false);

                if (this.OtherStandardChannels != null)
                {
                    foreach (ChannelSelection selectedStandardChannel in this.OtherStandardChannels)
                    {
                        // Only confirmed, selected channels are added to the outgoing details.
                        // Without an alternate name the channel's bit is set in the standard
                        // channels; with one it becomes a CAN channel, matching how DoWork writes
                        // it.
                        if (!selectedStandardChannel.IsComingFromPersistence && selectedStandardChannel.Selected)
                        {
                            if (string.IsNullOrEmpty(selectedStandardChannel.AlternateName))
                            {
                                if ((incomingData.AvailableChannels & selectedStandardChannel.StandardChannel) == 0)
                                {
                                    incomingData.AvailableChannels |= selectedStandardChannel.StandardChannel;
                                }
                            }
                            else
                            {
                                incomingData.AvailableCanChannels.Add(new FileRoutines.MelmevoDataFile.File.CanChannel(selectedStandardChannel.AlternateName, selectedStandardChannel.Units));
                            }
                        }
                    }
                }

                if (this.OtherCanChannels != null)
                {
                    foreach (ChannelSelection canChannel in this.OtherCanChannels)
                    {
                        if (!canChannel.IsComingFromPersistence && canChannel.Selected)
                        {
                            // A selection that must be renamed is added only once it has an
                            // alternate name. It is added under the alternate name, or else its
                            // Name, unless a CAN channel with its DisplayName already exists.
                            if (!canChannel.MustAcceptAlternateName || !string.IsNullOrEmpty(canChannel.AlternateName))
                            {
                                if (incomingData.AvailableCanChannels.All(c => c.Name != canChannel.DisplayName))
                                {
                                    incomingData.AvailableCanChannels.Add(new FileRoutines.MelmevoDataFile.File.CanChannel(string.IsNullOrEmpty(canChannel.AlternateName) ? canChannel.Name : canChannel.AlternateName, canChannel.Units));
                                }
                            }
                        }
                    }
                }

                this.OnPropertyChanged("OtherVboFile");

                // The same details object, changed in place, is returned.
                return incomingData;
            }
            finally
            {
                this.SelectionsChanged = new Action(this.ChannelSelectionChanged);
            }
        }

        /// <summary>
        /// Adds the VBO file.
        /// </summary>
        /// <param name="param">The parameter.</param>
        private void AddVboFile(object param)
        {
            // The parameter must be a string array or null. A null or empty array opens a
            // multi-select dialog filtered to .vbo and .csv files.
            string[] fileNames = (string[])param;

            if (fileNames == null || fileNames.Length == 0)
            {
                OpenFileDialog dlg = new OpenFileDialog { Multiselect = true, Filter = "(*.vbo)|*.vbo|(*.csv)|*.csv" };

                // ShowDialog returns a nullable bool, so only a confirmed dialog supplies file
                // names; cancelling leaves nothing to add.
                if (dlg.ShowDialog() == true)
                {
                    fileNames = dlg.FileNames;
                }
            }

            if (fileNames != null && fileNames.Any())
            {
                // Shows the loading text in the file name display while the files are created.
                this.OtherVboFile = Melmevo.VBoxFileProcessor.FileCombinationPlugin.Properties.Resources.Loading;

                this.filesToLoad = fileNames;

                bool first = true;
                foreach (string f in this.filesToLoad)
                {
                    MergeableFileBase vboFile;
                    // Paths ending in .vbo or .vbb are read as VBO files that need the Time
                    // channel; every other path, including .csv, is read as a CSV file.
                    if (f.EndsWith(".vbo", StringComparison.InvariantCultureIgnoreCase) || f.EndsWith(".vbb", StringComparison.InvariantCultureIgnoreCase))
                    {
                        vboFile = new VBOFile(f, VBoxChannel.Time);
                    }
                    else
                    {
                        vboFile = new CsvFile(f);
                    }

                    this.otherVboFiles.Add(vboFile);

                    // Channel lists are rebuilt once, right after the first file of this batch is
                    // added, with fileChanged true so outgoing data is recalculated. The rest of
                    // the batch does not trigger a rebuild.
                    if (first)
                    {
                        this.LoadOtherChannels(true);
                    }

                    first = false;
                }

                this.OnPropertyChanged("OtherVboFiles");
            }
        }

        /// <summary>
        /// Add VBO File for testing.
        /// </summary>
        /// <param name="additionalFiles">The additional(VBO) file full paths.</param>
        public void TestAddVboFile(string[] additionalFiles)
        {
            // A non-empty array skips the file dialog and loads these paths directly.
            this.AddVboFile(additionalFiles);
        }

        /// <summary>
        /// Gets a value indicating whether Add Vbo File command can execute.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        /// <see langword= "true" /> if this command can be executed; otherwise, <see langword="false" />.
        /// </returns>
        private bool CanAddVboFile(object param)
        {
            // Always true, so adding files is always allowed.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether Clear File command can execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// <see langword="true" /> if this command can be executed; otherwise, <see langword="false" />.
        /// </returns>
        private bool CanClearFile(object parameter)
        {
            // Always true, so removing a file is always allowed.
            return true;
        }

        /// <summary>
        /// Channel Selection Changed
        /// </summary>
        private void ChannelSelectionChanged()
        {
            // Installed as SelectionsChanged after each rebuild, so any selection change
            // recalculates the outgoing data.
            this.OutgoingDataChanged();
        }

        /// <summary>
        /// Clears the file.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ClearFile(object parameter)
        {
            // The parameter is cast with as, so a value of another type passes null to Remove.
            this.otherVboFiles.Remove(parameter as MergeableFileBase);

            CommandManager.InvalidateRequerySuggested();

            this.OnPropertyChanged("OtherVboFiles");
            // Bindings are told the file list changed, then the outgoing data is recalculated.
            this.OutgoingDataChanged();
        }
    }
}

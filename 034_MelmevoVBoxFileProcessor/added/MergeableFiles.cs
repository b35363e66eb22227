namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Runtime.Serialization;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines.MelmevoDataFile.File;
    using Resources = Melmevo.VBoxFileProcessor.Properties.Resources;

    /// <summary>
    /// The extra input files a plug-in merges into its incoming data (file combination, video sync).
    /// Each file is checked against the conditions the plug-in sets: its time range must overlap the
    /// incoming data's, the files must not overlap one another, and they must carry the same channels
    /// as the first file. A file that fails shows the error on its own row (its indexer), and the
    /// plug-in reads it there. Only the files are saved; the plug-in sets the conditions again after
    /// loading.
    /// </summary>
    [CollectionDataContract]
    [KnownType(typeof(VBOFile))]
    [KnownType(typeof(CsvFile))]
    [CLSCompliant(false)]
    public class MergeableFiles : ObservableCollection<MergeableFileBase>
    {
        private bool overlapIncomingData;

        private bool noOverlapBetweenFiles;

        private bool sameChannels;

        private Details incomingData;

        public MergeableFiles()
        {
        }

        public MergeableFiles(bool overlapIncomingData, bool noOverlapBetweenFiles, bool sameChannels)
        {
            this.SetConditions(overlapIncomingData, noOverlapBetweenFiles, sameChannels);
        }

        /// <summary>The earliest start of the files that have a time range, or null.</summary>
        public TimeSeconds? StartTime
        {
            get { return this.Where(c => c.StartUtcTime.HasValue).Select(c => c.StartUtcTime).Min(); }
        }

        /// <summary>The latest end of the files that have a time range, or null.</summary>
        public TimeSeconds? EndTime
        {
            get { return this.Where(c => c.EndUtcTime.HasValue).Select(c => c.EndUtcTime).Max(); }
        }

        public void SetConditions(bool overlapIncomingData, bool noOverlapBetweenFiles, bool sameChannels)
        {
            this.overlapIncomingData = overlapIncomingData;
            this.noOverlapBetweenFiles = noOverlapBetweenFiles;
            this.sameChannels = sameChannels;
            this.Validate();
        }

        public void SetIncomingData(Details incomingData)
        {
            this.incomingData = incomingData;
            this.Validate();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            this.Validate();
            base.OnCollectionChanged(e);
        }

        private void Validate()
        {
            MergeableFileBase first = this.FirstOrDefault();
            foreach (MergeableFileBase file in this)
            {
                string timeRangeError = string.Empty;
                if (this.overlapIncomingData && this.incomingData != null && this.incomingData.StartUtcTime.HasValue && this.incomingData.EndUtcTime.HasValue)
                {
                    if (!file.StartUtcTime.HasValue || !file.EndUtcTime.HasValue)
                    {
                        timeRangeError = Resources.StartEndTimeCannotRead;
                    }
                    else if (file.EndUtcTime.Value < this.incomingData.StartUtcTime.Value || file.StartUtcTime.Value > this.incomingData.EndUtcTime.Value)
                    {
                        timeRangeError = Resources.TimeNotOverlappedErrorMessage;
                    }
                }

                if (timeRangeError.Length == 0 && this.noOverlapBetweenFiles && file.StartUtcTime.HasValue && file.EndUtcTime.HasValue &&
                    this.Any(c => c != file && c.StartUtcTime.HasValue && c.EndUtcTime.HasValue && c.StartUtcTime.Value < file.EndUtcTime.Value && file.StartUtcTime.Value < c.EndUtcTime.Value))
                {
                    timeRangeError = Resources.TimeOverlappedErrorMessage;
                }

                string displayError = string.Empty;
                if (this.sameChannels && file != first && first.HasData && file.HasData &&
                    (file.AvailableChannels != first.AvailableChannels ||
                     !file.AvailableCanChannels.Select(c => c.Name).SequenceEqual(first.AvailableCanChannels.Select(c => c.Name))))
                {
                    displayError = Resources.MultipleFilesWithDiffChannels;
                }

                file.SetTimeRangeValidationError(timeRangeError);
                file.SetDisplayValidationError(displayError);
            }
        }
    }
}

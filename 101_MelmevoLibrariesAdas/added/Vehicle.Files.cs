namespace Melmevo.Libraries.Adas
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.FileRoutines.MelmevoDataFile.File;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;
    using Resources = Melmevo.Libraries.Adas.Properties.Resources;

    /// <summary>
    /// The vehicle's logged run: one or more data files read one after another, their details, and
    /// the samples that fall in the subject vehicle's time range.
    /// </summary>
    public partial class Vehicle : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>The channels a vehicle file must give for its position and speed to be worked out.</summary>
        private const VBoxChannel RequiredChannels = VBoxChannel.Time | VBoxChannel.Latitude | VBoxChannel.Longitude | VBoxChannel.Speed | VBoxChannel.Height;

        [DataMember]
        private List<string> fileFullNames = new List<string>();

        private List<ParsedData> files = new List<ParsedData>();
        private Details vehicleDetails;
        private string loadError;
        private List<(double Start, double End)> timeRange;
        private string timeRangeError;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The files read, in the order they were given.</summary>
        public IEnumerable<string> FileFullNames => this.fileFullNames.ToList();

        /// <summary>
        /// The details of the run: those of its first file, with the channels all its files give,
        /// the end time of the last and the line count of all; null until a file is read.
        /// </summary>
        public Details VehicleDetails => this.vehicleDetails;

        /// <summary>
        /// The samples of every file in order, only those in the subject's time range once it is
        /// set; null until a file is read.
        /// </summary>
        public IEnumerable<Sample> VehicleData
        {
            get
            {
                if (this.files.Count == 0)
                {
                    return null;
                }

                var range = this.timeRange;
                IEnumerable<Sample> samples = this.files.SelectMany(c => c.Samples);
                return range == null ? samples : samples.Where(c => InRange(c, range));
            }
        }

        /// <summary>The comments section of the first file.</summary>
        public Section Comments => this.vehicleDetails?.Comments;

        /// <summary>Whether the run logs a true heading (robot, dual antenna or IMU) besides the GPS heading.</summary>
        public bool HasTrueHeading => this.vehicleDetails != null && this.vehicleDetails.HasNonStandardHeadingChannel();

        /// <summary>The true heading channel the run logs, the first of the order <see cref="DetailsExtensions.GetNonStandardHeadingChannel"/> keeps.</summary>
        public CanChannel BestHeadingChannel => this.vehicleDetails?.GetNonStandardHeadingChannel();

        /// <summary>A file is read, gives what a vehicle needs, and its time fits the subject's.</summary>
        public bool Ready => this.vehicleDetails != null && string.IsNullOrEmpty(this[string.Empty]);

        public string Error => this[string.Empty];

        /// <summary>What is wrong with the run; empty when nothing is (every property is checked together).</summary>
        public string this[string columnName]
        {
            get
            {
                if (!string.IsNullOrEmpty(this.loadError))
                {
                    return this.loadError;
                }

                if (this.vehicleDetails == null)
                {
                    return Resources.VehicleFileDoesNotContainCorrectInformation;
                }

                if (this.HasHeadingLock && double.IsNaN(this.HeadingLock))
                {
                    return string.Format(Resources.HeadingLockMandatoryValidationMessage, nameof(this.HeadingLock));
                }

                return this.timeRangeError ?? string.Empty;
            }
        }

        /// <summary>
        /// Reads a data file and adds its samples after those already read. A file that cannot be
        /// read, lacks time, position, speed or height, or logs at another rate than the files
        /// before it leaves the vehicle in error.
        /// </summary>
        public void LoadFileSynchronously(string fileName)
        {
            ParsedData data = null;
            try
            {
                data = File.Exists(fileName) ? MelmevoDataFile.LoadSynchronously(fileName) : null;
            }
            catch (Exception ex)
            {
                this.loadError = ex.GetBaseException().Message;
            }

            if (data?.Details == null || (data.Details.AvailableChannels & RequiredChannels) != RequiredChannels || data.Details.LineCount == 0)
            {
                this.loadError = this.loadError ?? Resources.VehicleFileDoesNotContainCorrectInformation;
            }
            else if (data.Details.LogRateHz <= 0)
            {
                this.loadError = Resources.LograteZero;
            }
            else if (this.files.Count > 0 && data.Details.LogRateHz != this.files[0].Details.LogRateHz)
            {
                this.loadError = Resources.LograteInternalMisMatch;
            }

            if (data?.Details != null)
            {
                this.fileFullNames.Add(Path.GetFullPath(fileName));
                this.files.Add(data);
                this.vehicleDetails = this.MergedDetails();
                this.MakeDefinitions();
            }

            this.OnPropertyChanged(nameof(this.VehicleDetails));
            this.OnPropertyChanged(nameof(this.DisplayName));
            this.DrawingChanged?.Invoke();
        }

        /// <summary>
        /// Keeps only the samples inside the subject's time range (one start and end per subject
        /// file) and checks the run against it: it must log at the subject's rate and share some
        /// of its time.
        /// </summary>
        public void SetTimeRange(ReadOnlyCollection<TimeSeconds?> startTimes, ReadOnlyCollection<TimeSeconds?> endTimes, double logRateHz)
        {
            this.timeRange = null;
            this.timeRangeError = null;
            if (this.vehicleDetails == null || startTimes == null || endTimes == null || startTimes.Count != endTimes.Count)
            {
                this.timeRangeError = this.vehicleDetails == null ? null : Resources.StartEndTimeMisMatch;
                return;
            }

            var range = new List<(double Start, double End)>();
            for (int i = 0; i < startTimes.Count; i++)
            {
                if (startTimes[i].HasValue && endTimes[i].HasValue)
                {
                    range.Add(((double)startTimes[i].Value, (double)endTimes[i].Value));
                }
            }

            this.timeRange = range;
            if (logRateHz != this.vehicleDetails.LogRateHz)
            {
                this.timeRangeError = Resources.LograteMisMatch;
            }
            else if (!this.files.SelectMany(c => c.Samples).Any(c => InRange(c, range)))
            {
                this.timeRangeError = Resources.FilesWithOverlappingTime;
            }

            this.OnPropertyChanged(nameof(this.VehicleData));
        }

        private static bool InRange(Sample sample, List<(double Start, double End)> range)
        {
            var time = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Time);
            return time != null && range.Any(r => Core.Maths.Compare(time.Value, r.Start) != Core.ValueIs.LessThan && Core.Maths.Compare(time.Value, r.End) != Core.ValueIs.GreaterThan);
        }

        private Details MergedDetails()
        {
            var details = (Details)this.files[0].Details.Clone();
            foreach (var other in this.files.Skip(1).Select(c => c.Details))
            {
                details.AvailableChannels &= other.AvailableChannels;
                details.AvailableCanChannels = details.AvailableCanChannels.Where(c => other.AvailableCanChannels.Any(o => o.Name == c.Name)).ToList();
                details.LineCount += other.LineCount;
                details.EndUtcTime = other.EndUtcTime ?? details.EndUtcTime;
            }

            return details;
        }

        [OnDeserializing]
        private void OnDataContractDeserializing(StreamingContext context)
        {
            this.files = new List<ParsedData>();
            this.Dimensions();
        }

        /// <summary>The files are read again when the vehicle comes back from saved settings.</summary>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            var names = this.fileFullNames ?? new List<string>();
            this.fileFullNames = new List<string>();
            foreach (string name in names)
            {
                this.LoadFileSynchronously(name);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

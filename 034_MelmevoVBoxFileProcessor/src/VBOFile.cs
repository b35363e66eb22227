namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.FileRoutines.MelmevoDataFile.File;
    using Melmevo.Utilities;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;

    /// <summary>
    /// Native log file read through VBOReader. Construction blocks until the reader reports
    /// completion, then flags missing required channels.
    /// </summary>
    [DataContract]
    [CLSCompliant(false)]
    public class VBOFile : MergeableFileBase
    {
        private readonly VBoxChannel requiredStandardChannels;
        private ParsedData data;
        private string timeRange;
        private ManualResetEvent waitForLoading;

        public VBOFile(string fileName, VBoxChannel requiredstandardChannels)
            : base(fileName)
        {
            this.requiredStandardChannels = requiredstandardChannels;
            this.LoadSynchronously();
        }

        // bypasses loading and is only used for testing.
        internal VBOFile(ParsedData data)
            : base(null)
        {
            // No load runs here, so TimeRange stays null and no missing-channel error is set.
            this.data = data;
        }

        public Details Details
        {
            get
            {
                if (this.data == null)
                {
                    return null;
                }

                return this.data.Details;
            }
        }

        public override double LogRateHz
        {
            get
            {
                if (this.Details != null)
                {
                    return this.Details.LogRateHz;
                }

                // NaN marks a file that has not loaded.
                return double.NaN;
            }
        }

        public string AviFileBaseName
        {
            get
            {
                if (this.data == null || this.data.Data == null || this.data.Data.AviFiles == null)
                {
                    return string.Empty;
                }

                return this.data.Data.AviFiles.BaseName;
            }
        }

        public string AviFileExtension
        {
            get
            {
                if (this.data == null || this.data.Data == null || this.data.Data.AviFiles == null)
                {
                    return string.Empty;
                }

                return this.data.Data.AviFiles.FileExtension;
            }
        }

        public override string Display
        {
            get
            {
                if (this.data != null)
                {
                    return this.data.Details.TheFile.Name;
                }

                return Properties.Resources.Loading;
            }
        }

        public override IEnumerable<Sample> Samples
        {
            get
            {
                if (this.data == null)
                {
                    // Returns null, not an empty sequence, before loading.
                    return null;
                }

                return this.data.Samples;
            }
        }

        public override TimeSeconds? StartUtcTime
        {
            get
            {
                if (this.Details != null)
                {
                    return this.Details.StartUtcTime;
                }

                return null;
            }
        }

        public override TimeSeconds? EndUtcTime
        {
            get
            {
                if (this.Details != null)
                {
                    return this.Details.EndUtcTime;
                }

                return null;
            }
        }

        public override VBoxChannel AvailableChannels
        {
            get
            {
                if (this.Details != null)
                {
                    return this.Details.AvailableChannels;
                }

                return VBoxChannel.None;
            }
        }

        public override List<CanChannel> AvailableCanChannels
        {
            get
            {
                if (this.Details != null)
                {
                    return this.Details.AvailableCanChannels;
                }

                return null;
            }
        }

        public override string TimeRange
        {
            get
            {
                return this.timeRange;
            }
        }

        /// <summary>
        /// Runs Initialise on another thread and blocks until OnFileRead sets the event. The wait
        /// has no timeout.
        /// </summary>
        private void LoadSynchronously()
        {
            if (!string.IsNullOrEmpty(this.FileName))
            {
                this.waitForLoading = new ManualResetEvent(false);
                this.waitForLoading.Reset();
                new Action(this.Initialise).BeginInvoke(null, null);
                this.waitForLoading.WaitOne();
            }
        }

        private void Initialise()
        {
            VBOReader reader = new VBOReader(this.FileName, false);
            // The handler is attached before Load, so completion is not missed if Load raises it
            // at once.
            reader.LoadComplete += this.OnFileRead;
            reader.Load();
        }

        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            // Deserialisation skips the constructor, so the file is reloaded here. If the file is
            // missing, the object stays unloaded and Display shows the loading text.
            if (!string.IsNullOrEmpty(this.FileName) && System.IO.File.Exists(this.FileName))
            {
                this.LoadSynchronously();
            }
        }

        private void OnFileRead(object sender, LoadCompleteEventArgs data)
        {
            this.data = data.ParsedData;
            this.RaisePropertyChanged(() => this.Details);
            this.RaisePropertyChanged(() => this.Samples);
            this.RaisePropertyChanged(() => this.Display);
            // TimeRange stays null when either end time is missing.
            if (this.data.Details.StartUtcTime != null && this.data.Details.EndUtcTime != null)
            {
                this.timeRange = this.data.Details.StartUtcTime.Value.ToString(TimeUnit.Long) + "-" +
                                 this.data.Details.EndUtcTime.Value.ToString(TimeUnit.Long);
                this.RaisePropertyChanged(() => this.TimeRange);
            }

            // Sort out validation on missing channels
            var missingChannels = new StringBuilder();

            foreach (VBoxChannel channel in Enum.GetValues(typeof(VBoxChannel)))
            {
                // Lists each required flag absent from the file. None is never listed, since None
                // ANDed with anything is None.
                if (((channel & this.requiredStandardChannels) != VBoxChannel.None)
                    && ((this.data.Details.AvailableChannels & channel) == VBoxChannel.None))
                {
                    missingChannels.AppendLine(channel.LocalisedString(false));
                }
            }

            // AppendLine ends each name with "\r\n". After the replace, the last two characters
            // are cut, so "A\r\nB\r\n" becomes "A, B".
            var missingChannelsString = missingChannels.ToString();

            // Remove the last 2 characters (line break)
            if (!string.IsNullOrEmpty(missingChannelsString))
            {
                // Tidy the string up a bit
                missingChannelsString = missingChannelsString.Replace(Environment.NewLine, ", ");

                // Trim last comma and space
                missingChannelsString = missingChannelsString.Substring(0, missingChannelsString.Length - 2);

                // Update the validation string
                this.displayFieldValidationError = string.Format(CultureInfo.CurrentCulture, Properties.Resources.MissingChannelsMessage, missingChannelsString);
            }

            // Raise changed again incase the validation message has appeared (this will refresh the mergeable list)
            this.RaisePropertyChanged(() => this.Display);

            if (this.waitForLoading != null)
            {
                // Signalled last, so the constructor returns only after the data, time range and
                // validation message are in place.
                this.waitForLoading.Set();
            }
        }

        public override bool HasData
        {
            get
            {
                return this.Details != null;
            }
        }
    }
}

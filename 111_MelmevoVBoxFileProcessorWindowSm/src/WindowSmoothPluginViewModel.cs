using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;
using Melmevo.VBoxFileProcessor;
using Melmevo.VBoxFileProcessor.PluginInterfaces;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor.WindowSmoothPlugin
{
    /// <summary>
    /// Manages the core of the plugin functionality.
    /// </summary>
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAL", ProductName = "Window Smooth", RequiresRegistration = false)]
    [DataContract]
    public class WindowSmoothPluginViewModel : VBoxFileProcessorPluginBase, IWindowSmoothPlugin
    {
        /// <summary>
        /// The smooth channel back field.
        /// </summary>
        [DataMember]
        private ChannelSelection smoothChannel = ChannelSelection.None;

        /// <summary>
        /// The overwrite back field.
        /// </summary>
        [DataMember]
        private bool overwrite = false;

        /// <summary>
        /// The output channel name back field.
        /// </summary>
        [DataMember]
        private string outputChannel = null;

        /// <summary>
        /// The output smooth level back field.
        /// </summary>
        [DataMember]
        private int smoothLevel = 5;
        private bool trueHeadingCalculationsAsBearing;
        private ChannelSelections availableStandardChannels;
        private ChannelSelections availableAdditionalChannels;
        private bool dynamicValidationMessageExists;
        private bool incomingDataExists;
        private ReadOnlyCollection<CanChannel> availableAdditionalChannelsUnion;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowSmoothPluginViewModel"/> class.
        /// </summary>
        public WindowSmoothPluginViewModel()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether true head calculations are as bearing.
        /// </summary>
        public bool TrueHeadingCalculationsAsBearing
        {
            get
            {
                return this.trueHeadingCalculationsAsBearing;
            }

            set
            {
                this.trueHeadingCalculationsAsBearing = value;
            }
        }

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the product is required to be registered to use the plug-in.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the category for this plugin.
        /// </summary>
        public override Category Category
        {
            get
            {
                return Category.MathsOperator;
            }
        }

        /// <summary>
        /// Gets the title of the plugin - Shown in plugin list.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.WindowSmoothResources.Title;
            }
        }

        /// <summary>
        /// Gets the description of the plugin - Shown in plugin list.
        /// </summary>
        public override string Description
        {
            get
            {
                return Properties.WindowSmoothResources.Description;
            }
        }

        /// <summary>
        /// Gets the collection of channel selections for the standard channels.
        /// </summary>
        public ChannelSelections AvailableStandardChannels
        {
            get
            {
                return this.availableStandardChannels;
            }
        }

        /// <summary>
        /// Gets the collection of channel selections for the additional channels.
        /// </summary>
        public ChannelSelections AvailableAdditionalChannels
        {
            get
            {
                return this.availableAdditionalChannels;
            }
        }

        /// <summary>
        /// Gets or sets the channel to smooth.
        /// </summary>
        public ChannelSelection SmoothChannel
        {
            get
            {
                return this.smoothChannel;
            }

            set
            {
                // Setting null or a new channel always raises change notifications and resets the
                // default output name.
                if (this.smoothChannel == null || value == null || !this.smoothChannel.Equals(value))
                {
                    this.smoothChannel = value;
                    this.OnPropertyChanged(nameof(this.SmoothChannel));
                    this.OnPropertyChanged(nameof(this.HasSmoothChannel));
                    this.SetDefaultOutputChannel();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether has smooth channel.
        /// </summary>
        public bool HasSmoothChannel
        {
            get
            {
                // A selection is compared with None by name, not by reference.
                return this.smoothChannel != null && this.smoothChannel.Name != ChannelSelection.None.Name;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the channel should be overwritten.
        /// </summary>
        public bool Overwrite
        {
            get
            {
                return this.overwrite;
            }

            set
            {
                if (this.overwrite != value)
                {
                    // OutputChannel is also raised because the default name depends on the
                    // overwrite mode.
                    this.overwrite = value;
                    this.OnPropertyChanged(nameof(this.Overwrite));
                    this.OnPropertyChanged(nameof(this.OutputChannel));
                    this.SetDefaultOutputChannel();
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the output channel name.
        /// </summary>
        public string OutputChannel
        {
            get
            {
                return this.outputChannel;
            }

            set
            {
                if (this.outputChannel != value)
                {
                    this.outputChannel = value;
                    this.OnPropertyChanged(nameof(this.OutputChannel));
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the smooth level.
        /// </summary>
        public int SmoothLevel
        {
            get
            {
                return this.smoothLevel;
            }

            set
            {
                // This is not range-checked here. Validate limits it to 1 through 50, since 0
                // would give a window of a single value.
                this.smoothLevel = value;
                this.OnPropertyChanged(nameof(this.SmoothLevel));
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Do the smoothing
        /// </summary>
        /// <param name="details">
        /// The file details.
        /// </param>
        /// <param name="data">
        /// A collection of samples to be smoothed.
        /// </param>
        /// <param name="additionalFilesUsed">
        /// Additional file details
        /// </param>
        /// <returns>
        /// Collection of smoothed samples.
        /// </returns>
        public override IEnumerable<Sample> DoWork(Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Sliding window of channel values. Once primed, it holds 2 * smoothLevel + 1 values,
            // centred on the sample at the head of the queue.
            var samples = new List<double>();
            // Samples held back until their window is complete. Output therefore lags input by
            // smoothLevel samples.
            var sampleToReturnInQueue = new List<Sample>();
            string smoothingChannelName = null;

            foreach (var sample in data)
            {
                // With no channel chosen, every sample passes through unchanged and nothing is
                // buffered.
                if (this.smoothChannel == null || this.smoothChannel.IsNone)
                {
                    yield return sample;
                    continue;
                }

                // First throws if a sample lacks the chosen channel, so every sample must carry
                // it.
                var smoothingChannel = this.smoothChannel.IsStandard
                    ? sample.StandardChannels.Channels.First(c => c.StandardChannel == this.smoothChannel.StandardChannel)
                    : sample.CanChannels.Channels.First(c => c.Name == this.smoothChannel.Name);

                samples.Add(smoothingChannel.Value);
                smoothingChannelName = smoothingChannel.Name;

                sampleToReturnInQueue.Add(sample);

                // The first sample is repeated until the window holds smoothLevel + 1 values,
                // padding the leading edge with it. With smoothLevel 2 and a first value of 10,
                // the window starts as 10, 10, 10.
                while (samples.Count < this.smoothLevel + 1)
                {
                    samples.Add(smoothingChannel.Value);
                }

                // The window is full only when it holds 2 * smoothLevel + 1 values. With
                // smoothLevel 5 that is 11, so the first sample is emitted after the sixth input.
                if (samples.Count == (2 * this.smoothLevel) + 1)
                {
                    MelmevoChannel writeChannel;
                    if (this.overwrite)
                    {
                        writeChannel = this.smoothChannel.IsStandard
                            ? sampleToReturnInQueue[0].StandardChannels.Channels.First(c => c.StandardChannel == this.smoothChannel.StandardChannel)
                            : sampleToReturnInQueue[0].CanChannels.Channels.First(c => c.Name == this.smoothChannel.Name);
                    }
                    else
                    {
                        // The output channel is matched without regard to case. If it is absent,
                        // it is created with a value of 0 and the source units, then overwritten
                        // below.
                        writeChannel = sampleToReturnInQueue[0].CanChannels.Channels.Find(c => string.Equals(c.Name,
                            this.outputChannel, StringComparison.InvariantCultureIgnoreCase));
                        if (writeChannel == null)
                        {
                            writeChannel = new MelmevoChannel(this.outputChannel, 0, this.smoothChannel.Units);
                            sampleToReturnInQueue[0].CanChannels.Channels.Add(writeChannel);
                        }
                    }

                    // Bearing mode applies only to a channel named true_head. The mean is taken of
                    // the signed differences from the newest value, so 350 and 10 average to 0,
                    // not 180.
                    if (this.TrueHeadingCalculationsAsBearing && string.Equals(smoothingChannel.Name, "true_head", StringComparison.InvariantCultureIgnoreCase))
                    {
                        writeChannel.Value = this.MeanBearing(samples, smoothingChannel.Value);
                    } 
                    else
                    {
                        writeChannel.Value = samples.Aggregate((c, r) => c + r) / ((2 * this.smoothLevel) + 1);
                    }

                    var sampleToReturn = sampleToReturnInQueue[0];
                    // The window slides forward by one value and one queued sample, keeping the
                    // two lists aligned.
                    samples.RemoveAt(0);
                    sampleToReturnInQueue.RemoveAt(0);
                    yield return sampleToReturn;
                }
            }

            // Samples still queued at the end are flushed, padding the trailing edge by repeating
            // the last value. Bearing mode is applied here as in the main loop.
            while (sampleToReturnInQueue.Count != 0)
            {
                // samples is never empty here, because every queued sample added a value to it.
                samples.Add(samples[samples.Count - 1]);
                MelmevoChannel writeChannel;
                if (this.overwrite)
                {
                    writeChannel = this.smoothChannel.IsStandard
                        ? sampleToReturnInQueue[0].StandardChannels.Channels.First(c => c.StandardChannel == this.smoothChannel.StandardChannel)
                        : sampleToReturnInQueue[0].CanChannels.Channels.First(c => c.Name == this.smoothChannel.Name);
                }
                else
                {
                    // This match upper-cases both names, while the main loop uses a
                    // case-insensitive compare. The two must keep finding the same channel.
                    writeChannel = sampleToReturnInQueue[0].CanChannels.Channels.FirstOrDefault(c => c.Name.ToUpperInvariant() == this.outputChannel.ToUpperInvariant());
                    if (writeChannel == null)
                    {
                        writeChannel = new MelmevoChannel(this.outputChannel, 0, this.smoothChannel.Units);
                        sampleToReturnInQueue[0].CanChannels.Channels.Add(writeChannel);
                    }
                }

                // The divisor is the full window width, so the window must stay at 2 * smoothLevel
                // + 1 values for this to be a true mean.
                if (this.TrueHeadingCalculationsAsBearing && string.Equals(smoothingChannelName, "true_head", StringComparison.InvariantCultureIgnoreCase))
                {
                    writeChannel.Value = this.MeanBearing(samples, samples[samples.Count - 1]);
                }
                else
                {
                    writeChannel.Value = samples.Aggregate((c, r) => c + r) / ((2 * this.smoothLevel) + 1);
                }

                var sampleToReturn = sampleToReturnInQueue[0];
                samples.RemoveAt(0);
                sampleToReturnInQueue.RemoveAt(0);
                yield return sampleToReturn;
            }
        }

        /// <summary>
        /// Validate the properties.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property, empty if validating the whole UI.
        /// </param>
        /// <returns>
        /// The error messages.
        /// </returns>
        public override string Validate(string propertyName)
        {
            // One validation pass is suppressed once the dynamic message flag is set, and the flag
            // is cleared here.
            if (this.dynamicValidationMessageExists)
            {
                this.dynamicValidationMessageExists = false;
                return string.Empty;
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(this.OutputChannel))
            {
                if (!this.overwrite && string.IsNullOrEmpty(this.OutputChannel) && this.SmoothChannel != null && this.SmoothChannel.Name != ChannelSelection.None.Name)
                {
                    return string.Format(CultureInfo.CurrentCulture, Melmevo.VBoxFileProcessor.Properties.Resources.FieldMandatoryMessage, Properties.WindowSmoothResources.OutputChannel);
                }

                // A new output name must not clash with any additional channel already in the
                // incoming data, compared without regard to case.
                if (!this.overwrite && !string.IsNullOrEmpty(this.OutputChannel) && this.SmoothChannel != null && this.SmoothChannel.Name != ChannelSelection.None.Name
                    && this.availableAdditionalChannelsUnion != null && this.availableAdditionalChannelsUnion.Any(c => c.Name.ToLower() == this.OutputChannel.ToLower()))
                {
                    return Melmevo.VBoxFileProcessor.Properties.Resources.ChannelAlreadyExistsMessage;
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(this.SmoothChannel))
            {
                // A channel restored from saved settings that is not in the current file is
                // reported only when real incoming data exists.
                if (this.incomingDataExists && this.smoothChannel != null && this.smoothChannel.IsComingFromPersistence)
                {
                    return Melmevo.VBoxFileProcessor.Properties.Resources.SelectedChannelNotAvailable;
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(this.SmoothLevel))
            {
                if (this.smoothLevel < 1 || this.smoothLevel > 50)
                {
                    return Properties.WindowSmoothResources.SmoothLevelValidation;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Updates what the outgoing data will look like based on the incoming file. For instance should a selected units not be available in the current file then throw a ValidationException.
        /// </summary>
        /// <param name="incomingData">
        /// The incoming file details.
        /// </param>
        /// <param name="changedBySelf">
        /// Specifies if the update is triggered by an event from itself which may not require a full update.
        /// </param>
        /// <returns>
        /// A forced outgoing file details
        /// </returns>
        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            if (!changedBySelf)
            {
                // Only a full update refreshes the channel union. With multiple files, the union
                // across all files is used for the clash check.
                if (incomingData.CustomObject is MultipleFileInfo multiInfo)
                {
                    this.availableAdditionalChannelsUnion = multiInfo.AdditionalChannelsUnion;
                }
                else
                {
                    this.availableAdditionalChannelsUnion = new ReadOnlyCollection<CanChannel>(incomingData.AvailableCanChannels.ToList());
                }
            }

            // A log rate of 0 is taken to mean there is no incoming file.
            this.incomingDataExists = incomingData.LogRateHz != 0;

            var newAvailableSelectedStandardChannels = new ChannelSelections();
            var newAvailableSelectedAdditionalChannels = new ChannelSelections();

            foreach (var channel in Enum.GetValues(typeof(VBoxChannel)))
            {
                // AvailableChannels is a flag set, and each standard channel present becomes a
                // selectable entry.
                if ((incomingData.AvailableChannels & (VBoxChannel)channel) != 0)
                {
                    var newChannelSelection = new ChannelSelection((VBoxChannel)channel);
                    newAvailableSelectedStandardChannels.Add(newChannelSelection);
                }
            }

            // Add out existing channels in the incoming data - this will allow selecting a prior channel
            // This is required for other plugins that use existing CAN channels from another plugin, where they don't know what additional channels the user wants
            foreach (var channel in incomingData.AvailableCanChannels)
            {
                newAvailableSelectedAdditionalChannels.Add(new ChannelSelection(channel.Name, channel.Units));
            }

            this.availableStandardChannels = newAvailableSelectedStandardChannels;
            this.OnPropertyChanged(nameof(this.AvailableStandardChannels));

            this.availableAdditionalChannels = newAvailableSelectedAdditionalChannels;
            this.OnPropertyChanged(nameof(this.AvailableAdditionalChannels));

            // The new output channel is announced downstream, or its units are updated if the name
            // already exists, so that later plugins can select it.
            if (!this.overwrite && !string.IsNullOrEmpty(this.OutputChannel))
            {
                if (incomingData.AvailableCanChannels == null)
                {
                    incomingData.AvailableCanChannels = new List<CanChannel>();
                }

                var channelToUpdate = incomingData.AvailableCanChannels.FirstOrDefault(c => c.Name.ToUpper(CultureInfo.InvariantCulture) == this.OutputChannel.ToUpper(CultureInfo.InvariantCulture));

                if (channelToUpdate == null)
                {
                    incomingData.AvailableCanChannels.Add(new CanChannel(this.OutputChannel, this.smoothChannel.Units));
                }
                else
                {
                    channelToUpdate.Units = this.smoothChannel.Units;
                }
            }

            return incomingData;
        }

        /// <summary>
        /// The mean of the window's bearings, taken of their signed differences from the given newest
        /// value, so 350 and 10 average to 0, not 180.
        /// </summary>
        private double MeanBearing(List<double> samples, double newest)
        {
            double newValue = newest - samples.Select(h => AngleDegrees.DifferenceBetween(newest, h, false)).Aggregate((c, r) => c + r) / ((2 * this.smoothLevel) + 1);
            // This brings the result into the range [0, 360).
            while (newValue < 0)
            {
                newValue += 360;
            }

            while (newValue >= 360)
            {
                newValue -= 360;
            }

            return newValue;
        }

        /// <summary>
        /// This derives the output name. With overwrite on, it is the source name; otherwise the
        /// resource pattern is formatted with the source name. With no channel chosen, it is empty.
        /// </summary>
        private void SetDefaultOutputChannel()
        {
            // A null SmoothChannel is treated as no channel chosen.
            if (this.SmoothChannel != null && this.SmoothChannel.Name != ChannelSelection.None.Name)
            {
                if (!this.overwrite)
                {
                    this.OutputChannel = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.WindowSmoothResources.SmoothedOutputDefaultChannelName, this.SmoothChannel.Name);
                }
                else
                {
                    this.OutputChannel = this.SmoothChannel.Name;
                }
            }
            else
            {
                this.OutputChannel = string.Empty;
            }
        }
        #endregion
    }
}

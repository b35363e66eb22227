namespace Melmevo.VBoxFileProcessor.YawRateRotPlugin
{
    using DataSource;
    using FileRoutines.MelmevoDataFile.File;
    using FileRoutines;
    using Melmevo.DataSource;
    using Melmevo.Utilities;
    using Melmevo.WPF.Controls;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using CanChannel = Melmevo.FileRoutines.MelmevoDataFile.File.CanChannel;

    /// <summary>
    /// Defines the <see cref="YawRateRotPluginViewModel" />
    /// </summary>
    [VBoxFileProcessorPluginAttribute(ProductIdentifier = "AAB", ProductName = "Radius of Turn From Yaw Rate", RequiresRegistration = false)]
    [System.Runtime.Serialization.DataContract]
    [System.CLSCompliant(false)]
    public class YawRateRotPluginViewModel : VBoxFileProcessorPluginBase
    {
        /// <summary>
        /// Gets the default channel for Yaw Rate
        /// </summary>
        private const string DefaultYawRateChannel = "Yaw_Rate";

        /// <summary>
        /// Defines the rotChannelName
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private string rotChannelName = "ROT";

        /// <summary>
        /// Defines the yawChannel
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private ChannelSelection yawRateChannel;

        /// <summary>
        /// Defines the availableCanChannels
        /// </summary>
        private ChannelSelections availableCanChannels;

        /// <summary>
        /// Defines the incomingDataExists
        /// </summary>
        private bool incomingDataExists;

        /// <summary>
        /// Initializes a new instance of the <see cref="YawRateRotPluginViewModel" /> class.
        /// </summary>
        public YawRateRotPluginViewModel()
        {
        }

        /// <summary>
        /// Gets a value indicating whether PluginRequiresMainSoftwareRegistration
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration => false;

        /// <summary>
        /// Gets the RequiredStandardChannel
        /// </summary>
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Speed;

        /// <summary>
        /// Gets the Description
        /// </summary>
        public override string Description => global::Melmevo.VBoxFileProcessor.YawRateRotPlugin.Properties.Resources.PluginDescription;

        /// <summary>
        /// Gets the Title
        /// </summary>
        public override string Title => global::Melmevo.VBoxFileProcessor.YawRateRotPlugin.Properties.Resources.PluginTitle;

        /// <summary>
        /// Gets the Category
        /// </summary>
        public override Category Category => Category.Coordinate;

        /// <summary>
        /// Gets the AvailableCanChannels
        /// </summary>
        [System.CLSCompliant(false)]
        public ChannelSelections AvailableCanChannels
        {
            get
            {
                return this.availableCanChannels;
            }

            internal set
            {
                this.availableCanChannels = value;

                // The property-changed call lets the view rebind its channel list after every
                // incoming data update.
                this.OnPropertyChanged("AvailableCanChannels", false);
            }
        }

        /// <summary>
        /// Gets or sets the RotChannelName
        /// </summary>
        public string RotChannelName
        {
            get
            {
                return this.rotChannelName;
            }

            set
            {
                // Only update the value if it has changed
                if (value != this.rotChannelName)
                {
                    this.rotChannelName = value;

                    this.OnPropertyChanged("RotChannelName", false);

                    // Renaming the output changes the channel list this step passes on, so the
                    // steps that follow must be recalculated.
                    this.OutgoingDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the YawChannel
        /// </summary>
        [System.CLSCompliant(false)]
        public ChannelSelection YawRateChannel
        {
            get
            {
                return this.yawRateChannel;
            }

            set
            {
                this.yawRateChannel = value;

                // Unlike RotChannelName, this setter does not trigger an outgoing data update,
                // because the yaw selection does not change the channel list.
                this.OnPropertyChanged("YawRateChannel", false);
            }
        }

        /// <summary>
        /// The Validate
        /// </summary>
        /// <param name="propertyName">The propertyName<see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        public override string Validate(string propertyName)
        {
            // An empty property name validates all properties. In that case this branch returns
            // only on an error, so the output name check below is still reached.
            if (string.IsNullOrEmpty(propertyName) || propertyName == "YawRateChannel")
            {
                // The error is returned only when data is loaded and the yaw selection came from
                // saved settings. A restored name that the current file does not provide is
                // reported to the user instead of being used silently.
                if (this.incomingDataExists && this.YawRateChannel != null && this.YawRateChannel.IsComingFromPersistence)
                {
                    return global::Melmevo.VBoxFileProcessor.Properties.Resources.SelectedChannelNotAvailable;
                }

                if (!string.IsNullOrEmpty(propertyName))
                {
                    return string.Empty;
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == "RotChannelName")
            {
                if (string.IsNullOrEmpty(this.RotChannelName))
                {
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        global::Melmevo.VBoxFileProcessor.Properties.Resources.FieldMandatoryMessage,
                        global::Melmevo.VBoxFileProcessor.YawRateRotPlugin.Properties.Resources.OutputChannelName);
                }

                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// The DoWork
        /// </summary>
        /// <param name="details">The details<see cref="Details"/></param>
        /// <param name="data">The data<see cref="IEnumerable{Sample}"/></param>
        /// <param name="additionalFilesUsed">The additionalFilesUsed<see cref="AdditionalFileInformations"/></param>
        /// <returns>The <see cref="IEnumerable{Sample}"/></returns>
        [System.CLSCompliant(false)]
        public override IEnumerable<Sample> DoWork(Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            foreach (Sample sample in data)
            {
                // The radius stays 0 when no yaw channel is selected.
                double r = 0d;

                if (this.YawRateChannel != null && !this.YawRateChannel.IsNone)
                {
                    // Find the speed channel
                    MelmevoChannel speedChannel = sample.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Speed).FirstOrDefault();

                    // Find the yaw channel
                    MelmevoChannel yawsChannel = sample.CanChannels.Channels.Where(c => c.Name == this.YawRateChannel.Name).FirstOrDefault();

                    // Calculate our ROT Radius
                    r = this.GetCalculatedRadius(speedChannel, yawsChannel);
                }

                // The match ignores case, so an existing channel whose name differs only in case
                // gets overwritten instead of duplicated.
                MelmevoChannel rotChannel = sample.CanChannels.Channels.Where(c => c.Name.ToLower(CultureInfo.InvariantCulture) == this.RotChannelName.ToLower()).FirstOrDefault();

                if (rotChannel == null)
                {
                    // The output channel is added to every sample, even when no yaw channel is
                    // selected, so each sample carries it with a value of 0.
                    sample.CanChannels.Channels.Add(new MelmevoChannel(this.rotChannelName, r, "m"));
                }
                else
                {
                    rotChannel.Units = "m";
                    rotChannel.Value = r;
                }

                // Samples are produced lazily, so a sample is changed only when the caller
                // enumerates it.
                yield return sample;
            }
        }

        /// <summary>
        /// The UpdateOutgoingData
        /// </summary>
        /// <param name="incomingData">The incomingData<see cref="Details"/></param>
        /// <param name="changedBySelf">The changedBySelf<see cref="bool"/></param>
        /// <returns>The <see cref="Details"/></returns>
        [CLSCompliant(false)]
        protected override Details UpdateOutgoingData(Details incomingData, bool changedBySelf)
        {
            // The amount of data coming in
            this.incomingDataExists = incomingData.LogRateHz != 0;

            // Update the available CAN channels
            ChannelSelections channels = new ChannelSelections();

            foreach (CanChannel canChannel in incomingData.AvailableCanChannels ?? Enumerable.Empty<CanChannel>())
            {
                channels.Add(new ChannelSelection(canChannel.Name, canChannel.Units));
            }

            this.AvailableCanChannels = channels;

            // A default is picked only when nothing is selected, so a choice the user has made is
            // kept across updates.
            if (this.YawRateChannel == null || this.yawRateChannel.Name == ChannelSelection.None.Name)
            {
                // The default is found by display name, ignoring case. If no channel matches, the
                // selection becomes None and no radius is calculated.
                ChannelSelection defaultSpeedChannel = channels.Where(c => c.DisplayName.ToLower() == DefaultYawRateChannel.ToLower()).FirstOrDefault();
                this.YawRateChannel = defaultSpeedChannel ?? ChannelSelection.None;
            }

            if (!string.IsNullOrEmpty(this.RotChannelName))
            {
                // The list is created when absent so that the output channel can still be
                // advertised downstream.
                if (incomingData.AvailableCanChannels == null)
                {
                    incomingData.AvailableCanChannels = new List<CanChannel>();
                }

                // We need to check if our channel is already in the file, otherwise just update the current value
                CanChannel rotChannel = incomingData.AvailableCanChannels.Where(c => c.Name.ToUpper(CultureInfo.InvariantCulture) == this.RotChannelName.ToUpper(CultureInfo.InvariantCulture)).FirstOrDefault();

                if (rotChannel == null)
                {
                    CanChannel newChannel = new CanChannel(this.RotChannelName, "m");

                    incomingData.AvailableCanChannels.Add(newChannel);
                }
                else
                {
                    // An existing channel with this name is relabelled in metres, because DoWork
                    // replaces its values with the radius.
                    rotChannel.Units = "m";
                }
            }

            return incomingData;
        }

        /// <summary>
        /// Calculates the ROT channel based on Yaw Rate and Speed
        /// </summary>
        /// <param name="speedChannelInMetresPerHour">The speedChannelInMetresPerHour<see cref="MelmevoChannel"/></param>
        /// <param name="yawChannel">The yawChannel<see cref="MelmevoChannel"/></param>
        /// <returns>The <see cref="double"/></returns>
        private double GetCalculatedRadius(MelmevoChannel speedChannelInMetresPerHour, MelmevoChannel yawChannel)
        {
            double radius = 0d;

            // If either channel is missing from the sample, the radius stays 0 rather than
            // failing.
            if (speedChannelInMetresPerHour != null && yawChannel != null)
            {
                // Speed is taken as km/h and converted to m/s. For example, 36 km/h gives 36 *
                // 1000 / 3600 = 10 m/s.
                double speedInMetresPerSecond = speedChannelInMetresPerHour.Value * 1000.0d / 3600.0d; //  Convert to metres per second
                // Yaw rate is taken as degrees per second and converted to radians per second. For
                // example, 90 deg/s gives about 1.571 rad/s.
                double yawInRadiansPerSecond = yawChannel.Value * Math.PI / 180.0d; //  Convert to radians per second
                // The radius is speed divided by angular rate. For example, 10 m/s at 1.571 rad/s
                // gives about 6.37 m. Abs makes turns in either direction give a positive radius.
                // A zero yaw rate makes the division give infinity, or NaN when speed is also
                // zero.
                radius = Math.Abs(speedInMetresPerSecond / yawInRadiansPerSecond);
            }

            return radius;
        }
    }
}

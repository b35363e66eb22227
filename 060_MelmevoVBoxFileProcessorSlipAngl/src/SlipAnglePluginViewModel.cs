namespace Melmevo.VBoxFileProcessor.SlipAnglePlugin
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.FileRoutines;
    using Melmevo.FileRoutines.MelmevoDataFile;
    using Melmevo.Utilities;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// The Slip Angle Plugin View Model.
    /// </summary>
    [DataContract]
    [VBoxFileProcessorPlugin(ProductIdentifier = "AAT", ProductName = "Slip Angle", RequiresRegistration = false)]
    public class SlipAnglePluginViewModel : VBoxFileProcessorPluginBase
    {
        // Slip object names
		private const string DefaultSlipAngleChannel = "Slip_Angle";
        private const string DefaultYawRateChannel = "Yaw_Rate";
        private const string FrontLeftSlipAngleChannel = "Slip_FL";
        private const string FrontRightSlipAngleChannel = "Slip_FR";
        private const string RearLeftSlipAngleChannel = "Slip_RL";
        private const string RearRightSlipAngleChannel = "Slip_RR";
        private const string COGSlipAngleChannel = "Slip_COG";

        private ChannelSelections availableCanChannels;
        private string duplicateChannelName = string.Empty;

        /// <summary>
        /// The distance to back.
        /// </summary>
        [DataMember]
        private double distanceToBack;

        /// <summary>
        /// The distance to CG.
        /// </summary>
        [DataMember]
        private double distanceToCGX;

        /// <summary>
        /// The distance to CG Y
        /// </summary>
        [DataMember]
        private double distanceToCGY;

        /// <summary>
        /// The distance to front.
        /// </summary>
        [DataMember]
        private double distanceToFront;

        /// <summary>
        /// The distance to left.
        /// </summary>
        [DataMember]
        private double distanceToLeft;

        /// <summary>
        /// The distance to right.
        /// </summary>
        [DataMember]
        private double distanceToRight;

        /// <summary>
        /// Backing value for property <see cref="IncomingAdditionalChannels"/>.
        /// </summary>
        private ReadOnlyCollection<string> incomingAdditionalChannels;

        /// <summary>
        /// A value indicating whether there is incoming data.
        /// </summary>
        private bool incomingDataExists;

        /// <summary>
        /// Backing value for property <see cref="IncomingStandardChannels"/>.
        /// </summary>
        private ReadOnlyCollection<string> incomingStandardChannels;

        /// <summary>
        /// The <see cref="SelectionsChanged"/> action.
        /// </summary>
        private Action selectionsChanged;

        /// <summary>
        /// The slip angle channel.
        /// </summary>
        [DataMember]
        private ChannelSelection slipAngleChannel;

        /// <summary>
        /// The selected channels.
        /// </summary>
        [DataMember]
        private ChannelSelections slipChannels;

        /// <summary>
        /// The yaw rate channel.
        /// </summary>
        [DataMember]
        private ChannelSelection yawRateChannel;

        /// <summary>
        /// Gets a value indicating whether the plugin needs <see cref="ProductIdentifier"/> registration for use.
        /// </summary>
        protected override bool PluginRequiresMainSoftwareRegistration
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the available can channels.
        /// </summary>
        /// <value>
        /// The available can channels.
        /// </value>
        public ChannelSelections AvailableCanChannels
        {
            get
            {
                return this.availableCanChannels;
            }

            internal set
            {
                this.availableCanChannels = value;
                this.OnPropertyChanged("AvailableCanChannels");
            }
        }

        /// <summary>
        /// Gets the category of this plugin. This will be shown in the GUI as a header in the plugin list.
        /// </summary>
        public override Category Category
        {
            get
            {
                return Category.Output;
            }
        }

        /// <summary>
        /// Gets a description of this plugin. This will in the Plugin help.
        /// </summary>
        public override string Description
        {
            get
            {
                return Properties.Resources.Description;
            }
        }

        /// <summary>
        /// Gets or sets the distance to back.
        /// </summary>
        /// <value>
        /// The distance to back.
        /// </value>
        public double DistanceToBack
        {
            get
            {
                return this.distanceToBack;
            }

            set
            {
                if (this.distanceToBack != value)
                {
                    this.distanceToBack = value;
                    this.OnPropertyChanged("DistanceToBack");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance to CGX.
        /// </summary>
        /// <value>
        /// The distance to CGX.
        /// </value>
        public double DistanceToCGX
        {
            get
            {
                return this.distanceToCGX;
            }

            set
            {
                if (this.distanceToCGX != value)
                {
                    this.distanceToCGX = value;
                    this.OnPropertyChanged("DistanceToCGX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance to CGY.
        /// </summary>
        /// <value>
        /// The distance to CGY.
        /// </value>
        public double DistanceToCGY
        {
            get
            {
                return this.distanceToCGY;
            }

            set
            {
                if (this.distanceToCGY != value)
                {
                    this.distanceToCGY = value;
                    this.OnPropertyChanged("DistanceToCGY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance to front.
        /// </summary>
        /// <value>
        /// The distance to front.
        /// </value>
        public double DistanceToFront
        {
            get
            {
                return this.distanceToFront;
            }

            set
            {
                if (this.distanceToFront != value)
                {
                    this.distanceToFront = value;
                    this.OnPropertyChanged("DistanceToFront");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance to left.
        /// </summary>
        /// <value>
        /// The distance to left.
        /// </value>
        public double DistanceToLeft
        {
            get
            {
                return this.distanceToLeft;
            }

            set
            {
                if (this.distanceToLeft != value)
                {
                    this.distanceToLeft = value;
                    this.OnPropertyChanged("DistanceToLeft");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distance to right.
        /// </summary>
        /// <value>
        /// The distance to right.
        /// </value>
        public double DistanceToRight
        {
            get
            {
                return this.distanceToRight;
            }

            set
            {
                if (this.distanceToRight != value)
                {
                    this.distanceToRight = value;
                    this.OnPropertyChanged("DistanceToRight");
                }
            }
        }

        /// <summary>
        /// Gets or sets DuplicateChannelName.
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
        /// Gets the list of additional incoming channels (made up of channels from all log files, if more than one).
        /// </summary>
        /// <value>
        /// The list of additional incoming channels (made up of channels from all log files, if more than one).
        /// </value>
        public ReadOnlyCollection<string> IncomingAdditionalChannels
        {
            get { return this.incomingAdditionalChannels; }
        }

        /// <summary>
        /// Gets the list of standard incoming channels (made up of channels from all log files, if more than one).
        /// </summary>
        /// <value>
        /// The list of standard incoming channels (made up of channels from all log files, if more than one).
        /// </value>
        public ReadOnlyCollection<string> IncomingStandardChannels
        {
            get { return this.incomingStandardChannels; }
        }

        /// <summary>
        /// Gets the required standard channel.
        /// </summary>
        public override VBoxChannel RequiredStandardChannel
        {
            get { return VBoxChannel.Speed; }
        }

        /// <summary>
        /// Gets or sets SelectionsChanged.
        /// </summary>
        public Action SelectionsChanged
        {
            get
            {
                return this.selectionsChanged;
            }

            set
            {
                this.selectionsChanged = value;
                this.OnPropertyChanged("SelectionsChanged");
            }
        }

        /// <summary>
        /// Gets or sets the slip angle channel.
        /// </summary>
        /// <value>
        /// The slip angle channel.
        /// </value>
        public ChannelSelection SlipAngleChannel
        {
            get
            {
                return this.slipAngleChannel;
            }

            set
            {
                this.slipAngleChannel = value;
                this.OnPropertyChanged("SlipAngleChannel");
            }
        }

        /// <summary>
        /// Gets the slip channels.
        /// </summary>
        /// <value>
        /// The slip channels.
        /// </value>
        public ChannelSelections SlipChannels
        {
            get
            {
                return this.slipChannels;
            }
        }

        /// <summary>
        /// Gets the title of this plugin. The title of the plugin must be unique from other plugins.
        /// </summary>
        public override string Title
        {
            get
            {
                return Properties.Resources.Title;
            }
        }

        /// <summary>
        /// Gets or sets the yaw rate channel.
        /// </summary>
        /// <value>
        /// The yaw rate channel.
        /// </value>
        public ChannelSelection YawRateChannel
        {
            get
            {
                return this.yawRateChannel;
            }

            set
            {
                this.yawRateChannel = value;
                this.OnPropertyChanged("YawRateChannel");
            }
        }

        /// <summary>
        /// Computes slip angles and outputs the data to each channel.
        /// </summary>
        /// <param name="details">The details of the log file.</param>
        /// <param name="data">The data from the Sample list for certain channels of the log file.</param>
        /// <param name="additionalFilesUsed">Additional file information like DVI.</param>
        /// <returns>A list of samples with slip angles for each wheel.</returns>
        public override IEnumerable<Sample> DoWork(File.Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed)
        {
            // Enumerated lazily so that a sample is only processed when needed, and samples are returned one at a time.
            foreach (Sample sample in data)
            {
                double speedValue = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed).Value;
                // First throws if the selected yaw rate or slip angle channel is missing from a
                // sample, so Validate must have rejected a None or unavailable selection before
                // this runs.
                double yawRateValue = sample.CanChannels.Channels.First(c => c.Name == this.yawRateChannel.Name).Value;
                double betaValue = sample.CanChannels.Channels.First(c => c.Name == this.slipAngleChannel.Name).Value;

                // Speed is logged in km/h and divided by 3.6 to give m/s; body slip angle is in
                // degrees. For example 72 km/h at 5 degrees gives ux = 20 * cos(5°) ≈ 19.92 m/s
                // and uy = 20 * sin(5°) ≈ 1.74 m/s.
                double ux = speedValue / 3.6 * Math.Cos(betaValue * Math.PI / 180);
                double uy = speedValue / 3.6 * Math.Sin(betaValue * Math.PI / 180);
                // Yaw rate is taken as degrees per second and converted to rad/s, so rz times a
                // distance in metres gives a velocity in m/s.
                double rz = yawRateValue * Math.PI / 180;

                foreach (ChannelSelection channelToCreate in this.slipChannels)
                {
                    if (!channelToCreate.Selected)
                    {
                        continue;
                    }

                    // A selected channel whose name matches none of the five below keeps both
                    // distances at zero, so it gets the slip angle at the measuring point itself.
                    double slip = 0;
                    double distanceToWheelY = 0;
                    double distanceToWheelX = 0;
                    if (channelToCreate.Name == FrontLeftSlipAngleChannel)
                    {
                         // Left and rear offsets are negated, so the distance properties are
                         // entered as positive magnitudes and the sign comes from which wheel is
                         // being computed.
                         distanceToWheelY = -this.distanceToLeft;
                         distanceToWheelX = this.distanceToFront;
                    }
                    else if (channelToCreate.Name == FrontRightSlipAngleChannel)
                    {
                         distanceToWheelY = this.distanceToRight;
                         distanceToWheelX = this.distanceToFront;
                    }
                    else if (channelToCreate.Name == RearRightSlipAngleChannel)
                    {
                         distanceToWheelY = this.distanceToRight;
                         distanceToWheelX = -this.distanceToBack;
                    }
                    else if (channelToCreate.Name == RearLeftSlipAngleChannel)
                    {
                         distanceToWheelY = -this.distanceToLeft;
                         distanceToWheelX = -this.distanceToBack;
                    }
                    else if (channelToCreate.Name == COGSlipAngleChannel)
                    {
                         // The centre of gravity offsets are used as stored, with their own signs,
                         // unlike the wheel distances.
                         distanceToWheelY = this.DistanceToCGY;
                         distanceToWheelX = this.DistanceToCGX;
                    }

                    // The lateral velocity at a point gains yaw rate times its longitudinal
                    // offset, and the longitudinal velocity gains yaw rate times its lateral
                    // offset. For example uy = 1.74, rz = 0.2 rad/s and a front distance of 1.5 m
                    // give slippageY = 1.74 - 0.3 = 1.44.
                    double slippageY = uy - (rz * distanceToWheelX);
                    double slippageX = ux - (rz * distanceToWheelY);
                    // Atan2 keeps the correct quadrant and stays defined when slippageX is zero,
                    // so a stationary sample gives 0 degrees rather than a division error.
                    slip = Math.Atan2(slippageY, slippageX) * 180 / Math.PI;

                    // Find if channel has already been created.
                    MelmevoChannel outgoingChannel = sample.CanChannels.Channels.FirstOrDefault(c => c.Name == channelToCreate.EffectiveName);

                    // If channel has not been created then create it.
                    if (outgoingChannel == null)
                    {
                        outgoingChannel = new MelmevoChannel(channelToCreate.EffectiveName, slip, channelToCreate.Units);
                        sample.CanChannels.Channels.Add(outgoingChannel);
                    }
                }

                yield return sample;
            }
        }

        /// <summary>
        /// Validates the specified property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Error message for the property.</returns>
        public override string Validate(string propertyName)
        {
            // With no property name, a duplicate output channel name is reported first and hides
            // the other checks.
            if (string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(this.DuplicateChannelName))
            {
                return "NonDisplayedError";
            }
            else if (string.IsNullOrEmpty(propertyName) || propertyName == "YawRateChannel")
            {
                // A selection still flagged as coming from persistence was not matched in the
                // current incoming channels, so it counts as unavailable.
                if (this.incomingDataExists && this.YawRateChannel != null && this.YawRateChannel.IsComingFromPersistence)
                {
                    return VBoxFileProcessor.Properties.Resources.SelectedChannelNotAvailable;
                }
                
                // These checks only apply when incoming data exists, so with no log loaded an
                // empty selection is not an error.
                if (this.incomingDataExists && (this.YawRateChannel == null || this.YawRateChannel.Name == ChannelSelection.None.Name))
                {
                    return string.Format(VBoxFileProcessor.Properties.Resources.FieldMandatoryMessage, Properties.Resources.YawRateChannel);
                }
                
                if (!string.IsNullOrEmpty(propertyName))
                {
                    return string.Empty;
                }
            }

            if (string.IsNullOrEmpty(propertyName) || propertyName == "SlipAngleChannel")
            {
                if (this.incomingDataExists && this.SlipAngleChannel != null && this.SlipAngleChannel.IsComingFromPersistence)
                {
                    return VBoxFileProcessor.Properties.Resources.SelectedChannelNotAvailable;
                }

                if (this.incomingDataExists &&
                    (this.SlipAngleChannel == null ||
                    this.SlipAngleChannel.Name == ChannelSelection.None.Name))
                {
                    return string.Format(VBoxFileProcessor.Properties.Resources.FieldMandatoryMessage, Properties.Resources.SlipAngleChannel);
                }
                
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Computes and creates the Standard and Additional channel names.
        /// </summary>
        /// <param name="incomingData">Details about incoming data.</param>
        /// <param name="changedBySelf">a value indicating whether the change was initiated by the plugin.</param>
        /// <returns>Details of outgoing data.</returns>
        protected override File.Details UpdateOutgoingData(File.Details incomingData, bool changedBySelf)
        {
            // Incoming channel lists are rebuilt only when the change came from outside the
            // plugin; a change the plugin started keeps the previous lists.
            if (!changedBySelf)
            {
                // Find all the possible VBox channels so if one changes we can update next time if required.
                Array vboxChannels = Enum.GetValues(typeof(VBoxChannel));

                // The multiple file info will not be null if more than one log file is being used.
                MultipleFileInfo multipleFileInfo = incomingData.CustomObject as MultipleFileInfo;

                // Use the multiple file info if it's not null or use the available channels from the incoming data.
                var availableStandardChannels = multipleFileInfo != null ? multipleFileInfo.StandardChannelsUnion : incomingData.AvailableChannels;
                var availableAdditionalChannels = multipleFileInfo != null ? multipleFileInfo.AdditionalChannelsUnion : new ReadOnlyCollection<File.CanChannel>(incomingData.AvailableCanChannels);

                // Get a list of the names.
                var standardChannelNames = vboxChannels.Cast<VBoxChannel>().Where(channel => (availableStandardChannels & channel) != 0).Select(channel => channel.ConvertToString()).ToList();
                var additionalChannelNames = availableAdditionalChannels.Select(canChannel => canChannel.Name).ToList();

                // Copy them over to read only lists so they can be used by the GUI for displaying the incoming available channels if need be by the select channels page.
                this.incomingStandardChannels = new ReadOnlyCollection<string>(standardChannelNames);
                this.incomingAdditionalChannels = new ReadOnlyCollection<string>(additionalChannelNames);

                // Tell the GUI that the channels have changed.
                this.OnPropertyChanged("IncomingStandardChannels");
                this.OnPropertyChanged("IncomingAdditionalChannels");
            }

            // Note that this is nulled and then reset to stop both updating of the listbox and affecting the SampleRate.
            this.SelectionsChanged = null;
            try
            {
                // SampleRate of 0 indicates no data
                this.incomingDataExists = incomingData.LogRateHz != 0;

                /* slipAngle Channels in a list to be added/updated in data file channel list */
                var slipAngleChannelLabels = new ChannelSelections();

                 // Programatically add the available CAN channels to the selections list for the gui.
                foreach (var canChannel in incomingData.AvailableCanChannels)
                {
                    slipAngleChannelLabels.Add(new ChannelSelection(canChannel.Name, canChannel.Units));
                }

                this.AvailableCanChannels = slipAngleChannelLabels;
                
                // If it's the default (None) or it has previously been set by persistence and is still available in the incoming data set it as the default.
                // If it has not been selected or not in incoming data use the one that has the correct name, if that doesn't exist then set it as the default of "None".
                if (this.SlipAngleChannel == null || this.SlipAngleChannel.Name == ChannelSelection.None.Name)
                {
                    // The default channel is matched on display name without regard to case, and
                    // None is used when no match is found.
                    this.SlipAngleChannel = slipAngleChannelLabels.FirstOrDefault(c => c.DisplayName.ToLower() == DefaultSlipAngleChannel.ToLower()) ?? ChannelSelection.None;
                }
                else if (slipAngleChannelLabels.Any(c => c.Name == this.SlipAngleChannel.Name))
                {
                    this.SlipAngleChannel.IsComingFromPersistence = false;
                }

                if (this.YawRateChannel == null || this.yawRateChannel.Name == ChannelSelection.None.Name)
                {
                     this.YawRateChannel = slipAngleChannelLabels.FirstOrDefault(c => c.DisplayName.ToLower() == DefaultYawRateChannel.ToLower()) ?? ChannelSelection.None;
                }
                else if (slipAngleChannelLabels.Any(c => c.Name == this.YawRateChannel.Name))
                {
                    this.YawRateChannel.IsComingFromPersistence = false;
                }

                // Saved slip channels are reused so their selection state survives; an empty or
                // missing collection starts again from scratch.
                var slipChannelsCollection = this.SlipChannels == null || this.SlipChannels.Count == 0 ? new ChannelSelections() : this.SlipChannels;

                // Each call either adds a missing channel with Selected set to true or clears the
                // persistence flag on one already present, so every channel is present exactly
                // once afterwards.
                this.AddSlipChannel(slipChannelsCollection, FrontLeftSlipAngleChannel, "degree");
                this.AddSlipChannel(slipChannelsCollection, FrontRightSlipAngleChannel, "degree");
                this.AddSlipChannel(slipChannelsCollection, RearRightSlipAngleChannel, "degree");
                this.AddSlipChannel(slipChannelsCollection, RearLeftSlipAngleChannel, "degree");
                this.AddSlipChannel(slipChannelsCollection, COGSlipAngleChannel, "degree");

                // A new collection is stored so bindings see a fresh instance along with the
                // property change.
                this.slipChannels = new ChannelSelections(slipChannelsCollection);
                this.OnPropertyChanged("SlipChannels");

                foreach (var selection in this.SlipChannels)
                {
                    // Only selected channels that have been confirmed this run are advertised as
                    // outgoing CAN channels; a channel that needs an alternate name is added only
                    // once one has been given.
                    if (!selection.IsComingFromPersistence && selection.Selected)
                    {
                        if (!selection.MustAcceptAlternateName || !string.IsNullOrEmpty(selection.AlternateName))
                        {
                            // This adds to the incoming details object itself, which is then
                            // returned as the outgoing details.
                            incomingData.AvailableCanChannels.Add(new File.CanChannel(selection.DisplayName, selection.Units));
                        }
                    }
                }

                return incomingData;
            }
            finally
            {
                this.SelectionsChanged = this.ChannelSelectionChanged;
            }
        }

        /// <summary>
        /// Looks up the channel by its fixed Name, not its effective name, so a user rename does
        /// not cause a duplicate to be created.
        /// </summary>
        private void AddSlipChannel(ChannelSelections target, string name, string unit)
        {
            var channel = target.Where(c => c.Name == name).FirstOrDefault();
            if (channel == null)
            {
                channel = new ChannelSelection(name, unit);
                channel.Selected = true;
                target.Add(channel);
            }
            else
            {
                channel.IsComingFromPersistence = false;
            }
        }

        private void ChannelSelectionChanged()
        {
            this.OutgoingDataChanged();
        }
    }
}

namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows.Media;
    using VBOXTestSuite.PluginBase.Settings;
    using Melmevo.DataSource;
    using FileRoutines;
    using Melmevo.Core;
    using Melmevo.Libraries.Adas.Extensions;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.WPF.Controls;
    #endregion

    /// <summary>
    /// Defines the <see cref="R79CsfSettings" />
    /// </summary>
    [DataContract]
    public class R79CsfSettings : R79SettingsBase
    {
        #region Fields
        /// <summary>
        /// The Start/Lane gate
        /// </summary>
        public const string StartLineGateKey = "StartGate";

        /// <summary>
        /// The End/Lane gate
        /// </summary>
        public const string EndLineGateKey = "EndGate";
        /// <summary>
        /// The start condition
        /// </summary>
        [DataMember]
        private ChannelOrGate startOn;

        /// <summary>
        /// The end condition
        /// </summary>
        [DataMember]
        private ChannelOrGate endOn;

        /// <summary>
        /// How long to wait after the start condition is triggered.
        /// </summary>
        [DataMember]
        private double startOnVal;

        /// <summary>
        /// How long to wait after the end condition is triggered.
        /// </summary>
        [DataMember]
        private double endOnVal;

        /// <summary>
        /// The Audio Alert Implementation
        /// </summary>
        [DataMember]
        private ChannelInfo audioAlertChannel;

        /// <summary>
        /// The Audio Alert ON Value
        /// </summary>
        [DataMember]
        private double audioOnValue;

        /// <summary>
        /// The Audio Alert ON Rising
        /// </summary>
        [DataMember]
        private bool audioOnRising;

        /// <summary>
        /// The Audio Alert OFF Value
        /// </summary>
        [DataMember]
        private double audioOffValue;

        /// <summary>
        /// The Audio Alert OFF Rising
        /// </summary>
        [DataMember]
        private bool audioOffRising;

        /// <summary>
        /// The Optical Alert Implementation
        /// </summary>
        [DataMember]
        private ChannelInfo opticalAlertChannel;

        /// <summary>
        /// The Optical Alert ON Value
        /// </summary>
        [DataMember]
        private double opticalOnValue;

        /// <summary>
        /// The Optical Alert ON Rising
        /// </summary>
        [DataMember]
        private bool opticalOnRising;

        /// <summary>
        /// The Optical Alert OFF Value
        /// </summary>
        [DataMember]
        private double opticalOffValue;

        /// <summary>
        /// The Optical Alert OFF Rising
        /// </summary>
        [DataMember]
        private bool opticalOffRising;
        #endregion
        #region Start On 

        /// <summary>
        /// The start on channels and gates.
        /// </summary>
        private List<IChannelDropDownItem> startOnChannelsAndGates;

        /// <summary>
        /// The stop on channels and gates.
        /// </summary>
        private List<IChannelDropDownItem> endOnChannelsAndGates;

        /// <summary>
        /// Whether the start trigger is used.
        /// </summary>
        [DataMember]
        private bool triggerStart;

        /// <summary>
        /// Whether the end trigger is used.
        /// </summary>
        [DataMember]
        private bool triggerEnd;

        /// <summary>
        /// Gets the collection of valid start on conditions.
        /// </summary>
        [NoSnapShot]
        public List<IChannelDropDownItem> StartOnChannelsAndGates
        {
            get
            {
                // The list is built on first read and cached; RefreshAvailableChannels clears the
                // field so the next read rebuilds it from the current gates and channels.
                return this.startOnChannelsAndGates ?? (this.startOnChannelsAndGates = new List<IChannelDropDownItem>(this.GetStartConditions()));
            }
        }

        /// <summary>
        /// Gets the collection of valid end on conditions.
        /// </summary>
        [NoSnapShot]
        public List<IChannelDropDownItem> EndOnChannelsAndGates
        {
            get
            {
                // Built and cached the same way as the start list; a new List is made each time,
                // so bound views see a new instance after a refresh.
                return this.endOnChannelsAndGates ?? (this.endOnChannelsAndGates = new List<IChannelDropDownItem>(this.GetEndConditions()));
            }
        }

        /// <summary>
        /// Collection of Gates to be captured for plugin.
        /// </summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // Only the start gate passes the extra arguments; it is drawn green as a single
                // line, while the end gate is drawn red with the constructor's remaining defaults.
                yield return new GateInfo(StartLineGateKey, Properties.Resources.Gate_StartLine, true, Colors.Green, false, GateInfo.GateType.SingleLine);
                yield return new GateInfo(EndLineGateKey, Properties.Resources.Gate_EndLine, true, Colors.Red);
            }
        }

        #endregion
        #region properties
        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        /// <value>
        /// The refresh command.
        /// </value>
        public MelmevoCommand RefreshCommand { get; set; }

        /// <summary>
        /// Gets the list to entrance points to draw.
        /// </summary>
        public List<SimpleEntrancePoint> EntrancePointsToDraw { get; }
        #endregion
        #region Alert Config Properties

        /// <summary>
        /// Gets or sets the Channel for audio alert to be output on
        /// </summary>
        public ChannelInfo AudioAlertChannel
        {
            get
            {
                return this.audioAlertChannel;
            }

            set
            {
                if (Equals(this.audioAlertChannel, value))
                {
                    return;
                }

                this.audioAlertChannel = value;
                // With no name given, OnPropertyChanged uses the caller's name, so renaming this
                // property also renames its notification.
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Audio Alert ON value
        /// </summary>
        public double AudioOnValue
        {
            get
            {
                return this.audioOnValue;
            }

            set
            {
                // A change within the Maths.Compare tolerance is ignored, so values very close to
                // the current one are not stored.
                if (Maths.Compare(this.audioOnValue, value) == Core.ValueIs.EqualTo)
                {
                    return;
                }

                this.audioOnValue = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Audio Alert ON Rising
        /// </summary>
        public bool AudioOnRising
        {
            get
            {
                return this.audioOnRising;
            }

            set
            {
                // Booleans compare exactly, so only a real flip raises a notification.
                if (this.audioOnRising == value)
                {
                    return;
                }

                this.audioOnRising = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Audio Alert OFF Value
        /// </summary>
        public double AudioOffValue
        {
            get
            {
                return this.audioOffValue;
            }

            set
            {
                if (Maths.Compare(this.audioOffValue, value) == Core.ValueIs.EqualTo)
                {
                    return;
                }

                this.audioOffValue = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Audio Alert OFF Rising
        /// </summary>
        public bool AudioOffRising
        {
            get
            {
                return this.audioOffRising;
            }

            set
            {
                if (this.audioOffRising == value)
                {
                    return;
                }

                this.audioOffRising = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Channel for optical alert to be output on
        /// </summary>
        public ChannelInfo OpticalAlertChannel
        {
            get
            {
                return this.opticalAlertChannel;
            }

            set
            {
                if (Equals(this.opticalAlertChannel, value))
                {
                    return;
                }

                this.opticalAlertChannel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Optical Alert ON value
        /// </summary>
        public double OpticalOnValue
        {
            get
            {
                return this.opticalOnValue;
            }

            set
            {
                if (Maths.Compare(this.opticalOnValue, value) == Core.ValueIs.EqualTo)
                {
                    return;
                }

                this.opticalOnValue = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Optical Alert ON Rising
        /// </summary>
        public bool OpticalOnRising
        {
            get
            {
                return this.opticalOnRising;
            }

            set
            {
                if (this.opticalOnRising == value)
                {
                    return;
                }

                this.opticalOnRising = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Optical Alert OFF Value
        /// </summary>
        public double OpticalOffValue
        {
            get
            {
                return this.opticalOffValue;
            }

            set
            {
                if (Maths.Compare(this.opticalOffValue, value) == Core.ValueIs.EqualTo)
                {
                    return;
                }

                this.opticalOffValue = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Optical Alert OFF Rising
        /// </summary>
        public bool OpticalOffRising
        {
            get
            {
                return this.opticalOffRising;
            }

            set
            {
                if (this.opticalOffRising == value)
                {
                    return;
                }

                this.opticalOffRising = value;
                this.OnPropertyChanged();
            }
        }
        #endregion

        #region Recording Triggers

        #region Start Clocking On

        /// <summary>
        /// Gets or sets the start condition.
        /// </summary>
        public ChannelOrGate StartOn
        {
            get
            {
                return this.startOn;
            }

            set
            {
                if (Equals(this.startOn, value))
                {
                    return;
                }

                this.startOn = value;
                // When the condition changes, the delay is reset to 0 and its dependants are
                // notified, because a delay in the old channel's units would be wrong for the new
                // one.
                this.OnPropertyChanged();

                this.OnPropertyChanged("StartOnValRequired");
                // The backing field is written directly, bypassing the StartOnVal setter and its
                // unit conversion, since 0 is the same in every unit.
                this.startOnVal = 0;
                this.OnPropertyChanged("StartOnVal");
                this.OnPropertyChanged("TriggerStartRequired");
            }
        }

        /// <summary>
        /// Gets or sets the end condition.
        /// </summary>
        public ChannelOrGate EndOn
        {
            get
            {
                return this.endOn;
            }

            set
            {
                if (Equals(this.endOn, value))
                {
                    return;
                }

                this.endOn = value;
                // Same ordering as StartOn: notify the condition, then the delay is reset to 0 and
                // the flags that depend on it are refreshed.
                this.OnPropertyChanged();

                this.OnPropertyChanged("EndOnValRequired");
                this.endOnVal = 0;
                this.OnPropertyChanged("EndOnVal");
                this.OnPropertyChanged("TriggerEndRequired");
            }
        }

        /// <summary>
        /// Gets a value indicating whether [start on value required].
        /// </summary>
        public bool StartOnValRequired
        {
            get
            {
                // A value is needed unless the choice is the "Immediately" entry (no channel, no
                // gate) or a lap channel. Both null-checked parts are needed: a null StartOn gives
                // null == "Immediately", false, so the value still counts as required.
                return !(this.StartOn?.Channel?.Channel == null && this.StartOn?.Gate == null && this.StartOn?.Description == "Immediately") && (this.StartOn?.Channel == null || this.StartOn?.Channel.StandardChannel != VBoxChannel.lap);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [end on value required].
        /// </summary>
        public bool EndOnValRequired
        {
            get
            {
                // Same rule as StartOnValRequired, applied to the end condition.
                return !(this.EndOn?.Channel?.Channel == null && this.EndOn?.Gate == null && this.EndOn?.Description == "Immediately") && (this.EndOn?.Channel == null || this.EndOn?.Channel.StandardChannel != VBoxChannel.lap);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [trigger start required].
        /// </summary>
        public bool TriggerStartRequired
        {
            get
            {
                // True only for a lap channel, which is the case StartOnValRequired excludes, so
                // exactly one of the delay and the trigger toggle applies to a lap channel.
                return this.StartOn?.Channel != null && this.StartOn?.Channel?.StandardChannel == VBoxChannel.lap;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether calculate overall for all trigger or not.
        /// </summary>
        public bool TriggerStart
        {
            get
            {
                return this.triggerStart;
            }

            set
            {
                // The channel refresh runs before the equality check, so the condition lists are
                // rebuilt on every set, even when the value does not change.
                this.OnChannelsRefreshed();
                if (this.triggerStart == value)
                {
                    return;
                }

                this.triggerStart = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [trigger end required].
        /// </summary>
        public bool TriggerEndRequired
        {
            get
            {
                // Mirrors TriggerStartRequired for the end condition.
                return this.EndOn?.Channel != null && this.EndOn?.Channel?.StandardChannel == VBoxChannel.lap;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether calculate overall for all trigger or not.
        /// </summary>
        public bool TriggerEnd
        {
            get
            {
                return this.triggerEnd;
            }

            set
            {
                if (this.triggerEnd == value)
                {
                    return;
                }

                this.triggerEnd = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the amount of time to wait after start on condition has been met before starting recording.
        /// </summary>
        public double StartOnVal
        {
            get
            {
                // The stored field is in base units; the getter converts to the user's unit using
                // the current start channel, so changing StartOn changes how the same field reads.
                return this.ConvertToUserUnit(this.startOnVal, this.StartOn?.Channel);
            }

            set
            {
                // The incoming user-unit value is compared with the current value in user units.
                if (Maths.Compare(this.StartOnVal, value) == Core.ValueIs.EqualTo)
                {
                    return;
                }

                // Stored in base units, so the field keeps its meaning if the display unit
                // changes.
                this.startOnVal = this.ConvertToBaseUnit(value, this.StartOn?.Channel);
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the amount of time to wait after end on condition has been met before stopping recording.
        /// </summary>
        public double EndOnVal
        {
            get
            {
                return this.ConvertToUserUnit(this.endOnVal, this.EndOn?.Channel);
            }

            set
            {
                if (Maths.Compare(this.EndOnVal, value) == Core.ValueIs.EqualTo)
                {
                    return;
                }

                // Converted with the end channel, mirroring StartOnVal.
                this.endOnVal = this.ConvertToBaseUnit(value, this.EndOn?.Channel);
                this.OnPropertyChanged();
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Called when the available channels have been refreshed.
        /// </summary>
        protected override void OnChannelsRefreshed()
        {
            base.OnChannelsRefreshed();
            // The base handler runs first, so the cached lists are rebuilt from the refreshed
            // channel set.
            this.RefreshAvailableChannels();
        }

        /// <summary>
        /// Called when the configuration has been changed.
        /// </summary>
        protected override void OnConfigurationChanged()
        {
            base.OnConfigurationChanged();
            this.RefreshAvailableChannels();
        }

        /// <summary>
        /// Initialises the settings.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            this.RefreshAvailableChannels();
            // Raised after the refresh so listeners see the lists rebuilt for the current gates.
            this.RaisePropertyChanged("Lanes");
        }

        /// <summary>
        /// A trigger gate has been marked on the plugin background viewer.
        /// </summary>
        /// <param name="gateKey">The gate key.</param>
        protected override void GateMarked(string gateKey)
        {
            base.GateMarked(gateKey);
            // Marking, removing or renaming a gate changes which gates the lists offer, so each of
            // these handlers clears the cached lists.
            this.RefreshAvailableChannels();
        }

        /// <summary>
        /// A gate has been removed on the plugin background viewer.
        /// </summary>
        /// <param name="gateKey">The gate key.</param>
        protected override void GateRemoved(string gateKey)
        {
            base.GateRemoved(gateKey);
            this.RefreshAvailableChannels();
        }

        /// <summary>
        /// A gate has been renamed on the plugin background viewer.
        /// </summary>
        /// <param name="gateKey">The gate key that has been renamed.</param>
        protected override void GateRenamed(string gateKey)
        {
            base.GateRenamed(gateKey);
            this.RefreshAvailableChannels();
        }

        /// <summary>
        /// Called when the gate has changed.
        /// </summary>
        protected override void OnGateChanged()
        {
            base.OnGateChanged();
            this.OnPropertyChanged("Gates");
            this.RefreshAvailableChannels();
        }

        /// <summary>
        /// Gets the Heading With Parameters
        /// </summary>
        protected override HeadingTitle HeadingWithParameters { get; }

        /// <summary>
        /// The on deserialized.
        /// </summary>
        /// <param name="streamingContext">The streaming context.</param>
        protected override void OnDeserialized(StreamingContext streamingContext)
        {
            base.OnDeserialized(streamingContext);
            this.RaisePropertyChanged("Lanes");
        }

        /// <summary>
        /// Gets the start condition collection.
        /// </summary>
        /// <returns>The <see cref="List{ChannelOrGate}"/>.</returns>
        private List<ChannelOrGate> GetStartConditions()
        {
            // "Immediately" is always first and appears only in the start list; the end list has
            // no such entry, so an end condition must be a gate or a channel.
            var startOnChannelsAndGates = new List<ChannelOrGate> { new ChannelOrGate(new ChannelInfo("Immediately", new ResourceMapper("Immediately"), ParameterUnitType.None), null) };

            if (this.Gates != null && this.Gates.Any())
            {
                startOnChannelsAndGates.AddRange(this.Gates.Select(g => new ChannelOrGate(null, g)));
            }

            if (this.AvailableCommonChannelsExcludingPluginDefinedChannels != null && this.AvailableCommonChannelsExcludingPluginDefinedChannels.Any())
            {
                // Speed and Distance channels are left out of start choices; the end list drops
                // only speed, so Distance can still end a run.
                startOnChannelsAndGates.AddRange(this.AvailableCommonChannelsExcludingPluginDefinedChannels.Where(c => c.StandardChannel != VBoxChannel.Speed && !string.Equals(c.ChannelName, ChannelNames.Distance)).Select(c => new ChannelOrGate(c, null)));
            }

            return startOnChannelsAndGates;
        }

        /// <summary>
        /// Gets the end condition collection.
        /// </summary>
        /// <returns>The <see cref="List{ChannelOrGate}"/>.</returns>
        private List<ChannelOrGate> GetEndConditions()
        {
            var endOnChannelsAndGates = new List<ChannelOrGate>();

            if (this.Gates != null && this.Gates.Any())
            {
                endOnChannelsAndGates.AddRange(this.Gates.Select(g => new ChannelOrGate(null, g)));
            }

            if (this.AvailableCommonChannelsExcludingPluginDefinedChannels != null && this.AvailableCommonChannelsExcludingPluginDefinedChannels.Any())
            {
                // Unlike the start list, Distance is kept here.
                endOnChannelsAndGates.AddRange(this.AvailableCommonChannelsExcludingPluginDefinedChannels.Where(c => c.StandardChannel != VBoxChannel.Speed).Select(c => new ChannelOrGate(c, null)));
            }

            return endOnChannelsAndGates;
        }

        /// <summary>
        /// Refresh the start on/end on channels and gates.
        /// </summary>
        internal void RefreshAvailableChannels()
        {
            // Each field is cleared before its notification, so a binding that re-reads the
            // property gets a freshly built list.
            this.startOnChannelsAndGates = null;
            this.OnPropertyChanged(nameof(this.StartOnChannelsAndGates));
            this.endOnChannelsAndGates = null;
            this.OnPropertyChanged(nameof(this.EndOnChannelsAndGates));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="R79CsfSettings" /> class.
        /// </summary>
        public R79CsfSettings()
        {
        }

        /// <summary>
        /// Constant value with no setter; nothing in this class changes it.
        /// </summary>
        public string Title { get; } = "Placeholder";
    }
}

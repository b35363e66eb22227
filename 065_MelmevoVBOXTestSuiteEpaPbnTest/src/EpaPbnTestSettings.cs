namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    #region NameSpaces

    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows.Media;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.TestConditions.All;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;
    using Melmevo.WPF.Controls;
    using Math = System.Math;

    #endregion

    /// <summary>
    /// Defines the <see cref="EpaPbnTestSettings" />
    /// </summary>
    [DataContract]
    public class EpaPbnTestSettings : SettingsBase
    {
        #region Fields

        /// <summary>
        /// Defines the StartLine1GateKey
        /// </summary>
        private const string StartLine1GateKey = "StartGate1";

        /// <summary>
        /// Defines the StartLine2GateKey
        /// </summary>
        private const string StartLine2GateKey = "StartGate2";
        
        /// <summary>
        /// Sets the minimum offset distance to to 5m
        /// </summary>
        private const double MinimumOffsetDistanceInMetre = 5;

        /// <summary>
        /// Defines the DefaultMinimumTemperature
        /// </summary>
        private const double DefaultMinimumTemperature = 5;

        /// <summary>
        /// Defines the DefaultMaximumTemperature
        /// </summary>
        private const double DefaultMaximumTemperature = 40;

        /// <summary>
        /// Defines the DefaultMaxmimumWindSpeed
        /// </summary>
        private const double DefaultMaxmimumWindSpeed = 5.55;

        /// <summary>
        /// Defines the DefaultStartLineOffset
        /// </summary>
        private const double DefaultStartLineOffset = 30;

        /// <summary>
        /// Defines the DefaultMaximumSoundPressureLevel
        /// </summary>
        private const double DefaultMaximumSoundPressureLevel = 80;

        /// <summary>
        /// Defines the DefaultGateWidth
        /// </summary>
        private const int DefaultGateWidth = 10;

        /// <summary>
        /// Defines the startLineOffset
        /// </summary>
        [DataMember]
        private double startLineOffset = DefaultStartLineOffset;

        /// <summary>
        /// Defines the MinimumTemperature
        /// </summary>
        [DataMember]
        private double minimumTemperature = DefaultMinimumTemperature;

        /// <summary>
        /// Defines the MaximumTemperature
        /// </summary>
        [DataMember]
        private double maximumTemperature = DefaultMaximumTemperature;

        /// <summary>
        /// Defines the MaximumWindSpeed
        /// </summary>
        [DataMember]
        private double maximumWindSpeed = DefaultMaxmimumWindSpeed;

        /// <summary>
        /// Defines the MaximumSoundPressureLevel
        /// </summary>
        [DataMember]
        private double maximumSoundPressureLevel = DefaultMaximumSoundPressureLevel;
        
        /// <summary>
        /// Defines the reactionDelay
        /// </summary>
        [DataMember]
        private double reactionDelay = 0.1;

        /// <summary>
        /// Defines the startOn
        /// </summary>
        [DataMember]
        private ChannelOrGate startOn;

        /// <summary>
        /// Defines the startOnValue
        /// </summary>
        [DataMember]
        private double startOnValue;

        /// <summary>
        /// Defines the startOn2Key
        /// </summary>
        [DataMember]
        private string startOn2Key;

        /// <summary>
        /// Defines the microphone1Channel
        /// </summary>
        [DataMember]
        private ChannelInfo microphone1Channel;

        /// <summary>
        /// Defines the microphone2Channel
        /// </summary>
        [DataMember]
        private ChannelInfo microphone2Channel;

        /// <summary>
        /// Defines the rpmChannel
        /// </summary>
        [DataMember]
        private ChannelInfo rpmChannel;

        /// <summary>
        /// Defines the throttleChannel
        /// </summary>
        [DataMember]
        private ChannelInfo throttleChannel;

        /// <summary>
        /// Defines the temperatureChannel
        /// </summary>
        [DataMember]
        private ChannelInfo temperatureChannel;

        /// <summary>
        /// Defines the windspeedChannel
        /// </summary>
        [DataMember]
        private ChannelInfo windspeedChannel;
        
        /// <summary>
        /// Defines the startOn2
        /// </summary>
        private GateSettings startOn2;

        /// <summary>
        /// Defines the startOn2GatesAvailable
        /// </summary>
        private List<GateSettings> startOn2GatesAvailable;

        /// <summary>
        /// Defines the availableChannels
        /// </summary>
        private List<IChannelDropDownItem> availableChannels;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the HeadingWithParameters
        /// </summary>
        protected override HeadingTitle HeadingWithParameters =>
            new HeadingTitle(Properties.Resources.Settings_HeaderTextFormat,
                new List<HeadingTitle.TitleElemment>
                {
                    new()
                    {
                        // The offset is held in metres and converted to the user's distance unit
                        // for the heading, with the long unit name appended.
                        Text = $"{ConvertToUserUnit(this.startLineOffset, ParameterUnitType.Distance)} {FormatOptions.Instance.Distance.Units.LocalisedString(false)}"
                    },
                });
        #region Gates

        /// <summary>
        /// Defines the gates to be captured on the Track
        /// </summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // Both start gates are width gates of DefaultGateWidth. The keys StartGate1 and
                // StartGate2 are what StartOn.Gate and StartOn2 are matched against.
                yield return 
                    new GateInfo(StartLine1GateKey, 
                                 Properties.Resources.Gate_StartLine1,
                                 false, 
                                 Colors.Red,
                                 false, 
                                 GateInfo.GateType.Width, 
                                 DefaultGateWidth,
                                 null, 
                                 false, 
                                 null,
                                 null);

                // The second start gate is shown in green so it can be told apart from the red
                // first gate.
                yield return 
                    new GateInfo(StartLine2GateKey, 
                                 Properties.Resources.Gate_StartLine2, 
                                 false,
                                 Colors.Green,
                                 false, 
                                 GateInfo.GateType.Width, 
                                 DefaultGateWidth,
                                 null, 
                                 false, 
                                 null);
            }
        }

		#endregion Gates
		#region TestConditions

		/// <summary>
		/// Defines if the setting is used in test condition not
		/// </summary>
		/// <param name="gateSetting">Gate settings instance</param>
		/// <returns>True if used in test condition</returns>
		protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            // A gate counts as in use only if it is the chosen start gate or the chosen second
            // gate. Empty gate settings are ignored, so the extra entry at the top of
            // StartOn2GatesAvailable never marks a track gate as in use.
            return (this.StartOn?.Gate != null && !this.StartOn.Gate.IsEmpty && string.Equals(this.StartOn.Gate.Key, gateSetting.Key)) ||
                   (this.StartOn2 != null &&  !this.StartOn2.IsEmpty && string.Equals(this.StartOn2.Key, gateSetting.Key));
        }

        /// <summary>
        /// Gets or sets the StartOn
        /// </summary>
        public ChannelOrGate StartOn
        {
            get => this.startOn;
            set
            {
                // Setting the same value, or null over null, returns early, so nothing below runs
                // and no change notifications are raised.
                if ((this.startOn == null && value == null) || (this.startOn != null && value != null
                                                               && Equals(this.startOn, value)))
                {
                    return;
                }

                this.startOn = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.StartOnValueRequired));

                // The threshold is reset to 0 because it was stored in the base unit of the
                // previous channel and has no meaning for the new selection.
                this.startOnValue = 0;
                this.OnPropertyChanged(nameof(StartOnValue));

                this.OnPropertyChanged(nameof(this.StartOn2Required));
                
                // The second-gate list depends on which gate is first, so the cache is dropped and
                // rebuilt on the next read. StartOn2 is cleared through its setter, and then the
                // key is set to empty so the getter cannot resolve the old gate again.
                this.startOn2GatesAvailable = null;
                StartOn2 = null;
                this.startOn2Key = string.Empty;

                this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
                this.OnPropertyChanged(nameof(this.StartOn2));
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether StartOn2 required
        /// </summary>
        public bool StartOn2Required
        {
            get
            {
                // A second gate is offered only when the start is a gate and the track has at
                // least two gates to choose from.
                return this.startOn?.Gate != null && this.Gates != null && this.Gates.Count > 1;
            }
        }

        /// <summary>
        /// Gets the StartOn2GatesAvailable
        /// </summary>
        [NoSnapShot]
        public List<GateSettings> StartOn2GatesAvailable
        {
            get
            {

                // The list is built lazily. It stays null while there are no gates or the start is
                // a channel, so the drop-down shows nothing until a start gate exists.
                if (this.startOn2GatesAvailable == null && this.Gates != null)
                {
                    if (this.StartOn?.Gate != null)
                    {
                        // The first start gate is left out so the same gate cannot be picked for
                        // both roles.
                        startOn2GatesAvailable = this.Gates.Where(c => c.Key != this.StartOn.Gate.Key).ToList();
                        // An extra GateSettings entry is put at index 0, ahead of the track gates.
                        this.startOn2GatesAvailable.Insert(0, new GateSettings(0));                        
                    }
                }

                return this.startOn2GatesAvailable;
            }
        }

        /// <summary>
        /// Gets or sets the StartOn2
        /// </summary>
        public GateSettings StartOn2
        {
            get
            {
                // Only startOn2Key is serialised, so after loading, the gate is found again by
                // key, ignoring case, and cached. If no gate matches, the value stays null and the
                // lookup is repeated on each read.
                if (this.startOn2 == null && !string.IsNullOrEmpty(this.startOn2Key))
                {
                    // This assumes Gates is not null whenever a key is stored.
                    this.startOn2 = this.Gates.FirstOrDefault(g => string.Equals(g.Key, this.startOn2Key, System.StringComparison.InvariantCultureIgnoreCase));
                }

                return this.startOn2;
            }

            set
            {
                if (this.startOn2 == null && value == null || this.startOn2 != null && value != null && Equals(this.startOn2, value))
                {
                    return;
                }

                this.startOn2 = value;
                // The key is kept in step with the gate because the key is the only part that is
                // persisted. Setting null stores a null key.
                this.startOn2Key = value?.Key;
                this.OnPropertyChanged();
            }
        }

        #endregion

        #region Input To Test

        /// <summary>
        /// Gets or sets the StartOnValue
        /// </summary>
        public double StartOnValue
        {
            get
            {
                // The threshold is stored in the base unit of the start channel and converted to
                // the user unit on every read. With no channel, the channel argument is null.
                return this.ConvertToUserUnit(this.startOnValue, this.StartOn?.Channel);
            }

            set
            {
                // Values within 1e-11 of each other count as unchanged, so rounding noise from the
                // binding does not raise notifications.
                if (Maths.Compare(this.StartOnValue, value, 0.00000000001) == 0)
                {
                    return;
                }

                // The value is converted back to the base unit before it is stored, so the stored
                // value does not depend on the display units.
                this.startOnValue = this.ConvertToBaseUnit(value, this.StartOn?.Channel);
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether StartOnValueRequired
        /// </summary>
        public bool StartOnValueRequired
        {
            get
            {
                if (this.StartOn?.Channel != null)
                {
                    // A Time start channel needs no threshold value. A gate start, or no start at
                    // all, returns false below.
                    return this.StartOn?.Channel.StandardChannel != VBoxChannel.Time;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the StartLineOffset
        /// </summary>
        public double StartLineOffset
        {
            get => this.startLineOffset;

            set
            {
                // The same 1e-11 tolerance applies here. It stops a re-entered identical value
                // from firing PropertyChanged.
                if (Maths.Compare(this.startLineOffset, value, 0.00000000001) == 0)
                {
                    return;
                }

                this.startLineOffset = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the ReactionDelay
        /// </summary>
        public double ReactionDelay
        {
            get => this.reactionDelay;

            set
            {
                if (Maths.Compare(this.reactionDelay, value, 0.00000000001) == 0)
                {
                    return;
                }

                this.reactionDelay = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Microphone1Channel
        /// </summary>
        public ChannelInfo Microphone1Channel
        {
            get => this.microphone1Channel;

            set
            {
                // The static Equals handles null on either side, so clearing an unset channel is a
                // no-op.
                if (Equals(this.microphone1Channel, value))
                {
                    return;
                }

                this.microphone1Channel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the Microphone2Channel
        /// </summary>
        public ChannelInfo Microphone2Channel
        {
            get => this.microphone2Channel;

            set
            {
                if (Equals(this.microphone2Channel, value))
                {
                    return;
                }

                this.microphone2Channel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the RpmChannel
        /// </summary>
        public ChannelInfo RpmChannel
        {
            get => this.rpmChannel;

            set
            {
                if (Equals(this.rpmChannel, value))
                {
                    return;
                }

                this.rpmChannel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the ThrottleChannel
        /// </summary>
        public ChannelInfo ThrottleChannel
        {
            get => this.throttleChannel;

            set
            {
                if (Equals(this.throttleChannel, value))
                {
                    return;
                }

                this.throttleChannel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the TemperatureChannel
        /// </summary>
        public ChannelInfo TemperatureChannel
        {
            get => this.temperatureChannel;

            set
            {
                if (Equals(this.temperatureChannel, value))
                {
                    return;
                }

                this.temperatureChannel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the WindSpeedChannel
        /// </summary>
        public ChannelInfo WindSpeedChannel
        {
            get => this.windspeedChannel;

            set
            {
                if (Equals(this.windspeedChannel, value))
                {
                    return;
                }

                this.windspeedChannel = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the MinimumTemperature
        /// </summary>
        public double MinimumTemperature
        {
            get => this.minimumTemperature;

            set
            {
                if (Maths.Compare(this.minimumTemperature, value, 0.00000000001) == 0)
                {
                    return;
                }

                this.minimumTemperature = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the MaximumTemperature
        /// </summary>
        public double MaximumTemperature
        {
            get => this.maximumTemperature;

            set
            {
                if (Maths.Compare(this.maximumTemperature, value, 0.00000000001) == 0)
                {
                    return;
                }

                this.maximumTemperature = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the MaximumWindSpeed
        /// </summary>
        public double MaximumWindSpeed
        {
            get => this.maximumWindSpeed;

            set
            {
                if (Maths.Compare(this.maximumWindSpeed, value, 0.00000000001) == 0)
                {
                    return;
                }

                this.maximumWindSpeed = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the MaximumSoundPressureLevel
        /// </summary>
        public double MaximumSoundPressureLevel
        {
            get => this.maximumSoundPressureLevel;

            set
            {
                if (Maths.Compare(value, this.maximumSoundPressureLevel, 0.00000000001) == 0)
                {
                    return;
                }

                this.maximumSoundPressureLevel = value;
                this.OnPropertyChanged();
            }
        }

		#endregion Input To Test
		#endregion Properties

		#region Methods

		#region Gates

        /// <summary>
        /// Clear the after effects of gate mark
        /// </summary>
        /// <param name="gateKey">Key of the gate</param>
        protected override void GateMarked(string gateKey)
        {
            // A new gate can become a second-gate choice, so the cached list is dropped and
            // bindings are told to re-read it.
            base.GateMarked(gateKey);
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
        }

        /// <summary>
        /// Clear the after effects of gate Remove
        /// </summary>
        /// <param name="gateKey">Key of the gate</param>
        protected override void GateRemoved(string gateKey)
        {
            // A removed gate must leave the second-gate choices, so the cache is rebuilt.
            base.GateRemoved(gateKey);
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
        }

        /// <summary>
        /// Clear the after effects of gate renaming
        /// </summary>
        /// <param name="gateKey">Key of the gate</param>
        protected override void GateRenamed(string gateKey)
        {
            // Renaming changes what the second-gate list shows, so the list is rebuilt.
            base.GateRenamed(gateKey);
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
        }
		#endregion Gates

		#region Plugin Settings Validation

		/// <summary>
		/// Called to validate on configuration change
		/// </summary>
		/// <returns>
		/// Error message
		/// </returns>
		protected override string ValidateOnConfigurationChange()
		{
			//Validate if start on is not set
			if (this.StartOn == null || ((this.StartOn.Gate == null && this.StartOn?.Channel == null) ||
										 (this.StartOn?.Channel != null && this.StartOn.Channel.IsEmpty) ||
										 (this.StartOn?.Gate != null && this.StartOn.Gate.IsEmpty)))
			{
				// This fails when there is no start, when neither a gate nor a channel is set, or
				// when the chosen channel or gate is empty.
				return string.Format(Properties.Resources.Settings_ChannelRequired, Properties.Resources.Settings_StartOnLabel);
			}

			//Validate if start offset is invalid
			if (this.startLineOffset < MinimumOffsetDistanceInMetre)
			{
				// The two conversions differ only in the last flag. The rounded one is what the
				// user sees with the configured decimal places.
				var minValueUserUnits = Melmevo.VBOXTestSuite.PluginBase.CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance, true);
				var minValueUserUnitsRounded = Melmevo.VBOXTestSuite.PluginBase.CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance, false);

				// When rounding changed the limit, one step of the last shown digit is added
				// because the limit is exclusive. With one decimal place the step is 1/10^1 = 0.1,
				// so a limit of 16.404 displayed as 16.4 becomes 16.5.
				if (Maths.Compare(minValueUserUnitsRounded, minValueUserUnits, 0.00000000001) != ValueIs.Equal)
				{
					// Add an additional unit so that it is clear this is an exclusive lower limit.
					minValueUserUnitsRounded += (1 / Math.Pow(10, FormatOptions.Instance.Distance.DecimalPlaces));
				}

				// Checks return at the first failure, so the user sees only one message at a time,
				// in this order.
				return string.Format(Properties.Resources.Settings_LineOffsetValidation, Properties.Resources.Settings_StartLineOffsetLabel, minValueUserUnitsRounded, FormatOptions.Instance.Distance.Units.LocalisedString(shortName: false));
			}

			//Validate if Microphone1Channel is not set
			if (this.Microphone1Channel == null || this.Microphone1Channel.IsEmpty)
			{
				return string.Format(Properties.Resources.Settings_ChannelRequired, Properties.Resources.Settings_Microphone1Label);
			}

			//Validate if RpmChannel is not set
			if (this.RpmChannel == null || this.RpmChannel.IsEmpty)
			{
				return string.Format(Properties.Resources.Settings_ChannelRequired, Properties.Resources.Settings_RpmLabel);
			}

			// Only a negative wind limit is rejected. Zero is accepted.
			if (this.MaximumWindSpeed < 0)
			{
				return Properties.Resources.Settings_WindSpeedValidationMessage;
			}

			// The base class checks run only after every check in this plugin has passed.
			return base.ValidateOnConfigurationChange();
		}
		#endregion Plugin Settings Validation
		#endregion Methods

		#region Helper Functions

		/// <summary>
		/// Gets the channels in the setting
		/// </summary>
		[NoSnapShot]
		public List<IChannelDropDownItem> AvailableChannels
		{
			get
			{
				// The list is cached until RefreshAvailableChannels clears it. When there are no
				// uncategorised channels, an empty list is cached and returned.
				if (this.availableChannels != null)
				{
					return this.availableChannels;
				}

				this.availableChannels = new List<IChannelDropDownItem>();

				if (this.AvailableUnCategorisedChannels == null)
				{
					return this.availableChannels;
				}

				this.availableChannels.AddRange(this.AvailableUnCategorisedChannels);

				return this.availableChannels;
			}
		}

		/// <summary>
		/// Refresh the channel selection GUI
		/// </summary>
		internal void RefreshAvailableChannels()
		{
			// The cache is dropped first and then bindings are notified, so the getter rebuilds
			// the list from the current channels.
			this.availableChannels = null;
			this.OnPropertyChanged(nameof(this.AvailableChannels));
		}

		#endregion
	}
}

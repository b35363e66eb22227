/*
 * Holds the R138 test's serialisable settings: temperature, wind and sound-pressure thresholds,
 * the start line offset, and the selected channels. Each setter raises a property-changed
 * notification only when the value really changes. The start condition is StartOn, which is a
 * channel or a gate, plus an optional second gate, StartOn2. Changing StartOn resets the start
 * value and the second-gate choice. The list of candidate second gates is built lazily and cleared
 * whenever a gate is marked, removed or renamed. ValidateOnConfigurationChange checks the start
 * condition, the first microphone and the minimum offset before deferring to the base class.
 */
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R138Test
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;
    using Melmevo.Core;

    /// <summary>
    /// Holds settings for the R138 Test.
    /// </summary>
    [DataContract]
    public class R138Settings : SettingsBase
    {
        /// <summary>
        /// Smallest start line offset, in base distance units, that ValidateOnConfigurationChange
        /// accepts; a lower startLineOffset produces the offset validation message.
        /// </summary>
        private const double MinimumOffsetDistanceInMetre = 5;

        /// <summary>
        /// Key of the single gate yielded by GatesToBeCaptured.
        /// </summary>
        private const string GateKey = "Gate";
        #region Snapshot Properties

        /// <summary>
        /// Defaults for the snapshot thresholds; the setters below store any value without range
        /// checks.
        /// </summary>
        [DataMember]
        private double minTemp = 5;

        [DataMember]
        private double maxTemp = 40;

        [DataMember]
        private double maxWindSpeed = 5;

        /// <summary>
        /// Kept in base distance units. HeadingWithParameters shows it and the value 20 beyond it,
        /// so the default 30 is shown as 30 and 50 when user units equal base units.
        /// </summary>
        [DataMember]
        private double startLineOffset = 30;

        [DataMember]
        private ChannelInfo microphoneChannel1;

        [DataMember]
        private ChannelInfo microphoneChannel2;

        [DataMember]
        private double maximumSoundPressureLevel = 75;

        [DataMember]
        private double minimumSoundPressureLevel10 = 50;

        [DataMember]
        private double minimumSoundPressureLevel20 = 56;

        [DataMember]
        private double minimumSoundPressureLevelRev = 47;

        [DataMember]
        private ChannelInfo headingChannel;

        [DataMember]
        private ChannelInfo temperature;

        [DataMember]
        private ChannelInfo windSpeed;

        /// <summary>
        /// Start condition. Replacing it through StartOn also clears startOnVal and the second-gate
        /// selection.
        /// </summary>
        [DataMember]
        private ChannelOrGate startOn;

        /// <summary>
        /// The start on2 key property
        /// </summary>
        [DataMember]
        private string startOn2Key;

        /// <summary>
        /// The start on2 gate
        /// </summary>
        private GateSettings startOn2;

        /// <summary>
        /// Stored in the base units of the StartOn channel; StartOnVal converts it to and from user
        /// units.
        /// </summary>
        [DataMember]
        private double startOnVal;

        /// <summary>
        /// Cache for StartOn2GatesAvailable. Null means it is rebuilt on the next read.
        /// </summary>
        private List<GateSettings> startOn2GatesAvailable;

        /// <summary>
        /// Cache for AvailableCommonAdditionalChannelsAndBrakeTrigger. Null means it is rebuilt on
        /// the next read; RefreshAvailableChannels resets it.
        /// </summary>
        private List<ChannelInfo> availableCommonAdditionalChannelsAndBrakeTrigger;

        #endregion

        /// <summary>
        /// Gets the Heading Title as per the Settings
        /// </summary>
        /// <value>Includes the title text as well as the formatted channel and other parameters.</value>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // Both heading texts are converted to the user's distance unit and suffixed with
                // the localised unit name.
                var firstText = $"{ConvertToUserUnit(startLineOffset, ParameterUnitType.Distance, 1)}{FormatOptions.Instance.Distance.Units.LocalisedString()}";
                // The 20 is added in base units before conversion, so the second text is always 20
                // base units past the first.
                var secondText = $"{ConvertToUserUnit(startLineOffset + 20, ParameterUnitType.Distance, 1)}{FormatOptions.Instance.Distance.Units.LocalisedString()}";
                return new HeadingTitle(Properties.Resources.Test_HeaderText, new List<HeadingTitle.TitleElemment>()
                {
                    new HeadingTitle.TitleElemment()
                    {
                        Text = firstText
                    },
                    new HeadingTitle.TitleElemment()
                    {
                        Text = secondText
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the heading channel.
        /// </summary>
        /// <value>
        /// The heading channel.
        /// </value>
        public ChannelInfo HeadingChannel
        {
            get { return this.headingChannel; }
            set
            {
                // Skipping an equal value avoids raising PropertyChanged for no change; the other
                // setters in this class follow the same pattern.
                if (Equals(this.headingChannel, value))
                {
                    return;
                }

                this.headingChannel = value;
                this.OnPropertyChanged("HeadingChannel");
            }
        }

        /// <summary>
        /// Gets or sets the microphone channel.
        /// </summary>
        public ChannelInfo MicrophoneChannel1
        {
            get
            {
                return this.microphoneChannel1;
            }

            set
            {
                if (Equals(this.microphoneChannel1, value))
                {
                    return;
                }

                this.microphoneChannel1 = value;
                this.OnPropertyChanged("MicrophoneChannel1");
            }
        }

        /// <summary>
        /// Gets or sets the microphone channel.
        /// </summary>
        public ChannelInfo MicrophoneChannel2
        {
            get
            {
                return this.microphoneChannel2;
            }

            set
            {
                if (Equals(this.microphoneChannel2, value))
                {
                    return;
                }

                this.microphoneChannel2 = value;
                this.OnPropertyChanged("MicrophoneChannel2");
            }
        }

        /// <summary>
        /// Gets Start On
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
                this.OnPropertyChanged("StartOn");
                // StartOnValRequired is computed from StartOn, so bindings to it must be told to
                // re-read.
                this.OnPropertyChanged("StartOnValRequired");

                // StartOnVal needs to be reset as well as different channel types will have different parameter unit type conversions.
                this.startOnVal = 0;
                // The reset goes to the field directly, bypassing the StartOnVal setter, which
                // would compare and convert using the new channel.
                this.OnPropertyChanged("StartOnVal");
             
                // StartOn2Required depends on whether the new StartOn is a gate.
                this.OnPropertyChanged(nameof(this.StartOn2Required));
                
                // Reset the start on2 gates available-
                this.startOn2GatesAvailable = null;
                // Going through the property raises its notification. If startOn2 is already null,
                // though, the setter returns early and leaves the key untouched, so the next line
                // clears the key in every case.
                this.StartOn2 = null;
                // Without this, the StartOn2 getter would re-resolve the old key and bring the
                // previous second gate back.
                this.startOn2Key = string.Empty;
                // The cache was just nulled, so this notification makes bindings call the getter
                // and rebuild it against the new StartOn gate.
                this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
                this.OnPropertyChanged(nameof(this.StartOn2));
            }
        }

        /// <summary>
        /// Gets a value indicating whether [start on2 required].
        /// </summary>
        public bool StartOn2Required => this.StartOn?.Gate != null && this.Gates != null && this.Gates.Count > 1;

        /// <summary>
        /// The start on2 gates available
        /// </summary>
        [NoSnapShotAttribute]
        public List<GateSettings> StartOn2GatesAvailable
        {
            get
            {
                // The list is built only when a cache is absent and Gates exist. If StartOn is not
                // a gate, the cache stays null and later reads try again.
                if (this.startOn2GatesAvailable == null && this.Gates != null)
                {
                    if (this.StartOn?.Gate != null)
                    {
                        // The StartOn gate is excluded so the second gate can never be the same as
                        // the first.
                        this.startOn2GatesAvailable = this.Gates.Where(c => c.Key != this.StartOn.Gate.Key).ToList();
                        // A blank GateSettings at index 0 acts as the "no second gate" choice. For
                        // example, with Gates A, B and C and StartOn on B, the list is [blank, A,
                        // C].
                        this.startOn2GatesAvailable.Insert(0, new GateSettings());
                    }
                }

                // Returns null when Gates is null or StartOn has no gate.
                return this.startOn2GatesAvailable;
            }
        }

        /// <summary>
        /// Gets or sets the second start gate
        /// </summary>
        /// <value>
        /// The second start gate.
        /// </value>
        public GateSettings StartOn2
        {
            get
            {
                // startOn2 is not a DataMember, so after deserialisation only startOn2Key is
                // present. The gate is resolved from Gates by key, ignoring case. If no gate
                // matches, startOn2 stays null and the lookup repeats on every read.
                if (this.startOn2 == null && !string.IsNullOrEmpty(this.startOn2Key))
                {
                    // Check if previously selected channel(s) are present in current available channels, if yes - assign them.
                    this.startOn2 = this.Gates.FirstOrDefault(g => string.Equals(g.Key, this.startOn2Key, StringComparison.InvariantCultureIgnoreCase));
                }

                return this.startOn2;
            }

            set
            {
                if (Equals(this.startOn2, value))
                {
                    return;
                }

                this.startOn2 = value;
                // The key is kept in step with the gate so that it is what gets persisted;
                // assigning null sets the key to null.
                this.startOn2Key = value?.Key;
                this.OnPropertyChanged(nameof(this.StartOn2));
            }
        }

        /// <summary>
        /// Gets whether <see cref="StartOnVal"/> field is required or optional
        /// </summary>
        public bool StartOnValRequired => this.StartOn?.Channel != null
                                          && (VBoxChannel)this.StartOn?.Channel?.StandardChannel != VBoxChannel.Distance;

        /// <summary>
        /// Gets or sets the start on value in user units.
        /// </summary>
        public double StartOnVal
        {
            get
            {
                // The conversion uses the current StartOn channel. When StartOn is null or a gate,
                // the channel argument passed is null.
                return this.ConvertToUserUnit(this.startOnVal, this.StartOn?.Channel, 1);
            }

            set
            {
                // This compares the current value in user units with the incoming user-unit value.
                if (Maths.Compare(this.StartOnVal, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                // Converted back with the same channel the getter uses, so a value read back
                // matches the value written, within the comparison tolerance.
                this.startOnVal = this.ConvertToBaseUnit(value, this.StartOn?.Channel, 1);
                this.OnPropertyChanged("StartOnVal");
            }
        }

        /// <summary>
        /// Gets or sets minTemp
        /// </summary>
        public double MinTemp
        {
            get { return this.minTemp; }
            set
            {
                // MinTemp uses exact double equality, while the other numeric setters treat values
                // within 1e-11 as equal.
                if (Equals(this.minTemp, value))
                {
                    return;
                }

                this.minTemp = value;
                this.OnPropertyChanged("MinTemp");
            }
        }

        /// <summary>
        /// Gets or sets maximum temperature
        /// </summary>
        public double MaxTemp
        {
            get
            {
                return this.maxTemp;
            }

            set
            {
                // Values differing by no more than 1e-11 count as unchanged, so they raise no
                // notification.
                if (Maths.Compare(this.maxTemp, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                this.maxTemp = value;
                this.OnPropertyChanged("MaxTemp");
            }
        }

        /// <summary>
        /// Gets or sets the temperature channel.
        /// </summary>
        /// <value>
        /// The temperature channel.
        /// </value>
        public ChannelInfo Temperature
        {
            get { return this.temperature; }
            set
            {
                if (Equals(this.temperature, value))
                {
                    return;
                }

                this.temperature = value;
                this.OnPropertyChanged("Temperature");
            }
        }

        /// <summary>
        /// Gets or sets the wind speed channel.
        /// </summary>
        /// <value>
        /// The wind speed channel.
        /// </value>
        public ChannelInfo WindSpeed
        {
            get { return this.windSpeed; }
            set
            {
                if (Equals(this.windSpeed, value))
                {
                    return;
                }

                this.windSpeed = value;
                this.OnPropertyChanged("WindSpeed");
            }
        }

        /// <summary>
        /// Gets or sets maximum wind speed
        /// </summary>
        public double MaxWindSpeed
        {
            get
            {
                return this.maxWindSpeed;
            }

            set
            {
                if (Maths.Compare(this.maxWindSpeed, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                this.maxWindSpeed = value;
                this.OnPropertyChanged("MaxWindSpeed");
            }
        }

        /// <summary>
        /// The start line offset
        /// </summary>
        public double StartLineOffset
        {
            get
            {
                return this.startLineOffset;
            }
            set
            {
                // Only this field, not a user-unit copy, is checked against
                // MinimumOffsetDistanceInMetre during validation.
                if (Maths.Compare(this.startLineOffset, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                this.startLineOffset = value;
                this.OnPropertyChanged("StartLineOffset");
            }
        }

        /// <summary>
        /// Gets or sets maximumSoundPressureLevel
        /// </summary>
        public double MaximumSoundPressureLevel
        {
            get
            {
                return this.maximumSoundPressureLevel;
            }

            set
            {
                if (Maths.Compare(this.maximumSoundPressureLevel, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                this.maximumSoundPressureLevel = value;
                this.OnPropertyChanged("MaximumSoundPressureLevel");
            }
        }

        /// <summary>
        /// Gets or sets minimumSoundPressureLevel10
        /// </summary>
        public double MinimumSoundPressureLevel10
        {
            get
            {
                return this.minimumSoundPressureLevel10;
            }

            set
            {
                if (Maths.Compare(this.minimumSoundPressureLevel10, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                this.minimumSoundPressureLevel10 = value;
                this.OnPropertyChanged("MinimumSoundPressureLevel10");
            }
        }

        /// <summary>
        /// Gets or sets minimumSoundPressureLevel20
        /// </summary>
        public double MinimumSoundPressureLevel20
        {
            get
            {
                return this.minimumSoundPressureLevel20;
            }

            set
            {
                if (Maths.Compare(this.minimumSoundPressureLevel20, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                this.minimumSoundPressureLevel20 = value;
                this.OnPropertyChanged("MinimumSoundPressureLevel20");
            }
        }

        /// <summary>
        /// Gets or sets minimumSoundPressureLevelRev
        /// </summary>
        public double MinimumSoundPressureLevelRev
        {
            get
            {
                return this.minimumSoundPressureLevelRev;
            }

            set
            {
                if (Maths.Compare(this.minimumSoundPressureLevelRev, value, 0.00000000001) == ValueIs.Equal)
                {
                    return;
                }

                this.minimumSoundPressureLevelRev = value;
                this.OnPropertyChanged("MinimumSoundPressureLevelRev");
            }
        }

        /// <summary>
        /// The available heading, temperature and wind speed channels.
        /// </summary>
        [NoSnapShot]
        public List<ChannelInfo> AvailableCommonAdditionalChannelsAndBrakeTrigger
        {
            get
            {
                // The list is built on the first read after construction or after
                // RefreshAvailableChannels.
                if (this.availableCommonAdditionalChannelsAndBrakeTrigger == null)
                {
                    this.availableCommonAdditionalChannelsAndBrakeTrigger = new List<ChannelInfo>();
                    // If the parent supplies no list, the result holds only the blank placeholder
                    // added below.
                    if (this.Parent.AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels != null)
                    {
                        // Empty channels are dropped so they don't appear as selectable entries
                        // next to the placeholder.
                        foreach (var channel in this.Parent.AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels.Where(
                                                    c => c.IsEmpty == false))
                        {
                            this.availableCommonAdditionalChannelsAndBrakeTrigger.Add(channel);
                        }
                    }

                    // Sorting happens before the insert so that the placeholder is always first,
                    // whatever the sort order puts at the top.
                    this.availableCommonAdditionalChannelsAndBrakeTrigger.Sort();
                    // The placeholder has an empty name and VBoxChannel.None, and it represents
                    // "no channel selected" in the heading, temperature and wind speed pickers.
                    this.availableCommonAdditionalChannelsAndBrakeTrigger.Insert(0, new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.None), null));
                }

                return this.availableCommonAdditionalChannelsAndBrakeTrigger;
            }
        }

        /// <summary>
        /// Refresh available channels for heading, temperature and wind speed
        /// </summary>
        internal void RefreshAvailableChannels()
        {
            // Clearing the cache, then notifying, makes bound controls read the getter again,
            // which rebuilds the list from the parent's current channels.
            this.availableCommonAdditionalChannelsAndBrakeTrigger = null;
            this.OnPropertyChanged("AvailableCommonAdditionalChannelsAndBrakeTrigger");
        }

        /// <summary>
        /// Gets Gates to be captured
        /// </summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // Exactly one gate is requested, under GateKey and labelled with the start line
                // resource; StartOn and StartOn2 choose among the gates in Gates.
                yield return new GateInfo(GateKey, Properties.Resources.Settings_StartLineLabel, false, Colors.Green, false,
                                          GateInfo.GateType.Line, 20, null, true);
            }
        }

        /// <summary>
        /// Validates settings on configuration.
        /// </summary>
        /// <returns> Error strings or null if no error.</returns>
        protected override string ValidateOnConfigurationChange()
        {
            // Condition no. 1
            if (this.StartOn == null || (this.StartOn.Gate == null && this.StartOn?.Channel == null)
                || (this.StartOn?.Channel != null && this.StartOn.Channel.IsEmpty) || (this.StartOn?.Gate != null && this.StartOn.Gate.IsEmpty))
            {
                // Fails when StartOn is null, when it holds neither a gate nor a channel, or when
                // the channel or gate it holds is empty.
                return Properties.Resources.Settings_StartOnChannelRequired;
            }
            // Only the first microphone is mandatory; MicrophoneChannel2 is never checked here.
            if (this.MicrophoneChannel1 == null || this.MicrophoneChannel1.IsEmpty)
            {
                return Properties.Resources.Settings_MicrophoneChannelRequiredMessage;
            }

            // Condition no. 2
            if (this.startLineOffset < MinimumOffsetDistanceInMetre)
            {
                // The limit is converted in two ways. If the results differ, the displayed figure
                // is raised by one step of the distance display precision.
                double lowerLimit = CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance, true);
                double upperLimit = CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance);

                if (Maths.Compare(upperLimit, lowerLimit, 0.00000000001) != ValueIs.Equal)
                {
                    // One step is 10 to the power minus the decimal places; with 2 decimal places,
                    // 0.01 is added to upperLimit.
                    upperLimit += 1 / Math.Pow(10, FormatOptions.Instance.Distance.DecimalPlaces);
                }

                return string.Format(Properties.Resources.Settings_StartLineOffsetValidation, upperLimit, FormatOptions.Instance.Distance.Units.LocalisedString());
            }

            // Checks run in order, and the first failure returns its message. The base validation
            // runs only when all the checks above pass.
            return base.ValidateOnConfigurationChange();
        }

        /// <summary>
        /// Gets whether the gate is used by a start condition
        /// </summary>
        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            // A gate counts as used when its key matches the StartOn gate or the StartOn2 gate,
            // and neither of those is empty. These key comparisons are case-sensitive, unlike the
            // lookup in the StartOn2 getter.
            return
                (this.StartOn?.Gate != null && !this.StartOn.Gate.IsEmpty &&
                 string.Equals(this.StartOn.Gate.Key, gateSetting.Key)) ||
                (this.StartOn2 != null && !this.StartOn2.IsEmpty && string.Equals(this.StartOn2.Key, gateSetting.Key));
        }

        /// <summary>
        /// After the base handles the marked gate, the cached second-gate list is dropped so the
        /// new gate can appear in it.
        /// </summary>
        protected override void GateMarked(string gateKey)
        {
            base.GateMarked(gateKey);

            // Reset the StartOn2 gates available-
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
        }

        /// <summary>
        /// The cache is dropped so a removed gate no longer appears among the second-gate choices.
        /// </summary>
        protected override void GateRemoved(string gateKey)
        {
            base.GateRemoved(gateKey);

            // Reset the StartOn2 gates available-
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
        }

        /// <summary>
        /// The cache is dropped so the rebuilt list carries the renamed gate's current key.
        /// </summary>
        protected override void GateRenamed(string gateKey)
        {
            base.GateRenamed(gateKey);

            // Reset the StartOn2 gates available-
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged(nameof(this.StartOn2GatesAvailable));
        }
    }
}

/*
 * Holds the configuration for an R117 test run, serialised through the private [DataMember]
 * fields. It covers microphone and condition channels, the start trigger (a channel or a gate,
 * with an optional second gate), the start line offset and the limits for air, surface, wind and
 * sound levels. The second gate is stored only as its key, and startOn2, the list of other gates
 * and the channel list are caches rebuilt on demand from Gates and Parent. Setting StartOn resets
 * the trigger value and the second-gate state, and the gate events reset the list of other gates.
 * ValidateOnConfigurationChange returns the first failing rule before deferring to the base check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.R117Test.Properties;

namespace Melmevo.VBOXTestSuite.R117Test
{
    /// <summary>
    /// Only fields marked DataMember are serialised; startOn2 and the two lists are not, so after
    /// loading they start empty and their getters rebuild them.
    /// </summary>
    [DataContract]
    public class R117Settings : SettingsBase
    {
        #region Constants
        /// <summary>
        /// Lower limit for startLineOffset, compared directly with the field; it is converted to
        /// user units only to word the validation message.
        /// </summary>
        private const double MinimumOffsetDistanceInMetre = 5;
        /// <summary>
        /// Key of the one gate this test asks to have captured, labelled as the start line.
        /// </summary>
        private const string GateKey = "Gate";
        #endregion

        #region Fields
        [DataMember]
        private ChannelInfo microphoneChannel1;
        [DataMember]
        private ChannelInfo microphoneChannel2;
        [DataMember]
        private ChannelInfo airTemperature;
        [DataMember]
        private ChannelInfo testSurfaceTemperature;
        [DataMember]
        private ChannelInfo windSpeed;
        /// <summary>
        /// Start trigger, which can be a channel or a gate; setting it through StartOn clears
        /// startOnVal and the second-gate state.
        /// </summary>
        [DataMember]
        private ChannelOrGate startOn;
        /// <summary>
        /// Persisted form of the second start gate; StartOn2 resolves the GateSettings from this
        /// key on first read.
        /// </summary>
        [DataMember]
        private string startOn2Key;
        /// <summary>
        /// Stored in base distance units and converted for display in HeadingWithParameters.
        /// </summary>
        [DataMember]
        private double startLineOffset = 30;
        /// <summary>
        /// Kept in the base unit of the StartOn channel; StartOnVal converts it to and from user
        /// units.
        /// </summary>
        [DataMember]
        private double startOnVal;
        [DataMember]
        private double minimumAirTemperature = 5;
        [DataMember]
        private double maximumAirTemperature = 40;
        [DataMember]
        private double minimumTestSurfaceTemperature = 5;
        [DataMember]
        private double maximumTestSurfaceTemperature = 50;
        [DataMember]
        private double maximumWindSpeed = 5;
        [DataMember]
        private double maximumSoundPressureLevel = 70;
        [DataMember]
        private double referenceAirTemperature = 20;

        /// <summary>
        /// Cache resolved from startOn2Key and kept in step with it by the StartOn2 setter.
        /// </summary>
        private GateSettings startOn2;
        /// <summary>
        /// Cache for StartOn2GatesAvailable; null means it will be rebuilt on the next read.
        /// </summary>
        private List<GateSettings> startOn2GatesAvailable;
        /// <summary>
        /// Cache for AvailableCommonAdditionalChannelsAndBrakeTrigger, cleared by
        /// RefreshAvailableChannels.
        /// </summary>
        private List<ChannelInfo> availableCommonAdditionalChannelsAndBrakeTrigger;
        #endregion

        #region Properties
        /// <summary>
        /// Builds two title elements: the start line offset, and the offset plus 20 in the same
        /// units, each followed directly by the localised unit text. For example, the default 30
        /// with metre units reads 30 and 50 followed by the unit text.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                string startLineOffsetStr = string.Format("{0}{1}",
                    this.ConvertToUserUnit(this.startLineOffset, ParameterUnitType.Distance), FormatOptions.Instance.Distance.Units.LocalisedString());
                string soundPressureOffsetStr = string.Format("{0}{1}",
                    this.ConvertToUserUnit(this.startLineOffset + 20.0, ParameterUnitType.Distance), FormatOptions.Instance.Distance.Units.LocalisedString());
                return new HeadingTitle(Resources.Test_HeaderText,
                new List<HeadingTitle.TitleElemment>() 
                {
                    new HeadingTitle.TitleElemment(){Text = startLineOffsetStr},                
                    new HeadingTitle.TitleElemment(){Text = soundPressureOffsetStr}
                });
            }
        }

        public ChannelInfo MicrophoneChannel1
        {
            get
            {
                return this.microphoneChannel1;
            }
            set
            {
                if (object.Equals(this.microphoneChannel1, value))
                {
                    return;
                }

                this.microphoneChannel1 = value;
                this.OnPropertyChanged("MicrophoneChannel1");
            }
        }

        public ChannelInfo MicrophoneChannel2
        {
            get
            {
                return this.microphoneChannel2;
            }
            set
            {
                if (object.Equals(this.microphoneChannel2, value))
                {
                    return;
                }

                this.microphoneChannel2 = value;
                this.OnPropertyChanged("MicrophoneChannel2");
            }
        }

        /// <summary>
        /// A new trigger makes the old trigger value and second gate stale.
        /// </summary>
        public ChannelOrGate StartOn
        {
            get
            {
                return this.startOn;
            }
            set
            {
                if (object.Equals(this.startOn, value))
                {
                    return;
                }
                this.startOn = value;
                this.OnPropertyChanged("StartOn");
                this.OnPropertyChanged("StartOnValRequired");
                // Zeroes the base-unit value directly, because StartOnVal converts through the
                // StartOn channel and an old number would otherwise be read with the new channel's
                // unit.
                this.startOnVal = 0;
                this.OnPropertyChanged("StartOnVal");
                this.OnPropertyChanged("StartOn2Required");
                this.startOn2GatesAvailable = null;
                // The StartOn2 setter returns early when the cached gate is already null, even if
                // the key is still set and not yet resolved. The explicit clear of startOn2Key
                // below covers that case.
                this.StartOn2 = null;
                this.startOn2Key = string.Empty;
                this.OnPropertyChanged("StartOn2GatesAvailable");
                this.OnPropertyChanged("StartOn2");
            }
        }

        /// <summary>
        /// A second gate can be chosen only when the trigger is a gate and more than one gate
        /// exists, since the trigger gate itself is left out of the choices.
        /// </summary>
        public bool StartOn2Required
        {
            get
            {
                return this.startOn != null && this.startOn.Gate != null && this.Gates != null && this.Gates.Count > 1;
            }
        }

        /// <summary>
        /// Lazily lists every gate except the trigger gate, with an extra GateSettings(0.0) at
        /// index 0. It stays null while Gates is null or the trigger is not a gate, and then tries
        /// again on each read. Once built, it is kept until StartOn changes or a gate is marked,
        /// removed or renamed.
        /// </summary>
        [NoSnapShot]
        public List<GateSettings> StartOn2GatesAvailable
        {
            get
            {
                if (this.startOn2GatesAvailable == null && this.Gates != null)
                {
                    if (this.StartOn != null && this.StartOn.Gate != null)
                    {
                        this.startOn2GatesAvailable = this.Gates.Where(c => c.Key != this.StartOn.Gate.Key).ToList();
                        this.startOn2GatesAvailable.Insert(0, new GateSettings(0.0));
                    }
                }
                return this.startOn2GatesAvailable;
            }
        }
        /// <summary>
        /// On first read, resolves the gate whose key matches startOn2Key, ignoring case under the
        /// invariant culture. If none matches, the result stays null and the lookup repeats on
        /// later reads.
        /// </summary>
        public GateSettings StartOn2
        {
            get
            {
                if (this.startOn2 == null && !string.IsNullOrEmpty(this.startOn2Key))
                {
                    this.startOn2 = this.Gates.FirstOrDefault(g => string.Equals(g.Key, this.startOn2Key, System.StringComparison.InvariantCultureIgnoreCase));
                }
                return this.startOn2;
            }
            set
            {
                if (object.Equals(this.startOn2, value))
                {
                    return;
                }

                this.startOn2 = value;
                // Keeps the persisted key in step with the selection; a null selection stores an
                // empty key.
                this.startOn2Key = value == null ? string.Empty : value.Key;
                this.OnPropertyChanged("StartOn2");
            }
        }

        /// <summary>
        /// A trigger value is needed only when the trigger is a channel other than Time; gate
        /// triggers and the Time channel need none.
        /// </summary>
        public bool StartOnValRequired
        {
            get { return this.startOn != null && this.startOn.Channel != null && this.startOn.Channel.StandardChannel != VBoxChannel.Time; }
        }

        /// <summary>
        /// Exposes startOnVal in user units of the current StartOn channel, passing a null channel
        /// when there is no trigger.
        /// </summary>
        public double StartOnVal
        {
            get
            {
                return this.ConvertToUserUnit(this.startOnVal, this.startOn == null ? null : this.startOn.Channel);
            }
            set
            {
                // Compares the current value in user units with the user-unit input.
                if (Maths.Compare(this.StartOnVal, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                // Converts back to the base unit before storing, so the field always holds base
                // units.
                this.startOnVal = this.ConvertToBaseUnit(value, this.startOn == null ? null : this.startOn.Channel);
                this.OnPropertyChanged("StartOnVal");
            }
        }

        public ChannelInfo AirTemperature
        {
            get
            {
                return this.airTemperature;
            }
            set
            {
                if (object.Equals(this.airTemperature, value))
                {
                    return;
                }

                this.airTemperature = value;
                this.OnPropertyChanged("AirTemperature");
            }
        }

        public double MinimumAirTemperature
        {
            get
            {
                return this.minimumAirTemperature;
            }
            set
            {
                // Compares through object.Equals on the boxed doubles, which needs an exact match,
                // while MaximumAirTemperature uses the 1e-11 tolerance.
                if (object.Equals(this.minimumAirTemperature, value))
                {
                    return;
                }

                this.minimumAirTemperature = value;
                this.OnPropertyChanged("MinimumAirTemperature");
            }
        }

        public double MaximumAirTemperature
        {
            get
            {
                return this.maximumAirTemperature;
            }
            set
            {
                if (Maths.Compare(this.maximumAirTemperature, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.maximumAirTemperature = value;
                this.OnPropertyChanged("MaximumAirTemperature");
            }
        }

        public ChannelInfo TestSurfaceTemperature
        {
            get
            {
                return this.testSurfaceTemperature;
            }
            set
            {
                if (object.Equals(this.testSurfaceTemperature, value))
                {
                    return;
                }

                this.testSurfaceTemperature = value;
                this.OnPropertyChanged("TestSurfaceTemperature");
            }
        }

        public double MinimumTestSurfaceTemperature
        {
            get
            {
                return this.minimumTestSurfaceTemperature;
            }
            set
            {
                // Same exact-match comparison as MinimumAirTemperature.
                if (object.Equals(this.minimumTestSurfaceTemperature, value))
                {
                    return;
                }

                this.minimumTestSurfaceTemperature = value;
                this.OnPropertyChanged("MinimumTestSurfaceTemperature");
            }
        }

        public double MaximumTestSurfaceTemperature
        {
            get
            {
                return this.maximumTestSurfaceTemperature;
            }
            set
            {
                if (Maths.Compare(this.maximumTestSurfaceTemperature, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.maximumTestSurfaceTemperature = value;
                this.OnPropertyChanged("MaximumTestSurfaceTemperature");
            }
        }

        public double ReferenceAirTemperature
        {
            get
            {
                return this.referenceAirTemperature;
            }
            set
            {
                if (Maths.Compare(value, this.referenceAirTemperature, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.referenceAirTemperature = value;
                this.OnPropertyChanged("ReferenceAirTemperature");
            }
        }

        public ChannelInfo WindSpeed
        {
            get
            {
                return this.windSpeed;
            }
            set
            {
                if (object.Equals(this.windSpeed, value))
                {
                    return;
                }

                this.windSpeed = value;
                this.OnPropertyChanged("WindSpeed");
            }
        }

        /// <summary>
        /// The public name differs from the field maximumWindSpeed, and the notification uses the
        /// property name. ValidateOnConfigurationChange rejects negative values.
        /// </summary>
        public double MaxWindSpeed
        {
            get
            {
                return this.maximumWindSpeed;
            }
            set
            {
                if (Maths.Compare(this.maximumWindSpeed, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.maximumWindSpeed = value;
                this.OnPropertyChanged("MaxWindSpeed");
            }
        }

        /// <summary>
        /// Stores the value exactly as given, with no unit conversion, while the heading and
        /// validation treat the field as base distance units.
        /// </summary>
        public double StartLineOffset
        {
            get 
            {
                return this.startLineOffset;
            }

            set
            {
                if (Maths.Compare(this.startLineOffset, value, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                this.startLineOffset = value;
                this.OnPropertyChanged("StartLineOffset");
            }
        }

        public double MaximumSoundPressureLevel
        {
            get
            {
                return this.maximumSoundPressureLevel;
            }
            set
            {
                if (Maths.Compare(value, this.maximumSoundPressureLevel, 1e-11) == ValueIs.Equal)
                {
                    return;
                }
                this.maximumSoundPressureLevel = value;
                this.OnPropertyChanged("MaximumSoundPressureLevel");
            }
        }

        /// <summary>
        /// On first read, copies the non-empty channels from the parent's list, sorts them with
        /// ChannelInfo's ordering, then inserts a Time channel with an empty name at index 0. The
        /// insert comes after the sort so that entry stays first. With no parent list, that entry
        /// is the only item.
        /// </summary>
        [NoSnapShot]
        public List<ChannelInfo> AvailableCommonAdditionalChannelsAndBrakeTrigger
        {
            get
            {
                if (this.availableCommonAdditionalChannelsAndBrakeTrigger == null)
                {
                    this.availableCommonAdditionalChannelsAndBrakeTrigger = new List<ChannelInfo>();
                    if (this.Parent.AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels != null)
                    {
                        foreach (ChannelInfo channel in this.Parent.AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels.Where(c => !c.IsEmpty))
                        {
                            this.availableCommonAdditionalChannelsAndBrakeTrigger.Add(channel);
                        }
                    }
                    this.availableCommonAdditionalChannelsAndBrakeTrigger.Sort();
                    this.availableCommonAdditionalChannelsAndBrakeTrigger.Insert(0, new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time)));
                }
                return this.availableCommonAdditionalChannelsAndBrakeTrigger;
            }
        }

        #endregion

        #region Constructors
        public R117Settings()
            : base()
        { }
        #endregion

        #region Methods
        /// <summary>
        /// Drops the cached channel list and notifies, so bound views read the property again and
        /// the getter rebuilds it from Parent.
        /// </summary>
        internal void RefreshAvailableChannels()
        {
            this.availableCommonAdditionalChannelsAndBrakeTrigger = null;
            this.OnPropertyChanged("AvailableCommonAdditionalChannelsAndBrakeTrigger");
        }

        /// <summary>
        /// Requests a single green line gate of size 20 under GateKey, labelled with the start line
        /// resource text.
        /// </summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                yield return new GateInfo(GateKey, Resources.Settings_StartLineLabel, false, Colors.Green, false, GateInfo.GateType.Line, size: 20);
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when either the StartOn gate is
        /// non-empty and its key matches, or StartOn2 is non-empty and its key matches. The
        /// comparison here is ordinal and case-sensitive, unlike the case-insensitive lookup in
        /// StartOn2.
        /// </summary>
        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            return (this.StartOn != null && this.StartOn.Gate != null) && !this.StartOn.Gate.IsEmpty &&
                (string.Equals(this.StartOn.Gate.Key, gateSetting.Key)) || (this.StartOn2 != null && !this.StartOn2.IsEmpty &&
                string.Equals(this.StartOn2.Key, gateSetting.Key));
        }

        protected override void GateMarked(string gateKey)
        {
            // Base handling runs first, so Gates already reflects the change when the dropped list
            // is rebuilt on its next read.
            base.GateMarked(gateKey);
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged("StartOn2GatesAvailable");
        }

        protected override void GateRemoved(string gateKey)
        {
            // A removed gate must not stay offered as a second gate, so the list is rebuilt.
            base.GateRemoved(gateKey);
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged("StartOn2GatesAvailable");
        }

        protected override void GateRenamed(string gateKey)
        {
            // The list is rebuilt so the renamed gate shows under its new key.
            base.GateRenamed(gateKey);
            this.startOn2GatesAvailable = null;
            this.OnPropertyChanged("StartOn2GatesAvailable");
        }

        /// <summary>
        /// Returns only the first failing message, so the order of the checks decides which message
        /// the user sees.
        /// </summary>
        protected override string ValidateOnConfigurationChange()
        {
            // Rejects a missing trigger, a trigger with neither a gate nor a channel, or one whose
            // channel or gate is empty; && binds tighter than || in this condition.
            if (this.StartOn == null || this.StartOn.Gate == null && this.StartOn.Channel == null ||
                this.StartOn.Channel != null && this.StartOn.Channel.IsEmpty || this.StartOn.Gate != null && this.StartOn.Gate.IsEmpty)
            {
                return Resources.Settings_StartOnChannelRequired;
            }
            if (this.MicrophoneChannel1 == null || this.MicrophoneChannel1.IsEmpty)
            {
                return Resources.Settings_MicrophoneChannelRequiredMessage;
            }

            // Compares the stored field with the 5 m minimum directly, in base units.
            if (this.startLineOffset < MinimumOffsetDistanceInMetre)
            {
                double minOffsetInUserUnit = CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance, true);
                double minOffsetInDataDisplayunit = CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance, false);
                // When the two conversions of the 5 m minimum disagree, the displayed figure is
                // raised by one step of the distance format's precision. For example, with 2
                // decimal places it gains 0.01.
                if (Maths.Compare(minOffsetInDataDisplayunit, minOffsetInUserUnit, 1e-11) != ValueIs.Equal)
                {
                    minOffsetInDataDisplayunit = minOffsetInDataDisplayunit + 1.0 / System.Math.Pow(10, (double)((GpsDataTypeOptions)FormatOptions.Instance.Distance).DecimalPlaces);
                }

                return string.Format(Resources.Settings_StartLineOffsetValidation, minOffsetInDataDisplayunit, FormatOptions.Instance.Distance.Units.LocalisedString());
            }

            // Zero is accepted; only negative limits fail.
            if (this.maximumWindSpeed < 0.0)
            {
                return Resources.Settings_NegativeWindSpeedValidationMessage;
            }
            // Reached only when every check above passes.
            return base.ValidateOnConfigurationChange();
        }
        #endregion
    }
}

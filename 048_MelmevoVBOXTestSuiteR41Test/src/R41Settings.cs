/*
 * Holds the serialisable configuration of a test recorded with microphone and RPM channels: the
 * channels, the start trigger, the temperature, wind and noise limits, and the start line offset.
 * Each property setter stores its field only when the value differs and then raises a change
 * notification, and some setters also notify dependent properties. Setting StartOn resets its
 * threshold and the second gate, and drops the cached list of second gates. That cache is also
 * dropped whenever a gate is marked, removed or renamed, so the next read rebuilds it from the
 * current gates. The heading, the single start line gate to capture and the validation all read
 * the same start line offset, and validation returns the first message that applies before
 * deferring to the base class.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
// using Melmevo.VBOXTestSuite.R41Test.Conditions; (a namespace of another generation: nothing in it is used)
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using Melmevo.VBOXTestSuite.R41Test.Properties;
using System.Windows.Media;
// using Melmevo.VBOXTestSuite.PluginBase.TestConditionBuilder; (a namespace of another generation: nothing in it is used)

namespace Melmevo.VBOXTestSuite.R41Test
{
    [DataContract]
    public partial class R41Settings : SettingsBase
    {
        internal const double TargetVehicleSpeedKmh = 50;
        /// <summary>
        /// Lower limit for startLineOffset, checked in ValidateOnConfigurationChange, which reports
        /// it in the user's distance unit.
        /// </summary>
        private const double MinimumOffsetDistanceInMetre = 5; //in metre
        [DataMember]
        private ChannelInfo microphoneChannel1;
        [DataMember]
        private ChannelInfo microphoneChannel2;
        [DataMember]
        private ChannelInfo rpmChannel;
        [DataMember]
        private ChannelOrGate startOn;
        /// <summary>
        /// Lazily built cache behind StartOn2GatesAvailable; it is not a data member, so it is
        /// rebuilt after deserialisation on first read.
        /// </summary>
        private List<GateSettings> startOn2GatesAvailable;
        [DataMember]
        private GateSettings startOn2;
        /// <summary>
        /// Stored in the base unit of the StartOn channel; StartOnVal converts to and from the user
        /// unit on every get and set.
        /// </summary>
        [DataMember]
        internal double startOnVal;
        [DataMember]
        private ChannelInfo gear;
        [DataMember]
        private ChannelInfo temperature;
        [DataMember]
        private double minTemp = 5;//Deg Celius; Show as need be
        [DataMember]
        private double maxTemp = 45;//Deg Celius; Show as need be
        [DataMember]
        private ChannelInfo windSpeed;
        [DataMember]
        private double maxWindSpeed = 5;//m / s.Referenced to the anemometer at a height of 10 m.Slow Park Homologation Test protocol - Draft #3 Field Trial - Dec 2017
        /// <summary>
        /// Kept in metres; the heading shows this value and this value plus 20, so the default of
        /// 30 displays as 30 and 50 metres before unit conversion.
        /// </summary>
        [DataMember]
        internal double startLineOffset = 30;//metre
        [DataMember]
        private double steadySpeedMaxNoise = 77;
        [DataMember]
        private double wotMaxNoise = 82;
        /// <summary>
        /// Cache for AvailableCommonAdditionalChannelsAndBrakeTrigger; set to null by
        /// RefreshAvailableChannels so the next read rebuilds it.
        /// </summary>
        private List<ChannelInfo> availableCommonAdditionalChannelsAndBrakeTrigger;
        /// <summary>
        /// Key of the only gate yielded by GatesToBeCaptured.
        /// </summary>
        private const string StartLineGateKey = "StartLine";

        /// <summary>
        /// Header title to be displayed in DTL
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // Both offsets are converted from metres to the user's distance unit and suffixed
                // with the localised unit name, so they read as a number followed by the unit.
                var startLineOffsetInUserUnit = base.ConvertToUserUnit(startLineOffset, ParameterUnitType.Distance, 1) + " " + FormatOptions.Instance.Distance.Units.LocalisedString();
                var centerLineOffsetInUserUnit = base.ConvertToUserUnit(startLineOffset + 20, ParameterUnitType.Distance, 1) + " " + FormatOptions.Instance.Distance.Units.LocalisedString();
                // The second header text is appended only when StartOn is a non-empty gate; both
                // offsets are always passed as title elements, start line first.
                return new HeadingTitle(Resources.HeaderText + (StartOn != null && StartOn.Gate != null && !StartOn.Gate.IsEmpty ? Resources.HeaderText2_ForGate : string.Empty),
                    new List<HeadingTitle.TitleElemment>() { new HeadingTitle.TitleElemment() { Text = startLineOffsetInUserUnit }
                        , new HeadingTitle.TitleElemment() { Text = centerLineOffsetInUserUnit } });


            }
        }
        #region Settings Properties

        /// <summary>
        /// Gets or sets the MICROPHONE1 CHANNEL.
        /// </summary>
        /// <value>The MICROPHONE1 CHANNEL.</value>
        public ChannelInfo MicrophoneChannel1
        {
            get
            {
                return microphoneChannel1;
            }
            set
            {
                if (microphoneChannel1 != value)
                {
                    microphoneChannel1 = value;
                    OnPropertyChanged("MicrophoneChannel1");
                }
            }
        }

        /// <summary>
        /// Gets or sets the MICROPHONE2 CHANNEL.
        /// </summary>
        /// <value>The MICROPHONE2 CHANNEL.</value>
        public ChannelInfo MicrophoneChannel2
        {
            get
            {
                return microphoneChannel2;
            }
            set
            {
                if (microphoneChannel2 != value)
                {
                    microphoneChannel2 = value;
                    OnPropertyChanged("MicrophoneChannel2");
                }
            }
        }

        /// <summary>
        /// Gets or sets the RPM CHANNEL.
        /// </summary>
        /// <value>The RPM CHANNEL.</value>
        public ChannelInfo RPMChannel
        {
            get
            {
                return rpmChannel;
            }
            set
            {
                if (rpmChannel != value)
                {
                    rpmChannel = value;
                    OnPropertyChanged("RPMChannel");
                }
            }
        }

        /// <summary>
        /// Gets or sets from which the test is to start.
        /// </summary>
        /// <value>The START ON.</value>
        public ChannelOrGate StartOn
        {
            get
            {
                return startOn;
            }
            set
            {
                // Reference comparison, so assigning the same ChannelOrGate instance raises
                // nothing and keeps the current threshold and second gate.
                if (startOn != value)
                {
                    startOn = value;
                    OnPropertyChanged("StartOn");
                    OnPropertyChanged("StartOnValRequired");
                    // The field is cleared directly, in base units, because the old threshold
                    // belongs to the previous channel's unit.
                    startOnVal = 0;
                    OnPropertyChanged("StartOnVal");

                    OnPropertyChanged("StartOn2Required");
                    // The cache must be cleared before StartOn2GatesAvailable is raised so bound
                    // readers rebuild it without the new start gate.
                    startOn2GatesAvailable = null;
                    // Assigned through the property, so a non-null previous second gate also
                    // raises StartOn2 here, before the explicit raise below.
                    StartOn2 = null;
                    OnPropertyChanged("StartOn2GatesAvailable");//Available gates should be raised before StartOn2, as the setter for UI first checks if the value is applicable.
                    OnPropertyChanged("StartOn2");
                }
            }
        }

        public bool StartOn2Required
        {
            get
            {
                // True only when StartOn is a gate and at least two gates exist, i.e. there is
                // another gate left to choose as the second one.
                return StartOn != null && StartOn.Gate != null && Gates != null && Gates.Count > 1;

            }
        }


        /// <summary>
        /// Excluded from snapshots, as is AvailableCommonAdditionalChannelsAndBrakeTrigger, because
        /// the list is derived from the gates rather than being a setting.
        /// </summary>
        [NoSnapShot]
        public List<GateSettings> StartOn2GatesAvailable
        {
            get
            {
                // Returns null when there are no gates or StartOn is not a gate; otherwise the
                // list is built once and reused until a reset sets the field to null.
                if (startOn2GatesAvailable == null && Gates != null && StartOn != null && StartOn.Gate != null)
                {
                    // The start gate is removed by key; for example with gates A, B and C and
                    // StartOn on A, the result after the next step is [none, B, C].
                    startOn2GatesAvailable = Gates.Where(c => c.Key != StartOn.Gate.Key).ToList();
                    startOn2GatesAvailable.Insert(0, new GateSettings(0));//Add a none option as well.
                }
                return startOn2GatesAvailable;
            }
        }


        public GateSettings StartOn2
        {
            get
            {
                return startOn2;
            }
            set
            {
                if (startOn2 != value)
                {
                    startOn2 = value;
                    OnPropertyChanged("StartOn2");
                }
            }
        }

        public bool StartOnValRequired
        {
            get
            {
                // A threshold is needed only for a channel trigger that is not the standard
                // Distance channel; gate triggers and the Distance channel return false.
                if (StartOn != null && StartOn?.Channel != null && StartOn?.Channel?.StandardChannel != VBoxChannel.Distance)
                {
                    return true;
                }
                return false;
            }
        }

        public double StartOnVal
        {
            get
            {
                // Converts the stored base-unit value with the StartOn channel's unit, so the same
                // stored number can display differently after unit options change.
                return base.ConvertToUserUnit(startOnVal, StartOn?.Channel, 1); ;
            }
            set
            {
                // The user value is compared with the stored value in user units.
                if (StartOnVal != value)
                {
                    // The incoming user-unit value is converted back to the channel's base unit
                    // before storing, keeping startOnVal unit-independent.
                    startOnVal = base.ConvertToBaseUnit(value, StartOn?.Channel, 1);
                    OnPropertyChanged("StartOnVal");
                }
            }
        }

        /// <summary>
        /// Gets or sets the GEAR.
        /// </summary>
        /// <value>The GEAR.</value>
        public ChannelInfo Gear
        {
            get
            {
                return gear;
            }
            set
            {
                if (gear != value)
                {
                    gear = value;
                    OnPropertyChanged("Gear");
                }
            }
        }

        /// <summary>
        /// Gets or sets the TEMPREATURE.
        /// </summary>
        /// <value>The TEMPREATURE.</value>
        public ChannelInfo Temperature
        {
            get
            {
                return temperature;
            }
            set
            {
                if (temperature != value)
                {
                    temperature = value;
                    OnPropertyChanged("Temperature");
                }
            }
        }

        public double MinTemp
        {
            get
            {
                return minTemp;
            }
            set
            {
                if (minTemp != value)
                {
                    minTemp = value;
                    OnPropertyChanged("MinTemp");
                }
            }
        }

        public double MaxTemp
        {
            get
            {
                return maxTemp;
            }
            set
            {
                if (maxTemp != value)
                {
                    maxTemp = value;
                    OnPropertyChanged("MaxTemp");
                }
            }
        }

        /// <summary>
        /// Gets or sets the WIND SPEED.
        /// </summary>
        /// <value>The WIND SPEED.</value>
        public ChannelInfo WindSpeed
        {
            get
            {
                return windSpeed;
            }
            set
            {
                if (windSpeed != value)
                {
                    windSpeed = value;
                    OnPropertyChanged("WindSpeed");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum desired wind speed. Default value is 5.
        /// </summary>
        public double MaxWindSpeed
        {
            get
            {
                return maxWindSpeed;
            }
            set
            {
                if (maxWindSpeed != value)
                {
                    maxWindSpeed = value;
                    OnPropertyChanged("MaxWindSpeed");
                }
            }
        }

        /// <summary>
        /// Gets or sets the START LINE OFFSET.
        /// </summary>
        /// <value>The START LINE OFFSET.</value>
        public double StartLineOffset
        {
            get
            {
                return startLineOffset;
            }
            set
            {
                if (startLineOffset != value)
                {
                    startLineOffset = value;
                    OnPropertyChanged("StartLineOffset");
                }
            }
        }

        public double SteadySpeedMaxNoise
        {
            get
            {
                return steadySpeedMaxNoise;
            }
            set
            {
                if (steadySpeedMaxNoise != value)
                {
                    steadySpeedMaxNoise = value;
                    OnPropertyChanged("SteadySpeedMaxNoise");
                }
            }
        }

        public double WotMaxNoise
        {
            get
            {
                return wotMaxNoise;
            }
            set
            {
                if (wotMaxNoise != value)
                {
                    wotMaxNoise = value;
                    OnPropertyChanged("WotMaxNoise");
                }
            }
        }



        [NoSnapShot]// This is because lists cannot raise property changed and hence both the source and destination remains same everywhere. So we can't achieve this
                    // in both Ui as well as Dtl application.
        public List<ChannelInfo> AvailableCommonAdditionalChannelsAndBrakeTrigger
        {
            get
            {
                if (availableCommonAdditionalChannelsAndBrakeTrigger == null)
                {
                    // Only non-empty channels from the parent's list are copied; a null parent
                    // list yields a list holding just the brake trigger entry.
                    availableCommonAdditionalChannelsAndBrakeTrigger = new List<ChannelInfo>();
                    if (Parent.AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels != null)
                    {
                        foreach (var c in Parent.AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels)
                        {
                            if (!c.IsEmpty)
                            {
                                availableCommonAdditionalChannelsAndBrakeTrigger.Add(c);
                            }
                        }
                    }
                    // Sorting happens before the brake trigger entry is inserted, so that entry
                    // always stays first.
                    availableCommonAdditionalChannelsAndBrakeTrigger.Sort();
                    // A synthetic channel with an empty name and the standard BrakeTrigger type is
                    // offered as the first choice alongside the parent's channels.
                    availableCommonAdditionalChannelsAndBrakeTrigger.Insert(0, new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.BrakeTrigger)));
                }
                return availableCommonAdditionalChannelsAndBrakeTrigger;
            }
        }

        /// <summary>
        /// Discards the cached channel list and notifies, so the next read of the property rebuilds
        /// it from the parent's current channels.
        /// </summary>
        internal void RefreshAvailableChannels()
        {
            availableCommonAdditionalChannelsAndBrakeTrigger = null;
            OnPropertyChanged("AvailableCommonAdditionalChannelsAndBrakeTrigger");

        }
        #endregion

        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // The single gate captured for this test is the start line, drawn as a green line;
                // its key matches StartLineGateKey.
                yield return new GateInfo(StartLineGateKey, Resources.StartLine, false, Colors.Green, false, GateInfo.GateType.Line, 2 * 10);
            }
        }

        protected override bool IncludeCentreLineDeviationChannelInTestRegion
        {
            get
            {
                // Always true, so the centre line deviation channel is included in the test
                // region.
                return true;
            }
        }

        /// <summary>
        /// Checks run in order and the first failure is returned: a usable start trigger, then
        /// microphone 1, then RPM, then the minimum start line offset. The other channels are not
        /// required here.
        /// </summary>
        protected override string ValidateOnConfigurationChange()
        {
            // StartOn fails when it is null, has neither gate nor channel, or holds an empty
            // channel or an empty gate.
            if (StartOn == null || ((StartOn.Gate == null && StartOn?.Channel == null) ||
                (StartOn?.Channel != null && StartOn.Channel.IsEmpty) ||
                (StartOn?.Gate != null && StartOn.Gate.IsEmpty)))
            {
                return Resources.StartOnChannelMandatory;
            }
            if (MicrophoneChannel1 == null || MicrophoneChannel1.IsEmpty)
            {
                return Resources.MicrophoneChannelMandatory;
            }
            if (RPMChannel == null || RPMChannel.IsEmpty)
            {
                return Resources.RPMChannelMandatory;
            }
            // Compared in metres because startLineOffset is stored in metres, independent of the
            // display unit.
            if (startLineOffset < MinimumOffsetDistanceInMetre)
            {
                // The minimum is converted twice with different formatting scopes; if the two
                // strings differ, rounding has altered the displayed value.
                var valueInDisplayedUnitStartOnFirstNumberFormatting = CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance, useNumberFormattingOnEntire : true);
                var valueInDisplayedUnitNumberFormattingOnlyOnFrontPart = CommonFunctions.Instance.ConvertToUserUnit(MinimumOffsetDistanceInMetre, ParameterUnitType.Distance, useNumberFormattingOnEntire: false);
                if (valueInDisplayedUnitNumberFormattingOnlyOnFrontPart != valueInDisplayedUnitStartOnFirstNumberFormatting)
                {
                    //Very rare but this might sometime lead to formatting rounding precision so adding one to last number to be done
                    valueInDisplayedUnitNumberFormattingOnlyOnFrontPart += 1 / Math.Pow(10, (FormatOptions.Instance.Distance as FormatOption).DecimalPlaces);
                }
                // The message is filled with the adjusted minimum and the localised name of the
                // user's distance unit.
                return string.Format(Resources.StartLineOffsetValidation, valueInDisplayedUnitNumberFormattingOnlyOnFrontPart, FormatOptions.Instance.Distance.Units.LocalisedString());
            }
            // Reached only when all local checks pass, so base validation never runs while a local
            // rule fails.
            return base.ValidateOnConfigurationChange();
        }

        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            // A gate counts as used when its key matches a non-empty StartOn gate or a non-empty
            // second gate; empty gates never match.
            return (startOn != null && startOn.Gate != null && !startOn.Gate.IsEmpty && startOn.Gate.Key == gateSetting.Key) ||
                (StartOn2 != null && !startOn2.IsEmpty && startOn2.Key == gateSetting.Key);
        }
        /// <summary>
        /// Base handling runs first, then the second-gate cache is dropped so the newly marked gate
        /// can appear in the list.
        /// </summary>
        protected override void GateMarked(string GateKey)
        {
            base.GateMarked(GateKey);
            startOn2GatesAvailable = null;
            OnPropertyChanged("StartOn2GatesAvailable");//Available gates should be raised before StartOn2, as the setter for UI first checks if the value is applicable.

        }
        protected override void GateRemoved(string GateKey)
        {
            // After the base removes the gate, the cache is dropped so the removed gate disappears
            // from the second-gate choices on the next read.
            base.GateRemoved(GateKey);
            startOn2GatesAvailable = null;
            OnPropertyChanged("StartOn2GatesAvailable");
        }
        protected override void GateRenamed(string GateKey)
        {
            // Base handling runs first, then the cache is dropped so the list is rebuilt with the
            // gate's new details.
            base.GateRenamed(GateKey);
            startOn2GatesAvailable = null;
            OnPropertyChanged("StartOn2GatesAvailable");
        }
    }
}

/*
 * Holds the persisted start and end conditions of an acceleration test: a start channel or gate
 * with a threshold value, and an end condition that is a speed, a distance or a rolling stop.
 * Values are kept in base units in DataMember fields, while EndConditionValue and StartValue
 * convert to and from the user's display units through the unit converters or the base class
 * conversion helpers. Setters also raise change notifications for dependent properties such as
 * EndConditionValue and EndConditionMinimumValue, so bound views refresh together. On
 * deserialisation, data lacking both start channel fields is migrated as an older format, and
 * HeadingWithParameters builds the report heading from the current conditions.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.AccelerationTest
{
    [DataContract]
    public class AccelSettings : SettingsBase
    {
        #region fields
        /// <summary>
        /// Static converters shared by every settings object, used by EndConditionValue to move
        /// between the stored base units and the user's display units.
        /// </summary>
        private static SpeedUnitConverter speedConverter = new SpeedUnitConverter();
        private static DistanceUnitConverter distanceConverter = new DistanceUnitConverter();

        [DataMember]
        TestConditionType endConditionType;
        /// <summary>
        /// Caption cache for the end condition choices; it is not a DataMember, so it is built on
        /// first read and cleared again by OnRefreshUnits.
        /// </summary>
        Dictionary<TestConditionType, string> endConditionTypes;
        [DataMember]
        double endDistance;
        [DataMember]
        double endSpeed;
        [DataMember]
        private double startSpeed;
        [DataMember]
        ChannelInfo startChannel;
        [DataMember]
        private ChannelOrGate startChannelOrGate;
        [DataMember]
        private double startValue;
        [DataMember]
        bool oneFtRollOut = false;
        #endregion fields

        #region ctor
        public AccelSettings()
        {
            // The default end speed of 60 is stored in the base unit, not in the user's display
            // unit.
            this.endSpeed = 60;

            // Assigned through the property rather than the field, so the notifications fire
            // whenever Speed differs from the field's initial value.
            this.EndConditionType = TestConditionType.Speed;
        }
        #endregion ctor

        protected override void Initialise()
        {
            base.Initialise();

            // A settings object with no start channel and no start channel-or-gate gets the
            // default km/h speed channel as its start; a loaded one keeps its own.
            if (this.startChannel == null && this.startChannelOrGate == null)
            {
                this.startChannelOrGate = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed)));
            }
        }

        #region public properties

        #region End Condition

        public double EndConditionMinimumValue
        {
            get
            {
                // With a Speed end condition the lowest allowed end value is the start speed;
                // distance and rolling stop ends have a minimum of 0.
                if (endConditionType == TestConditionType.Speed)
                    return this.StartSpeed;

                return 0;
            }
        }

        public TestConditionType EndConditionType
        {
            get
            {
                return this.endConditionType;
            }
            set
            {
                // Only a real change raises notifications, and EndConditionValue and
                // EndConditionMinimumValue are notified too because both depend on the condition
                // type.
                if (this.endConditionType != value)
                {
                    this.endConditionType = value;

                    this.OnPropertyChanged("EndConditionType");
                    this.OnPropertyChanged("EndConditionValue");
                    this.OnPropertyChanged("EndConditionMinimumValue");
                }
            }
        }

        public Dictionary<TestConditionType, string> EndConditionTypes
        {
            get
            {
                // Speed and Distance captions carry the unit currently chosen in FormatOptions in
                // brackets; RollingStop has no unit. The map stays as built until a unit refresh
                // clears it.
                if (this.endConditionTypes == null)
                    { this.endConditionTypes = new Dictionary<TestConditionType, string>(); this.endConditionTypes.Add(TestConditionType.Speed, TestConditionType.Speed.LocalisedString() + " (" + FormatOptions.Instance.Speed.Units.LocalisedString() + ")");
    this.endConditionTypes.Add(TestConditionType.Distance, TestConditionType.Distance.LocalisedString() + " (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")");
this.endConditionTypes.Add(TestConditionType.RollingStop, TestConditionType.RollingStop.LocalisedString()); }

                return this.endConditionTypes;
            }
        }

        public double EndConditionValue
        {
            get
            {
                // Converts the stored base-unit end distance or end speed to display units;
                // RollingStop shares the end speed. Any other condition type reads 0.
                if (endConditionType == TestConditionType.Distance)
                    return (double)distanceConverter.Convert(this.EndDistance, null, null, null);
                else if (endConditionType == TestConditionType.Speed || endConditionType == TestConditionType.RollingStop)
                    return (double)speedConverter.Convert(this.EndSpeed, null, null, null);

                return 0;
            }
            set
            {
                // Converts back to base units and stores through EndDistance or EndSpeed so their
                // notifications fire; any other condition type leaves both values untouched.
                if (endConditionType == TestConditionType.Distance)
                    this.EndDistance = (double)distanceConverter.ConvertBack(value, null, null, null);
                else if (endConditionType == TestConditionType.Speed || endConditionType == TestConditionType.RollingStop)
                    this.EndSpeed = (double)speedConverter.ConvertBack(value, null, null, null);
            }
        }

        #endregion End Condition

        public bool OneFtRollOut
        {
            get
            {
                return this.oneFtRollOut;
            }
            set
            {
                // Toggling roll-out resets the start to the default speed channel with a start
                // value of 0, discarding any chosen channel, gate or threshold. The channel is set
                // first so the StartValue setter converts with the speed channel and copies the
                // result into StartSpeed.
                if (this.oneFtRollOut != value)
                {
                    this.oneFtRollOut = value;
                    this.OnPropertyChanged("OneFtRollOut");
                    this.StartChannelOrGate = new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed)));
                    this.StartValue = 0;
                }
            }
        }

        #region End Condition

        [UnitType(ParameterUnitType.Distance)]
        public double EndDistance
        {
            get
            {
                return this.endDistance;
            }

            set
            {
                // Notifies on every assignment, changed or not, and also notifies
                // EndConditionValue, which shows this value in display units.
                this.endDistance = value;
                this.OnPropertyChanged("EndDistance");
                this.OnPropertyChanged("EndConditionValue");
            }
        }

        [UnitType(ParameterUnitType.Speed)]
        public double EndSpeed
        {
            get
            {
                return this.endSpeed;
            }

            set
            {
                this.endSpeed = value;
                this.OnPropertyChanged("EndSpeed");
                this.OnPropertyChanged("EndConditionValue");
            }
        }
        #endregion End Condition

        #region Start Condition
        [UnitType(ParameterUnitType.Speed)]
        public double StartSpeed
        {
            get
            {
                return startSpeed;
            }
            set
            {
                // EndConditionMinimumValue is notified as well because it returns this value when
                // the end condition is Speed.
                startSpeed = value;

                this.OnPropertyChanged("StartSpeed");
                this.OnPropertyChanged("EndConditionMinimumValue");
            }
        }

        /// <summary>
        /// The raw stored threshold in the start channel's base unit, with no display conversion,
        /// for use inside this assembly.
        /// </summary>
        internal double StartValueInBaseUnit
        {
            get
            {
                return this.startValue;
            }
        }

        public double StartValue
        {
            get
            {
                // The null-conditional operators pass null to the conversion helper when there is
                // no start channel-or-gate or it has no channel.
                return this.ConvertToUserUnit(this.startValue, this.StartChannelOrGate?.Channel);
            }
            set
            {
                // The value is stored in base units, converted with the current start channel, so
                // the channel should be set before the value.
                this.startValue = this.ConvertToBaseUnit(value, this.StartChannelOrGate?.Channel);
                this.OnPropertyChanged("StartValue");

                // Only a start on the standard speed channel feeds StartSpeed, with the base-unit
                // value; any other channel, a gate or no start sets it to 0, which makes
                // EndConditionMinimumValue 0.
                if (this.StartChannelOrGate?.Channel?.StandardChannel == VBoxChannel.Speed)
                    this.StartSpeed = this.startValue;
                else
                    this.StartSpeed = 0;
            }
        }

        /// <summary>
        /// Legacy single-channel start, kept as a DataMember so older data still loads;
        /// OnDeserialized wraps it into a ChannelOrGate.
        /// </summary>
        [Obsolete("Please use StartChannelOrGate")]
        public ChannelInfo StartChannel
        {
            get
            {
                return this.startChannel;
            }

            set
            {
                if (this.startChannel != value)
                {
                    this.startChannel = value;
                    this.OnPropertyChanged("StartChannel");
                }
            }
        }

        public ChannelOrGate StartChannelOrGate
        {
            get
            {
                return startChannelOrGate;
            }

            set
            {
                // An equal value returns early with no notifications; StartChannelNeedValue is
                // notified on change because it depends on the kind of start.
                if (value.Equals(this.startChannelOrGate))
                    return;

                this.startChannelOrGate = value;
                this.OnPropertyChanged("StartChannelOrGate");
                this.OnPropertyChanged("StartChannelNeedValue");
            }
        }

        public bool StartChannelNeedValue
        {
            get
            {
                // A threshold is needed only for a start channel other than the stand-status
                // channel; a gate, a stand-status channel or no start needs none.
                return startChannelOrGate != null && startChannelOrGate.IsChannel() && startChannelOrGate.Channel.StandardChannel2 != VBoxChannel2.StandStatus;
            }
        }

        internal void SetStartSpeedFromPersistance(double newStartSpeed)
        {
            // This function is only needed for deserialising files saved by the old BETA version of the plugin where Speed was set byt start channel instead of start value
            this.StartChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
            // Writes the field directly instead of using the StartValue setter, so the saved speed
            // skips unit conversion and is kept as is.
            this.startValue = newStartSpeed;
            this.OnPropertyChanged("StartValue");
            this.StartSpeed = newStartSpeed;
        }

        protected override void OnRefreshUnits()
        {
            base.OnRefreshUnits();

            // Clearing the cache makes the next read of EndConditionTypes rebuild its captions
            // with the new units; StartValue is notified because its display conversion changes.
            this.endConditionTypes = null;
            this.OnPropertyChanged("StartValue");
            this.OnPropertyChanged("EndConditionTypes");
            this.OnPropertyChanged("EndConditionType");
        }
        #endregion Start Condition

        protected override void OnDeserialized(StreamingContext context)
        {
            // A missing start channel and start channel-or-gate in the loaded data is treated as
            // the older format, where only a start speed was saved. It is read before the base
            // initialisation gives such settings the default start channel.
            bool olderFormat = this.startChannel == null && this.startChannelOrGate == null;
            base.OnDeserialized(context);
            if (olderFormat)
            {
                this.SetStartSpeedFromPersistance(this.startSpeed);
            }

            // Loaded data that still has no channel-or-gate here gets one wrapping the legacy
            // start channel.
            if (this.startChannelOrGate == null)
                this.startChannelOrGate = new ChannelOrGate(this.startChannel);
        }

        #endregion
        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            // Only the start condition can refer to a gate, so a gate counts as used when its Key
            // matches the start gate's Key.
            return StartChannelOrGate?.Gate?.Key == gateSetting.Key;
        }

        [NoSnapShot]
        public List<IChannelDropDownItem> AvailableChannelsToStart
        {
            get
            {
                // Joins the trigger channels and gates with the uncategorised channels, each
                // wrapped as a ChannelOrGate, and Union drops entries that ChannelOrGate equality
                // treats as duplicates.
                var allChannels = AvailableTriggerChannelsAndGates.Cast<ChannelOrGate>().Union(this.AvailableUnCategorisedChannels.Cast<ChannelInfo>().Select(c => new ChannelOrGate(c)))
                    .ToList();
                allChannels.Add(new ChannelOrGate(new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed))));
                // The default speed channel is appended so it can always be picked; the result
                // lists channels first and gates after, and null entries are dropped from the
                // channel part.
                return allChannels.Where(c => c?.IsChannel() ?? false).Union(allChannels.Where(g => g.Gate != null)).Cast<IChannelDropDownItem>().ToList();
            }
        }

        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // Returns null when there is neither a start channel nor a start gate to describe.
                if (this.startChannelOrGate == null || (this.startChannelOrGate.Channel == null && this.startChannelOrGate.Gate == null))
                    return null;

                // A gate start gets the None unit type; a channel start takes its channel's unit
                // type, or null when the channel is missing.
                ParameterUnitType? unitType = this.startChannelOrGate.Gate == null ? this.startChannelOrGate.Channel?.Channel.GetUnitTypeForChannel() : ParameterUnitType.None;

                HeadingTitle.TitleElemment startValueElement = new HeadingTitle.TitleElemment();
                if (this.startChannelOrGate?.Gate != null)
                {
                    startValueElement.Text = this.startChannelOrGate.Description;
                    startValueElement.FixedUnit = string.Empty;
                }
                else if (this.oneFtRollOut)
                {
                    startValueElement.Text = Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources.OneFtrollout;
                    startValueElement.FixedUnit = string.Empty;
                }
                else if (unitType == ParameterUnitType.None || unitType == ParameterUnitType.IntegerDataWithoutUnit)
                {
                    startValueElement.Text = $"{this.startChannelOrGate.Channel?.CaptionWithoutUnits}={this.startValue}";
                    startValueElement.FixedUnit = string.Empty;
                }
                else
                {
                    startValueElement = new HeadingTitle.TitleElemment { Value = this.startValue, UnitType = unitType.GetValueOrDefault() };
                }


                // Speed ends use heading 1 with the end speed and Distance ends use heading 2 with
                // the end distance; any other type, rolling stop included, uses heading 3 with
                // only the start element.
                if (this.endConditionType == TestConditionType.Speed)
                {
                    return new HeadingTitle(Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources.AccelTestHeading1,
                        new List<HeadingTitle.TitleElemment>()
                        {
                            startValueElement,
                            new HeadingTitle.TitleElemment { Value = this.endSpeed, UnitType = ParameterUnitType.Speed }
                        });
                }
                else if (this.endConditionType == TestConditionType.Distance)
                {
                    return new HeadingTitle(Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources.AccelTestHeading2,
                        new List<HeadingTitle.TitleElemment>()
                        {
                            startValueElement,
                            new HeadingTitle.TitleElemment { Value = this.endDistance, UnitType = ParameterUnitType.Distance }
                        });
                }
                else
                {
                    return new HeadingTitle(Melmevo.VBOXTestSuite.AccelerationTest.Properties.Resources.AccelTestHeading3,
                        new List<HeadingTitle.TitleElemment>()
                        {
                            startValueElement
                        });
                }
            }
        }
    }
}

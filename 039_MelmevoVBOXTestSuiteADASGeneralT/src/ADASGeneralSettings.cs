/*
 * Holds the configuration for an ADAS general test run, marked for data contract serialization. It
 * covers a start trigger (channel, threshold, direction) with a minimum speed, an end trigger with
 * a delay, and a list of pass conditions. Thresholds are stored in the channel's base unit and
 * converted to and from the user's unit only through the public value properties.
 * ADASGeneralTestCondition reads the internal base-unit fields directly when it builds its
 * conditions. Changing a trigger channel resets that trigger's threshold to zero. Two validation
 * overrides report the first problem found as a message, and the heading and AsString members turn
 * the settings into display text.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    /// <summary>
    /// The settings for the ADAS general test.
    /// </summary>
    [DataContract]
    public class ADASGeneralSettings : SettingsBase
    {
        /// <summary>
        /// Compared directly against the standard Speed channel in
        /// ADASGeneralTestCondition.StartCondition. Unlike the trigger values, it passes through no
        /// unit conversion.
        /// </summary>
        [DataMember]
        private double minimumSpeed;

        [DataMember]
        private ChannelInfo startConditionTriggerChannel;

        /// <summary>
        /// Held in the start channel's base unit. It is internal so ADASGeneralTestCondition can
        /// use the raw value and skip the user-unit conversion done by StartConditionTriggerValue.
        /// </summary>
        [DataMember]
        internal double startConditionTriggerValue;

        [DataMember]
        private System.Boolean startConditionIncreasingTriggerMode = true;

        /// <summary>
        /// Nothing in this class keeps this opposite to the increasing flag. The conditions and the
        /// heading text read only the increasing flag to pick a direction.
        /// </summary>
        [DataMember]
        private bool startConditionDecreasingTriggerMode;

        [DataMember]
        private ChannelInfo endConditionTriggerChannel;

        /// <summary>
        /// This field has no DataMember attribute, so it is not part of the data contract. It is
        /// only reached through PreviousEndConditionTriggerChannel, which stores whatever it is
        /// given.
        /// </summary>
        private ChannelInfo previousEndConditionTriggerChannel;

        /// <summary>
        /// Held in the end channel's base unit and internal for the same reason as
        /// startConditionTriggerValue.
        /// </summary>
        [DataMember]
        internal double endConditionTriggerValue;

        [DataMember]
        private bool endConditionIncreasingTriggerMode;

        [DataMember]
        private bool endConditionDecreasingTriggerMode = true;

        /// <summary>
        /// Becomes DelayBeforeRaisingCondition on the end TestCondition. The setter rounds it to
        /// three decimals.
        /// </summary>
        [DataMember]
        private double endConditionDelay;

        /// <summary>
        /// Checked by ValidateOnConfigurationChange for a missing channel, a duplicate channel, the
        /// min/max range and the threshold order. Each entry then becomes out-of-band tests in the
        /// condition class.
        /// </summary>
        [DataMember]
        private ObservableCollection<PassCondition> adasPassConditions = new ObservableCollection<PassCondition>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ADASGeneralSettings"/> class.
        /// </summary>
        public ADASGeneralSettings()
        {
            // Defaults: start when latitude rises to 1, end when speed falls to 0. The values go
            // straight into the base-unit fields, so they are neither converted nor announced
            // through change notification.
            this.startConditionTriggerChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Latitude), null);
            this.startConditionIncreasingTriggerMode = true;
            this.startConditionDecreasingTriggerMode = false;
            this.startConditionTriggerValue = 1;
            this.endConditionTriggerChannel = new ChannelInfo(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), null);
            this.endConditionIncreasingTriggerMode = false;
            this.endConditionDecreasingTriggerMode = true;
            this.endConditionTriggerValue = 0;
        }

        /// <summary>
        /// Gets or sets the minimum speed.
        /// </summary>
        public double MinimumSpeed
        {
            get
            {
                return minimumSpeed;
            }

            set
            {
                minimumSpeed = value;
            }
        }

        /// <summary>
        /// Gets or sets the start trigger channel.
        /// </summary>
        public ChannelInfo StartConditionTriggerChannel
        {
            get
            {
                return this.startConditionTriggerChannel;
            }

            set
            {
                // Assigning the same instance does nothing, so no notifications are raised.
                if (this.startConditionTriggerChannel == value)
                {
                    return;
                }

                // A null value is ignored, so this setter never clears the channel and the
                // previous one stays selected.
                if (value != null)
                {
                    this.startConditionTriggerChannel = value;
                    this.OnPropertyChanged("StartConditionTriggerChannel", false);
                    // A threshold chosen for the old channel has no meaning in the new channel's
                    // unit. It is therefore reset to 0 (base unit), and the value property is
                    // announced so the UI reads it again.
                    this.startConditionTriggerValue = 0;
                    this.OnPropertyChanged("StartConditionTriggerValue", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the start trigger value.
        /// </summary>
        public double StartConditionTriggerValue
        {
            get
            {
                // Reads convert base to user unit and writes convert user to base unit. The field
                // therefore always holds the base unit while the UI works in the user's unit.
                return this.ConvertToUserUnit(this.startConditionTriggerValue, this.startConditionTriggerChannel, 1);
            }

            set
            {
                this.startConditionTriggerValue = this.ConvertToBaseUnit(value, this.startConditionTriggerChannel, 1);
                this.OnPropertyChanged("StartConditionTriggerValue", false);
            }
        }

        /// <summary>
        /// Gets or sets the start mode Is increasing or not.
        /// </summary>
        public bool StartConditionIncreasingTriggerMode
        {
            get
            {
                return this.startConditionIncreasingTriggerMode;
            }

            set
            {
                // Notification is raised only on a real change, so setting the current value again
                // is silent.
                if (this.startConditionIncreasingTriggerMode != value)
                {
                    this.startConditionIncreasingTriggerMode = value;
                    this.OnPropertyChanged("StartConditionIncreasingTriggerMode", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the start mode Is decreasing or not.
        /// </summary>
        public bool StartConditionDecreasingTriggerMode
        {
            get
            {
                return this.startConditionDecreasingTriggerMode;
            }

            set
            {
                if (this.startConditionDecreasingTriggerMode != value)
                {
                    this.startConditionDecreasingTriggerMode = value;
                    this.OnPropertyChanged("StartConditionDecreasingTriggerMode", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the end trigger channel.
        /// </summary>
        public ChannelInfo EndConditionTriggerChannel
        {
            get
            {
                return this.endConditionTriggerChannel;
            }

            set
            {
                if (this.endConditionTriggerChannel == value)
                {
                    return;
                }

                if (value != null)
                {
                    this.endConditionTriggerChannel = value;
                    this.OnPropertyChanged("EndConditionTriggerChannel", false);
                    this.endConditionTriggerValue = 0;

                    this.OnPropertyChanged("EndConditionTriggerValue", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the previous channel that was selected.
        /// </summary>
        public ChannelInfo PreviousEndConditionTriggerChannel
        {
            get
            {
                // Nothing in this class reads the previous end channel. It is kept only for
                // callers through this property.
                return previousEndConditionTriggerChannel;
            }

            set
            {
                previousEndConditionTriggerChannel = value;
            }
        }

        /// <summary>
        /// Gets or sets the end trigger value.
        /// </summary>
        public double EndConditionTriggerValue
        {
            get
            {
                // Same base/user unit round trip as the start value, using the end channel.
                return this.ConvertToUserUnit(this.endConditionTriggerValue, this.endConditionTriggerChannel, 1);
            }

            set
            {
                this.endConditionTriggerValue = this.ConvertToBaseUnit(value, this.endConditionTriggerChannel, 1);
                this.OnPropertyChanged("EndConditionTriggerValue", false);
            }
        }

        /// <summary>
        /// Gets or sets the end mode Is increasing or not.
        /// </summary>
        public bool EndConditionIncreasingTriggerMode
        {
            get
            {
                return endConditionIncreasingTriggerMode;
            }

            set
            {
                if (endConditionIncreasingTriggerMode != value)
                {
                    endConditionIncreasingTriggerMode = value;
                    this.OnPropertyChanged("EndConditionIncreasingTriggerMode", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the end mode Is decreasing or not.
        /// </summary>
        public bool EndConditionDecreasingTriggerMode
        {
            get
            {
                return this.endConditionDecreasingTriggerMode;
            }

            set
            {
                if (this.endConditionDecreasingTriggerMode != value)
                {
                    this.endConditionDecreasingTriggerMode = value;
                    this.OnPropertyChanged("EndConditionDecreasingTriggerMode", false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the end delay.
        /// </summary>
        public double EndConditionDelay
        {
            get
            {
                return endConditionDelay;
            }

            set
            {
                if (endConditionDelay != value)
                {
                    // The stored value is rounded to three decimals; for example, 1.23456 is
                    // stored as 1.235.
                    endConditionDelay = Math.Round(value, 3);
                    this.OnPropertyChanged("EndConditionDelay", false);
                    // A delay change also affects the parent's AvailableAggregateModes, so the
                    // parent is told to raise that notification. Parent must be set before the
                    // delay changes.
                    this.Parent.RaisePropertyChangeFromOutside("AvailableAggregateModes");
                }
            }
        }

        /// <summary>
        /// Gets the ADAS Pass Conditions.
        /// </summary>
        public ObservableCollection<PassCondition> ADASPassConditions
        {
            // There is no setter; the collection instance stays the same, and callers add or
            // remove pass conditions in place.
            get { return this.adasPassConditions; }
        }

        /// <summary>
        /// Gets start trigger value as string.
        /// </summary>
        public string StartTriggerValueAsString
        {
            get
            {
                // Hands the base-unit field, not the converted property, together with the channel
                // to the shared formatter.
                return CommonFunctions.Instance.GetFormattedValue(this.startConditionTriggerValue, this.startConditionTriggerChannel);
            }
        }

        /// <summary>
        /// Gets a value indicating whether start trigger channel caption.
        /// </summary>
        public string StartTriggerChannelCaption
        {
            get
            {
                // Lower-cased so the caption can sit inside the heading sentence.
                return this.startConditionTriggerChannel.CaptionWithoutUnits.ToLower();
            }
        }

        /// <summary>
        /// Gets a value indicating whether start trigger channel mode.
        /// </summary>
        public string StartTriggerChannelMode
        {
            get
            {
                // Any state with the increasing flag false reads as "decreases", whatever the
                // decreasing flag holds.
                if (!this.StartConditionIncreasingTriggerMode)
                {
                    return Properties.Resources.Decreases.ToLower();
                }

                return Properties.Resources.Increases.ToLower();
            }
        }

        /// <summary>
        /// Gets end trigger value as string.
        /// </summary>
        public string EndTriggerValueAsString
        {
            get
            {
                return CommonFunctions.Instance.GetFormattedValue(this.endConditionTriggerValue, this.endConditionTriggerChannel);
            }
        }

        /// <summary>
        /// Gets a value indicating whether end trigger channel caption.
        /// </summary>
        public string EndTriggerChannelCaption
        {
            get
            {
                return endConditionTriggerChannel.CaptionWithoutUnits.ToLower();
            }
        }

        /// <summary>
        /// Gets a value indicating whether end trigger channel mode.
        /// </summary>
        public string EndTriggerChannelMode
        {
            get
            {
                if (!this.EndConditionIncreasingTriggerMode)
                {
                    return Properties.Resources.Decreases.ToLower();
                }

                return Properties.Resources.Increases.ToLower();
            }
        }

        /// <summary>
        /// Gets end delay value as string.
        /// </summary>
        public string EndDelayValueAsString
        {
            get
            {
                // Formatted with the default ToString, so a delay of 2 appears as "2" and 0.5 as
                // "0.5".
                return this.endConditionDelay.ToString();
            }
        }

        /// <summary>
        /// Gets Heading with parameters.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // Builds seven elements in a fixed order: start caption, start direction, start
                // threshold, end caption, end direction, end threshold and delay. Threshold
                // elements carry the base-unit value with the channel's unit type and integer flag
                // rather than preformatted text.
                return new HeadingTitle(Properties.Resources.ADASGeneralTestHeading, new List<HeadingTitle.TitleElemment>()
                {
                    new HeadingTitle.TitleElemment() { Text = this.StartTriggerChannelCaption },
                    new HeadingTitle.TitleElemment() { Text = this.StartTriggerChannelMode },
                    new HeadingTitle.TitleElemment() { Value = this.startConditionTriggerValue, UnitType = this.StartConditionTriggerChannel.Channel.GetUnitTypeForChannel(), IsInteger = this.StartConditionTriggerChannel.Channel.IsIntegerChannel() },
                    new HeadingTitle.TitleElemment() { Text = this.EndTriggerChannelCaption },
                    new HeadingTitle.TitleElemment() { Text = this.EndTriggerChannelMode },
                    new HeadingTitle.TitleElemment() { Value = this.endConditionTriggerValue, UnitType = this.EndConditionTriggerChannel.Channel.GetUnitTypeForChannel(), IsInteger = this.EndConditionTriggerChannel.Channel.IsIntegerChannel() },
                    new HeadingTitle.TitleElemment() { Text = this.EndDelayValueAsString },
                });
            }
        }

        /// <summary>
        /// Validates on configuration change.
        /// </summary>
        /// <returns>returns string.</returns>
        protected override string ValidateOnConfigurationChange()
        {
            // Checks run in order and return the first failure, so the message shown depends on
            // that order.
            if (this.StartConditionTriggerChannel == null)
            {
                return string.Format(Properties.Resources.PleaseEnterMessage, Properties.Resources.StartCondition + " " + Properties.Resources.TriggerChannel);
            }

            if (this.endConditionTriggerChannel == null)
            {
                return string.Format(Properties.Resources.PleaseEnterMessage, Properties.Resources.EndCondition + " " + Properties.Resources.TriggerChannel);
            }

            if (adasPassConditions != null)
            {
                // Every pass condition needs a channel; this runs before the duplicate check,
                // which groups by channel.
                if (adasPassConditions.Any(c => c.Channel == null))
                {
                    return Properties.Resources.PassConditionChannelMandatoryValidationMessage;
                }
            }

            if (adasPassConditions != null)
            {
                // Grouping uses ChannelInfo equality, and the message names the first channel that
                // appears more than once.
                if (adasPassConditions.GroupBy(c => c.Channel).Any(f => f.Count() > 1))
                {
                    var channelInfo = adasPassConditions.GroupBy(c => c.Channel).First(f => f.Count() > 1);
                    return string.Format(Properties.Resources.PassConditionChannelDuplicateValidationMessage, channelInfo.Key.CaptionWithoutUnits);
                }
            }

            if (adasPassConditions != null)
            {
                // Max must be strictly greater than min: min 10 with max 10 fails, while min 10
                // with max 11 passes.
                if (adasPassConditions.Any(c => c.MaxValue <= c.MinValue))
                {
                    return Properties.Resources.PassConditionsRangeValidation;
                }
            }

            if (adasPassConditions != null)
            {
                // Equal thresholds are allowed: low 5 with high 5 passes, while low 6 with high 5
                // fails.
                if (adasPassConditions.Any(c => c.ThresholdHigh < c.ThresholdLow))
                {
                    return Properties.Resources.PassConditionsThresholdValidation;
                }
            }

                // An empty string means the configuration is valid.
                return string.Empty;
        }

        /// <summary>
        /// Validates the data.
        /// </summary>
        /// <param name="availableChannelsFromData">The available channels from data.</param>
        /// <returns>returns string.</returns>
        protected override string ValidateData(List<MelmevoChannel> availableChannelsFromData)
        {
            // `&&` binds tighter than `||`, so each null-guarded channel is its own alternative.
            // Any start, end or pass-condition channel missing from the loaded data fails the
            // whole check.
            if (this.StartConditionTriggerChannel != null && !availableChannelsFromData.Any(c => c.Equals(this.StartConditionTriggerChannel.Channel)) ||
                this.EndConditionTriggerChannel != null && !availableChannelsFromData.Any(c => c.Equals(this.EndConditionTriggerChannel.Channel)) || (this.ADASPassConditions != null && this.ADASPassConditions.Any(d => !availableChannelsFromData.Any(c => c.Equals(d.Channel.Channel)))))
            {
                return PluginBase.Properties.Resources.ChannelsNotAvailableForTestValidationMessage;
            }

            // null when every configured channel is present in the data.
            return null;
        }
    }
}

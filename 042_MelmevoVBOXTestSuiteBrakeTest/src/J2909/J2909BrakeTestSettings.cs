using System.Collections.Generic;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    /// <summary>
    /// Brake test data settings for J2909 brake test.
    /// </summary>
    [DataContract]
    public class J2909BrakeTestSettings : BrakeTestSettingsBase
    {
        /// <summary>
        /// Appended to a channel name to form the name of its rate-of-change counterpart, so it
        /// must match whatever name the derived channel is registered under.
        /// </summary>
        internal const string RateChangeChannelNameSuffix = "_rate";

        /// <summary>
        /// Gets or sets the channel selected for "Brake + Trigger Pressed?" of the brake force channel.
        /// </summary>
        [DataMember]
        private ChannelInfo startOn;

        /// <summary>
        /// Whether the selected start channel is the brake trigger channel.
        /// </summary>
        private bool isBrakeTriggerChannel;

        /// <summary>
        /// Gets or sets the fl brake temp channel.
        /// </summary>
        [DataMember]
        private ChannelInfo flBrakeTempChannel;

        /// <summary>
        /// Gets or sets the fr brake temp channel.
        /// </summary>
        [DataMember]
        private ChannelInfo frBrakeTempChannel;

        /// <summary>
        /// Gets or sets the rl brake temp channel.
        /// </summary>
        [DataMember]
        private ChannelInfo rlBrakeTempChannel;

        /// <summary>
        /// Gets or sets the rr brake temp channel.
        /// </summary>
        [DataMember]
        private ChannelInfo rrBrakeTempChannel;

        /// <summary>
        /// Gets or sets the speed for the test to trigger when the speed rises above it. This is distinct from the StartSpeed value
        /// </summary>
        [DataMember]
        private double minimumTriggerSpeed;

        /// <summary>
        /// Gets or sets whether the brake force channel zeroes before the main data collection.
        /// </summary>
        [DataMember]
        private bool zerosBrakeForceChannel;

        /// <summary>
        /// Gets or sets the corrected distance start speed.
        /// </summary>
        [DataMember]
        private double correctedDistanceStartSpeed;

        private List<IChannelDropDownItem> uncategorisedChannelWithBreakTriggerAtLast;

        /// <summary>
        /// Both speeds default to 100. Deserialisation under DataContract skips constructors, so
        /// these defaults apply only to newly created settings.
        /// </summary>
        public J2909BrakeTestSettings()
        {
            this.correctedDistanceStartSpeed = 100.0;
            this.minimumTriggerSpeed = 100.0;
        }

        /// <summary>
        /// Gets the heading title with parameter values to be shown in the excel file created at the end of the test
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // The single heading parameter is always 0 in KPA. It does not reflect any setting
                // held in this class.
                var titleElmList = new List<HeadingTitle.TitleElemment> { new HeadingTitle.TitleElemment { Value = 0, UnitType = ParameterUnitType.Pressure } };
                return new HeadingTitle(Resources.J2909BrakeTestHeaderText, titleElmList);
            }
        }

        protected override void CheckMFDD()
        {
            // The J2909 test does not make use of the MFDD channel, since it has its own Brake Started channel which is made use of instead.
            return;
        }

        protected override string ValidateOnConfigurationChange()
        {
            // A brake force or trigger channel is required, and an empty ChannelInfo counts as not
            // selected, the same as null.
            if (this.StartOn == null || (this.StartOn.IsEmpty))
            {
                return Resources.BrakeForceChannelMandatory;
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the channel selected for "Brake + Trigger Pressed?" of the brake force channel.
        /// </summary>
        public ChannelInfo StartOn
        {
            get
            {
                return this.startOn;
            }

            set
            {
                // Null is ignored rather than stored, so once a channel is chosen, StartOn can
                // never be cleared back to null through this setter. Because of that, the else
                // branch below is reached only if the field was null beforehand.
                if (this.startOn != value && value != null)
                {
                    this.startOn = value;
                    this.OnPropertyChanged(nameof(this.StartOn));
                    if (startOn != null)
                    {
                        // Choosing the brake-pressed trigger forces zeroing off. Zeroing would
                        // otherwise redirect StartOnChannelToUse to an offset-calibrated channel
                        // built from this one.
                        this.IsBrakeTriggerChannel = this.startOn.StandardChannel == VBoxChannel.BrakeTrigger;
                        if (this.IsBrakeTriggerChannel)
                        {
                            // Only the true case is handled: switching back to a force channel
                            // leaves ZerosBrakeForceChannel at false, and it must be turned on
                            // again explicitly.
                            this.ZerosBrakeForceChannel = false;
                        }
                    }
                    else
                    {
                        this.IsBrakeTriggerChannel = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether brake trigger is checked
        /// </summary>
        public bool IsBrakeTriggerChannel
        {
            get
            {
                return this.isBrakeTriggerChannel;
            }

            set
            {
                if (this.isBrakeTriggerChannel != value)
                {
                    this.isBrakeTriggerChannel = value;
                    this.OnPropertyChanged(nameof(this.IsBrakeTriggerChannel));
                }
            }
        }

        public ChannelInfo StartOnChannelToUse
        {
            get
            {
                // With zeroing on, the test reads a separate channel named StartOn's name plus the
                // calibration postfix, in StartOn's units, instead of the raw channel. A new
                // ChannelInfo is built on every call, so callers should not rely on getting the
                // same reference back.
                if (this.StartOn != null && !this.StartOn.IsEmpty && this.ZerosBrakeForceChannel)
                {
                    return new ChannelInfo(new MelmevoChannel(this.StartOn.ChannelName + ContinuousAccelOffsetAverageValueCalibration.Instance.ChannelPostFix, 0, this.StartOn.Units));
                }
                else
                {
                    return this.StartOn;
                }
            }
        }

        /// <summary>
        /// Gets or sets the fl brake temp channel.
        /// </summary>
        public ChannelInfo FLBrakeTempChannel
        {
            get
            {
                return this.flBrakeTempChannel;
            }

            set
            {
                // The brake temperature channel setters all ignore null, so a channel, once set,
                // cannot be cleared through them.
                if (this.flBrakeTempChannel != value && value != null)
                {
                    this.flBrakeTempChannel = value;
                    this.OnPropertyChanged(nameof(this.FLBrakeTempChannel));
                }
            }
        }

        /// <summary>
        /// Gets or sets the fr brake temp channel.
        /// </summary>
        public ChannelInfo FRBrakeTempChannel
        {
            get
            {
                return this.frBrakeTempChannel;
            }

            set
            {
                if (this.frBrakeTempChannel != value && value != null)
                {
                    this.frBrakeTempChannel = value;
                    this.OnPropertyChanged(nameof(this.FRBrakeTempChannel));
                }
            }
        }

        /// <summary>
        /// Gets or sets the rl brake temp channel.
        /// </summary>
        public ChannelInfo RLBrakeTempChannel
        {
            get
            {
                return this.rlBrakeTempChannel;
            }

            set
            {
                if (this.rlBrakeTempChannel != value && value != null)
                {
                    this.rlBrakeTempChannel = value;
                    this.OnPropertyChanged(nameof(this.RLBrakeTempChannel));
                }
            }
        }

        /// <summary>
        /// Gets or sets the rr brake temp channel.
        /// </summary>
        public ChannelInfo RRBrakeTempChannel
        {
            get
            {
                return this.rrBrakeTempChannel;
            }

            set
            {
                if (this.rrBrakeTempChannel != value && value != null)
                {
                    this.rrBrakeTempChannel = value;
                    this.OnPropertyChanged(nameof(this.RRBrakeTempChannel));
                }
            }
        }

        /// <summary>
        /// Gets or sets the speed for the test to to trigger when the speed rises above it. This is distinct from the StartSpeed value
        /// </summary>
        public double MinimumTriggerSpeed
        {
            get
            {
                return this.minimumTriggerSpeed;
            }

            set
            {
                if (this.minimumTriggerSpeed != value)
                {
                    this.minimumTriggerSpeed = value;
                    this.OnPropertyChanged(nameof(this.MinimumTriggerSpeed));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the brake force channel zeroes before the main data collection.
        /// </summary>
        public bool ZerosBrakeForceChannel
        {
            get
            {
                return this.zerosBrakeForceChannel;
            }

            set
            {
                if (this.zerosBrakeForceChannel != value)
                {
                    this.zerosBrakeForceChannel = value;
                    this.OnPropertyChanged(nameof(this.ZerosBrakeForceChannel));
                }
            }
        }

        /// <summary>
        /// Gets or sets the corrected distance start speed.
        /// </summary>
        public double CorrectedDistanceStartSpeed
        {
            get
            {
                return this.correctedDistanceStartSpeed;
            }

            set
            {
                if (this.correctedDistanceStartSpeed != value)
                {
                    this.correctedDistanceStartSpeed = value;
                    this.OnPropertyChanged(nameof(this.CorrectedDistanceStartSpeed));
                }
            }
        }

        [NoSnapShot]
        public List<IChannelDropDownItem> UncategorisedChannelWithBreakTriggerAtLast
        {
            get
            {
                // The list is built lazily and cached. It stays stale until OnChannelsRefreshed
                // clears it.
                if (uncategorisedChannelWithBreakTriggerAtLast == null)
                {
                    uncategorisedChannelWithBreakTriggerAtLast = new List<IChannelDropDownItem>();
                    uncategorisedChannelWithBreakTriggerAtLast.AddRange(this.AvailableUnCategorisedChannels);
                    // A placeholder with an empty name, tagged as the BrakePressed standard
                    // channel, is always placed last. Selecting it is what makes
                    // IsBrakeTriggerChannel true in the StartOn setter.
                    uncategorisedChannelWithBreakTriggerAtLast.Add(new ChannelInfo(new MelmevoChannel(string.Empty, 0.00, VBoxChannel.BrakeTrigger)));
                }
                return uncategorisedChannelWithBreakTriggerAtLast;
            }
        }

        /// <summary>
        /// This method is called when the channels are refreshed on the plugin.
        /// </summary>
        protected override void OnChannelsRefreshed()
        {
            base.OnChannelsRefreshed();
            // Dropping the cache before raising the notification makes bound lists rebuild from
            // the refreshed channels.
            this.uncategorisedChannelWithBreakTriggerAtLast = null;
            this.RaisePropertyChanged(nameof(this.UncategorisedChannelWithBreakTriggerAtLast));
        }

        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            // isBrakeTriggerChannel has no DataMember, so it is restored from startOn here.
            // ZerosBrakeForceChannel is not reset, so a stored combination of both is kept as
            // loaded.
            this.IsBrakeTriggerChannel = this.startOn != null && this.startOn.StandardChannel == VBoxChannel.BrakeTrigger;
        }
    }
}

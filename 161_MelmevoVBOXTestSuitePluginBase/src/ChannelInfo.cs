/*
 * Wraps one data channel, or a plugin-defined item with no channel, for the channel organiser,
 * drop-downs, expression builder, graphs and gauges. The constructors and the Channel setter store
 * the channel. PopulateChannelCaption then derives channelName, unitType and captionWithoutUnits,
 * and Caption, Units and GraphCaption are computed from those fields. Values are formatted per
 * unit type and converted between the default unit and the unit chosen in UnitsCache. Only the
 * DataMember fields are serialized, and OnDataContractDeserialized rebuilds the channel from them.
 * Maths channels subscribe to group-change messages, and CompareTo orders items by a fixed
 * priority list, then by originalOrder.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using static Melmevo.Utilities.Extensions;
using ResourceMapper = Melmevo.Core.ResourceMapper;
using Resources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    [DataContract]
    public partial class ChannelInfo : INotifyPropertyChanged, IComparable<ChannelInfo>, IExpressionBuilderChannelItem, IChannelOrganiserItem, IChannelDropDownItem, IExpressionBuilderChannelItem2
    {
        /// <summary>
        /// Prefixed to the standard channel's enum name to build keys such as "Std_Speed", so
        /// standard-channel keys cannot clash with raw CAN channel names.
        /// </summary>
        internal const string StandardChannelKeyPrefix = "Std_";
        /// <summary>
        /// Stored as the localised standard-channel text, or the raw channel name for non-standard
        /// channels; a serialized value is what OnDataContractDeserialized uses to rebuild a
        /// non-standard channel.
        /// </summary>
        [DataMember]
        private string channelName;
        /// <summary>
        /// Filled from channel.Units only for non-standard channels. It is the fallback text for
        /// Units and is compared in Equals.
        /// </summary>
        [DataMember]
        private string canChannelUnit;
        [DataMember]
        private ParameterUnitType unitType;
        /// <summary>
        /// Not a DataMember, so after deserialization it is rebuilt from standardChannelNo,
        /// channelName, canChannelUnit, groupId and groupName.
        /// </summary>
        private MelmevoChannel channel;
        [DataMember]
        private string captionWithoutUnits;
        /// <summary>
        /// Caller-assigned position, used only as the final tiebreaker in CompareTo.
        /// </summary>
        [DataMember]
        private int originalOrder;
        /// <summary>
        /// The channel's StandardChannel cast to long. Zero makes OnDataContractDeserialized
        /// rebuild a named, non-standard channel.
        /// </summary>
        [DataMember]
        private long standardChannelNo;
        [DataMember]
        private bool definedByPlugin;
        [DataMember]
        private bool calculatedBasedOnTestResult;
        [DataMember]
        private bool calculatedAfterTestProcessing;
        /// <summary>
        /// Set only by the non-channel constructor. Non-empty makes NonChannel true and IsEmpty
        /// false.
        /// </summary>
        [DataMember]
        private string nonChannelKey;
        /// <summary>
        /// A non-empty formula makes IsMathsChannel true, which changes the unique key, group
        /// sorting, group captions and the message subscription.
        /// </summary>
        [DataMember]
        private string mathsChannelFormula;
        /// <summary>
        /// When non-empty, overrides every computed caption at the end of PopulateChannelCaption.
        /// </summary>
        [DataMember]
        private string customCaption;
        /// <summary>
        /// Re-read by RefreshCaptionAfterUICultureChange, so the custom caption follows the UI
        /// language.
        /// </summary>
        [DataMember]
        private ResourceMapper customCaptionMapper;
        /// <summary>
        /// Null when the channel has no group. SetCorrespondingMathsChannel can reset it to null.
        /// </summary>
        [DataMember]
        private int? groupId;
        [DataMember]
        private string groupName;
        /// <summary>
        /// The owning plugin's ContentID. When non-empty, ChannelWithContextId resolves a
        /// context-based channel, and group messages are filtered by it.
        /// </summary>
        [DataMember]
        private string pluginContentId;
        /// <summary>
        /// Not serialized, and not applied by any of the value methods in this class.
        /// </summary>
        private double offset;

        /// <summary>
        /// Matches a user-typed name case-insensitively, first against the raw channel name and
        /// then against Description with its unit suffix removed.
        /// </summary>
        public bool MatchesName(string userVisibleName)
        {
            if (string.IsNullOrEmpty(userVisibleName))
            {
                return false;
            }

            // First: compare against the raw channel Name (stable, not culture-dependent)
            if (Channel != null && string.Equals(Channel.Name, userVisibleName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Second: compare against Description without the bracketed units suffix
            if (!string.IsNullOrEmpty(Description))
            {
                // Description is Caption, so "Speed (km/h)" becomes the stem "Speed", which
                // matches "speed".
                var descStem = Description;
                var parenIdx = descStem.IndexOf('(');
                // The cut is at the first '(' only when it is not the first character, so a
                // description that starts with '(' is compared whole.
                if (parenIdx > 0)
                {
                    descStem = descStem.Substring(0, parenIdx).Trim();
                }

                if (string.Equals(descStem, userVisibleName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Changed through IsSelected, which raises both notifications, or through
        /// SetSelectionSilently, which raises only PropertyChanged.
        /// </summary>
        private bool isSelected;
        private double scale = 1.0;
        /// <summary>
        /// Lazily filled by the GroupName getter from the current session's channel list; they
        /// decide whether a serial-number postfix is shown.
        /// </summary>
        private bool iscanHubChannel;
        private string serialNo;

        /// <summary>
        /// Raised only by the IsSelected setter on a real change, with null event args.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Chains to the main constructor, which populates the captions, then records the three
        /// flags. It re-reads the group id from a VbbMelmevoChannel.
        /// </summary>
        public ChannelInfo(MelmevoChannel channel, bool definedByPlugin, bool calculatedAfterTestProcessing, bool calculatedBasedOnTestResult, ResourceMapper customCaptionMapper)
            : this(channel, customCaptionMapper)
        {
            this.definedByPlugin = definedByPlugin;
            this.calculatedAfterTestProcessing = calculatedAfterTestProcessing;
            this.calculatedBasedOnTestResult = calculatedBasedOnTestResult;

            if (channel is VbbMelmevoChannel vbbChannel)
            {
                this.groupId = vbbChannel.GroupId;
            }
        }

        /// <summary>
        /// The mathschannel may be null, which leaves the item a non-maths channel with a null
        /// groupId. plugin must be non-null because its ContentID is read.
        /// </summary>
        public ChannelInfo(MelmevoChannel channel, bool definedByPlugin, bool calculatedAfterTestProcessing, bool calculatedBasedOnTestResult, ResourceMapper customCaptionMapper, Settings.MathsChannel mathschannel, PluginViewModelBase plugin)
            : this(channel, definedByPlugin, calculatedAfterTestProcessing, calculatedBasedOnTestResult, customCaptionMapper)
        {
            this.SetCorrespondingMathsChannel(mathschannel, plugin);
        }

        /// <summary>
        /// Builds an item with no channel, so StandardChannel reports None. PopulateChannelCaption
        /// is never called here because it reads channel; the caption comes straight from the
        /// mapper text, which must be non-null.
        /// </summary>
        public ChannelInfo(string nonChannelKey, ResourceMapper caption, ParameterUnitType unitType)
        {
            this.nonChannelKey = nonChannelKey;
            this.customCaptionMapper = caption;
            this.captionWithoutUnits = caption.Text;
            this.unitType = unitType;
            this.definedByPlugin = true;
        }

        /// <summary>
        /// channel must be non-null. A non-empty custom caption on a VbbMelmevoChannel replaces the
        /// mapper text. PopulateChannelCaption runs last because it needs channel and customCaption
        /// to be set.
        /// </summary>
        public ChannelInfo(MelmevoChannel channel, ResourceMapper? customCaptionMapper = null)
        {
            this.channel = channel;
            IsOtherPluginChannel = channel.IsOtherPluginChannel();
            standardChannelNo = (long)channel.StandardChannel;
            this.customCaptionMapper = customCaptionMapper;
            this.customCaption = customCaptionMapper?.Text;

            if (channel is VbbMelmevoChannel vbbChannel)
            {
                this.groupId = vbbChannel.GroupId;
                this.groupName = vbbChannel.GroupName;
                if (!string.IsNullOrEmpty(vbbChannel.CustomChannelCaption))
                {
                    this.customCaption = vbbChannel.CustomChannelCaption;
                }
            }

            PopulateChannelCaption();
        }

        /// <summary>
        /// Re-reads the mapper text in the new culture, then recomputes everything. When a mapper
        /// exists, its text replaces any VBB custom caption taken in the constructor.
        /// </summary>
        internal void RefreshCaptionAfterUICultureChange()
        {
            if (this.customCaptionMapper != null)
            {
                customCaption = customCaptionMapper.Text;
            }

            PopulateChannelCaption();
        }

        /// <summary>
        /// Set by the constructor and the Channel setter, and by deserialization only for
        /// non-standard channels. GetChannelValue uses it to turn off the smoothed-channel
        /// priority.
        /// </summary>
        internal bool IsOtherPluginChannel { get; private set; }

        /// <summary>
        /// Works in two stages. First channelName comes from the localised standard channel, or
        /// from the raw name and units. Then captionWithoutUnits is taken from the first matching
        /// rule below, and a custom caption beats them all. channel must be non-null.
        /// </summary>
        internal void PopulateChannelCaption()
        {
            if (channel.StandardChannel != VBoxChannel.None)
            {
                // The combined Latitude|Longitude flag value is shown as a single position
                // channel.
                if (this.channel.StandardChannel == (VBoxChannel.Latitude | VBoxChannel.Longitude))
                {
                    this.channelName = Resources.DashboardPanel_Position;
                }
                else if ((long)this.channel.StandardChannel == 512)
                {
                    this.channelName = Resources.SmoothedLatAccChannelName;
                }
                else if ((long)this.channel.StandardChannel == 256)
                {
                    this.channelName = Resources.SmoothedLongAccChannelName;
                }
                else
                {
                    channelName = this.channel.StandardChannel.LocalisedString(false);
                }
            }
            else
            {
                // canChannelUnit is set only here, so standard channels keep whatever value it
                // already had.
                channelName = channel.Name;
                canChannelUnit = channel.Units;
            }

            // unitType drives Units, every formatting method and both unit conversions.
            unitType = channel.GetUnitTypeForChannel();
            // Replace removes every "Asc_" from the raw channel name, not just the leading one.
            if (ChannelName?.StartsWith("Asc_") == true)
            {
                captionWithoutUnits = channel.Name.Replace("Asc_", string.Empty);
            }
            else if (!string.IsNullOrEmpty(canChannelUnit) && channelName.EndsWith(" " + channel.Units, true, System.Globalization.CultureInfo.InvariantCulture))
            {
                captionWithoutUnits = channelName.Substring(0, channelName.Length - (" " + channel.Units).Length);
            }
            else if (canChannelUnit == "km/h" && channelName.EndsWith(" kmh", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                captionWithoutUnits = channelName.Substring(0, channelName.Length - 4);
            }
            else if (canChannelUnit == "kmh" && channelName.EndsWith(" km/h", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                captionWithoutUnits = channelName.Substring(0, channelName.Length - 5);
            }
            else if (ChannelName == "Elapsed time")
            {
                captionWithoutUnits = Melmevo.DataSource.Resources.CalculatedChannel_ElapsedTime;
            }
            else if (ChannelName == "Distance")
            {
                captionWithoutUnits = Melmevo.DataSource.Resources.CalculatedChannel_Distance;
            }
            else if (ChannelName == "Lateral acceleration")
            {
                captionWithoutUnits = Melmevo.DataSource.Resources.CalculatedChannel_LatAcc;
            }
            else if (ChannelName == "Longitudinal acceleration")
            {
                captionWithoutUnits = Melmevo.DataSource.Resources.CalculatedChannel_LongAcc;
            }
            else if (ChannelName == "IMU Kalman Filter Status")
            {
                // Gives "Kalman Filter Status".
                captionWithoutUnits = this.ChannelName.Replace("IMU ", string.Empty);
            }
            else if (this.ChannelName == VBoxChannel2.IMU_Driven_Row_Yaw.ToString())
            {
                captionWithoutUnits = VBoxChannel2.IMU_Driven_Row_Yaw.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.IMU_Driven_Row_Front_Accel.ToString())
            {
                captionWithoutUnits = VBoxChannel2.IMU_Driven_Row_Front_Accel.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.IMU_Driven_Longitudinal_Speed.ToString())
            {
                captionWithoutUnits = VBoxChannel2.IMU_Driven_Longitudinal_Speed.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.IMU_Driven_Row_Lateral_Accel.ToString())
            {
                captionWithoutUnits = VBoxChannel2.IMU_Driven_Row_Lateral_Accel.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.C2D_Yaw_Gyro_Mounting_Calibration_Runs_Completed.ToString())
            {
                captionWithoutUnits = VBoxChannel2.C2D_Yaw_Gyro_Mounting_Calibration_Runs_Completed.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearcher_1_StringsTracked.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearcher_1_StringsTracked.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearcher_2_StringsTracked.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearcher_2_StringsTracked.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_Paired.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_Paired.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_Control_Buttons_State.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_Control_Buttons_State.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_Control_Buttons_Changes.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_Control_Buttons_Changes.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_RTC_Y_Position.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_RTC_Y_Position.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_RTC_X_Position.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_RTC_X_Position.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_LED_Configuration.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_LED_Configuration.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_LED_Colour.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_LED_Colour.LocalisedString(false);
            }
            else if (this.ChannelName == VBoxChannel2.CSearch_Estimated_X.ToString())
            {
                captionWithoutUnits = VBoxChannel2.CSearch_Estimated_X.LocalisedString(false);
            }
            else if (StandardChannel == VBoxChannel.Time)
            {
                // The Time standard channel shows its name in upper case.
                captionWithoutUnits = this.ChannelName.ToUpper();
            }
            else if (StandardChannel == VBoxChannel.SpeedQuality)
            {
                captionWithoutUnits = Resources.VelocityQualityChannelTitle;
            }
            else if (StandardChannel == VBoxChannel.BrakeTrigger)
            {
                captionWithoutUnits = Resources.Trigger;
            }
            else
            {
                // With no rule matched, the caption is the channel name itself.
                captionWithoutUnits = channelName;
            }

            // Applied after all rules, so a custom caption wins even over an Asc_ or unit-stripped
            // name.
            if (!string.IsNullOrEmpty(customCaption))
            {
                captionWithoutUnits = customCaption;
            }

            // Caption and GraphCaption are computed from CaptionWithoutUnits, so all three are
            // announced to bindings.
            Raise(PropertyChanged, this, "CaptionWithoutUnits");
            Raise(PropertyChanged, this, "Caption");
            Raise(PropertyChanged, this, "GraphCaption");
        }

        /// <summary>
        /// Rebuilds the unserialized channel. A standard channel is recreated from its number with
        /// empty name and units; otherwise from the saved name and CAN unit. A group id selects
        /// VbbMelmevoChannel. Captions are not recomputed, because captionWithoutUnits was
        /// serialized.
        /// </summary>
        [OnDeserialized]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            if (standardChannelNo != 0)
            {
                if (groupId != null)
                {
                    channel = new VbbMelmevoChannel((VBoxChannel)standardChannelNo, string.Empty, string.Empty, groupId.Value, groupName);
                }
                else
                {
                    this.channel = new MelmevoChannel(string.Empty, 0, (VBoxChannel)standardChannelNo);
                }
            }
            else
            {
                if (groupId != null)
                {
                    channel = new VbbMelmevoChannel(channelName, canChannelUnit, 0, groupId.Value, groupName);
                }
                else
                {
                    this.channel = new MelmevoChannel(channelName, 0, canChannelUnit);
                }

                // Recomputed only in the non-standard branch; for a standard channel this method
                // does not set it.
                IsOtherPluginChannel = channel.IsOtherPluginChannel();
            }

            // Message subscriptions are not serialized, so a maths channel re-subscribes here.
            ListenToMathsChannelGroupChanges();
        }

        /// <summary>
        /// A null mathsChannel clears the formula and groupId, making IsMathsChannel false. The
        /// notifications are raised before subscribing so bindings see the new maths state.
        /// </summary>
        internal void SetCorrespondingMathsChannel(Settings.MathsChannel mathsChannel, PluginViewModelBase plugin)
        {
            pluginContentId = plugin.ContentID;
            mathsChannelFormula = mathsChannel?.Expression;
            groupId = mathsChannel?.GroupId;

            Raise(PropertyChanged, this, "MathsChannelFormula");
            Raise(PropertyChanged, this, "IsMathsChannel");

            ListenToMathsChannelGroupChanges();
        }

        /// <summary>
        /// Only maths channels subscribe. WeakReferenceMessenger holds the recipient weakly, so the
        /// subscription alone does not keep this item alive.
        /// </summary>
        private void ListenToMathsChannelGroupChanges()
        {
            if (IsMathsChannel)
            {
                WeakReferenceMessenger.Default.Register<MathsChannelGroupChangedMessage>(this, (o, chnl) =>
                {
                    // The maths channel name alone is not unique across plugins, so the plugin
                    // ContentID must match as well.
                    if (chnl.MathsChannel.Name == channelName && chnl.Parent.ContentID == pluginContentId)
                    {
                        groupId = chnl.MathsChannel.GroupId;
                        // Reads GroupId.Value, so a message reaching here must carry a group id.
                        // The channel is replaced by a VbbMelmevoChannel wrapping the old one with
                        // the new group.
                        channel = new VbbMelmevoChannel(channel, groupId.Value, groupName);
                    }
                });
            }
        }

        public string MathsChannelFormula => mathsChannelFormula;

        public bool IsMathsChannel => !string.IsNullOrEmpty(mathsChannelFormula);

        public bool DefinedByPlugin
        {
            get { return definedByPlugin; }
        }

        /// <summary>
        /// True only for items built by the non-channel constructor.
        /// </summary>
        public bool NonChannel => !string.IsNullOrEmpty(nonChannelKey);

        public string NonChannelKey => nonChannelKey;

        public bool CalculatedAfterTestProcessing
        {
            get
            {
                return calculatedAfterTestProcessing;
            }
        }

        public bool CalculatedBasedOnTestResult
        {
            get
            {
                return calculatedBasedOnTestResult;
            }
        }

        /// <summary>
        /// Never changed by this class. Callers set it so CompareTo can fall back to the original
        /// listing order.
        /// </summary>
        internal int OriginalOrder
        {
            get { return originalOrder; }
            set { originalOrder = value; }
        }

        /// <summary>
        /// Items tied to a plugin content id, such as maths channels, ask Channel for the
        /// context-based channel of the given plugin. All other items return Channel unchanged.
        /// </summary>
        internal MelmevoChannel ChannelWithContextId(PluginViewModelBase plugin)
        {
            if (!string.IsNullOrEmpty(pluginContentId))
            {
                return Channel.GetContextBasedChannel(plugin);
            }

            return this.Channel;
        }

        /// <summary>
        /// The value must be non-null. The setter keeps standardChannelNo, IsOtherPluginChannel and
        /// the group fields in step for serialization, but it does not recompute captions. A
        /// non-VBB channel leaves the previous group fields in place.
        /// </summary>
        public MelmevoChannel Channel
        {
            get
            {
                return this.channel;
            }

            set
            {
                this.channel = value;
                IsOtherPluginChannel = channel.IsOtherPluginChannel();
                this.standardChannelNo = (long)channel.StandardChannel;
                if (channel is VbbMelmevoChannel vbbChannel)
                {
                    groupId = vbbChannel.GroupId;
                    groupName = vbbChannel.GroupName;
                }
            }
        }

        /// <summary>
        /// Null until set internally; pairs a session number with that session's channel entry.
        /// </summary>
        public (string SessionNumber, SessionChannelInfo Channel)? CurrentSessionChannel { get; internal set; }

        public ParameterUnitType UnitType => unitType;

        /// <summary>
        /// Used by GroupName to find this channel in a session's channel list. For example a
        /// standard channel gives "Std_Heading", and a CAN channel gives its name.
        /// </summary>
        public string ChannelKeyWithoutGroupId => StandardChannel == VBoxChannel.None ? channelName : StandardChannelKeyPrefix + StandardChannel.ToString();

        /// <summary>
        /// For non-standard, non-maths channels, a group id other than 0 and the GPS id is appended
        /// as digits, so "Oil temp" in group 3 becomes "Oil temp3". Standard channels ignore the
        /// group.
        /// </summary>
        public string UniqueChannelKeyIncludingGroupId => StandardChannel == VBoxChannel.None
              ? channelName + (!IsMathsChannel && groupId.HasValue && groupId.Value != 0 && groupId.Value != MelmevoDataFile.VbbFile.GpsGroupIdentifier ? groupId.Value.ToString() : string.Empty)
              : StandardChannelKeyPrefix + StandardChannel.ToString();

        /// <summary>
        /// The raw channel units without unit-type mapping. Null for non-channel items.
        /// </summary>
        public string ActualUnit => channel?.Units;

        /// <summary>
        /// Unit types with a user-selectable unit read the current text from UnitsCache, so
        /// RefreshUnits is enough to update bindings. TimeAlwaysInSeconds is fixed at "s". Every
        /// other type falls back to canChannelUnit, which PopulateChannelCaption fills only for
        /// non-standard channels.
        /// </summary>
        public string Units
        {
            get
            {
                switch (unitType)
                {
                    case ParameterUnitType.Distance:
                        return UnitsCache.DistanceUnitText;
                    case ParameterUnitType.Acceleration:
                        return UnitsCache.AccelUnitText;
                    case ParameterUnitType.Speed:
                        return UnitsCache.SpeedUnitText;
                    case ParameterUnitType.Angle:
                        return UnitsCache.AngleUnitText;
                    case ParameterUnitType.Temperature:
                        return UnitsCache.TempUnitText;
                    case ParameterUnitType.Pressure:
                        return UnitsCache.PressureUnitText;
                    case ParameterUnitType.Mass:
                        return UnitsCache.MassUnitText;
                    case ParameterUnitType.Sound:
                        return UnitsCache.SoundUnitText;
                    case ParameterUnitType.TimeAlwaysInSeconds:
                        return "s";
                    case ParameterUnitType.Unknown:
                    default:
                        return canChannelUnit;
                }
            }
        }

        public string ChannelName => channelName;

        /// <summary>
        /// Returns None when channel is null, so non-channel items are handled as non-standard.
        /// </summary>
        public VBoxChannel StandardChannel
        {
            get
            {
                if (channel != null)
                {
                    return channel.StandardChannel;
                }

                return VBoxChannel.None;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public double Offset
        {
            get
            {
                return offset;
            }

            set
            {
                if (offset != value)
                {
                    offset = value;
                    Raise(PropertyChanged, this, "Offset");
                }
            }
        }

        /// <summary>
        /// Reads and writes the same field as pluginContentId.
        /// </summary>
        internal string ContextId
        {
            get => pluginContentId;
            set => pluginContentId = value;
        }

        /// <summary>
        /// Defaults to 1.0 and raises PropertyChanged only on a change; not serialized.
        /// </summary>
        public double Scale
        {
            get
            {
                return scale;
            }

            set
            {
                if (scale != value)
                {
                    scale = value;
                    Raise(PropertyChanged, this, "Scale");
                }
            }
        }

        public string CaptionWithoutUnits
        {
            get { return captionWithoutUnits; }

            // Overwritten by the next PopulateChannelCaption call, for example after a culture
            // change.
            internal set
            {
                if (captionWithoutUnits != value)
                {
                    captionWithoutUnits = value;
                    Raise(PropertyChanged, this, "CaptionWithoutUnits");
                    Raise(PropertyChanged, this, "Caption");
                    Raise(PropertyChanged, this, "GraphCaption");
                }
            }
        }

        /// <summary>
        /// Each access builds a new instance from an empty-named channel, so compare with IsEmpty
        /// or Equals rather than by reference.
        /// </summary>
        public static ChannelInfo Empty => new(new MelmevoChannel(string.Empty, 0), null);

        public bool IsSelected
        {
            get { return isSelected; }

            set
            {
                if (isSelected != value)
                {
                    this.isSelected = value;
                    Raise(PropertyChanged, this, "IsSelected");
                    SelectionChanged?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Notifies bindings even when nothing changed, but never raises SelectionChanged. Use it
        /// to update UI state without running selection handlers.
        /// </summary>
        internal void SetSelectionSilently(bool selected)
        {
            this.isSelected = selected;
            Raise(this.PropertyChanged, this, "IsSelected");
        }

        /// <summary>
        /// True only with no non-channel key, no standard channel and an empty channel name.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(nonChannelKey) && StandardChannel == VBoxChannel.None && string.IsNullOrEmpty(channelName);

        /// <summary>
        /// Gets the caption as seen in the channel organiser, channel dropdown menu and chart toolbar.
        /// </summary>
        public string Caption
        {
            // "_Maths" is removed from the unit text. "Speed" with units "km/h" gives "Speed
            // (km/h)", and empty units give the bare caption.
            get
            {
                if (!string.IsNullOrEmpty(this.Units))
                {
                    return this.CaptionWithoutUnits + " (" + this.Units.Replace("_Maths", string.Empty) + ")";
                }
                else
                {
                    return this.CaptionWithoutUnits;
                }
            }
        }

        /// <summary>
        /// Gets the group identifier for displaying gauge. GPS data should be 0 for GPS channels.
        /// </summary>
        internal int GaugeGroupId => groupId == MelmevoDataFile.VbbFile.GpsGroupIdentifier ? 0 : groupId ?? 0;

        /// <summary>
        /// Raw group id, including the GPS identifier that GaugeGroupId maps to 0.
        /// </summary>
        public int? GroupId => groupId;

        /// <summary>
        /// Only GroupName reads it, to pick this host's sessions. When it is null, a null HostId is
        /// passed.
        /// </summary>
        internal PluginViewModelBase Plugin { private get; set; }

        /// <summary>
        /// Gets the name of the channel's group, followed by the sensor serial number where one applies.
        /// </summary>
        public string GroupName
        {
            // The serial number is looked up only when the host has exactly one session. A found
            // serial is cached, while a miss stores "" and the lookup repeats on the next call.
            // With any other session count the serial is cleared. The postfix appears only for
            // group ids 80 to 96 inclusive on non-CAN-hub channels, so group name G, id 85 and
            // serial S give "G (S)".
            get
            {
                if (string.IsNullOrEmpty(serialNo))
                {
                    if (SessionsMaster.Instance.GetSessions(this.Plugin?.HostId).Count == 1)
                    {
                        // Matches on the group-free key and the exact groupId, so a null groupId
                        // matches only session entries with a null group.
                        SessionChannelInfo channelInfos = SessionsMaster.Instance.GetSessions(this.Plugin?.HostId)[0]?.AvailableSessionLevelChannels?.Find(c => c.ChannelKey == ChannelKeyWithoutGroupId && c.GroupId == groupId);
                        serialNo = channelInfos?.SerialNumber ?? string.Empty;
                        iscanHubChannel = channelInfos?.IsCanHubChannel ?? false;
                    }
                }

                if (SessionsMaster.Instance.GetSessions(this.Plugin?.HostId).Count != 1)
                {
                    serialNo = string.Empty;
                }

                // The brake-trigger channel shows the upper-cased Trigger record id instead of its
                // stored group name.
                string sessionGroupName = this.StandardChannel == VBoxChannel.BrakeTrigger
                    ? MelmevoDataFile.VbbFile.RecordId.Trigger.ToString().ToUpper()
                    : groupName;
                var postfix = !string.IsNullOrEmpty(serialNo) && groupId is >= 80 and <= 96 && !iscanHubChannel
                    ? " (" + serialNo + ")"
                    : string.Empty;
                return sessionGroupName + postfix;
            }
        }

        /// <summary>
        /// Gets the caption to display in graph.
        /// </summary>
        public string GraphCaption => (this.channelName == "Elapsed time") ? this.CaptionWithoutUnits : this.Caption;

        // Returns the standard channel's enum name for standard channels, otherwise the channel name
        public string ExpressionBuilderChannelKey => IsStandardChannel ? this.StandardChannel.ToString() : this.channelName;

        /// <summary>
        /// False for non-channel items, because StandardChannel reports None for them.
        /// </summary>
        public bool IsStandardChannel => StandardChannel != VBoxChannel.None;

        public List<string> SearchTexts => new() { Caption };

        /// <summary>
        /// Maths channels sort last (int.MaxValue), the brake trigger sorts as group 1, and a null
        /// group id also sorts as 1.
        /// </summary>
        public int GroupSortOrder => IsMathsChannel ? int.MaxValue :
                                                      StandardChannel == VBoxChannel.BrakeTrigger
                                                            ? 1
                                                            : groupId ?? 1;

        /// <summary>
        /// An empty group name is shown as "GNSS".
        /// </summary>
        public string GroupCaption => IsMathsChannel ? Resources.MathsChannelRibbonCaption :
                                                       string.IsNullOrEmpty(GroupName)
                                                            ? "GNSS"
                                                            : GroupName;

        /// <summary>
        /// Maths channels borrow the GPS group's master group, because their GroupSortOrder of
        /// int.MaxValue is not a real group id.
        /// </summary>
        public int MasterGroupSortOrder => IsMathsChannel ? SessionChannelInfo.GetMasterGroupIdAndName(MelmevoDataFile.VbbFile.GpsGroupIdentifier).Item1
                                                          : SessionChannelInfo.GetMasterGroupIdAndName(GroupSortOrder).Item1;

        public string MasterGroupCaption => IsMathsChannel ? SessionChannelInfo.GetMasterGroupIdAndName(MelmevoDataFile.VbbFile.GpsGroupIdentifier).Item2
                                                           : SessionChannelInfo.GetMasterGroupIdAndName(GroupSortOrder).Item2;

        /// <summary>
        /// Identical to Caption, units included; MatchesName strips the bracketed part.
        /// </summary>
        public string Description => Caption;

        /// <summary>
        /// Call after the unit choices in UnitsCache change. Only the unit text changes, so
        /// captionWithoutUnits is left alone.
        /// </summary>
        internal void RefreshUnits()
        {
            Raise(PropertyChanged, this, "Units");
            Raise(PropertyChanged, this, "Caption");
            Raise(PropertyChanged, this, "GraphCaption");
        }

        /// <summary>
        /// Takes a value already in the user's chosen unit and converts it back to the default unit
        /// that GetChannelValueAsString receives. Unit types without a conversion pass through
        /// unchanged.
        /// </summary>
        public string GetChannelValueAsStringWithoutUnitConversion(double value, bool includeUnitStringAsSuffix = true, bool floatValueForIntegerChannel = false)
        {
            double convertedValue;
            switch (UnitType)
            {
                case ParameterUnitType.Speed:
                    convertedValue = SpeedConstants.ConvertToDefaultSpeedUnit(value, UnitsCache.SpeedUnits);
                    break;
                case ParameterUnitType.Distance:
                    convertedValue = DistanceConstants.ConvertToDefaultDistanceUnit(value, UnitsCache.DistanceUnits);
                    break;
                case ParameterUnitType.Acceleration:
                    convertedValue = AccelerationConstants.ConvertToDefaultAccelerationUnit(value, UnitsCache.AccelUnits);
                    break;
                case ParameterUnitType.Angle:
                    convertedValue = AngleConstants.ConvertToDefaultAngleUnit(value, UnitsCache.AngleUnits);
                    break;
                case ParameterUnitType.Temperature:
                    convertedValue = TemperatureConstants.ConvertToDefaultTemperatureUnit(value, UnitsCache.TempUnits);
                    break;
                case ParameterUnitType.Pressure:
                    convertedValue = PressureConstants.ConvertToDefaultPressureUnit(value, UnitsCache.PressureUnits);
                    break;
                case ParameterUnitType.Mass:
                    convertedValue = MassConstants.ConvertToDefaultMassUnit(value, UnitsCache.MassUnits);
                    break;
                case ParameterUnitType.Sound:
                    convertedValue = SoundConstants.ConvertToDefaultSoundUnit(value, UnitsCache.SoundUnits);
                    break;
                default:
                    convertedValue = value;
                    break;
            }

            return GetChannelValueAsString(convertedValue, includeUnitStringAsSuffix, floatValueForIntegerChannel);
        }

        [SuppressMessage("Style", "IDE0059:Unnecessary assignment of a value", Justification = "Because switch statement fails without this")]
        public string GetChannelValueAsString(double value, bool includeUnitStringAsSuffix = true, bool floatValueForIntegerChannel = false)
        {
            string channelValueAsString = string.Empty;
            switch (UnitType)
            {
                case ParameterUnitType.Speed:
                    SpeedKilometresPerHour speedInDefaultUnit = (SpeedKilometresPerHour)value;
                    channelValueAsString = speedInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Distance:
                    DistanceMetres distanceInDefaultUnit = (DistanceMetres)value;
                    channelValueAsString = distanceInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Acceleration:
                    AccelerationG accInDefaultUnit = (AccelerationG)value;
                    channelValueAsString = accInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Angle:
                    AngleDegrees angleInDefaultUnit = (AngleDegrees)value;
                    channelValueAsString = angleInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Latitude:
                    LatitudeMinutes latinDefaultUnit = (LatitudeMinutes)value;
                    channelValueAsString = latinDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Longitude:
                    LongitudeMinutes lonInDefaultUnit = (LongitudeMinutes)value;
                    channelValueAsString = lonInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Temperature:
                    TemperatureDegreeC tempInDefaultUnit = (TemperatureDegreeC)value;
                    channelValueAsString = tempInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Pressure:
                    PressurePsi pressureInDefaultUnit = (PressurePsi)value;
                    channelValueAsString = pressureInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Mass:
                    MassKilogram massInDefaultUnit = (MassKilogram)value;
                    channelValueAsString = massInDefaultUnit.ToString();
                    break;
                case ParameterUnitType.Sound:
                    SoundDb soundDb = (SoundDb)value;
                    channelValueAsString = soundDb.ToString();
                    break;
                case ParameterUnitType.TimeSeconds:
                    TimeSeconds timeInSeconds = (TimeSeconds)value;
                    channelValueAsString = timeInSeconds.ToString();
                    break;
                case ParameterUnitType.TimeAlwaysInSeconds:
                    TimeAlwaysInSeconds timeInSecNoConversion = (TimeAlwaysInSeconds)value;
                    channelValueAsString = timeInSecNoConversion.ToString();
                    break;
                case ParameterUnitType.TimeAlwaysInMinutes:
                    TimeAlwaysInMinutes timeMinuteNoConversion = (TimeAlwaysInMinutes)value;
                    channelValueAsString = timeMinuteNoConversion.ToString();
                    break;
                case ParameterUnitType.Integer:
                    // For an Integer unit type, floatValueForIntegerChannel gives two decimals
                    // instead of the integer wrapper's text.
                    if (!floatValueForIntegerChannel)
                    {
                        IntegerDataWithoutUnit integerData = (IntegerDataWithoutUnit)value;
                        channelValueAsString = integerData.ToString();
                    }
                    else
                    {
                        channelValueAsString = Math.Round(value, 2).ToString();
                    }
                    break;
                default:
                    // There is no unit.
                    bool isChannelInteger = channel.IsIntegerChannel();
                    if (!floatValueForIntegerChannel && isChannelInteger)
                    {
                        // Math.Round rounds halves to even by default, so 2.5 gives "2" and 3.6
                        // gives "4".
                        channelValueAsString = Math.Round(value).ToString();
                    }
                    else if (isChannelInteger)
                    {
                        // 2 Decimal Places
                        channelValueAsString = Math.Round(value, 2).ToString();
                    }
                    else
                    {
                        DataWithoutUnit dataWithoutUnit = (DataWithoutUnit)value;
                        channelValueAsString = dataWithoutUnit.ToString();
                    }

                    break;
            }

            // Appends a space and Units with "_Maths" removed, as Caption does.
            if (includeUnitStringAsSuffix && !string.IsNullOrEmpty(this.Units))
            {
                channelValueAsString = channelValueAsString + " " + this.Units.Replace("_Maths", string.Empty);
            }

            return channelValueAsString;
        }

        /// <summary>
        /// Chooses which list of the sample to search. Distance, longitudinal and lateral
        /// acceleration and "Elapsed time" come from the calculated channels by English name; other
        /// standard channels by enum; the rest from CAN channels by exact name. The specific
        /// standard channels are checked before the general standard-channel branch. A null sample
        /// or no match formats 0 with units.
        /// </summary>
        public string GetChannelValueAsString(Sample sample)
        {
            MelmevoChannel currentSampleChannel = null;

            if (sample != null)
            {
                if (StandardChannel == VBoxChannel.Distance)
                {
                    currentSampleChannel = sample.CalculatedChannels.Channels.Find(c => string.Compare(c.Name, "Distance", StringComparison.InvariantCultureIgnoreCase) == 0);
                }
                else if (StandardChannel == VBoxChannel.LongAccelerationG)
                {
                    currentSampleChannel = sample.CalculatedChannels.Channels.Find(c => string.Compare(c.Name, "Longitudinal acceleration", StringComparison.InvariantCultureIgnoreCase) == 0);
                }
                else if (StandardChannel == VBoxChannel.LatAccelerationG)
                {
                    currentSampleChannel = sample.CalculatedChannels.Channels.Find(c => string.Compare(c.Name, "Lateral acceleration", StringComparison.InvariantCultureIgnoreCase) == 0);
                }
                else if (ChannelName == "Elapsed time")
                {
                    currentSampleChannel = sample.CalculatedChannels.Channels.Find(c => string.Compare(c.Name, "Elapsed time", StringComparison.InvariantCultureIgnoreCase) == 0);
                }
                else if (channel.StandardChannel != VBoxChannel.None)
                {
                    currentSampleChannel = sample.StandardChannels.Channels.Find(c => c.StandardChannel == channel.StandardChannel);
                }
                else
                {
                    currentSampleChannel = sample.CanChannels.Channels.Find(c => c.Name == ChannelName);
                }
            }

            double value = currentSampleChannel?.Value ?? 0;
            return GetChannelValueAsString(value, true, false);
        }

        /// <summary>
        /// Time bypasses channel lookup and unit conversion and returns the UTC time including the
        /// day. Smoothed priority is never given to another plugin's channel. A missing value
        /// returns 0 without conversion; any other value is converted to the user's unit.
        /// </summary>
        public double GetChannelValue(ChannelsRecord record, PluginViewModelBase plugin, bool givePriorityToSmoothedChannel = false)
        {
            if (StandardChannel == VBoxChannel.Time)
            {
                return record.GetUtcTimeIncludingDay();
            }

            var actualChannel = this.GetChannelAndContext(plugin, out string context);
            var value = record.GetChannelValue(actualChannel, context, givePriorityToSmoothedChannel && !IsOtherPluginChannel);
            if (value != null)
            {
                return ConvertValueToCurrentUnit((double)value);
            }

            return 0;
        }

        /// <summary>
        /// Inverse of ConvertValueFromUserUnitToDefault. Unit types without a listed conversion,
        /// such as Integer or time, return the value unchanged.
        /// </summary>
        internal double ConvertValueToCurrentUnit(double valueInDefaultUnit)
        {
            switch (unitType)
            {
                case ParameterUnitType.Speed:
                    return SpeedConstants.ConvertFromDefaultSpeedUnit(valueInDefaultUnit, UnitsCache.SpeedUnits);
                case ParameterUnitType.Distance:
                    return DistanceConstants.ConvertFromDefaultDistanceUnit(valueInDefaultUnit, UnitsCache.DistanceUnits);
                case ParameterUnitType.Acceleration:
                    return AccelerationConstants.ConvertFromDefaultAccelerationUnit(valueInDefaultUnit, UnitsCache.AccelUnits);
                case ParameterUnitType.Angle:
                    return AngleConstants.ConvertFromDefaultAngleUnit(valueInDefaultUnit, UnitsCache.AngleUnits);
                case ParameterUnitType.Temperature:
                    return TemperatureConstants.ConvertFromDefaultTemperatureUnit(valueInDefaultUnit, UnitsCache.TempUnits);
                case ParameterUnitType.Pressure:
                    return PressureConstants.ConvertFromDefaultPressureUnit(valueInDefaultUnit, UnitsCache.PressureUnits);
                case ParameterUnitType.Mass:
                    return MassConstants.ConvertFromDefaultMassUnit(valueInDefaultUnit, UnitsCache.MassUnits);
                case ParameterUnitType.Sound:
                    return SoundConstants.ConvertFromDefaultSoundUnit(valueInDefaultUnit, UnitsCache.SoundUnits);
            }

            return valueInDefaultUnit;
        }

        internal double ConvertValueFromUserUnitToDefault(double valueInUserUnit)
        {
            switch (unitType)
            {
                case ParameterUnitType.Speed:
                    return SpeedConstants.ConvertToDefaultSpeedUnit(valueInUserUnit, UnitsCache.SpeedUnits);
                case ParameterUnitType.Distance:
                    return DistanceConstants.ConvertToDefaultDistanceUnit(valueInUserUnit, UnitsCache.DistanceUnits);
                case ParameterUnitType.Acceleration:
                    return AccelerationConstants.ConvertToDefaultAccelerationUnit(valueInUserUnit, UnitsCache.AccelUnits);
                case ParameterUnitType.Angle:
                    return AngleConstants.ConvertToDefaultAngleUnit(valueInUserUnit, UnitsCache.AngleUnits);
                case ParameterUnitType.Temperature:
                    return TemperatureConstants.ConvertToDefaultTemperatureUnit(valueInUserUnit, UnitsCache.TempUnits);
                case ParameterUnitType.Pressure:
                    return PressureConstants.ConvertToDefaultPressureUnit(valueInUserUnit, UnitsCache.PressureUnits);
                case ParameterUnitType.Mass:
                    return MassConstants.ConvertToDefaultMassUnit(valueInUserUnit, UnitsCache.MassUnits);
                case ParameterUnitType.Sound:
                    return SoundConstants.ConvertToDefaultSoundUnit(valueInUserUnit, UnitsCache.SoundUnits);
            }

            return valueInUserUnit;
        }

        /// <summary>
        /// Hashes the enum name joined with the channel name, for example "None" plus "Oil temp".
        /// Group and caption are left out, so items that differ only in those share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.StandardChannel.ToString() + (this.ChannelName == null ? string.Empty : this.ChannelName)).GetHashCode();
        }

        /// <summary>
        /// Groups are compared only when both sides have a group id, so a null id matches any
        /// group. Custom captions must be equal. Then any one identity clause is enough: the same
        /// non-None standard channel, the same non-empty name and CAN unit, the same non-channel
        /// key, or both items empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ChannelInfo chInfo &&
                   (!this.GroupId.HasValue || !chInfo.GroupId.HasValue || this.GroupId.Value == chInfo.GroupId.Value) &&
                   (!this.GroupId.HasValue || !chInfo.GroupId.HasValue || this.GroupName == chInfo.GroupName) &&
                   this.customCaption == chInfo.customCaption &&
                   ((this.StandardChannel != VBoxChannel.None && this.StandardChannel == ((ChannelInfo)obj).StandardChannel) ||
                   (!string.IsNullOrEmpty(this.ChannelName) && this.ChannelName == ((ChannelInfo)obj).ChannelName && this.canChannelUnit == ((ChannelInfo)obj).canChannelUnit) ||
                   (!string.IsNullOrEmpty(this.nonChannelKey) && this.nonChannelKey == ((ChannelInfo)obj).nonChannelKey) ||
                   (this.IsEmpty && ((ChannelInfo)obj).IsEmpty));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both items need a channel. The same standard channel and name give 0. Otherwise the
        /// first listed channel that exactly one side matches decides, so Speed sorts before
        /// Heading and both before any unlisted channel. With no listed match, originalOrder
        /// decides.
        /// </summary>
        public int CompareTo(ChannelInfo other)
        {
            if (channel.StandardChannel == other.channel.StandardChannel && channel.Name == other.channel.Name)
            {
                return 0;
            }

            int cmpValue = CompareChannel(VBoxChannel.Speed, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.LongAccelerationG, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.LatAccelerationG, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel("Longitudinal acceleration", other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel("Lateral acceleration", other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.Heading, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.Distance, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.Height, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.VerticalVelocity, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.Satellites, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.Latitude, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.Longitude, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel((VBoxChannel.Latitude | VBoxChannel.Longitude), other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel("Elapsed time", other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel("Distance", other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel(VBoxChannel.Time, other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            cmpValue = CompareChannel("Local time", other);
            if (cmpValue != 0)
            {
                return cmpValue;
            }

            return originalOrder.CompareTo(other.originalOrder);
        }

        /// <summary>
        /// Returns -1 when only this item is the given standard channel, 1 when only the other is,
        /// and 0 when both or neither are, so the next criterion decides. The test is exact
        /// equality, so the combined Lat|Long value does not match Latitude alone.
        /// </summary>
        private int CompareChannel(VBoxChannel chnl, ChannelInfo other)
        {
            if (this.channel.StandardChannel == chnl && other.channel.StandardChannel != chnl)
            {
                return -1;
            }

            if (other.channel.StandardChannel == chnl && this.channel.StandardChannel != chnl)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Same rule on raw channel names, not captions, compared case-insensitively in the
        /// invariant culture. "distance" therefore matches "Distance".
        /// </summary>
        private int CompareChannel(string channelName, ChannelInfo other)
        {
            if (string.Compare(this.channel.Name, channelName, StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(other.channel.Name, channelName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return -1;
            }

            if (string.Compare(other.channel.Name, channelName, StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(this.channel.Name, channelName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return 1;
            }

            return 0;
        }
    }
}

/*
 * Holds the user's frequency distribution parameters: the channel being binned, the bin interval
 * and offset, the mode, and whether values are folded to absolute. Interval and offset are stored
 * in the channel's base units. The public properties convert them to and from user units only once
 * a condition channel with a channel is set. FrequencyDistributionResult reads the base-unit
 * values and the colour provider directly. GroupId holds a session's group only after
 * SessionInitiated has run for that session.
 */
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.WPF.Utilities;

using System;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    [DataContract]
    public class FrequencyDistributionSetting : System.ComponentModel.INotifyPropertyChanged
    {
        [DataMember]
        private Guid id;
        /// <summary>
        /// This field has no DataMember attribute, so the provider is created lazily on first use.
        /// </summary>
        private DefaultColourProvider colourProvider;
        [DataMember]
        private bool absolute;
        [DataMember]
        private ChannelInfo conditionChannel;
        /// <summary>
        /// Mode has no DataMember attribute, so it is not part of the data-contract state.
        /// </summary>
        private eFrequencyDistributionMode mode;
        [DataMember]
        private double interval;
        [DataMember]
        private double offset;

        public Guid Id
        {
            get
            {
                return this.id;
            }

            internal set
            {
                this.id = value;
            }
        }

        public bool IsReady
        {
            get
            {
                // A nonzero interval matters because results divide every sample by it when
                // binning.
                return this.conditionChannel != null && !this.conditionChannel.IsEmpty && this.interval != 0;
            }
        }

        internal DefaultColourProvider ColourProvider
        {
            get
            {
                if (this.colourProvider == null)
                {
                    this.colourProvider = new DefaultColourProvider();
                }

                return this.colourProvider;
            }
        }

        internal double IntervalInBaseUnit
        {
            get
            {
                return this.interval;
            }
        }

        internal double OffsetInBaseUnit
        {
            get
            {
                return this.offset;
            }
        }

        public bool Absolute
        {
            get
            {
                return this.absolute;
            }
            set
            {
                if (this.absolute != value)
                {
                    this.absolute = value;
                    this.PropertyChanged.Raise(this, nameof(this.Absolute));
                }
            }
        }

        public ChannelInfo ConditionChannel
        {
            get
            {
                return this.conditionChannel;
            }
            set
            {
                if (this.conditionChannel != value)
                {
                    // Moving to a channel with a different unique key resets the offset to 0
                    // through the Offset setter. This happens before the new channel is stored, so
                    // the conversion still uses the old channel. A first assignment or a null
                    // value leaves the offset alone.
                    if (this.conditionChannel != null && this.conditionChannel.Channel != null && value != null && this.conditionChannel.UniqueChannelKeyIncludingGroupId != value.UniqueChannelKeyIncludingGroupId)
                    {
                        this.Offset = 0;
                    }

                    this.conditionChannel = value;
                    this.PropertyChanged.Raise(this, nameof(this.ConditionChannel));
                }
            }
        }

        public eFrequencyDistributionMode Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                if (this.mode != value)
                {
                    this.mode = value;
                    this.PropertyChanged.Raise(this, nameof(this.Mode));
                }
            }
        }

        public double Interval
        {
            get
            {
                // The stored value is in base units. Without a channel it is returned unconverted.
                if (this.conditionChannel != null && this.conditionChannel.Channel != null)
                {
                    return CommonFunctions.Instance.ConvertToUserUnit(this.interval, this.ConditionChannel.Channel, false, false);
                }

                return this.interval;
            }
            set
            {
                // Without a channel the assignment is ignored and no change is raised.
                if (this.conditionChannel != null && this.conditionChannel.Channel != null)
                {
                    this.interval = CommonFunctions.Instance.ConvertToBaseUnit(value, this.ConditionChannel.Channel);
                    this.PropertyChanged.Raise(this, nameof(this.Interval));
                }
            }
        }

        public double Offset
        {
            get
            {
                if (this.conditionChannel != null && this.conditionChannel.Channel != null)
                {
                    return CommonFunctions.Instance.ConvertToUserUnit(this.offset, this.ConditionChannel, false);
                }

                return this.offset;
            }
            set
            {
                // The comparison is made against the user-unit value, so assigning the value
                // already displayed does nothing.
                if (this.conditionChannel != null && this.conditionChannel.Channel != null && this.Offset != value)
                {
                    this.offset = CommonFunctions.Instance.ConvertToBaseUnit(value, this.ConditionChannel);
                    this.PropertyChanged.Raise(this, nameof(this.Offset));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public FrequencyDistributionSetting()
        {
            this.id = Guid.NewGuid();
        }

        internal int GroupId { get; private set; }

        /// <summary>
        /// For VBB sessions the group comes from the session's info for the condition channel, and
        /// it stays unchanged when there is no channel or no info. Every other session uses the GPS
        /// group identifier.
        /// </summary>
        internal void SessionInitiated(SessionBase session, PluginViewModelBase plugin)
        {
            if (session is VbbSession)
            {
                if (this.ConditionChannel?.Channel != null)
                {
                    var info = session.GetSessionChannelInfo(this.ConditionChannel.Channel, plugin);
                    if (info != null)
                    {
                        this.GroupId = info.GroupId;
                    }
                }
            }
            else
            {
                this.GroupId = MelmevoDataFile.VbbFile.GpsGroupIdentifier;
            }
        }
    }
}

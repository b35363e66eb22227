namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using CommunityToolkit.Mvvm.Messaging;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase.Messages;
    using Melmevo.WPF.Controls;

    /// <summary>
    /// Specifies how a Graph is Organised.
    /// </summary>
    [DataContract]
    public class AxisChannel : INotifyPropertyChanged, IComparable<AxisChannel>, IChannelOrganiserItem
    {
        /// <summary>
        /// Pending minimum in base units, read by Min while unCommitedMin is set. It is not a data
        /// member, so only the committed value is saved.
        /// </summary>
        private double uncommitedMin = double.NaN;

        /// <summary>
        /// Committed minimum in base units. NaN here means the scale is automatic.
        /// </summary>
        [DataMember]
        private double min = double.NaN;

        private double uncommitedMax = double.NaN;

        [DataMember]
        private double max = double.NaN;

        [DataMember]
        private bool selectedForXAxis;

        [DataMember]
        private bool selectedForYAxis;

        [DataMember]
        private ChannelInfo channel;

        [DataMember]
        private int? yaxisLastUsedOrder;

        [DataMember]
        private int? yaxisOriginalOrder;

        [DataMember]
        private int? mergeOrder;
        /// <summary>
        /// True while Min holds an edit that neither CommitMinMax nor CancelMinMax has settled yet.
        /// </summary>
        private bool unCommitedMin;
        private bool unCommitedMax;
        private bool isAscChanneldataLoading;

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisChannel"/>.
        /// </summary>
        /// <param name="channelInfo">channel Info.</param>
        public AxisChannel(ChannelInfo channelInfo)
        {
            this.channel = channelInfo;
        }

        /// <summary>
        /// Property Change handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a value indicating whether is Base Graph.
        /// </summary>
        public bool BaseGraph
        {
            get
            {
                // A null or zero merge order marks the base graph; any other value marks a merged
                // one.
                return !this.mergeOrder.HasValue || this.mergeOrder.Value == 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is Auto Scalable.
        /// </summary>
        public bool AutoScale
        {
            get
            {
                // Reads through Min and Max, so pending edits already count. A single NaN bound is
                // enough for automatic scaling.
                return double.IsNaN(this.Min) || double.IsNaN(this.Max);
            }

            set
            {
                // Both paths go through the setters, so the change stays pending until
                // CommitMinMax.
                if (!value)
                {
                    this.Min = 0;
                    this.Max = 0;
                }
                else
                {
                    this.Min = double.NaN;
                    this.Max = double.NaN;
                }

                this.PropertyChanged.Raise(this, "AutoScale");
            }
        }

        /// <summary>
        /// Gets the minimum of Graph.
        /// </summary>
        public double Min
        {
            get
            {
                if (this.unCommitedMin)
                {
                    return CommonFunctions.Instance.ConvertToUserUnit(this.uncommitedMin, this.channel, false);
                }

                return CommonFunctions.Instance.ConvertToUserUnit(this.min, this.channel, false);
            }

            set
            {
                // The value is stored in base units and the getter converts it back to user units.
                // NaN never compares equal, so assigning NaN always records a pending value and
                // raises Min.
                if (this.Min != value)
                {
                    this.uncommitedMin = CommonFunctions.Instance.ConvertToBaseUnit(value, this.channel);
                    this.unCommitedMin = true;
                    this.PropertyChanged.Raise(this, "Min");
                }
            }
        }

        /// <summary>
        /// Gets the chart unique Id.
        /// </summary>
        internal Guid ChartId { get; set; }

        /// <summary>
        /// Gets the maximum of Graph.
        /// </summary>
        public double Max
        {
            get
            {
                if (this.unCommitedMax)
                {
                    return CommonFunctions.Instance.ConvertToUserUnit(this.uncommitedMax, this.channel, false);
                }

                return CommonFunctions.Instance.ConvertToUserUnit(this.max, this.channel, false);
            }

            set
            {
                // Follows the same pending-edit rules as Min.
                if (this.Max != value)
                {
                    this.uncommitedMax = CommonFunctions.Instance.ConvertToBaseUnit(value, this.channel);
                    this.unCommitedMax = true;
                    this.PropertyChanged.Raise(this, "Max");
                }
            }
        }

        /// <summary>
        /// Gets the Channel Info.
        /// </summary>
        public ChannelInfo Channel
        {
            get
            {
                return this.channel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is Selected for X Axis.
        /// </summary>
        public bool SelectedForXAxis
        {
            get
            {
                return this.selectedForXAxis;
            }

            set
            {
                if (this.selectedForXAxis != value)
                {
                    this.selectedForXAxis = value;
                    PropertyChanged.Raise(this, "SelectedForXAxis");
                    // Every change tells online listeners whether this channel is still needed. A
                    // redraw is requested only when the channel leaves the X axis.
                    WeakReferenceMessenger.Default.Send<OnlineChannelRequirementChangedMessage>(new OnlineChannelRequirementChangedMessage
                    {
                        Channel = this.Channel?.Channel,
                        Required = value
                    });
                    if (!value)
                    {
                        WeakReferenceMessenger.Default.Send<AxisRedrawRequiredMessage>(new AxisRedrawRequiredMessage
                        {
                            Sender = this,
                            EventArgs = new ReDrawRequiredEventArgs(value, true, false)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is Selected for Y Axis.
        /// </summary>
        public bool SelectedForYAxis
        {
            get
            {
                return this.selectedForYAxis;
            }

            set
            {
                if (this.selectedForYAxis != value)
                {
                    this.selectedForYAxis = value;
                    PropertyChanged.Raise(this, "SelectedForYAxis");
                    // The redraw is sent before the orders are cleared. The messenger delivers
                    // synchronously, so receivers still see the old order values.
                    WeakReferenceMessenger.Default.Send<AxisRedrawRequiredMessage>(new AxisRedrawRequiredMessage
                    {
                        Sender = this,
                        EventArgs = new ReDrawRequiredEventArgs(value, false, true)
                    });

                    if (!this.selectedForYAxis)
                    {
                        // A channel off the Y axis keeps no order, so CompareTo sorts it after the
                        // ordered ones.
                        this.yaxisLastUsedOrder = null;
                        this.yaxisOriginalOrder = null;
                    }

                    WeakReferenceMessenger.Default.Send<OnlineChannelRequirementChangedMessage>(new OnlineChannelRequirementChangedMessage
                    {
                        Channel = this.Channel?.Channel,
                        Required = value
                    });
                }
            }
        }

        /// <summary>
        /// Gets or sets the merge order.
        /// </summary>
        public int? MergeOrder
        {
            get
            {
                return this.mergeOrder;
            }

            set
            {
                if (this.mergeOrder != value)
                {
                    this.mergeOrder = value;
                    // Only BaseGraph is announced; no change event is raised for MergeOrder
                    // itself.
                    this.PropertyChanged.Raise(this, "BaseGraph");
                }
            }
        }

        /// <summary>
        /// Gets or sets the last used Y Axis Order.
        /// </summary>
        public int? YAxisLastUsedOrder
        {
            get
            {
                return this.yaxisLastUsedOrder;
            }

            set
            {
                // No change event is raised for either order property.
                this.yaxisLastUsedOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets the Y Axis Original Order.
        /// </summary>
        public int? YAxisOriginalOrder
        {
            get
            {
                return this.yaxisOriginalOrder;
            }

            set
            {
                this.yaxisOriginalOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether channel data is currently loading.
        /// </summary>
        public bool IsAscChanneldataLoading
        {
            get
            {
                return this.isAscChanneldataLoading;
            }
            set
            {
                if (this.isAscChanneldataLoading != value)
                {
                    this.isAscChanneldataLoading = value;
                    this.PropertyChanged.Raise(this, nameof(this.IsAscChanneldataLoading));
                }
            }
        }

        /// <summary>
        /// Gets the list of strings this item is searchable by.
        /// </summary>
        public List<string> SearchTexts => new List<string> { this.channel.GraphCaption };

        /// <summary>
        /// Gets the group sort order.
        /// </summary>
        public int GroupSortOrder => this.channel.GroupSortOrder;

        /// <summary>
        /// Gets the group caption.
        /// </summary>
        public string GroupCaption => this.channel.GroupCaption;

        /// <summary>
        /// Gets the master group caption.
        /// </summary>
        public string MasterGroupCaption => this.channel.MasterGroupCaption;

        /// <summary>
        /// Gets the master group sort order.
        /// </summary>
        public int MasterGroupSortOrder => this.channel.MasterGroupSortOrder;

        /// <summary>
        /// Sets the Selection to Y Axis without Redrawing.
        /// </summary>
        internal void SetYAxisSelectedWithoutRedrawing()
        {
            // Skips the equality check and the messenger. Bindings update, but no redraw or online
            // requirement message is sent.
            this.selectedForYAxis = true;
            this.PropertyChanged.Raise(this, "SelectedForYAxis");
        }

        /// <summary>
        /// Sets the Selection to X Axis without Redrawing.
        /// </summary>
        internal void SetXAxisSelectedWithoutRedrawing()
        {
            this.selectedForXAxis = true;
            this.PropertyChanged.Raise(this, "SelectedForXAxis");
        }

        /// <summary>
        /// Switch off X axis selection.
        /// </summary>
        internal void SwitchOffXAxisChannelSilently()
        {
            this.selectedForXAxis = false;
            this.PropertyChanged.Raise(this, "SelectedForXAxis");
        }

        /// <summary>
        /// Copy other Axis Channel values to current object.
        /// </summary>
        /// <param name="chnl">other Axis Channel.</param>
        internal void Copy(AxisChannel chnl)
        {
            // Copies the committed bounds only, so a pending edit on this instance still wins in
            // Min and Max. No messages are sent, and ChartId and IsAscChanneldataLoading keep
            // their values.
            this.channel = chnl.channel;
            this.selectedForXAxis = chnl.selectedForXAxis;
            this.selectedForYAxis = chnl.selectedForYAxis;
            this.yaxisLastUsedOrder = chnl.yaxisLastUsedOrder;
            this.yaxisOriginalOrder = chnl.yaxisOriginalOrder;
            this.mergeOrder = chnl.mergeOrder;
            this.min = chnl.min;
            this.max = chnl.max;
            PropertyChanged.Raise(this, "SelectedForXAxis");
            PropertyChanged.Raise(this, "SelectedForYAxis");
            PropertyChanged.Raise(this, "Channel");
            PropertyChanged.Raise(this, "BaseGraph");
            PropertyChanged.Raise(this, "Min");
            PropertyChanged.Raise(this, "Max");
        }

        /// <summary>
        /// Commit minimum and maximum values.
        /// </summary>
        internal void CommitMinMax()
        {
            if (this.unCommitedMin)
            {
                this.min = this.uncommitedMin;
                this.uncommitedMin = Double.NaN;
                this.unCommitedMin = false;
            }

            if (this.unCommitedMax)
            {
                this.max = this.uncommitedMax;
                this.uncommitedMax = Double.NaN;
                this.unCommitedMax = false;
            }

            // These events are raised even when nothing was pending.
            PropertyChanged.Raise(this, "Min");
            PropertyChanged.Raise(this, "Max");
            PropertyChanged.Raise(this, "AutoScale");
        }

        /// <summary>
        /// Cancels the minimum &amp; maximum uncommitted values.
        /// </summary>
        internal void CancelMinMax()
        {
            // Drops pending edits, so Min and Max fall back to the committed bounds.
            this.unCommitedMin = false;
            this.unCommitedMax = false;
            this.uncommitedMin = double.NaN;
            this.uncommitedMax = double.NaN;
            PropertyChanged.Raise(this, "Min");
            PropertyChanged.Raise(this, "Max");
            PropertyChanged.Raise(this, "AutoScale");
        }

        /// <summary>
        /// Removes the Selection from Y Axis without Redrawing.
        /// </summary>
        internal void SetYAxisUnSelectedWithoutRedrawing()
        {
            // Clears the orders as the SelectedForYAxis setter does, but without sending any
            // messages.
            this.selectedForYAxis = false;
            this.PropertyChanged.Raise(this, "SelectedForYAxis");
            this.yaxisLastUsedOrder = null;
            this.yaxisOriginalOrder = null;
        }

        /// <summary>
        /// Removes the Selection from X Axis without Redrawing.
        /// </summary>
        internal void SetXAxisUnSelectedWithoutRedrawing()
        {
            this.selectedForXAxis = false;
            this.PropertyChanged.Raise(this, "SelectedForXAxis");
        }

        /// <summary>
        /// Compares the Y Axis Order of two Axis Channels.
        /// </summary>
        /// <param name="other">Item to compare to.</param>
        /// <returns>Comparison Status.</returns>
        public int CompareTo(AxisChannel other)
        {
            // Channels with an original order sort first in ascending order, and the rest follow
            // by channel. For example, orders 2, null, 0 sort as 0, 2, null.
            if (this.YAxisOriginalOrder.HasValue && other.YAxisOriginalOrder.HasValue)
            {
                return this.YAxisOriginalOrder.Value.CompareTo(other.YAxisOriginalOrder.Value);
            }
            else if (this.YAxisOriginalOrder.HasValue && !other.YAxisOriginalOrder.HasValue)
            {
                return -1;
            }
            else if (!this.YAxisOriginalOrder.HasValue && other.YAxisOriginalOrder.HasValue)
            {
                return 1;
            }
            else
            {
                return this.Channel.CompareTo(other.Channel);
            }
        }
    }
}

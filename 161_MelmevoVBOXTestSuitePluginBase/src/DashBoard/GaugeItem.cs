/*
 * Wraps a dashboard data type as an entry for a channel organiser list. It is built either from a
 * ready data type with a group id and name, or from a ChannelInfo. The channel constructor sorts
 * the channel into time, distance, standard or other, and builds a matching data type. It then
 * sets the data type's available and initial modes and seeds its multi-channel selection with a
 * colour not already used there. Group properties read from the channel when there is one and fall
 * back to the stored group fields. Caption and loading-flag changes raise PropertyChanged so bound
 * views refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.SessionManager;
using Melmevo.WPF.Controls;
using System.Windows.Media.TextFormatting;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    public class GaugeItem : INotifyPropertyChanged, IChannelOrganiserItem
    {
        private int groupId;
        private string groupName;
        private string caption;

        private readonly DashboardDataType dataType;

        private DefaultGaugeLayout defaultLayout;
        private ChannelInfo channel;

        /// <summary>
        /// This constructor leaves channel null, so IsChannelItem is false and GroupCaption and
        /// GroupSortOrder come from groupName and groupId.
        /// </summary>
        public GaugeItem(DashboardDataType dashboarddataType, DefaultGaugeLayout defaultLayout, int groupId, string groupName)
        {
            this.dataType = dashboarddataType;
            this.defaultLayout = defaultLayout;
            this.groupId = groupId;
            this.groupName = groupName;
        }

        public GaugeItem(ChannelInfo channel, DefaultGaugeLayout defaultLayout)
        {
            this.groupName = channel.GroupName;
            // A channel with no group id is placed in group 0.
            this.groupId = channel.GroupId ?? default;

            this.defaultLayout = defaultLayout;

            // A known unit type uses the caption without units; an Unknown unit type keeps the
            // full caption.
            var displayName = channel.UnitType != ParameterUnitType.Unknown ? channel.CaptionWithoutUnits : channel.Caption;

            var isDistanceChannel = channel.StandardChannel == VBoxChannel.Distance;

            List<GaugeChannelSelection> existingColors;
            // The time test comes first, so a standard Time channel, or any channel named "Local
            // time", never reaches the standard-channel branch.
            if (channel.StandardChannel == VBoxChannel.Time || channel.ChannelName == "Local time")
            {
                this.dataType = new DashboardDataType(channel.ChannelKeyWithoutGroupId, displayName, isTime: true);
            }
            else if (isDistanceChannel)
            {
                this.dataType = new DashboardDataType(channel.ChannelKeyWithoutGroupId, displayName, isDistance :true);
            }
            else if (channel.StandardChannel != VBoxChannel.None)
            {
                // Speed, battery supply voltage, the three external sensors and VBOX temperature
                // are flagged to start at zero; every other standard channel passes false.
                var isZeroStart = channel.StandardChannel == VBoxChannel.Speed
                    || channel.StandardChannel2 == VBoxChannel2.VboxBatterySupplyVoltage
                    || channel.StandardChannel2 == VBoxChannel2.ExternalSensor1
                    || channel.StandardChannel2 == VBoxChannel2.ExternalSensor2
                    || channel.StandardChannel2 == VBoxChannel2.ExternalSensor3
                    || channel.StandardChannel2 == VBoxChannel2.VboxTemp;

                this.dataType = new DashboardDataType(channel.ChannelKeyWithoutGroupId, displayName, isZeroStart, channel.UnitType, channel.StandardChannel != VBoxChannel.Time);
            }
            else
            {
                string contextBasedChannelKey;

                // A channel from another plugin is keyed by its original channel and context, not
                // by its own key.
                if (channel.IsOtherPluginChannel)
                {
                    var originalChannel = channel.Channel.ExtractOtherPluginOriginalChannelAndContext(out var context);
                    contextBasedChannelKey = originalChannel.GetContextBasedChannelKey(context);
                }
                else
                {
                    contextBasedChannelKey = channel.ChannelKeyWithoutGroupId;
                }
                // Only a channel whose name matches the TimeUTC enum name is marked primary.
                var isPrimaryChannel = channel.ChannelName == VBoxChannel2.TimeUTC.ToString();

                // Channels named "Elapsed time" or "Distance" are marked non-numeric; all others
                // in this branch are numeric.
                var isNumeric = channel.ChannelName != "Elapsed time" && channel.ChannelName != "Distance" ;
                this.dataType = new DashboardDataType(contextBasedChannelKey, displayName, isPrimaryChannel, channel.UnitType, isNumeric, channel.GroupId ?? default);
            }

            // Location, UTC-time and "Elapsed time" data types have their available modes reset to
            // the default, all-clear flag value.
            if (dataType.IsLocation || dataType.IsUtcTime || dataType.Key == "Elapsed time")
            {
                dataType.AvailableModes = default;
            }
            else if (dataType.IsWholeNumber)
            {
                // Whole-number data offers the state LED dial instead of a chart.
                dataType.AvailableModes = DashboardDataMode.Text | DashboardDataMode.Digital | DashboardDataMode.Dial | DashboardDataMode.DialStateLed;
            }
            else
            {

                dataType.AvailableModes = DashboardDataMode.Text | DashboardDataMode.Digital | DashboardDataMode.Dial | DashboardDataMode.Chart;

            }
            // The starting mode is Map for location data and Text for everything else.
            if (dataType.IsLocation)
                dataType.Mode = DashboardDataMode.Map;
            else
                dataType.Mode = DashboardDataMode.Text;
            
            this.channel = channel;
            this.dataType.Category = eGaugeCategory.Channel.ToString();
            // Each read of NextDefaultColor gives a new colour, and the loop keeps reading until
            // the colour's string matches no existing selection.
            var nextcolor = dataType.ColorProvider.NextDefaultColor;
            // A null selection list is treated as empty, so the first default colour is taken.
            existingColors = dataType.MultiChannelSelection?.ToList() ?? new List<GaugeChannelSelection>();
            while (existingColors.Any(c => c.Color == nextcolor.ToString()))
                nextcolor = dataType.ColorProvider.NextDefaultColor;

            // The seed selection uses the full caption, units included, and the channel's gauge
            // group id.
            dataType.InitialiseMultiSelection(new GaugeChannelSelection(this.channel.ChannelKeyWithoutGroupId, this.channel.GaugeGroupId, this.channel.Caption, nextcolor.ToString()));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        internal ChannelInfo? Channel => channel;

        private bool isAscChanneldataLoading;

        public bool IsAscChanneldataLoading
        {
            get => isAscChanneldataLoading;
            set
            {
                // The event is raised only when the value actually changes.
                if (isAscChanneldataLoading != value)
                {
                    isAscChanneldataLoading = value;
                    PropertyChanged.Raise(this, "IsAscChanneldataLoading");
                }
            }
        }

        /// <summary>
        /// returns true if the GaugeItem is created from a channel in the DashBoardViewModel constructor. Gauge items that aren't created as part of a channel have spatial units etc.
        /// </summary>

        public bool IsChannelItem => channel != null;

        public DefaultGaugeLayout DefaultLayout => defaultLayout;

        public string Caption
        {
            // Until a caption is set from the UI, the data type's caption is shown; setting null
            // returns to that fallback.
            get { return caption ?? DataType?.Caption; }
            set
            {
                //This is only set from the ui and we are using multiselection so we can't direct map the value
                if (caption != value)
                {
                    caption = value;
                    PropertyChanged.Raise(this, "Caption");
                }
            }
        }

        public DashboardDataType DataType => dataType;

        public List<String> SearchTexts => new List<string>() { Caption };

        /// <summary>
        /// A group sort order of 1000 marks a result-based gauge, which takes the view model's
        /// master group name and sort order 1000 instead of the channel's.
        /// </summary>
        public string MasterGroupCaption => GroupSortOrder == 1000 ? DashBoardViewModel.ResultBasedGaugeMasterGroupName : channel.MasterGroupCaption;

        public int MasterGroupSortOrder => GroupSortOrder == 1000 ? 1000 : channel.MasterGroupSortOrder;

        /// <summary>
        /// The channel's values win when a channel is present.
        /// </summary>
        public string GroupCaption => channel?.GroupCaption ?? groupName;

        public int GroupSortOrder => channel?.GroupSortOrder ?? groupId;



        /// <summary>
        /// Caption is raised even when nothing is stored locally, so bindings re-read the refreshed
        /// data type caption; a caption set from the UI still takes priority.
        /// </summary>
        public void RefreshCaption()
        {
            dataType?.RefreshCaption();
            PropertyChanged.Raise(this, "Caption");
        }

    }

}

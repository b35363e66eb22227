/*
 * Turns a list of (channel, reason) pairs into the rows of a dialog that explains why channels are
 * needed. The constructor drops every ForSmoothedChannel pair, groups the rest by channel and
 * gives each channel its distinct reasons. Each group becomes a ChannelDisplayItem, which works
 * out a caption and one comma-separated line of localized reason text. ShowDetailsCommand sets
 * ShowDetail to true and raises the change so the view can react. OKCommand closes the dialog with
 * a true result through DialogService.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Utilities;
using PluginResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

namespace VBOXTestSuite.Dialogs
{
    [DialogViewAttribute(typeof(OnlineChannelsLimitationDialog))]
    public class OnlineChannelsLimitationDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Built once in the constructor and never replaced, so Items has no change notification.
        /// </summary>
        private List<ChannelDisplayItem> items;
        /// <summary>
        /// Starts false; ShowDetail only moves it to true, since nothing here sets it back to
        /// false.
        /// </summary>
        private bool showDetail;
        private MelmevoCommand showDetailsCommand;
        private MelmevoCommand okCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        public OnlineChannelsLimitationDialogViewModel(List<(MelmevoChannel channel, eChannelRequiredReason reason)> requiredChannels)
        {
            // Each group's seed is a tuple holding a new list, and every pair in the group adds
            // its reason to that list. For example,
            // [(A,UsedInChart),(A,ForSmoothedChannel),(B,Basic),(A,UsedInChart)] gives
            // A:[UsedInChart,UsedInChart] and B:[Basic]. A channel whose only pairs are
            // ForSmoothedChannel disappears entirely, and an empty input list gives no items.
            var grouped = requiredChannels.Where(f => f.reason != eChannelRequiredReason.ForSmoothedChannel).GroupBy(d => d.channel).Select(c => c.Aggregate((channel: c.Key, reason: new List<eChannelRequiredReason>()), (accumulated, currentVal) => { accumulated.reason.Add(currentVal.reason); return accumulated; })).ToList();

            // map the channel and reason to channel display item object
            items = grouped.Select(c => new ChannelDisplayItem(c.channel, c.reason.Distinct().ToList())).ToList();
        }

        public List<ChannelDisplayItem> Items
        {
            get { return items; }
        }

        public bool ShowDetail
        {
            get
            {
                return showDetail;
            }

            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // notifies once.
                if (showDetail != value)
                {
                    showDetail = value;
                    PropertyChanged.Raise(this, nameof(ShowDetail));
                }

            }
        }

        public MelmevoCommand ShowDetailsCommand
        {
            get
            {
                if (showDetailsCommand == null)
                {
                    // The command is created on first access and then reused; CanShowDetail always
                    // allows it.
                    showDetailsCommand = new Melmevo.Core.Win.MelmevoCommand(OnShowDetail, CanShowDetail);
                }
                return showDetailsCommand;
            }
        }

        private void OnShowDetail(object parameter)
        {
            ShowDetail = true;
        }

        private bool CanShowDetail(object parameter)
        {
            return true;
        }

        public MelmevoCommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new Melmevo.Core.Win.MelmevoCommand(OK, CanOK);
                }
                return okCommand;
            }
        }

        private void OK(object parameter)
        {
            // Passes true as the dialog result; this view model has no path that closes with
            // false.
            DialogService.MyInstance.CloseDialog(this, true);
        }

        private bool CanOK(object parameter)
        {
            return true;
        }
    }

    /// <summary>
    /// Holds the two strings one dialog row binds to, and computes both once in the constructor.
    /// </summary>
    public class ChannelDisplayItem
    {
        private string caption;
        private string reasonsString;

        public ChannelDisplayItem(MelmevoChannel channel, List<eChannelRequiredReason> reasons)
        {
            // Basic outranks every other reason: a list such as [UsedInChart, Basic, UsedInTest]
            // is cut down to [Basic], so only the Basic label is shown.
            if (reasons.Contains(eChannelRequiredReason.Basic))
            {
                reasons = new List<eChannelRequiredReason>() { eChannelRequiredReason.Basic };
            }

            // A channel with a standard type shows that type's localized name. Only
            // VBoxChannel.None falls back to the channel's own Name.
            caption = channel.StandardChannel != VBoxChannel.None ? channel.StandardChannel.LocalisedString() : channel.Name;
            // Each reason's resource text is added with a trailing ", ". A reason with no matching
            // case leaves name null and adds nothing.
            reasonsString = reasons.Aggregate(string.Empty, (accumulated, item) =>
            {
                string name = null;

                switch (item)
                {
                    case eChannelRequiredReason.Basic:
                        name = PluginResources.ChannelRequiredReason_Basic;
                        break;
                    case eChannelRequiredReason.ForCalculatedChannels:
                        name = PluginResources.ChannelRequiredReason_ForCalculatedChannels;
                        break;
                    case eChannelRequiredReason.ForMathsChannels:
                        name = PluginResources.ChannelRequiredReason_ForMathsChannels;
                        break;
                    case eChannelRequiredReason.ForSmoothedChannel:
                        name = PluginResources.ChannelRequiredReason_ForSmoothedChannel;
                        break;
                    case eChannelRequiredReason.UsedInChart:
                        name = PluginResources.ChannelRequiredReason_UsedInChart;
                        break;
                    case eChannelRequiredReason.UsedInDashboard:
                        name = PluginResources.ChannelRequiredReason_UsedInDashboard;
                        break;
                    case eChannelRequiredReason.UsedForHeading:
                        name = PluginResources.ChannelRequiredReason_UsedForHeading;
                        break;
                    case eChannelRequiredReason.UsedInFrequencyDistribution:
                        name = PluginResources.ChannelRequiredReason_UsedInFrequencyDistribution;
                        break;
                    case eChannelRequiredReason.UsedInTest:
                        name = PluginResources.ChannelRequiredReason_UsedInTest;
                        break;
                    case eChannelRequiredReason.UsedInADAS:
                        name = PluginResources.ChannelRequiredReason_UsedInADASMap;
                        break;
                }

                if (name != null)
                {
                    accumulated += name + ", ";
                }
                return accumulated;
            });

            // Removes the last ", ". For example, "Chart, Test, " becomes "Chart, Test". If no
            // reason matched, the string stays empty and is not cut.
            if (reasonsString.Length > 0)
            {
                reasonsString = reasonsString.Substring(0, reasonsString.Length - 2);
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
        }

        public string Reason
        {
            get
            {
                return reasonsString;
            }
        }
    }
}

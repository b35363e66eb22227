using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.WPF.Utilities;
using Melmevo.DataSource;
using Melmevo.Core;
using Melmevo.Core.Win;
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Class to represent smoothing level values for the dialog
    /// </summary>
    [DialogView(typeof(ChartSmoothLevelDialog))]
    public class ChartSmoothLevelViewModel
    {
        /// <summary>
        /// List of y axis channels to apply smoothing.
        /// </summary>
        private IEnumerable<ChannelSmoothingInfo> channelsForSmoothLevel;

        /// <summary>
        /// Parent test class
        /// </summary>
        private PluginViewModelBase parent;
        private GraphAreaViewModel gm;

        /// <summary>
        /// Cancel clicked
        /// </summary>
        private Melmevo.Core.MelmevoCommand cancelCommand;

        /// <summary>
        /// OK clicked
        /// </summary>
        private Melmevo.Core.MelmevoCommand okCommand;

        /// <summary>
        /// Constructor initialise list of smoothing settings for y axis channels
        /// </summary>
        /// <param name="vm">The vm.</param>
        /// <param name="gm">The gm.</param>
        public ChartSmoothLevelViewModel(PluginViewModelBase vm, GraphAreaViewModel gm)
        {
            parent = vm;
            this.gm = gm;
            // Y axis channels from every graph of the parent are gathered; channels calculated
            // after processing or from test results are left out, and Distinct drops a channel
            // shown on more than one graph.
            var chnlsToSmooth = parent.GraphVMCollection.SelectMany(gr => gr.ChannelsAvailable.Cast<AxisChannel>().Where(d => d.SelectedForYAxis && !d.Channel.CalculatedAfterTestProcessing && !d.Channel.CalculatedBasedOnTestResult))
                                                        .Distinct()
                                                        .OrderBy(e => (e.YAxisLastUsedOrder == null ? (e.YAxisOriginalOrder == null ? 0 : e.YAxisOriginalOrder.Value) : e.YAxisLastUsedOrder.Value))
                                                        .ThenBy(f => (f.MergeOrder == null ? 0 : f.MergeOrder.Value))
                                                        .ToList();
            //Initialise collection of items
            chnlsToSmooth.ForEach(c => { if (!parent.SmoothingInformation.Any(sinf => sinf.Channel.Equals(c.Channel))) { parent.SmoothingInformation.Add(new ChannelSmoothingInfo(c.Channel)); } });
            // Entries for channels no longer shown are then removed one at a time, searching again
            // after each removal so the list is never changed while it is being enumerated.
            var itemToremove = parent.SmoothingInformation.FirstOrDefault(c => !chnlsToSmooth.Any(ch => ch.Channel.Equals(c.Channel)));

            while(itemToremove != null)
            {
                parent.SmoothingInformation.Remove(itemToremove);

                itemToremove = parent.SmoothingInformation.FirstOrDefault(c => !chnlsToSmooth.Any(ch => ch.Channel.Equals(c.Channel)));
            }

            // This query is deferred, so it is run again each time ChannelsForSmoothLevel is
            // enumerated; it follows the ordering of the gathered channels, and Distinct merges
            // entries found for the same channel.
            channelsForSmoothLevel = chnlsToSmooth
                                            .Select(c => parent.SmoothingInformation.FirstOrDefault(sinf => sinf.Channel.Equals(c.Channel)))
                                            .Distinct();

            // Only the channels on this graph area count as visible; entries for channels shown
            // only on other graphs are marked hidden but stay in the list.
            var selectedChannelsInfo = this.gm.ChannelsAvailable.Cast<AxisChannel>().Where(d => d.SelectedForYAxis && !d.Channel.CalculatedAfterTestProcessing && !d.Channel.CalculatedBasedOnTestResult)
                                                        .Select(r => r.Channel)
                                                        .ToList();

            foreach (ChannelSmoothingInfo chnl in this.ChannelsForSmoothLevel)
            {
                var parentChnl = parent.SmoothingInformation.Find(sinf => sinf.Channel.Equals(chnl.Channel));
                if(parentChnl != null)
                {
                    parentChnl.IsHidden = !selectedChannelsInfo.Contains(chnl.Channel);
                }
                // Editing starts for every entry so that Cancel can roll it back and OK can tell
                // whether its level changed.
                chnl.StartEditing();
            }
        }

        /// <summary>
        /// Gets the channels for smooth level.
        /// </summary>
        /// <value>The channels for smooth level.</value>
        public IEnumerable<ChannelSmoothingInfo> ChannelsForSmoothLevel
        {
            get
            {
                return channelsForSmoothLevel;
            }
        }

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        /// <value>The OK command.</value>
        public Melmevo.Core.MelmevoCommand OKCommand
        {
            get
            {
                okCommand ??= new Melmevo.Core.Win.MelmevoCommand(OK, CanOK);
                return okCommand;
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public Melmevo.Core.MelmevoCommand CancelCommand
        {
            get
            {
                cancelCommand ??= new Melmevo.Core.Win.MelmevoCommand(Cancel, CanCancel);
                return cancelCommand;
            }
        }

        /// <summary>
        /// Whether the cancel command can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private bool CanCancel(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The action for when the OK command on a dialog can be executed
        /// </summary>
        /// <param name="parameter">The parameter passed thru from dialog calling.</param>
        private bool CanOK(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Not saving any changes made even if Smoothrange slider was changed
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void Cancel(object parameter)
        {
            // Rolling back every entry puts back the level held when editing started, even where a
            // slider was moved.
            foreach (ChannelSmoothingInfo chnl in this.ChannelsForSmoothLevel)
            {
                chnl.RollBack();
            }
            DialogService.MyInstance.CloseDialog(this, false);
        }

        /// <summary>
        /// Apply the smoothing for changed settings
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OK(object parameter)
        {
            // The dialog closes before the changes are applied, so the smoothing work runs after
            // it has gone.
            DialogService.MyInstance.CloseDialog(this, true);
            List<ChannelInfo> lst = new List<ChannelInfo>();
            foreach (ChannelSmoothingInfo chnl in this.ChannelsForSmoothLevel)
            {
                // Only entries whose level changed are committed and passed on, so unchanged
                // channels are not smoothed again; an empty list is still passed when nothing
                // changed.
                if (chnl.SmoothLevelChanged)
                {
                    lst.Add(chnl.Channel);

                    chnl.Commit();
                }
            }

            this.parent.SmoothLevelChangedForChannels(lst);
        }
    }

    /// <summary>
    /// Class to represent MelmevoChannel or a list of merged channels
    /// </summary>
    public class DefaultYAxisChannel
    {
        /// <summary>
        /// Set only by the standalone constructor; null when this object was built from merged
        /// channels.
        /// </summary>
        private MelmevoChannel channel;

        /// <summary>
        /// Set only by the merged constructor; null for a standalone channel, so only one of the
        /// two fields is ever set.
        /// </summary>
        private List<MelmevoChannel> oneOfTheChannels;

        /// <summary>
        /// Constructor for the case when there are no merged channels
        /// </summary>
        /// <param name="channel">Standalone channel.</param>
        public DefaultYAxisChannel(MelmevoChannel channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// Constructor for merged channels
        /// </summary>
        /// <param name="channels">Merged channels.</param>
        public DefaultYAxisChannel(List<MelmevoChannel> channels)
        {
            oneOfTheChannels = channels;
        }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        /// <value>The channel.</value>
        public MelmevoChannel Channel
        {
            get
            {
                return channel;
            }
        }

        /// <summary>
        /// Gets the one of the channels.
        /// </summary>
        /// <value>The one of the channels.</value>
        public List<MelmevoChannel> OneOfTheChannels
        {
            get
            {
                return oneOfTheChannels;
            }
        }
    }
}

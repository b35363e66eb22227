using System.Collections.Generic;
using System.Linq;
using Melmevo.WPF.Utilities;
using Melmevo.DataSource;
using Melmevo.Core;
using Melmevo.Core.Win;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Class for a dialog box to present the list of Y axis and their supported properties to user
    /// </summary>
    [DialogView(typeof(ChartScaleDialog))]
    public class ChartScaleDialogViewModel
    {
        /// <summary>
        /// Viewmodel of parent GraphArea
        /// </summary>
        private GraphAreaViewModel graphvm;

        /// <summary>
        /// Cancel clicked
        /// </summary>
        private Melmevo.Core.MelmevoCommand cancelCommand;

        /// <summary>
        /// OK clicked
        /// </summary>
        private Melmevo.Core.MelmevoCommand okCommand;

        /// <summary>
        /// Constructor to initialise viewmodel of parent GraphArea
        /// </summary>
        /// <param name="gm"></param>
        public ChartScaleDialogViewModel(GraphAreaViewModel gm)
        {
            graphvm = gm;
        }

        /// <summary>
        /// Gets the y axis channels.
        /// </summary>
        /// <value>The y axis channels.</value>
        public IEnumerable<AxisChannel> YAxisChannels
        {
            get
            {
                // Only channels chosen for the Y axis are listed, ordered by last used axis
                // position, falling back to the original position and then 0 when both are null,
                // so channels with no order come first.
                return graphvm.ChannelsAvailableList
                                .Where(c => c.SelectedForYAxis)
                                .OrderBy(c => (c.YAxisLastUsedOrder == null ? (c.YAxisOriginalOrder == null ? 0 : c.YAxisOriginalOrder.Value) : c.YAxisLastUsedOrder.Value))
                                .ThenBy(d => (d.MergeOrder == null ? 0 : d.MergeOrder.Value));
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
                // The command is created once on first access and the same instance is returned
                // afterwards, so bindings always see one object.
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
        /// Cancels the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void Cancel(object parameter)
        {

            // Every available channel is reset, not only those listed, so edits on any channel are
            // discarded before the dialog closes.
            this.graphvm.ChannelsAvailableList.ForEach(c => { c.CancelMinMax(); });
            DialogService.MyInstance.CloseDialog(this, false);

        }

        /// <summary>
        /// When OK is used save the new limits and close the dialog
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OK(object parameter)
        {
            // Only base graph channels carry the limits the user edits; each one pushes its Min
            // and Max to every non-base channel on the same axis position.
            foreach (var chnl in this.graphvm.ChannelsAvailableList)
            {
                if (chnl.BaseGraph)
                {
                    // Matching uses YAxisLastUsedOrder, so two base channels on one null order
                    // would both write to every non-base channel with a null order, and the last
                    // one wins.
                    foreach (var i in this.graphvm.ChannelsAvailableList.Where(c => c.YAxisLastUsedOrder == chnl.YAxisLastUsedOrder && c.BaseGraph == false))
                    {
                        i.Min = chnl.Min;
                        i.Max = chnl.Max;
                        // Each follower is committed straight after its limits are copied, so the
                        // copied values are the ones saved.
                        i.CommitMinMax();
                    }
                    chnl.CommitMinMax();
                }
            }
            // The chart is redrawn after all commits so the new limits are used in one pass.
            graphvm.DrawFull();
            
            DialogService.MyInstance.CloseDialog(this, true);
        }
    }
}

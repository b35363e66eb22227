/*
 * Edits working clones of the parent's maths channels, so nothing reaches the parent until OK
 * succeeds; Cancel just closes and drops the clones. Changing SelectedChannel loads its unit into
 * SelectedUnitText and rebuilds AvailableChannels: the parent's non-maths channels, plus only
 * those edited maths channels that come before the selection in Channels. OK runs ValidateForOK
 * and stops with a message on the first failure. It then marks which channels need a requery,
 * including their dependants, and removes stale channel data from every session of the host. Last,
 * it replaces the parent's MathsChannels with the clones and closes the dialog.
 */
using Infralution.Localization.Wpf;
using Melmevo.Core;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    [DialogViewAttribute(typeof(MathsChannelConfigDialog))]
    public class MathsChannelConfigDialogViewmodel : INotifyPropertyChanged
    {
        private const string NewMathsChannelNamePrefix = "MathsChannel";

        /// <summary>
        /// Owns the real MathsChannels list and the full channel list; its MathsChannels is only
        /// written in OK.
        /// </summary>
        private PluginViewModelBase parent;

        /// <summary>
        /// Holds the parent's non-maths channels plus whichever edited maths channels the
        /// SelectedChannel setter adds ahead of the current selection.
        /// </summary>
        private ObservableCollection<IExpressionBuilderChannelItem> availableChannels;
        private string selectedUnitText;
        private MathsChannel selectedChannel;

        private MelmevoCommand addChannelCommand;
        private MelmevoCommand deleteChannelCommand;
        private MelmevoCommand okCommand;
        private MelmevoCommand cancelCommand;

        public MathsChannelConfigDialogViewmodel(PluginViewModelBase parent)
        {
            this.parent = parent;

            // Maths channels are left out here because they are re-added from the edited Channels
            // list, not from the parent's saved copies.
            this.availableChannels = new ObservableCollection<IExpressionBuilderChannelItem>(parent.AvailableChannels.Where(c => !c.IsMathsChannel));

            // Cloning each channel keeps edits off the parent's objects, so Cancel needs no undo.
            this.Channels = new ObservableCollection<MathsChannel>();
            foreach (MathsChannel channel in this.parent.MathsChannels)
            {
                MathsChannel clone = channel.Clone();
                this.Channels.Add(clone);
            }
        }

        public ObservableCollection<MathsChannel> Channels { get; }

        /// <summary>
        /// Assigned from outside; when null, a selection change simply skips the refresh.
        /// </summary>
        public ICommand RefreshExpressionBuilderCommand { get; set; }
        public ICommand RefreshColumnExpressionBuilderCommand { get; set; }

        public string SelectedUnitText
        {
            get { return this.selectedUnitText; }
            // Writing the text also writes the selected channel's Unit, so the unit box edits the
            // channel directly.
            set
            {
                if (this.selectedUnitText != value)
                {
                    this.selectedUnitText = value;
                    this.PropertyChanged.Raise(this, "SelectedUnitText");
                    if (this.SelectedChannel != null)
                    {
                        this.SelectedChannel.Unit = value;
                    }
                }
            }
        }

        public MathsChannel SelectedChannel
        {
            get { return this.selectedChannel; }
            // Order matters: the selection is stored and announced first, then the unit text is
            // loaded and the available list rebuilt for the new selection.
            set
            {
                if (this.selectedChannel != value)
                {
                    this.selectedChannel = value;
                    this.PropertyChanged.Raise(this, "SelectedChannel");
                    if (this.RefreshExpressionBuilderCommand != null)
                    {
                        this.RefreshExpressionBuilderCommand.Execute(null);
                    }
                    this.PropertyChanged.Raise(this, "AvailableChannels");
                    if (this.selectedChannel != null)
                    {
                        // Because the text setter also writes Unit, selecting a channel stores
                        // UnitWithoutSuffix back into its Unit whenever the text changes.
                        this.SelectedUnitText = this.selectedChannel.UnitWithoutSuffix;
                    }
                    else
                    {
                        this.SelectedUnitText = string.Empty;
                    }

                    // Removes every maths channel entry one at a time until none is left, so the
                    // list is back to only non-maths channels.
                    IExpressionBuilderChannelItem existingMathsChannel = this.availableChannels.FirstOrDefault(c => c is MathsChannel);
                    while (existingMathsChannel != null)
                    {
                        this.availableChannels.Remove(existingMathsChannel);
                        existingMathsChannel = this.availableChannels.FirstOrDefault(c => c is MathsChannel);
                    }

                    // Adds edited channels in order until the selection is reached. For example,
                    // with Channels A, B, C and B selected, only A is added. With no selection,
                    // all three are added.
                    foreach (MathsChannel channel in this.Channels)
                    {
                        if (channel == this.selectedChannel)
                        {
                            break;
                        }
                        this.availableChannels.Add(channel);
                    }
                }
            }
        }

        public ObservableCollection<IExpressionBuilderChannelItem> AvailableChannels
        {
            get { return this.availableChannels; }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event raised when a property on this object has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Created once on first access and reused afterwards.
        /// </summary>
        public MelmevoCommand AddChannelCommand
        {
            get
            {
                if (this.addChannelCommand == null)
                {
                    this.addChannelCommand = new Melmevo.Core.Win.MelmevoCommand(OnAddChannel, CanAddChannel);
                }
                return this.addChannelCommand;
            }
        }

        private bool CanAddChannel(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Picks one more than the highest numeric suffix on names starting with the prefix. For
        /// example, MathsChannel2, mathschannel7 and MathsChannelX give 7, so the new channel is
        /// MathsChannel8. A suffix that won't parse, such as X or one that overflows, counts as 0.
        /// </summary>
        private void OnAddChannel(object parameter)
        {
            int maxSuffixVal = 0;
            foreach (MathsChannel channel in Channels)
            {
                if (channel.Name.StartsWith(NewMathsChannelNamePrefix, true, CultureInfo.InvariantCulture) && channel.Name.Length > NewMathsChannelNamePrefix.Length)
                {
                    string suffix = channel.Name.Substring(NewMathsChannelNamePrefix.Length);
                    int suffixVal = 0;
                    try
                    {
                        suffixVal = Convert.ToInt32(suffix);
                    }
                    catch { }
                    if (suffixVal > maxSuffixVal)
                    {
                        maxSuffixVal = suffixVal;
                    }
                }
            }

            MathsChannel newChannel = new MathsChannel();
            newChannel.Name = NewMathsChannelNamePrefix + (maxSuffixVal + 1).ToString();
            Channels.Add(newChannel);
            // Selecting the new channel also rebuilds AvailableChannels, so it sees every channel
            // before it.
            this.SelectedChannel = newChannel;
        }

        public MelmevoCommand DeleteChannelCommand
        {
            get
            {
                if (this.deleteChannelCommand == null)
                {
                    this.deleteChannelCommand = new Melmevo.Core.Win.MelmevoCommand(OnDeleteChannel, CanDeleteChannel);
                }
                return this.deleteChannelCommand;
            }
        }

        private bool CanDeleteChannel(object parameter)
        {
            return SelectedChannel != null;
        }

        /// <summary>
        /// Keeps the selection at the same position after removal, falls back to the new last item,
        /// or clears it. For example, deleting index 2 of 3 leaves 2 items, so index 1 is selected.
        /// </summary>
        private void OnDeleteChannel(object parameter)
        {
            int selectedIndex = Channels.IndexOf(this.SelectedChannel);
            Channels.Remove(this.SelectedChannel);
            if (Channels.Count > selectedIndex)
            {
                this.SelectedChannel = Channels[selectedIndex];
            }
            else if (Channels.Count > 0)
            {
                this.SelectedChannel = Channels[Channels.Count - 1];
            }
            else
            {
                this.SelectedChannel = null;
            }
        }

        public MelmevoCommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new Melmevo.Core.Win.MelmevoCommand(OK, CanOK);
                }
                return this.okCommand;
            }
        }

        private bool CanOK(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Order of checks in ValidateForOK: an expression problem is reported before a name
        /// problem, and a name problem before duplicates.
        /// </summary>
        internal enum OKValidationResult
        {
            Valid,
            InvalidExpression,
            InvalidChannelName,
            DuplicateChannelName
        }

        /// <summary>
        /// Collects each name that matches a parent non-maths channel or another edited channel,
        /// compared case-insensitively. Each name is listed once, but the Contains check is
        /// case-sensitive, so Speed and speed both appear. The list is filled even when a
        /// higher-priority result is returned.
        /// </summary>
        internal MathsChannelConfigDialogViewmodel.OKValidationResult ValidateForOK(out List<string> duplicateNames)
        {
            duplicateNames = new List<string>();
            bool invalidName = false;
            bool invalidExpression = false;

            foreach (MathsChannel chnl in Channels)
            {
                if (parent.AvailableChannels.Any(c => !c.IsMathsChannel && string.Compare(c.ChannelName, chnl.Name, true) == 0) && !duplicateNames.Contains(chnl.Name))
                {
                    duplicateNames.Add(chnl.Name);
                }

                if (Channels.Count(c => string.Compare(c.Name, chnl.Name, true) == 0) > 1 && !duplicateNames.Contains(chnl.Name))
                {
                    duplicateNames.Add(chnl.Name);
                }

                invalidName = invalidName || String.IsNullOrEmpty(chnl.Name);
                // An expression counts as invalid when it is empty or has any error text.
                invalidExpression = invalidExpression || String.IsNullOrEmpty(chnl.Expression) || !String.IsNullOrEmpty(chnl.ExpressionError);
            }

            if (invalidExpression)
            {
                return MathsChannelConfigDialogViewmodel.OKValidationResult.InvalidExpression;
            }
            
            if (invalidName)
            {
                return MathsChannelConfigDialogViewmodel.OKValidationResult.InvalidChannelName;
            }
            
            if (duplicateNames.Count != 0)
            {
                return MathsChannelConfigDialogViewmodel.OKValidationResult.DuplicateChannelName;
            }
            
            return MathsChannelConfigDialogViewmodel.OKValidationResult.Valid;
        }

        private static void ShowValidationMessageBox(string message)
        {
            MessageBoxHelper.ShowMessage(message, Resources.MathsChannelRibbonCaption);
        }

        private void OK(object parameter)
        {
            // Each failure shows its message and returns before any state is changed, leaving the
            // dialog open.
            MathsChannelConfigDialogViewmodel.OKValidationResult result = this.ValidateForOK(out List<string> duplicateNames);

            if (result == MathsChannelConfigDialogViewmodel.OKValidationResult.InvalidExpression)
            {
                ShowValidationMessageBox(Resources.MathsChannelExprValidation);
                return;
            }
            else if (result == MathsChannelConfigDialogViewmodel.OKValidationResult.InvalidChannelName)
            {
                ShowValidationMessageBox(Resources.MathsChannelNameValidation);
                return;
            }
            else if (result == MathsChannelConfigDialogViewmodel.OKValidationResult.DuplicateChannelName)
            {
                ShowValidationMessageBox(string.Format(Resources.MathsChannelDuplicateValidation, string.Join(",", duplicateNames)));
                return;
            }

            //Add requery properties
            foreach (MathsChannel chnl in this.Channels)
            {
                // Exact, case-sensitive name match, so a renamed channel has no match and is
                // marked for requery.
                MathsChannel existing = parent.MathsChannels.Find(c => c.Name == chnl.Name);
                // A requery is needed when the channel is new or renamed, or when its Expression,
                // Accumulate or Integrate setting has changed.
                chnl.RequireChannelRequery = existing == null || existing.Expression != chnl.Expression || existing.Accumulate != chnl.Accumulate || existing.Integrate != chnl.Integrate;
                List<MathsChannel> dependantChannels = chnl.GetDependantMathsChannels(Channels.ToList()).ToList();
                // If neither this channel nor any channel from GetDependantMathsChannels needs a
                // requery, nothing is marked; otherwise this channel and all those channels are
                // marked.
                if (chnl.RequireChannelRequery == false && dependantChannels.Any(c => c.RequireChannelRequery == true) == false)
                    continue;
                chnl.RequireChannelRequery = true;
                dependantChannels.ForEach(c => c.RequireChannelRequery = true);
            }

            //Remove old channel data if name changed or maths channles has been deleted.
            foreach (MathsChannel c in parent.MathsChannels
                .Where(c => Channels.Any(d => d.Name == c.Name && d.RequireChannelRequery) || !Channels.Any(d => d.Name == c.Name)).ToList())
            {
                // For each saved channel that is gone from the edited list (deleted or renamed) or
                // needs a requery, its data is removed from every session of the host, under both
                // the bare name and the plugin-prefixed name.
                foreach (SessionManager.SessionBase session in SessionManager.SessionsMaster.Instance.GetSessions(parent?.HostId))
                {
                    session.RemoveContextBasedChannels(parent.ContentID, c.Name);
                    session.RemoveContextBasedChannels(parent.ContentID, parent.PluginChannelPrefix + c.Name);
                }
            }

            // Must follow the removal step, which reads the parent's old list to find what to
            // remove.
            parent.MathsChannels.Clear();
            parent.MathsChannels.AddRange(Channels);

            // Passing true reports acceptance to DialogService.
            DialogService.MyInstance.CloseDialog(this, true);
        }

        public MelmevoCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new Melmevo.Core.Win.MelmevoCommand(Cancel, CanCancel);
                }
                return this.cancelCommand;
            }
        }

        private bool CanCancel(object parameter)
        {
            return true;
        }

        private void Cancel(object parameter)
        {
            // Closes with false; the parent's MathsChannels was never touched, so the edits are
            // discarded.
            DialogService.MyInstance.CloseDialog(this, false);
        }
    }
}

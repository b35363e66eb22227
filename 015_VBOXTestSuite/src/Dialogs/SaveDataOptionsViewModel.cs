/*
 * Holds the state of a save-data dialog: the caller supplies the sessions to choose from, the
 * preselected session and optional extra channels, and the dialog closes through OK or Cancel
 * commands. Extra channels are wrapped in tri-state selection rows, led by one row that stands for
 * all channels. A change to a single row recomputes the all row, and a change to the all row
 * pushes its value to every row. Both handlers write through SetSelectionByCode, which raises no
 * further SelectionChanged, so they do not call each other. OK gathers the ticked channels for the
 * caller to read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System.ComponentModel;

namespace VBOXTestSuite.Dialogs
{
    [DialogView(typeof(SaveDataOptionsDialog))]
    public class SaveDataOptionsViewModel : INotifyPropertyChanged
    {
        #region Private data

        private List<SessionBase> availableSessions;
        private SessionBase selectedSession;

        /// <summary>
        /// Stays null when the caller passes no extra channels, so bindings and OK must expect
        /// null; otherwise index 0 is the all row.
        /// </summary>
        private List<ChannelSelection> additionalChannelsToExport;
        /// <summary>
        /// Filled only by OK; it is null before that, after Cancel, or when there are no extra
        /// channels.
        /// </summary>
        private List<SessionChannelInfo> selectedChannelsToExport;

        private Melmevo.Core.MelmevoCommand cancelCommand;
        private Melmevo.Core.MelmevoCommand okCommand;

        #endregion

        #region Public / internal data

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// ViewModel for SaveDataOptionsDialog
        /// </summary>
        /// <param name="sessions">Collection of available sessions</param>
        /// <param name="selectedSession">Selected session</param>
        /// <param name="additionalChannelsToExport">Additional channels export option</param>
        public SaveDataOptionsViewModel(List<SessionBase> sessions, SessionBase selectedSession, List<SessionChannelInfo> additionalChannelsToExport)
        {
            this.availableSessions = sessions;
            // A null or empty list creates no rows at all, not even the all row.
            if (additionalChannelsToExport != null && additionalChannelsToExport.Count > 0)
            {
                this.additionalChannelsToExport = new List<ChannelSelection>();

                // A null channel marks the all row, which gets a different handler from the
                // per-channel rows.
                var asc = new ChannelSelection(null);
                asc.SelectionChanged += AllChannel_PropertyChanged;
                this.additionalChannelsToExport.Add(asc);

                foreach (var ch in additionalChannelsToExport)
                {
                    var cos = new ChannelSelection(ch);
                    cos.SelectionChanged += Channel_PropertyChanged;
                    this.additionalChannelsToExport.Add(cos);
                }
            }

            this.selectedSession = selectedSession;
        }

        private void Channel_PropertyChanged(object sender, System.EventArgs e)
        {
            // Recomputes the all row from the per-channel rows: all true gives true, all false
            // gives false, and any mix gives null. For example, two rows holding true and false
            // set the all row to null.
            var asc = additionalChannelsToExport.Find(c => c.IsAllChannels);

            if(additionalChannelsToExport.Where(c => !c.IsAllChannels).All(d => d.Selection == true))
                asc.SetSelectionByCode(true);
            else if (additionalChannelsToExport.Where(c => !c.IsAllChannels).All(d => d.Selection == false))
                asc.SetSelectionByCode(false);
            else
                asc.SetSelectionByCode(null);
        }
        
        private void AllChannel_PropertyChanged(object sender, System.EventArgs e)
        {
            // A null on the all row changes nothing here; setting by code also rewrites the all
            // row itself, which has no effect because its value already matches.
            var source = (ChannelSelection)sender;

            if (source.Selection == true)
                additionalChannelsToExport.ForEach(c => c.SetSelectionByCode(true));
            else if (source.Selection == false)
                additionalChannelsToExport.ForEach(c => c.SetSelectionByCode(false));
        }

        #region Command Properties
        public Melmevo.Core.MelmevoCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new Melmevo.Core.Win.MelmevoCommand(Cancel, this.CanCancel);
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
            DialogService.MyInstance.CloseDialog(this, false);
        }

        public Melmevo.Core.MelmevoCommand OKCommand
        {
            get
            {
                if (this.okCommand == null)
                {
                    this.okCommand = new Melmevo.Core.Win.MelmevoCommand(OK, this.CanOK);
                }

                return this.okCommand;
            }
        }

        private bool CanOK(object parameter)
        {
            // OK stays unavailable until a session is chosen.
            return selectedSession != null;
        }

        private void OK(object parameter)
        {
            // Only per-channel rows holding exactly true are counted; rows at false or null are
            // left out.
            if (additionalChannelsToExport != null)
                selectedChannelsToExport = additionalChannelsToExport.Where(c => !c.IsAllChannels && c.Selection == true).Select(d => d.Channel).ToList();
            DialogService.MyInstance.CloseDialog(this, true);
        }
        #endregion

        #region Properties for Databinding
        public SessionBase SelectedSession
        {
            get => selectedSession;
            set 
            {
                if(selectedSession != value)
                {
                    selectedSession = value;
                    PropertyChanged.Raise(this, nameof(SelectedSession));
                }
            }
        }

        public List<SessionBase> AvailableSessions => availableSessions;

        public List<SessionChannelInfo> SelectedChannelsToExport => selectedChannelsToExport;

        public List<ChannelSelection> AdditionalChannelsToExport => additionalChannelsToExport;

        #endregion

        #region Auxiliary classes

        /// <summary>
        /// One tick row for a channel, or for all channels when the channel is null; Caption falls
        /// back to the resource text for the all row.
        /// </summary>
        public class ChannelSelection : INotifyPropertyChanged
        {
            public event EventHandler SelectionChanged;
            private SessionChannelInfo channel;
            bool? selection = false;
            bool smoothedChannel;

            public ChannelSelection(SessionChannelInfo channel, bool smoothedChannel = false)
            {
                this.channel = channel;
                this.smoothedChannel = smoothedChannel;
            }

            public SessionChannelInfo Channel => channel;

            public string Caption => channel?.ChannelName ?? VBOXTestSuite.Properties.Resources.All;

            public bool IsAllChannels => channel == null;

            /// <summary>
            /// Changes the value while raising only PropertyChanged and not SelectionChanged, so
            /// the view model can update rows without re-entering its own handlers.
            /// </summary>
            internal void SetSelectionByCode(bool? selection)
            {
                if (this.selection != selection)
                {
                    this.selection = selection;
                    PropertyChanged.Raise(this, nameof(Selection));
                }
            }

            public bool? Selection
            {
                get
                {
                    return this.selection; 
                }
                set
                {
                    if (selection != value)
                    {
                        // A null from the view is turned into the negation of the current value,
                        // so user input never stores null: true followed by null becomes false.
                        // Only SetSelectionByCode can store null.
                        if (value == null)
                            selection = !selection;
                        else
                            selection = value;
                        SelectionChanged.Invoke(this, null);
                        PropertyChanged.Raise(this, nameof(Selection));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        #endregion
    }
}

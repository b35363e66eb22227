/*
 * Polls for a media-card directory list while a no-media indicator is showing, and tracks whether
 * a new directory is being created. A one-shot two-second timer sends RefreshMediaCardList on the
 * "MediaApi" messenger channel. Each GotMediaCardList reply, page change, expander toggle or
 * indicator change calls RefreshMediaTimer, which restarts the timer only while all of its UI
 * conditions hold. Changes to CreateNewDirectory broadcast messages, and MediaApiRefreshDone turns
 * it back off.
 */
using GalaSoft.MvvmLight.Messaging;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for FileNameControl.xaml
    /// </summary>
    public partial class FileNameControl : UserControl, INotifyPropertyChanged
    {
        System.Timers.Timer RefreshDirectoriesTimer;
        const int RefreshDirectoriesTimerUpdate = 2000;

        public FileNameControl()
        {
            // AutoReset is false, so each Start yields exactly one Elapsed; repeated polling comes
            // only from RefreshMediaTimer restarting the timer after each reply.
            RefreshDirectoriesTimer = new Timer(RefreshDirectoriesTimerUpdate)
            {
                AutoReset = false,
                Enabled = false
            };
            RefreshDirectoriesTimer.Elapsed += RefreshDirectoriesTimer_Elapsed;

            InitializeComponent();
            View.CurrentPageChanged += View_CurrentPageChanged;
            Messenger.Default.Register<Messages>(this, "MediaApi", OnMessageReceived);
        }

        ~FileNameControl()
        {
            RefreshDirectoriesTimer.Stop();
            RefreshDirectoriesTimer.Elapsed -= RefreshDirectoriesTimer_Elapsed;
            View.CurrentPageChanged -= View_CurrentPageChanged;
            Messenger.Default.Unregister<Messages>(this, "MediaApi", OnMessageReceived);
        }

        private void OnMessageReceived(Messages msg)
        {
            if (msg == Messages.GotMediaCardList)
                RefreshMediaTimer();
            else if (msg == Messages.MediaApiRefreshDone)
                CreateNewDirectory = false;
        }

        /// <summary>
        /// This runs on a thread-pool thread, not the UI thread; it only posts a request, and the
        /// reply comes back through OnMessageReceived.
        /// </summary>
        private void RefreshDirectoriesTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Messenger.Default.Send(Messages.RefreshMediaCardList, "MediaApi");
        }

        bool createNewDirectory = false;

        private void View_CurrentPageChanged(object sender, System.EventArgs e)
        {
            RefreshMediaTimer();
        }

        public bool CreateNewDirectory
        {
            get { return createNewDirectory; }
            set
            {
                if (value != createNewDirectory)
                {
                    createNewDirectory = value;
                    RaisePropertyChanged(nameof(CreateNewDirectory));
                    // Sends a tokenless (PageId.AllPages, bool) tuple carrying the inverse of the
                    // new value, then requests a media API refresh. Because of the equality guard,
                    // a MediaApiRefreshDone that arrives while the value is already false sends
                    // nothing.
                    Messenger.Default.Send((PageId.AllPages, !value));
                    Messenger.Default.Send(Messages.RefreshMediaApi, "MediaApi");
                }
            }
        }

        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void AddNewDirectoryButton_Click(object sender, RoutedEventArgs e) => CreateNewDirectory = true;

        private void CancelBtn_Click(object sender, RoutedEventArgs e) => CreateNewDirectory = false;

        private void RefreshMediaTimer()
        {
            // Stopping first leaves at most one pending tick, however many triggers arrive.
            RefreshDirectoriesTimer.Stop();

            var dispatch = Dispatcher;
            // Calls driven by Elapsed arrive off the UI thread, so the control checks go through
            // Invoke, which waits for them. A missing or shutting-down dispatcher skips the checks
            // and leaves the timer stopped.
            if (dispatch != null && !dispatch.HasShutdownStarted)
            {
                dispatch.Invoke(() =>
                {
                    if (View.CurrentPage == PageId.LoggingHome &&
                        FileNameExpander.IsExpanded &&
                        NoMediaDetected.Visibility == Visibility.Visible)
                    {
                        RefreshDirectoriesTimer.Start();
                    }
                });
            }
        }

        private void NoMediaDetected_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshMediaTimer();
        }

        private void FileNameExpander_ExpandedChanged(object sender, RoutedEventArgs e)
        {
            RefreshMediaTimer();
        }
    }
}

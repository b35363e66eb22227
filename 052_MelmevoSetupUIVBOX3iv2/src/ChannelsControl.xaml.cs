/*
 * Code-behind for a user control that broadcasts an expander selection, as a (RecordId, int)
 * tuple, through the MVVM Light default messenger. A static SelectedExpander, shared by every
 * instance, remembers the selection. SelectOnLoad is sent once when the control first loads, and
 * toggling the advanced-options check box re-sends the remembered selection after a short delay.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ChannelsControl.xaml
    /// </summary>
    public partial class ChannelsControl : UserControl
    {
        /// <summary>
        /// The Channels control identifier.
        /// </summary>
        internal const string Id = "ChannelsControl";
        /// <summary>
        /// This field is static, so the last selection outlives any single control instance. The
        /// checks below treat a default RecordId as no selection.
        /// </summary>
        static (RecordId, int) selectedExpander = (default(RecordId), 0);
        internal static (RecordId ecuId, int moduleSerialNumber) SelectedExpander { get => selectedExpander; set => selectedExpander = (value.Item1, value.Item2); }

        private (RecordId, int) SelectOnLoad { get; set; } = (default(RecordId), 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelsControl"/> class.
        /// </summary>
        public ChannelsControl()
        {
            this.InitializeComponent();
        }

        private void ChannelsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the handler runs at most once per instance, even if Loaded
            // is raised again later.
            this.Loaded -= this.ChannelsControl_Loaded;
            if (SelectOnLoad.Item1 != default(RecordId))
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((SelectOnLoad.Item1, SelectOnLoad.Item2));
            }

            // The pending value is reset after use, so a later load can never replay a stale
            // selection.
            SelectOnLoad = (default(RecordId), 0);
        }

        private void ShowAdvancedOptionsCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            // Trigger the message to update the selected channel
            if (DataContext != null)
            {
                if (SelectedExpander.Item1 != default(RecordId))
                {
                    // The tuple is copied into a local so that the task sends the value captured
                    // at the toggle, even if SelectedExpander changes in the meantime.
                    var temp = (SelectedExpander.Item1, SelectedExpander.Item2);
                    Task.Factory.StartNew(() =>
                    {
                    // Sleeping on a thread-pool task delays the message by about 100 ms without
                    // blocking the UI thread. Dispatcher.Invoke then sends it on the UI thread.
                    System.Threading.Thread.Sleep(100);
                        Dispatcher.Invoke(() =>
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(temp);
                    });
                    });
                }
            }
        }
    }
}

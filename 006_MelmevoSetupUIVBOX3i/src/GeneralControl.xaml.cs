using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for GeneralControl.xaml
    /// </summary>
    public partial class GeneralControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GeneralControl()
        {
            this.InitializeComponent();
        }

        #region Routed Events

        /// <summary>
        /// Event Handler for the ShowExtraInfoButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowExtraInfoButton_Click(object sender, RoutedEventArgs e)
        {
            // Broadcasts the plain string "gps" through the default messenger; only recipients
            // registered for string messages receive it, and nothing here waits for a reply.
            Messenger.Default.Send("gps");
        }

        #endregion
    }
}

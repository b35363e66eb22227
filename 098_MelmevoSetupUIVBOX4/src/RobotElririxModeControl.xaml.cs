using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for RobotElririxModeControl.xaml
    /// </summary>
    public partial class RobotElririxModeControl : UserControl
    {
        public RobotElririxModeControl()
        {
            InitializeComponent();
        }
                
       /// <summary>
       /// Handles the Click event of the Button control by sending the "localcoordinates" message.
       /// </summary>
       /// <param name="sender">The source of the event.</param>
       /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Sent as a plain string through Messenger.Default, so every recipient registered for
            // string messages receives it.
            Messenger.Default.Send("localcoordinates");            
        }
    }
}

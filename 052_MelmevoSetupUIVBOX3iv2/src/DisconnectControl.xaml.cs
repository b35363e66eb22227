/*
 * Lets the user disconnect the module of the ModuleSetup bound as data context, ignoring clicks
 * while that module reports it is busy.
 */
using System.Windows;
using System.Windows.Controls;

using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for DisconnectControl.xaml
    /// </summary>
    public partial class DisconnectControl : UserControl
    {
        public DisconnectControl()
        {
            this.InitializeComponent();
        }

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            ModuleSetup ModuleSetup = this.DataContext as ModuleSetup;
            // A null Module does not block the command; only a busy one does.
            if (ModuleSetup != null && (ModuleSetup.Module == null || !ModuleSetup.Module.IsBusy))
            {
                ModuleSetup.Disconnect.Execute(true);
            }
        }
    }
}

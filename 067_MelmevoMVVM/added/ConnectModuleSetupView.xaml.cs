using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The set-up program's connect view: picks the port, opens it and asks ModuleSetup for the
    /// module of the unit on it (ModuleSetup then shows that module's view).
    /// </summary>
    public partial class ConnectModuleSetupView : UserControl
    {
        public ConnectModuleSetupView()
        {
            InitializeComponent();
        }

        private void OnConnectButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ModuleSetup moduleSetup))
            {
                return;
            }

            string portName = PortComboBox.SelectedValue as string ?? moduleSetup.RequestedPortName;
            if (moduleSetup.OpenPort.CanExecute(portName))
            {
                moduleSetup.OpenPort.Execute(portName);
            }

            if (moduleSetup.GetModule.CanExecute(null))
            {
                moduleSetup.GetModule.Execute(null);
            }
        }
    }
}

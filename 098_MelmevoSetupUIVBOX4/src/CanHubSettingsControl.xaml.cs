/*
 * Code-behind that only loads the control's XAML markup in its constructor; no other logic is
 * defined here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanHubSettingsControl.xaml
    /// </summary>
    public partial class CanHubSettingsControl : UserControl
    {
        public CanHubSettingsControl()
        {
            InitializeComponent();
        }
    }
}

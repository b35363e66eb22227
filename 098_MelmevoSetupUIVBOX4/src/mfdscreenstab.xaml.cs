/*
 * Builds the screens tab from its XAML through InitializeComponent and adds no logic of its own.
 */
using System.Windows.Controls;
using Melmevo.WPF.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for MfdScreensTab.xaml
    /// </summary>
    public partial class MfdScreensTab : UserControl
    {
        public MfdScreensTab()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF user control with no behaviour of its own; the constructor only builds the
 * content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for RoofMountLeverArmOffsetControl.xaml
    /// </summary>
    public partial class RoofMountLeverArmOffsetControl : UserControl
    {
        public RoofMountLeverArmOffsetControl()
        {
            InitializeComponent();
        }
    }
}

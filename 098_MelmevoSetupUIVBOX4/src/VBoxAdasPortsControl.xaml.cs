/*
 * Code-behind for the ADAS ports view, which only loads its XAML-defined content in the
 * constructor.
 */
using Melmevo.VBox.Setup;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for VBoxAdasPortsControl.xaml
    /// </summary>
    public partial class VBoxAdasPortsControl : UserControl
    {
        public VBoxAdasPortsControl()
        {
            InitializeComponent();
        }
    }
}

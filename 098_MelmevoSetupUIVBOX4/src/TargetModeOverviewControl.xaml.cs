/*
 * Code-behind for the target-mode overview. It only loads the markup through InitializeComponent,
 * and all behaviour lives in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Setup.ModulesBase;
using Melmevo.DataManger;
using Melmevo.SetupUI.VBOX4.Properties;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for TargetModeOverviewControl.xaml
    /// </summary>
    public partial class TargetModeOverviewControl : UserControl
    {
        public TargetModeOverviewControl()
        {
            InitializeComponent();
        }
    }
}

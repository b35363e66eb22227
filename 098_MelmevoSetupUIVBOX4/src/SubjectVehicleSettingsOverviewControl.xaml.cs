/*
 * Code-behind for the subject-vehicle settings overview. It only loads the markup through
 * InitializeComponent, and all behaviour lives in the XAML.
 */
using Melmevo.Setup.ModulesBase;
using System.Windows.Controls;
using Melmevo.SetupUI.VBOX4.Properties;
using System.Windows;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SubjectVehicleSettingsOverviewControl.xaml
    /// </summary>
    public partial class SubjectVehicleSettingsOverviewControl : UserControl
    {
        public SubjectVehicleSettingsOverviewControl()
        {
            InitializeComponent();
        }
    }
}

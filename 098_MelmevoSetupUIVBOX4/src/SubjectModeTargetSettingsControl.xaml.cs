/*
 * Code-behind for a XAML user control that only loads its markup through InitializeComponent and
 * adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Setup.ModulesBase;
using Melmevo.DataManger;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SubjectModeTargetSettingsControl.xaml
    /// </summary>
    public partial class SubjectModeTargetSettingsControl : UserControl
    {
        public SubjectModeTargetSettingsControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF user control whose constructor only loads its layout, declared in XAML,
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using NumericSpinner = Melmevo.WPF.Controls.NumericSpinner;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for TestsControl.xaml
    /// </summary>
    public partial class TestsControl : UserControl
    {
        public TestsControl()
        {
            InitializeComponent();
        }
    }
}

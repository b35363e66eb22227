/*
 * Code-behind for the Setting view; its constructor only loads the markup in its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        public Setting()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the maths channel configuration window; the constructor only loads the
 * XAML-defined components.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Interaction logic for MathsChannelConfigDialog.xaml
    /// </summary>
    public partial class MathsChannelConfigDialog : Window
    {
        public MathsChannelConfigDialog()
        {
            InitializeComponent();
        }
    }
}

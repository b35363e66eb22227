/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings.Controls
{
    /// <summary>
    /// Interaction logic for CentrelineHeadingReference.xaml
    /// </summary>
    public partial class CentrelineHeadingReference : UserControl
    {
        public CentrelineHeadingReference()
        {
            this.InitializeComponent();
        }
    }
}

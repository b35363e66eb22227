/*
 * Code-behind for the SessionData view; its constructor only loads the view's XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    /// <summary>
    /// Interaction logic for SessionData.xaml
    /// </summary>
    public partial class SessionData : UserControl
    {
        public SessionData()
        {
            InitializeComponent();
        }
    }
}

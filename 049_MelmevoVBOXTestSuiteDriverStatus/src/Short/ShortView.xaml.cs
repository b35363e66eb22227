/*
 * Code-behind for the short test view, registered as a plugin view under product identifier DSS.
 */
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    /// <summary>
    /// Interaction logic for ShortView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "DSS")]
    public partial class ShortView : UserControl
    {
        #region Constructor
        public ShortView()
        {
            // Builds the layout defined in XAML.
            InitializeComponent();
        }
        #endregion
    }
}

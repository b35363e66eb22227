/*
 * Code-behind for the view registered under product identifier "DSL"; the constructor only loads
 * the XAML components.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
    /// <summary>
    /// Interaction logic for LongView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "DSL")]
    public partial class LongView : UserControl
    {
        public LongView()
        {
            InitializeComponent();
        }
    }
}

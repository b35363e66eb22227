/*
 * A separate internal WPF user control, with its own XAML-declared content.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DetailedGraphLegendForReport.xaml
    /// </summary>
    internal partial class DetailedGraphLegendForReport : UserControl
    {
        public DetailedGraphLegendForReport()
        {
            // Must run first so that the XAML-defined elements exist.
            InitializeComponent();
        }
    }
}

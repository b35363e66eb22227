/*
 * Internal WPF user control whose visual content is declared in the paired XAML.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DetailedGraphLegend.xaml
    /// </summary>
    internal partial class DetailedGraphLegend : UserControl
    {
        public DetailedGraphLegend()
        {
            // Builds that XAML-defined content.
            InitializeComponent();
        }
    }
}

/*
 * WPF window code-behind; the window's content comes from the paired XAML markup.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ChartSmoothLevelDialog.xaml
    /// </summary>
    public partial class ChartSmoothLevelDialog : Window
    {
        public ChartSmoothLevelDialog()
        {
            // Loads the XAML content and connects its named elements.
            this.InitializeComponent();
        }
    }
}

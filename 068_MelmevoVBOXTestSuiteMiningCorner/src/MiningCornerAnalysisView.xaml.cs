using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// Interaction logic for MiningCornerAnalysisView.xaml.
    /// </summary>
    [PluginView(ProductIdentifier = "BAU")]
    public partial class MiningCornerAnalysisView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MiningCornerAnalysisView"/> class.
        /// </summary>
        public MiningCornerAnalysisView()
        {
            // Loads the XAML layout, which holds only an empty border named VideoArea, so the view
            // shows no data of its own.
            InitializeComponent();
        }
    }
}

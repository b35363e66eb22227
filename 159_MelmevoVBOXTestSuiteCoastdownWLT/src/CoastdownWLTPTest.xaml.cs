/*
 * WPF user control registered as a plugin view for the product identifier WLT.
 */
namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    using System.Windows.Controls;

    using Melmevo.VBOXTestSuite.PluginBase;

    [PluginView(ProductIdentifier = "WLT")]
    public partial class CoastdownWLTPTest : UserControl
    {
        public CoastdownWLTPTest()
        {
            // Builds the XAML-defined content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

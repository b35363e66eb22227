/*
 * Code-behind for a WPF user control that the PluginView attribute registers as a plugin view for
 * the given product identifier. Its constructor only builds the layout declared in the matching
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.CoastdownUSTest;
using static Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestRunResultBase;

namespace Melmevo.VBOXTestSuite.CoastdownUSTest
{
    /// <summary>
    /// Interaction logic for CoastdownUSTest.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAF")]
    public partial class CoastdownUSTest : UserControl
    {
        #region Constructors

        public CoastdownUSTest()
        {
            InitializeComponent();
        }

        #endregion
    }
}

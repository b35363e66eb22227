using System.Windows.Controls;
using Melmevo.VBOXTestSuite.ADASGeneralTest;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ADASGeneralTest.xaml
    /// </summary>
    [PluginViewAttribute(ProductIdentifier = "BAD")]
    public partial class ADASGeneralTest : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ADASGeneralTest"/> class.
        /// </summary>
        public ADASGeneralTest()
        {
            // The control has no code-behind logic beyond loading its markup. The attribute ties
            // it to the plugin host.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF user control registered as a plugin view through the PluginView attribute.
 * Its constructor only loads the XAML layout.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    /// <summary>
    /// Interaction logic for MiningTimeAndMotionView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAV")]
    public partial class MiningTimeAndMotionView : UserControl
    {
        #region Constructor
        public MiningTimeAndMotionView()
        {
            InitializeComponent();
        }
        #endregion
    }
}

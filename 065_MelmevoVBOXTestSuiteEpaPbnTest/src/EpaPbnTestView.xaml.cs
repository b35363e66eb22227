namespace Melmevo.VBOXTestSuite.EpaPbnTest
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Class for interaction with the test's view.
    /// </summary>
    [Melmevo.VBOXTestSuite.PluginBase.PluginView(ProductIdentifier = "BAZ")]
    public partial class EpaPbnTestView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EpaPbnTestView"/> class.
        /// </summary>
        public EpaPbnTestView()
        {
            // Builds the XAML content; the view itself has no logic and is found through its
            // PluginView attribute.
            this.InitializeComponent();
        }
    }
}

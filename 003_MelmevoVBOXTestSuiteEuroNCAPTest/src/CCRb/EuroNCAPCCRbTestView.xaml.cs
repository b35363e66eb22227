namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
    using System.Windows.Controls;
    using PluginBase;

    /// <summary>
    /// Interaction logic for EuroNCAPCCRbTestView.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAO")]
    public partial class EuroNCAPCCRbTestView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EuroNCAPCCRbTestView"/> class.
        /// </summary>
        public EuroNCAPCCRbTestView()
        {
            // This loads the XAML layout, which contains only the empty DashboardArea border.
            this.InitializeComponent();
        }
    }
}

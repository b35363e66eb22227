namespace Melmevo.VBOXTestSuite.R138Test
{
    using Melmevo.VBOXTestSuite.PluginBase;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    /// <summary>
    /// The view that represents the R138 test.
    /// </summary>
    [PluginView(ProductIdentifier = "BXZ")]
    public partial class R138TestView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="R138TestView"/> class.
        /// </summary>
        public R138TestView()
        {
            // Builds the controls declared in the matching XAML; the view holds only an empty
            // DashboardArea border.
            this.InitializeComponent();
        }
    }
}

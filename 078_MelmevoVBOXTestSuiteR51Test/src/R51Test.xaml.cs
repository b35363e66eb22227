namespace Melmevo.VBOXTestSuite.R51Test
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The view for tests performed as per R51
    /// </summary>
    [Melmevo.VBOXTestSuite.PluginBase.PluginViewAttribute(ProductIdentifier = "BAR")]
    public partial class R51TestView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="R51TestView"/> class.
        /// </summary>
        public R51TestView()
        {
            // Loads the XAML layout, which holds only the empty DashboardArea border; the
            // code-behind adds nothing else.
            this.InitializeComponent();
        }
    }
}

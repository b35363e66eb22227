namespace Melmevo.VBOXTestSuite.CustomTest
{
    #region Using Statements

    using System.Windows.Controls;
    using Melmevo.VBOXTestSuite.PluginBase;

    #endregion

    /// <summary>
    /// Interaction logic for CustomTest.xaml
    /// </summary>
    [PluginView(ProductIdentifier = "BAS")]
    public partial class CustomTest : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTest"/> class.
        /// </summary>
        public CustomTest()
        {
            // Builds the two-column layout from the XAML, with the dashboard on the left and the
            // video on the right.
            this.InitializeComponent();
        }

        #endregion
    }
}

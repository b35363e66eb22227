namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for OutputPage.xaml
    /// </summary>
    public partial class OutputPage
    {
        /// <summary>
        /// Builds the page from its XAML; all content and bindings are declared there.
        /// </summary>
        public OutputPage()
        {
            InitializeComponent();
        }
    }
}

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for LoggingPage.xaml
    /// </summary>
    public partial class LoggingPage
    {
        /// <summary>
        /// Builds the page from its XAML; all content and bindings are declared there.
        /// </summary>
        public LoggingPage()
        {
            InitializeComponent();
        }
    }
}

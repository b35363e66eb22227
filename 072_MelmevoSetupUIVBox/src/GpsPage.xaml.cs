namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for GpsPage.xaml
    /// </summary>
    public partial class GpsPage
    {
        /// <summary>
        /// Builds the page from its XAML; all content and bindings are declared there.
        /// </summary>
        public GpsPage()
        {
            InitializeComponent();
        }
    }
}

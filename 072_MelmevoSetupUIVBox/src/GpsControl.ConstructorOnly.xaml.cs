namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for GpsControl.xaml
    /// </summary>
    public partial class GpsControl
    {
        /// <summary>
        /// Builds the control from its XAML; all content and bindings are declared there.
        /// </summary>
        public GpsControl()
        {
            InitializeComponent();
        }
    }
}

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for LoggingControl.xaml
    /// </summary>
    public partial class LoggingControl
    {
        /// <summary>
        /// Builds the control from its XAML; all content and bindings are declared there.
        /// </summary>
        public LoggingControl()
        {
            InitializeComponent();
        }
    }
}

namespace Melmevo.Licensing
{
    /// <summary>
    /// Interaction logic for WizardView.xaml
    /// </summary>
    public sealed partial class WizardView : System.Windows.Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardView"/> class.
        /// </summary>
        public WizardView()
        {
            // Loads the XAML layout; the view has no logic of its own.
            this.InitializeComponent();
        }
    }
}
